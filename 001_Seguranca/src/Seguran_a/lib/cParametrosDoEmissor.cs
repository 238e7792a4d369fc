/*
 * Binds a cGeradorSql instance to the parametros table and declares no members of its own. The
 * transaction constructor stores a non-null transaction and its connection in the inherited
 * fields.
 */
namespace Seguranca
{
    public class cParametrosDoEmissor : cGeradorSql
    {
        #region CONSTRUTORES
        public cParametrosDoEmissor()
            : base("parametros", null, "")
        {
        }

        
        public cParametrosDoEmissor( System.Data.SqlClient.SqlTransaction ttransacao )
            : base("parametros")
        {
            if (ttransacao != null) { trasacao = ttransacao; conexao = ttransacao.Connection; }
        }
        
        #endregion
        #region METODOS PUBLICOS
        #endregion
    }
}
