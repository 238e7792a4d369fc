using System;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Classe para registrar os acessos do site
    /// </summary>
    public class cLogAcesso : cGeradorSql
    {
        /// <summary>
        /// Campo com o codigo do acesso
        /// </summary>
        public long idlogacesso { get; set; }
        /// <summary>
        /// Campo com o Login do usuario
        /// </summary>
        public int idlogin { get; set; }
        /// <summary>
        /// Campo com a data do Acesso
        /// </summary>
        public DateTime dtacesso { get; set; }
        /// <summary>
        /// Campo com o IP do Acesso
        /// </summary>
        public string dsipacesso { get; set; }

        public cLogAcesso()
            : base("sislogacesso", null, "")
        {
        }

        /// <summary>
        /// A non-null transaction supplies the connection, so commands on sislogacesso run in the
        /// caller's transaction; null keeps the base setup.
        /// </summary>
        public cLogAcesso(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("sislogacesso")
        {
            if (ttransacao != null)
            {

                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
