/*
 * Links error records in contratoerroinclusao to a contract through a single UPDATE. The optional
 * transaction goes into the inherited fields in the same way as the other table classes.
 */
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cContratoErroInclusao:cGeradorSql
    {

        public cContratoErroInclusao() : base("contratoerroinclusao", null, "") { }
        public cContratoErroInclusao(System.Data.SqlClient.SqlTransaction ttransacao) : base("contratoerroinclusao")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// idchave is pasted right after IN, so the caller must supply a parenthesised list such as
        /// (5, 7). The UPDATE is run through executaEscalar with false.
        /// </summary>
        public void atualizaContratoErrro(object idcontrato, object idchave)
        {
            string sql = @"update contratoerroinclusao set idcontrato = {0} 
                       WHERE idcontratoerro IN {1}";

            sql = string.Format(sql, idcontrato, idchave);

            executaEscalar(sql, false);

        }

        

    }
}
