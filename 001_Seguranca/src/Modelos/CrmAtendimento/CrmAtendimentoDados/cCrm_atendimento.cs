/*
 * Runs read queries for the records in crm_atendimento and returns each result as a DataTable
 * through the cGeradorSql base. The queries join people, cities, users, companies and the status
 * history. String ids are spliced into quoted SQL literals after their single quotes are doubled;
 * the integer user filter is appended without quotes. The current status is not a column of
 * crm_atendimento. Instead it is derived as the crm_atendimentostatus row with the highest
 * idatendimentostatus for each record.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class ccrm_atendimento : cGeradorSql
    {
        public ccrm_atendimento()
            : base("crm_atendimento", null, "")
        {
        }
        /// <summary>
        /// As in the other models, only a non-null transaction replaces the base defaults for
        /// trasacao and conexao.
        /// </summary>
        public ccrm_atendimento(SqlTransaction ttransacao)
            : base("crm_atendimento")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Returns the linked idPessoa. Because of the inner join, no row comes back when the
        /// record's idpessoa has no match in pessoas.
        /// </summary>
        public DataTable getPessoaAtendimento(string idatendimento)
        {
            string consultaSql = @"
                         SELECT pessoas.idPessoa
                         FROM crm_atendimento 
                         INNER JOIN pessoas ON pessoas.idpessoa = crm_atendimento.idpessoa
                         WHERE crm_atendimento.idatendimento = '{0}'
                         ";
            consultaSql = string.Format(consultaSql, idatendimento?.Replace("'", "''"));

            return executaQuerySql(consultaSql, true);
        }

        /// <summary>
        /// The leading subquery picks the latest status by highest idatendimentostatus, or NULL
        /// when the record has none. The inner join on cepcidades drops the record when idorigem
        /// matches no city. Style 103 renders dtida and dtvolta as day/month/year text. For
        /// dsOrigem, city X with state Y gives "X - Y". With a NULL state it gives just "X",
        /// because ' - ' + NULL is NULL and ISNULL swaps in empty text.
        /// </summary>
        public DataTable getAtendimento(string idatendimento)
        {
            string consultaSql = @"SELECT
	(SELECT TOP (1) idstatusatendimento FROM crm_atendimentostatus AS S WHERE (idatendimento = crm.idatendimento) ORDER BY idatendimentostatus DESC) AS idstatusatendimento,
 	crm.nmpessoa,
	crm.nrtelefonefixo,
	crm.nrtelefonecelular,
	crm.dsemail,
	cep.dscidade + ISNULL(' - ' + cep.dsestado, '') AS dsOrigem,
	crm.idatendimento,
	CONVERT(varchar, crm.dtida, 103) AS dtida,
	CONVERT(varchar, crm.dtvolta, 103) AS dtvolta,
	crm.idorigem,
	crm.idcomochegou,
	crm.idtipoatendimento,
	crm.idinteresse,
	crm.idpessoa,
	crm.idcampanha,
	crm.dssolicitacao,
	crm.idusuario,
	crm.nradt,
	crm.nrchd,
	crm.nrinf,
	crm.catHotel,
	crm.flServico,
	crm.dtemissao,
	crm.idempresa,
	crm.flAereo,
	crm.idvenda,
	crm.flHotel,
	crm.idadeschd,
	crm.idTipoTurismo,
	crm.enviarprecos,
	crm.validade,
	crm.formapagamento,
    crm.idcategoriacotacao,
    crm.dtprazocotacao,
	crm.dsinteresse
FROM
	crm_atendimento AS crm INNER JOIN
	cepcidades AS cep ON cep.idcepcidade = crm.idorigem
WHERE
	(crm.idatendimento = '{0}')
                         ";
            consultaSql = string.Format(consultaSql, idatendimento?.Replace("'", "''"));
            return executaQuerySql(consultaSql, true);
        }

        /// <summary>
        /// Uses the same query text as cCrm_Campanha.listaCrmCampanha. The inner join drops
        /// campaigns whose idfornecedor has no pessoas row.
        /// </summary>
        public DataTable listaCrmCampanha()
        {
            string consultaSql = @"
                         SELECT     CC.idcampanha, CC.nmcampanha, P.dsRazao AS nomeFornecedor, CC.urllamina, CC.flativo
                         FROM       crm_campanha AS CC
                         JOIN       pessoas AS P ON CC.idfornecedor = P.idpessoa
                         ";
            return executaQuerySql(consultaSql, true);
        }
        
        /// <summary>
        /// The ultimoStatus derived table keeps, for each record, only the status row that no other
        /// row of the same record exceeds in idatendimentostatus. It does this by left-joining to
        /// higher rows and requiring that none exist. Records without any status row get a NULL
        /// idStatus, so the WHERE excludes them. nmDestino comes from the latest
        /// crm_dadosatendimento row of the record.
        /// </summary>
        public DataTable listaCrmAtendimentoStatus(int idUsuario, string idstatusatendimento)
        {
            string consultaSql = @"SELECT
	atendimento.idvenda,
	atendimento.idAtendimento,
	ultimoStatus.dsStatus,
	origem.dscidade nmOrigem,
	(SELECT TOP (1) cidadedestino.dscidade
		FROM crm_dadosatendimento AS dado LEFT OUTER JOIN
			cepcidades AS cidadedestino ON cidadedestino.idcepcidade = dado.iddestino
		WHERE        (dado.idatendimento = atendimento.idatendimento)
		ORDER BY dado.iddadosatendimento DESC) AS nmDestino,		
	atendimento.nmpessoa AS nmCliente,
	CONVERT(VARCHAR, atendimento.dtida, 103) dtIda,
	CONVERT(VARCHAR, atendimento.dtvolta, 103) dtVolta,
	agente.dsRazao AS nmAgente
FROM
	crm_atendimento AS atendimento LEFT OUTER JOIN
	usuarios AS usuario ON atendimento.idusuario = usuario.idusuario LEFT OUTER JOIN
	pessoas AS agente ON usuario.idpessoa = agente.idPessoa LEFT OUTER JOIN
	cepcidades AS origem ON atendimento.idorigem = origem.idcepcidade LEFT OUTER JOIN
	(SELECT
		atStat.idatendimento, stat.idstatusatendimento idStatus, stat.dsstatusatendimento dsStatus
	FROM
		crm_atendimentostatus AS atStat LEFT OUTER JOIN
		crm_atendimentostatus AS atSta2 ON atStat.idatendimentostatus < atSta2.idatendimentostatus AND atStat.idatendimento = atSta2.idatendimento LEFT OUTER JOIN
		crm_statusatendimento AS stat ON stat.idstatusatendimento = atStat.idstatusatendimento
	WHERE
		(atSta2.idatendimentostatus IS NULL)) AS ultimoStatus ON ultimoStatus.idatendimento = atendimento.idatendimento
WHERE
	ultimoStatus.idStatus = '" + idstatusatendimento?.Replace("'", "''") + "'";

            // An idUsuario of 0 means no user filter, so records of every user with that status
            // are returned. For example, 7 appends " AND atendimento.idusuario = 7".
            if (idUsuario != 0)
            {
                consultaSql += " AND atendimento.idusuario = " + idUsuario.ToString();
            }

            return executaQuerySql(consultaSql, false);
        }
        
        /// <summary>
        /// Gathers the header data for one record: the agency from unidades, the agent and the
        /// client. All joins are left outer, so a missing user or company still returns the row,
        /// with NULL columns. dsEndereco trims each part and drops the number or district when it
        /// is NULL, so " Rua A ", "10" and NULL give "Rua A, 10".
        /// </summary>
        public DataTable getCabecalhoAtendimento(string idAtendimento)
        {
            string consultaSql = @"SELECT
	atendimento.idvenda,
	atendimento.idAtendimento,
	atendimento.dtemissao,
	atendimento.validade,
	atendimento.formapagamento, 
	atendimento.dssolicitacao, 
	--agencia
	empresa.dslogo dsLogo,
	empresa.nmunidade AS nmAgencia,
	RTRIM(LTRIM(empresa.dsEndereco)) + ISNULL(', ' + RTRIM(LTRIM(empresa.nrpredial)), '') + ISNULL(' - ' + RTRIM(LTRIM(empresa.dsBairro)), '') AS dsEndereco,
	cidade.dscidade AS nmCidade,
	--agente
	agente.dsRazao AS nmAgente,
	agente.dsEmail AS emailAgente,
	agente.nrtelefoneempresa AS telAgente,
	--cliente
	atendimento.nmpessoa AS nmCliente,
	atendimento.dsemail AS emailCliente,
	atendimento.nrtelefonefixo  AS telClienteFixo,
	atendimento.nrtelefonecelular AS telClienteCelular,

	empresa.dsconsideracoesatendimento dsConsideracao
FROM
	crm_atendimento AS atendimento LEFT OUTER JOIN
	usuarios AS usuario ON atendimento.idusuario = usuario.idusuario LEFT OUTER JOIN
	pessoas AS agente ON usuario.idpessoa = agente.idPessoa LEFT OUTER JOIN
	unidades AS empresa ON atendimento.idempresa = empresa.idunidade LEFT OUTER JOIN
	cepcidades AS cidade ON empresa.idCidade = cidade.idcepcidade
WHERE
	atendimento.idatendimento = '" + idAtendimento?.Replace("'", "''") + "'";

            return executaQuerySql(consultaSql, false);
        }
    }
}
