/*
 * Reads rows from the Estados and DDD tables. Each method builds SQL text and passes it to an
 * inherited query method. Most methods return a DataTable, while selectDDD returns HTML option
 * markup.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cEstado : cGeradorSql
    {
        public int idestado { get; set; }
        public int idpais { get; set; }
        public String dsestado { get; set; }
        public String dsNome { get; set; }

        public cEstado(): base("estados", null, "") { }
        public cEstado(SqlTransaction ttransacao) : base("estados") {
            // With a null transaction, trasacao and conexao keep whatever the base constructor
            // set.
            if (ttransacao != null) {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        
        }
       
        public DataTable getEstadosPorIdPais(int idpais)
        {
            string sql = @"SELECT IdEstado, dsNome
FROM Estados
WHERE idPais = {0}
ORDER BY dsNome";
            // idpais is an int, so it is formatted straight into the clause: 55 gives idPais = 55.
            sql = string.Format(sql, idpais);
            return this.executaQuerySql(sql, false);

        }
        public DataTable carregaEstado()
        {
            string query = @"
                            SELECT  IdEstado, dsNome
                            FROM    Estados
                           ";
            return executaQuerySql(query);
        }

        public DataTable getById(object idEstado)
        {
            string query = @"SELECT * FROM Estados WHERE IdEstado = '{0}'";
            // Doubling single quotes keeps the value inside the quoted literal: O'X becomes
            // 'O''X'.
            query = string.Format(query, Convert.ToString(idEstado).Replace("'", "''"));
            return this.executaQuerySql(query);
        }

        public DataTable carregaEstadoBrasil()
        {
            // Rows whose dsestado is EX are left out, and dsestado comes back as column uf.
            string query = @"                      

    SELECT IdEstado, dsNome, dsestado uf
   FROM    Estados where dsestado != 'EX'
                           ";
            return executaQuerySql(query);
        }

        public string selectDDD()
        {
            string query = @"
               select * from DDD            ";
            var tabela = this.executaQuerySqlList(query);
            string retorno = "";
            if (tabela.Count > 0)
            {
                // Each row adds one option with value DDD and text DDD plus UF, so 11 and SP give
                // <option value='11' >11 SP</option>. An empty table yields an empty string.
                retorno = tabela.Aggregate(retorno, (current, _cidades) =>
                        current + ("<option value='" + _cidades["DDD"] + "' >" + _cidades["DDD"] + " " + _cidades["UF"] + "</option>"));
            }

            return retorno;
        }
    }
}
