/*
 * Reads cash-box records from the caixa table: all boxes with the closing user's name, a user's
 * last closed or last open box, one box by id, and the flag from fncFechamentoContabil. Boxes are
 * tied to users by idusuarioabertura, and flfechado marks a box as closed (1) or open (0).
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cCaixa : cGeradorSql
    {
        public cCaixa() :
            base("caixa", null, "")
        {
        }

        public cCaixa(SqlTransaction ttransacao) :
            base("caixa")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        #region

        /// <summary>
        /// Pesquisar caixa das contas
        /// </summary>
        public DataTable listaCaixa()
        {
            // The INNER JOIN on idusuariofechamento leaves out boxes that have no matching closing
            // user.
            string Sql = @"
                        SELECT C.idcaixa, US.nmusuario, C.vlsaldoinicial, C.vlsaldofinal, C.dtabertura, C.dtfechamento
                        FROM   caixa AS C
                        JOIN   usuarios AS US ON C.idusuariofechamento = US.idusuario
                         ";

            return this.executaQuerySql(Sql, true);
        }

        public DataTable listaSaldoFinal(string idusuario)
        {
            // Returns the final balance at the user's latest closing time among closed boxes; if
            // two of the user's rows share that closing time, both are returned.
            string Sql = @"
                       SELECT C.vlsaldofinal
                       FROM   caixa AS C
                       
                       WHERE  C.idusuarioabertura = '{0}' AND C.dtfechamento = (SELECT MAX(CA.dtfechamento) FROM caixa AS CA WHERE CA.idusuarioabertura = '{0}' AND flfechado = 1)
                         ";

            Sql = String.Format(Sql, (idusuario ?? "").Replace("'", "''"));
            return this.executaQuerySql(Sql, true);
        }

        public DataTable listaUsuarioFinal(string idusuario)
        {
            // Applies the same pattern to dtabertura among open boxes, giving the box the user
            // opened most recently and left open; a user with no open box gets an empty table.
            string Sql = @"
                      SELECT C.idcaixa, C.vlsaldoinicial, C.vlsaldofinal, C.dtabertura, C.dtfechamento
                      FROM   caixa AS C
                      WHERE  C.idusuarioabertura = '{0}' AND C.dtabertura = (SELECT MAX(CA.dtabertura) FROM caixa AS CA WHERE CA.idusuarioabertura = '{0}' AND flfechado = 0)
                         ";

            Sql = String.Format(Sql, (idusuario ?? "").Replace("'", "''"));
            return this.executaQuerySql(Sql, true);
        }

        public DataTable getListaCaixas(string idcaixa)
        {
            string Sql = @"
                      SELECT C.idcaixa, C.vlsaldoinicial, C.vlsaldofinal, C.dtabertura, C.dtfechamento
                      FROM   caixa AS C
                      WHERE  C.idcaixa = '{0}'
                         ";

            Sql = String.Format(Sql, (idcaixa ?? "").Replace("'", "''"));
            return this.executaQuerySql(Sql, true);
        }

        public Int32 fncfechaMovimentoContabil(DateTime dData, Object ContaContabil, Object Externo)
        {            
             // The date is sent as yyyy-MM-dd whatever the culture, the other two values are
             // quote-escaped text, and the scalar result is converted to int.
             string lSql = string.Format("select dbo.[fncFechamentoContabil]('{0}','{1}','{2}')                         as flfechadoaberto",
                                        dData.ToString("yyyy-MM-dd"), Convert.ToString(ContaContabil).Replace("'", "''"), Convert.ToString(Externo).Replace("'", "''"));


            return Convert.ToInt32(this.executaEscalar(lSql,false));
        }

        #endregion
    }
}
