/*
 * Runs the same lookups as cCidade against the cidades table, plus flnacional, which reports
 * whether a city's country is stored as 'Brasil'. Here getCidadesPorIdEstado reads cidades rather
 * than cepcidades. Each method formats its SQL, runs it through the inherited executaQuerySql with
 * true as the second argument, and reads the DataTable that comes back. The mapping lookups fall
 * back to the string "0" when no row is found.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    public class cCidadeSylania : cGeradorSql
    {
        public int idcidade { get;set; }
        public int idestado { get; set; }
        public int idpais { get; set; }
        public string dscidade { get; set; }

        public cCidadeSylania() : base("cidades", null) { }
        /// <summary>
        /// A null transaction leaves the inherited transaction and connection fields as the base
        /// constructor set them.
        /// </summary>
        public cCidadeSylania(SqlTransaction ttransacao) : base("cidades")
        {
            if (ttransacao != null) { 
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Turns any value into text and doubles its single quotes so that it can sit inside a
        /// quoted T-SQL literal; for example, d'Oeste becomes d''Oeste.
        /// </summary>
        private static string sqlTexto(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        public DataTable getCidadesPorIdEstado(int idestado)
        {
            var dt = new DataTable();
            // Returns dscidade and idcidade with no ORDER BY, so row order is left to SQL Server.
            string qSql = @"select dscidade,idcidade from cidades 
                            where idestado = {0}
                        ";
            qSql = String.Format(qSql, idestado);
            return executaQuerySql(qSql , true);
        }
        public DataTable getCidades(string cidade)
        {
            var dt = new DataTable();
            // Substring search on the city name that returns the comma-joined "city,country" text
            // as both label and value. States without cities drop out because a NULL dscidade
            // fails LIKE.
            string qSql = @"SELECT cidades.idcidade id, cidades.dscidade+','+paises.dspais label, cidades.dscidade+','+paises.dspais value
                            FROM paises 
                            INNER JOIN estados ON paises.idpais = estados.idpais 
                            LEFT JOIN cidades ON estados.idestado = cidades.idestado
                            WHERE dscidade LIKE '%{0}%' 
                        ";
            qSql = string.Format(qSql, sqlTexto(cidade));

            return executaQuerySql(qSql , true);
        }

        public string getCidadeHoteisNet(int idcidade)
        {
            var dt = new DataTable();
            string qSql = @" SELECT       cidadeshoteisnet.dscidadehoteisnet
                            FROM         cidadeshoteisnet INNER JOIN
                                         cidades ON cidadeshoteisnet.idcidade = cidades.idcidade
                            WHERE        cidades.idcidade = {0}            ";

            qSql = String.Format(qSql, idcidade); dt = executaQuerySql(qSql , true);
            if (dt.Rows.Count > 0)
                return Convert.ToString(dt.Rows[0][0]);
            else
                return "0";
        }
        public string getCidadeHotelBeds(string idcidade)
        {
            DataTable dt = new DataTable();
            string qSql = @" 
                   SELECT    cidadeshotelbeds.dsdestination, cidadeshotelbeds.idcidadehotelbeds, cidadeshotelbeds.idcidade
                            FROM         cidadeshotelbeds INNER JOIN
                        cidades ON cidadeshotelbeds.idcidade = cidades.idcidade
                            WHERE     (dbo.cidades.idcidade = '{0}')";
            // Of the three selected columns, only dsdestination is returned, and the string "0"
            // means that the city has no mapping row.
            qSql = String.Format(qSql, sqlTexto(idcidade)); dt = executaQuerySql(qSql , true);
            if (dt.Rows.Count > 0)
                return Convert.ToString(dt.Rows[0][0]);
            else
                return "0";
        }
        public string getCidadeTourico(int idcidade)
        {
            var dt = new DataTable();
            string qSql = @" 
                            SELECT     cidadestourico.dsiatacidade
                            FROM       cidades INNER JOIN
                                       cidadestourico ON dbo.cidades.idcidade = cidadestourico.idcidade
                            WHERE     (dbo.cidades.idcidade = {0})            ";
            // When the city has no row in cidadestourico, the inner join yields no rows and the
            // method returns "0".
            qSql = String.Format(qSql, idcidade); dt = executaQuerySql(qSql , true);
            if (dt.Rows.Count > 0)
                return Convert.ToString(dt.Rows[0][0]);
            else
                return "0";
        }
	
		public bool flnacional(string idcidade){
			    // Reaches the country through cidades.idpais directly rather than through estados,
			    // and requires dspais to equal 'Brasil' exactly as stored. The id is escaped and
			    // quoted like any text value.
			    var nSql = @"SELECT     paises.dspais, cidades.idcidade
                            FROM         cidades INNER JOIN
                                                  paises ON cidades.idpais = paises.idpais
                      
                            where dspais = 'Brasil'  
                            and cidades.idcidade = '" + sqlTexto(idcidade) + "'";
            var dt = new DataTable();

            dt = executaQuerySql(nSql , true);

            // Any returned row yields true. An unknown id, or a city linked to another country,
            // gives an empty table and false.
            if(dt.Rows.Count >= 1)
            	return true;
            else
            	return false;
		}
    }
}
