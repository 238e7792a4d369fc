/*
 * Reads the line items of a record from crm_atendimento_itens and returns DataTables through the
 * cGeradorSql base. Three list methods each filter tipoatendimentoitem to one letter: 'S', 'A' or
 * 'H'. Each of them selects only the columns and lookups that its item type needs.
 * getDadosAtendimentoItem returns every column for all items of a record, or for one item.
 * getProxIdoOpcao computes the next idopcao number within one record and item type.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCrmAtendimentoItem : cGeradorSql
    {
        public cCrmAtendimentoItem()
            : base("crm_atendimento_itens", null, "")
        {
        }

        public cCrmAtendimentoItem(SqlTransaction ttransacao)
            : base("crm_atendimento_itens")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Left outer joins keep items whose lookups are missing. nmHotel falls back to the
        /// free-text nomehotel when idhotel has no hoteis row or the hotel's dsnome is NULL.
        /// </summary>
        public DataTable getDadosAtendimentoItem(string idAtendimento, string idItemAtendimento)
        {
            string consultaSql = @"SELECT
	i.iditematendimento AS idItemAtendimento,
	i.localizadordareserva nrLoc,
	i.idopcao idOpcao,
	i.tipoatendimentoitem tpItem,
	CONVERT(VARCHAR, i.datain, 103) AS dtIn,
	CONVERT(VARCHAR, i.dataout, 103) AS dtOut,
	s.IdServico AS idServico,
	s.dsNomeAtendimento AS nmServico,
	m.IdMoeda idMoeda,
	m.dssigla siglaMoeda,
	i.precototal AS precoTotal,
	i.precototalmo AS precoTotalMo,	
	i.observacao,
	i.complementoservico AS complementoServico,
	i.trecho AS dsTrecho,
	i.valortarifa AS valorTarifa,
	i.valortarifamo AS valorTarifaMo,
	i.valortaxas AS valorTaxas,
	i.valortaxasmo AS valorTaxasMo,
	i.valortaxasdu AS valorTaxasDu,
	i.valortaxasdumo AS valorTaxasDuMo,
	cc.idcepcidade AS idCepCidade,
	cc.dscidade + ISNULL('-' + cc.dsestado, '') AS dsDestino,
	i.idhotel idHotel,
	ISNULL(h.dsnome,i.nomehotel) AS nmHotel,
	i.tipoapartamento tpApartamento,
	i.numapartamentos AS nrApartamentos,
	q.dsNome AS nmQuarto,
	i.site,
	r.IdRegimeHotel IdRegimeHotel,
	r.dsNome regimeHotel,
	h.nrestrelas nrEstrelasHotel,
	i.valorcambio,
	f.idPessoa idFornecedor,
	f.dsRazao nmFornecedor
FROM
	crm_atendimento_itens AS i LEFT OUTER JOIN
	Moedas AS m ON i.idmoeda = m.IdMoeda LEFT OUTER JOIN
	cepcidades AS cc ON i.iddestino = cc.idcepcidade LEFT OUTER JOIN
	TipoQuartos AS q ON i.tipoapartamento = q.IdTipoQuarto LEFT OUTER JOIN
	Servicos AS s ON i.idservico = s.IdServico LEFT OUTER JOIN
	RegimeHotel AS r on i.regimehotel = r.IdRegimeHotel LEFT OUTER JOIN
	hoteis AS h on i.idhotel = h.idhotel LEFT OUTER JOIN
	pessoas AS f on i.idfornecedor = f.idPessoa
WHERE
	i.idatendimento = '" + idAtendimento?.Replace("'", "''") + "'";

            // A null or empty idItemAtendimento returns every item of the record; otherwise only
            // that one item is returned.
            if (!String.IsNullOrEmpty(idItemAtendimento))
            {
                consultaSql += " AND i.iditematendimento = '" + idItemAtendimento.Replace("'", "''") + "'";
            }

            // Appended after the optional filter because ORDER BY has to close the statement.
            // Sorting is by option, then by item type.
            consultaSql += " ORDER BY idOpcao, tpItem";

            return executaQuerySql(consultaSql, false);
        }

        /// <summary>
        /// The integer id is formatted directly, with no quotes. Inner joins drop service items
        /// that lack a matching service, currency or city.
        /// </summary>
        public DataTable carregaListaServicos(int idAtendimento)
        {
            string consultaSql = @"SELECT
	i.iditematendimento,
	i.localizadordareserva nrLoc,
	i.idopcao idOpcao,
	cc.dscidade + ISNULL('-' + cc.dsestado,'') dsCidade,
	CONVERT(varchar,i.datain,103) dataIn,
	s.dsNomeAtendimento nmServico,
	m.dsNome nmMoeda,
	i.precototal,
	i.precototalmo,
	i.observacao observacao,
	i.complementoservico complemento
FROM
	crm_atendimento_itens AS i INNER JOIN
	Servicos AS s ON i.idservico = s.IdServico INNER JOIN
	Moedas AS m ON i.idmoeda = m.IdMoeda INNER JOIN
	cepcidades AS cc on i.iddestino = cc.idcepcidade
WHERE
	(i.tipoatendimentoitem = 'S')
	AND (i.idatendimento = {0})
ORDER BY i.iditematendimento, idOpcao";

            consultaSql = string.Format(consultaSql, idAtendimento);

            return executaQuerySql(consultaSql, false);
        }

        /// <summary>
        /// Flight items need only a currency match to appear, because Moedas is the only inner
        /// join.
        /// </summary>
        public DataTable carregaListaAereos(int idAtendimento)
        {
            string consultaSql = @"SELECT
	i.iditematendimento, 
	i.localizadordareserva nrLoc,
	i.idopcao idOpcao,
	i.trecho dsTrecho,
	m.dsNome nmMoeda,
	i.valortarifa, 
	i.valortarifamo,
	i.valortaxas, 
	i.valortaxasdu, 
	i.precototal, 
	i.precototalmo, 
	i.observacao observacao
FROM
	crm_atendimento_itens AS i INNER JOIN
	Moedas AS m ON i.idmoeda = m.IdMoeda
WHERE
	(i.tipoatendimentoitem = 'A')
	AND (i.idatendimento = {0})
ORDER BY i.iditematendimento, idOpcao";

            consultaSql = string.Format(consultaSql, idAtendimento);

            return executaQuerySql(consultaSql, false);
        }

        /// <summary>
        /// The quarto column joins the room count and the room name, so 2 apartments of type Duplo
        /// show as "2x Duplo". Items with no matching TipoQuartos, Moedas or cepcidades row are
        /// dropped.
        /// </summary>
        public DataTable carregaListaHoteis(int idAtendimento)
        {
            string consultaSql = @"SELECT
	i.iditematendimento,
	i.localizadordareserva nrLoc,
	i.idopcao idOpcao,
	cc.dscidade + ISNULL('-' + cc.dsestado,'') dsCidade,
	i.nomehotel,
	CONVERT(varchar,i.datain,103) datain,
	CONVERT(varchar,i.dataout,103) dataout,
	CAST(i.numapartamentos AS VARCHAR) + 'x ' + q.dsNome quarto,
	i.site,
	i.precototal,
	m.dsNome nmMoeda,
	i.precototalmo,
	i.observacao
FROM
	crm_atendimento_itens AS i INNER JOIN
	Moedas AS m ON i.idmoeda = m.IdMoeda INNER JOIN
	cepcidades AS cc on i.iddestino = cc.idcepcidade INNER JOIN
	TipoQuartos AS q on i.tipoapartamento = q.IdTipoQuarto
WHERE
	(i.tipoatendimentoitem = 'H')
	AND (i.idatendimento = {0})
ORDER BY i.iditematendimento, idOpcao";

            consultaSql = string.Format(consultaSql, idAtendimento);

            return executaQuerySql(consultaSql, false);
        }

        /// <summary>
        /// The self-join collects every item that shares the given item's record and type, then
        /// returns the highest idopcao plus one. Existing options 1 and 2 give 3. An id that
        /// matches no item gives MAX over no rows, which is NULL, so ISNULL yields 0 + 1 = 1.
        /// </summary>
        public int getProxIdoOpcao(string idItemAtendimento)
        {
            string consultaSql = @"SELECT        ISNULL(MAX(itemOpcao.idopcao), 0) + 1 AS Expr1
FROM            crm_atendimento_itens AS itemOpcao INNER JOIN
                         crm_atendimento_itens AS itemAtual ON itemOpcao.idatendimento = itemAtual.idatendimento AND 
                         itemOpcao.tipoatendimentoitem = itemAtual.tipoatendimentoitem
WHERE        (itemAtual.iditematendimento = '{0}')";

            consultaSql = string.Format(consultaSql, idItemAtendimento?.Replace("'", "''"));

            return (int)executaEscalar(consultaSql, false);
        }
    }
}
