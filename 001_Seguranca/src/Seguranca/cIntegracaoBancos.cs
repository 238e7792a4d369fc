/*
 * Reads and clears rows of the IntegracaoBancos table by passing SQL text to the inherited
 * executaQuerySql. The transaction constructor has to be used for any query that must run inside
 * an existing transaction, because it replaces the inherited transaction and connection fields.
 * getIntegracaoBanco adds names from the accounts, people, units and banks tables to each row.
 * getIntegracao and deletAll touch only this one table.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Data;

namespace Seguranca
{
    public class cIntegracaoBancos : cGeradorSql
    {

        public int idIntegracao { get; set; }
        public int idLancamento { get; set; }
        public int idBancos { get; set; }
        public DateTime ddata { get; set; }
        public string dcto { get; set; }
        public decimal vlCredito { get; set; }
        public decimal vlDebito { get; set; }
        public string descricao { get; set; }
        public int idLacamentoDebito { get; set; }
        public int idLancamentoCredito { get; set; }
        public int idFatAgrupada { get; set; }

        public cIntegracaoBancos() : base("IntegracaoBancos", null, "") { }
        public cIntegracaoBancos(SqlTransaction ttransacao) : base("IntegracaoBancos")
        {

            // With a null transaction, the inherited transaction and connection stay as the base
            // constructor left them. Otherwise both are taken from the transaction, so every later
            // query joins it.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable getIntegracaoBanco(object idBanco, Boolean fechaconexao = true)
        {
            string Query = @"select ba.*, pe.dsrazao as NomeExterno, ct.nmcontacontabil, un.nmunidade, bco.idcontacontabil idContaContabilBanco from integracaoBancos ba
left outer join contascontabeis ct on ct.idcontacontabil = ba.idcontacontabil
left outer join pessoas pe on pe.idpessoa = ba.idexterno
left outer join unidades un on un.idunidade = ba.idunidade
left outer join bancos bco on bco.idbanco = ba.idbancos
where 0=0 and ";
            // Single quotes are doubled before the value is placed between quotes in the SQL. A
            // null idBanco throws NullReferenceException at this line.
            string valor = idBanco.ToString().Replace("'", "''");
            // Only the trimmed text is compared. So " FOLHA1" selects the dsorigem filter, but the
            // untrimmed value ' FOLHA1' is what gets searched for.
            if (idBanco.ToString().Trim() != "FOLHA1")
            {
                Query += string.Format("ba.idbancos = '{0}'", valor);
            }
            else
            {
                Query += string.Format("ba.dsorigem  =  '{0}'", valor);
            }

            return executaQuerySql(Query, fechaconexao);
        }

        public DataTable getIntegracao(object idIntegracao)
        {
            string Query = @"SELECT * FROM IntegracaoBancos WHERE idIntegracao = '{0}'";
            Query = string.Format(Query, Convert.ToString(idIntegracao).Replace("'", "''"));

            return executaQuerySql(Query);
        }

        public DataTable deletAll()
        {
            string Query = @"DELETE FROM IntegracaoBancos";
            Query = string.Format(Query);

            return executaQuerySql(Query);
        }
    }
}
