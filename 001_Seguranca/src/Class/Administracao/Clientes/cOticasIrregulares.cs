/*
 * Queries the oticasirregulares table: one record by id, the full list ordered by nmfantasia, or
 * the records linked to a given oficio.
 */
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cOticasIrregulares : cGeradorSql
    {
        public cOticasIrregulares() : base("oticasirregulares")
        {

        }

        public cOticasIrregulares(SqlTransaction ttransacao) : base("oticasirregulares")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// The int id is placed inside quotes, so SQL Server compares it after converting the text.
        /// The result holds at most the rows with that id.
        /// </summary>
        public DataTable buscaOticairregular(int idoticasirregulares)
        {
            string sqlInserir = @"SELECT  OI.idoticasirregulares,OI.nmfantasia,OI.dsTelefones,OI.dsendereco
                          FROM   oticasirregulares AS OI                    
                          WHERE  OI.idoticasirregulares = '{0}'                   
                        ";
            sqlInserir = string.Format(sqlInserir, idoticasirregulares);
            return (this.executaQuerySql(sqlInserir));
        }

        public DataTable ListaOticas()
        {
            string sql = @"SELECT idoticasirregulares, nmfantasia,dsTelefones,dsendereco
							FROM oticasirregulares	                            
                            order by nmfantasia asc						
							";
            return (this.executaQuerySql(sql));
        }

        /// <summary>
        /// Goes through the oficiootica link table, so a record appears once per link to this
        /// oficio. idoficiootica identifies each link row.
        /// </summary>
        public DataTable ListaOticasOficio(int idoficio)
        {
            string sql = @"SELECT oticasirregulares.idoticasirregulares, oticasirregulares.nmfantasia,oticasirregulares.dsendereco,oticasirregulares.dsTelefones,oo.idoficiootica
							FROM oticasirregulares	
                            INNER JOIN oficiootica oo ON oo.idoticasirregulares = oticasirregulares.idoticasirregulares
                            WHERE oo.idoficio = '{0}'
                            order by nmfantasia asc								
							";

            sql = string.Format(sql, idoficio);
            return (this.executaQuerySql(sql));
        }
    }
}
