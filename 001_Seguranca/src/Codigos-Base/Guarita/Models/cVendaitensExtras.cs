/*
 * Maps rows of the VendaitensExtras table, which hold charges tied to a scale (idescala) and a
 * person, and reads them back per scale. The selects build SQL text from the scale id and pass it
 * to the inherited executaQuerySql. The transaction constructor makes those calls run on a
 * caller's open transaction.
 */
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
    public class cVendaitensExtras : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idvendaitensextra
        {
            get;
            set;
        }

        public int idescala
        {
            get;
            set;
        }

        public int Idpessoa
        {
            get;
            set;
        }

        public string dsOperacao
        {
            get;
            set;
        }

        public decimal vlvalor
        {
            get;
            set;
        }


        public cVendaitensExtras() : base("VendaitensExtras", null, "") { }

        public cVendaitensExtras(SqlTransaction ttransacao) : base("VendaitensExtras")
        {
            // With a null transaction, the connection set up by the base constructor is kept;
            // otherwise queries join the caller's transaction and its connection.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        #region Selects

        public DataTable getVendasItensExtras(int idescala)
        {
            // Each row's pessoa reads as the razao followed by '- ID: ' and the id, for example
            // 'ABC- ID: 12'. An operation code outside the four listed gives a NULL tipoServico.
            string sql = @"select ve.idvendaitensextra, 
		                          ve.idescala,
		                          ve.Idpessoa,
		                          (p.dsRazao + '- ID: ' + CAST(ve.Idpessoa AS VARCHAR)) as pessoa,
		                          ve.vlvalor,
		                          CASE 
			                          WHEN ve.dsOperacao='FATPAGARGUIA' THEN 'GUIA'
			                          WHEN ve.dsOperacao='FATPAGARESTACIONAMENTO' THEN 'ESTACIONAMENTO'
			                          WHEN ve.dsOperacao='FATPAGARRESGATE' THEN 'RESGATE'
			                          WHEN ve.dsOperacao='FATPAGARITEM' THEN 'TRANSPORTE'
		                          END
		                          as tipoServico,
		                          ve.dsOperacao 
                           from VendaitensExtras ve
                           join pessoas p on p.idPessoa = ve.Idpessoa";

            // The int is appended as text, so idescala 7 yields 'where ve.idescala = 7'.
            sql += " where ve.idescala = " + idescala;

            return executaQuerySql(sql, false);
        }

        public DataTable getVendasItens(int idescala)
        {
            // npax adds the six passenger counts, and in SQL a NULL in any of them makes npax NULL
            // for that row.
            string sql = @"select 
                                idvenda,
                                idseqitens,
                                iditem,
                                vi.idservico,
                                s.dsnome as servico, 
                                (nadt+nchd+ncolo+NMIDADE+free+red) npax
                          from vendaitens vi
                          join servicos s on s.idservico = vi.idservico 
                          where idescala = " + idescala;

            return executaQuerySql(sql, false);
        }

        #endregion Selects
    }
}
