/*
 * Maps the bancocarteira table, whose rows tie a carteira code, description and type to a bank
 * through idbanco. Atributo marks idbancocarteira as primary key and idbanco as foreign key.
 */
using System.Web;

namespace Seguranca
{
    public class cBancoCarteira : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idbancocarteira { get; set; }
        [Atributo(IsFk = true)]
        public int idbanco { get; set; }
        public string dscarteira { get; set; }
        public string dsdescricao { get; set; }
        public string tpcarteira { get; set; }

        public cBancoCarteira() : base("bancocarteira", null, "")
        {
        }
        public cBancoCarteira(System.Data.SqlClient.SqlTransaction ttransacao) : base("bancocarteira")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
