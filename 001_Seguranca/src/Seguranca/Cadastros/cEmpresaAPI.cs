/*
 * Reads the active API companies from the EmpresaAPI table, through either the default connection
 * or a named one.
 */
using System.Collections.Generic;

namespace Seguranca
{
    // Empresas (clientes) que usam a API, na base da webapi.
    public class cEmpresaAPI : cGeradorSql
    {
        public string Nome { get; set; }
        public string IpExterno { get; set; }
        public string IpInterno { get; set; }

        public cEmpresaAPI() : base("EmpresaAPI") { }

        /// <summary>
        /// conexaoBancodedados is the name of a connection string in the configuration file, not a
        /// connection string itself.
        /// </summary>
        public cEmpresaAPI(string conexaoBancodedados) : base("EmpresaAPI", null, conexaoBancodedados) { }

        public List<Dictionary<string, object>> BuscarListaEmpresa()
        {
            // Values keep their database types and NULL becomes null; the cnpj column is returned
            // although no property holds it.
            return executaQuerySqlListDynamic(@"
                SELECT  Nome, cnpj, IpExterno, IpInterno
                FROM    EmpresaAPI
                WHERE   ativo = 1
                ORDER BY Nome");
        }
    }
}
