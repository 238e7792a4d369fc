/*
 * Reads sale prices from Pacotes_ValorVenda, with currency and room type names joined in. It also
 * lists the distinct accommodation options (dsOpcao) found among those prices, for one package or
 * all of them.
 */
using System;
using System.Data;

namespace Seguranca
{
    //Tabela referente aos preços de venda para cada pacote

    public class cPacotes_ValorVenda : cGeradorSql
    {
        public cPacotes_ValorVenda()
            : base("Pacotes_ValorVenda")
        {
        }

        public cPacotes_ValorVenda(System.Data.SqlClient.SqlTransaction ttrasacao)
            : base("Pacotes_ValorVenda")
        {
            if (ttrasacao != null)
            {
                this.trasacao = ttrasacao;
                this.conexao = ttrasacao.Connection;
            }
        }

        /// <summary>
        /// GetPacotePreco
        /// 
        /// Essa função retorna os precos de venda de um pacote
        /// </summary>
        public DataTable getPacotePreco(object idpacote)
        {
            string txtsql;
            // The argument is matched against idPacotes_ValorVenda, the price row key, not against
            // idpacote, so this selects a single price row.
            txtsql = @"SELECT  mo.dsNome, *   from Pacotes_ValorVenda as pac
                                        LEFT OUTER JOIN moedas as mo 
                                        ON pac.idMoeda = mo.IdMoeda WHERE idPacotes_ValorVenda = {0}";
            txtsql = string.Format(txtsql, Convert.ToInt32(idpacote));
            return executaQuerySql(txtsql, true);
        }

        public DataTable listaPrecosPorPacotes(object idpacote)
        {
            // The left joins keep prices that have no currency or room type; their dsmoeda and
            // dsTipoQuarto come back null.
            var sql = string.Format(@"SELECT  pac.*, q.dsnome as dsTipoQuarto, mo.dsNome as dsmoeda 
   from Pacotes_ValorVenda as pac
  LEFT OUTER JOIN moedas as mo  ON pac.idMoeda = mo.IdMoeda
  LEFT OUTER JOIN TipoQuartos q on q.idtipoquarto = pac.idtipoquarto
                                        WHERE idpacote = {0}     ", Convert.ToInt32(idpacote));
            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// SelectOpcaoValorVenda
        /// 
        /// Função retorna as diferentes hospedagens compativeis
        /// </summary>
        public DataTable selectOpcaoValorVenda(object idpacote)
        {
            string txtsql = "";
            txtsql += @" SELECT dsOpcao dsOpcao
                        FROM Pacotes_ValorVenda ";

            // Convert.ToString yields an empty string for null, so null, an empty value and 0 all
            // skip the filter and return options across every package. A value of 12 yields WHERE
            // idpacote = 12.
            if (Convert.ToString(idpacote) != "" && Convert.ToString(idpacote) != "0")
            {
                txtsql += string.Format(@"  WHERE idpacote = {0}  ", Convert.ToInt32(idpacote));
            }

            // Grouping by dsOpcao makes each option appear once, sorted alphabetically.
            txtsql += " group by dsOpcao   ORDER BY dsOpcao ";

            //trava em aberto para resolver a arvore do pacote.
            return executaQuerySql(txtsql, false);
        }


    }
}
