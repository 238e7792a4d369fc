/*
 * Binds to the Pacotes_TarifaHotel table, optionally on a caller's transaction, and adds no
 * columns or queries of its own.
 */
namespace Seguranca
{
    public class cPacotes_TarifaHotel : cGeradorSql
    {
        public cPacotes_TarifaHotel()
            : base("Pacotes_TarifaHotel")
        {
        }

        public cPacotes_TarifaHotel(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("Pacotes_TarifaHotel")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
