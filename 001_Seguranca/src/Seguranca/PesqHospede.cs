/*
 * Binds the pesqhospedes table to the cGeradorSql base and adds only constructors, one of which
 * adopts a caller's transaction and its connection.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    #region Classe cPesqHospede

    public class cPesqHospede : cGeradorSql    
    {
        #region Construtores

        public cPesqHospede() : base("pesqhospedes") { }

        public cPesqHospede(SqlTransaction ttransacao) : base("pesqhospedes")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }

        }
        #endregion

    }
    #endregion



}
