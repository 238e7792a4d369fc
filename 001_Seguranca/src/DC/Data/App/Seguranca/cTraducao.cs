/*
 * Maps the traducao table, where each row pairs a key with its text in English (en), Spanish (es)
 * and Brazilian Portuguese (pt_br). The class adds no queries beyond those it inherits.
 */
using System.Data.SqlClient;
using System.Web;

namespace Seguranca
{
    #region classe repersentativa a tabela traducao
    public class cTraducao : cGeradorSql
    {
        #region Campos
        public string key { get; set; }
        public string en { get; set; }
        public string es { get; set; }
        public string pt_br { get; set; }
        
        #endregion

        #region Construtor
        public cTraducao() : base("traducao") { }
        public cTraducao(SqlTransaction ttransacao) : base("traducao")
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
