/*
 * Maps the ocorrenciasmotivo table onto cGeradorSql; idocorrenciamotivo carries IsPk and idbanco
 * IsFk, while idmotivo and dsmotivo are plain string columns.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cOcorrenciasMotivo : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idocorrenciamotivo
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

        public string idmotivo
        {
            get;
            set;
        }

        public string dsmotivo
        {
            get;
            set;
        }

        public cOcorrenciasMotivo() : base("ocorrenciasmotivo", null, "")
        {
        }

        /// <summary>
        /// A non-null transaction is stored with its connection in the inherited fields, so work
        /// runs on the caller's transaction; null keeps base defaults.
        /// </summary>
        public cOcorrenciasMotivo(SqlTransaction ttransacao) : base("ocorrenciasmotivo")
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
