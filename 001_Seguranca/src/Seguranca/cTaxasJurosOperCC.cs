/*
 * Reads card-operator fee rows from TaxasJurosOperadorasCC. Each row holds an operator, an
 * installment key, and operation, advance and provision rates. Atributo marks
 * idtaxajurosoperadoracc as primary key and three ids as foreign keys. The list and single-row
 * reads join pessoas to show the operator's dsRazao. The rate lookup returns one operation rate
 * for an operator and installment.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;


namespace Seguranca
{

    #region TaxasJurosOperadorasCC
    public class cTaxasJurosOperCC : cGeradorSql
    {
        #region proiedades
        [Atributo(IsPk = true)]
        public int idtaxajurosoperadoracc { get; set; }

        [Atributo(IsFk = true)]
        public int idoperadora { get; set; }
        [Atributo(IsFk = true)]
        public int idparcela { get; set; }
        [Atributo(IsFk = true)]
        public int idUsuario { get; set; }
        public DateTime dtHora { get; set; }
        public int ndiasvctorepasse { get; set; }
        public decimal ntaxaantecipacao { get; set; }
        public decimal ntaxaoperacao { get; set; }
        public decimal ntaxaprovisao { get; set; }
        public decimal taxastmp { get; set; }
        #endregion

        #region contrutores
        public cTaxasJurosOperCC() : base("TaxasJurosOperadorasCC") { }

        public cTaxasJurosOperCC(SqlTransaction ttransacao) : base("TaxasJurosOperadorasCC")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        #endregion

        #region funções
        public DataTable listaTaxasJurosOperCC()
        {
            // The inner join leaves out rates whose operator has no pessoas row.
            string sql = @"
                            SELECT  TC.idtaxajurosoperadoracc, P.dsRazao, TC.idparcela, TC.ntaxaoperacao, TC.ntaxaantecipacao 
                            FROM    TaxasJurosOperadorasCC AS TC
                            JOIN    pessoas AS P ON TC.idoperadora = P.idpessoa
                           ";
            return executaQuerySql(sql);
        }
        public DataTable getTaxasJurosOperCC(string idtaxajurosoperadoracc)
        {
            string sql = @"
                            SELECT  TC.idtaxajurosoperadoracc, TC.idoperadora, P.dsRazao, TC.idparcela, TC.ntaxaoperacao, TC.ntaxaantecipacao 
                            FROM    TaxasJurosOperadorasCC AS TC
                            JOIN    pessoas AS P ON TC.idoperadora = P.idpessoa
                            WHERE   TC.idtaxajurosoperadoracc = '{0}'
                           ";
            // The key arrives as a string and is quoted, so SQL Server converts it to the column
            // type. A null argument becomes ''.
            sql = String.Format(sql, (idtaxajurosoperadoracc ?? "").Replace("'", "''"));
            return executaQuerySql(sql);
        }

        public List<Dictionary<string, dynamic>> getTaxaOperacaoPorOperadoraParcela(int idOperadora, string idParcela)
        {
            // TOP(1) without ORDER BY returns an arbitrary row if several share the same operator
            // and installment. isnull maps a NULL rate to 0, but when no row matches the result is
            // an empty list rather than a zero.
            string sql = @"
                            SELECT TOP(1) isnull(ntaxaoperacao,0) ntaxaoperacao
                            FROM 
                                TaxasJurosOperadorasCC 
                            WHERE idoperadora={0} AND idparcela='{1}'
                           ";
            sql = String.Format(sql, idOperadora, (idParcela ?? "").Replace("'", "''"));
            return executaQuerySqlListObj(sql);

        }

        #endregion

    }
    #endregion
}
