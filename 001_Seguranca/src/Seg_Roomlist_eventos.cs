/*
 * Maps the roomlist_eventos table with no columns or queries of its own. It offers a parameterless
 * constructor and one that stores a caller's transaction and its connection in the inherited
 * fields.
 */
namespace Seguranca
{
    public class cRoomlist_Eventos : cGeradorSql
    {
        public cRoomlist_Eventos() : base("roomlist_eventos") { }

        public cRoomlist_Eventos(System.Data.SqlClient.SqlTransaction ttransacao) : base("roomlist_eventos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
}
