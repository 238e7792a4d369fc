/*
 * Maps the ocorrencias table onto cGeradorSql with four column properties, idocorrencia flagged
 * IsPk and idbanco flagged IsFk through Atributo.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cOcorrencias : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idocorrencia
        {
            get;
            set;
        }

        [Atributo(IsFk = true)]
        public string idbanco
        {
            get;
            set;
        }

        public string dsdescricao
        {
            get;
            set;
        }

        public int ocorrencia
        {
            get;
            set;
        }

        public cOcorrencias() : base("ocorrencias", null, "")
        {
        }

        /// <summary>
        /// A non-null transaction is stored with its connection in the inherited fields so this
        /// object shares it; null keeps base defaults.
        /// </summary>
        public cOcorrencias(SqlTransaction ttransacao) : base("ocorrencias")
        {
            if (ttransacao != null)
            {
                //Passagem de transacao Global
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
