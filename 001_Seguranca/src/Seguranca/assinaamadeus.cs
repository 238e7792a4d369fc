/*
 * Reads the AssinaturasAmadeus table. verifica looks up one code, listaAssinaturas returns every
 * row, and getAssinaturas returns one signature with the names of its linked person and emitter.
 */
using System;
using System.Web;

using System.Data;


namespace Seguranca
{
    public class cAssinaAmadeus : cGeradorSql
    {
        public cAssinaAmadeus() : base("AssinaturasAmadeus", null, "")
        {
        }
        public cAssinaAmadeus(System.Data.SqlClient.SqlTransaction ttransacao) : base("AssinaturasAmadeus")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Single quotes in the code are doubled before it goes inside the quoted literal, so a'b
        /// becomes a''b. A null code formats as empty text and matches only empty codes.
        /// fechaconexao goes straight to executaQuerySql as its second argument.
        /// </summary>
        public DataTable verifica(string dscodigoamadeus, bool fechaconexao = true)
        {
            var SQL = @" SELECT dscodigoamadeus
                            FROM AssinaturasAmadeus
                            WHERE dscodigoamadeus = '{0}'";

            SQL = string.Format(SQL, dscodigoamadeus?.Replace("'", "''"));
            return executaQuerySql(SQL, fechaconexao);
        }

        public System.Data.DataTable listaAssinaturas()
        {
            var SQL = @" SELECT  idassinatura, dscodigoamadeus, dsnome, 
                                    idpessoa, idemissor, dsignorar
                            FROM    AssinaturasAmadeus
                          ";
            return executaQuerySql(SQL, true);
        }

        public DataTable getAssinaturas(int idassinatura)
        {
            // Left joins keep a signature whose idpessoa or idemissor has no pessoas row,
            // returning NULL names. The person's idPessoa and dsRazao columns come before the
            // emitter's columns of the same names.
            var SQL = @" SELECT  AA.idassinatura, 
					                    AA.dscodigoamadeus, 
					                    AA.dsnome, 
										P.idPessoa,
					                    P.dsRazao, 
										PE.idPessoa,
					                    PE.dsRazao, 
					                    AA.dsignorar
					
                            FROM    AssinaturasAmadeus AS AA 
   			                        LEFT OUTER JOIN pessoas AS P ON AA.idpessoa = P.idPessoa
					                    LEFT OUTER JOIN pessoas AS PE ON AA.idemissor = PE.idPessoa

                            WHERE   AA.idassinatura = '{0}'
                          ";
            SQL = string.Format(SQL, idassinatura);
            return executaQuerySql(SQL, true);
        }
    }
}
