/*
 * Returns one unit with its company's registration and address data, city and state, as string
 * dictionaries.
 */
using System.Collections.Generic;

namespace Seguranca
{
    // Unidades (filiais) e a empresa de cada uma.
    public class cUnidade : cGeradorSql
    {
        public cUnidade() : base("unidades") { }

        public List<Dictionary<string, string>> ListaDadosEmpresa(int id)
        {
            // The LEFT JOINs keep the unit even without a company, city or state; those columns
            // then come back as "". An unknown id gives an empty list.
            string sql = string.Format(@"
                SELECT  u.idunidade, u.nmunidade, e.dsRazao, e.dsCnpj, u.dsIncricaoMunicipal,
                        e.dsEndereco, e.nrnumero, e.dscomplemento, e.dsBairro, e.nrcep,
                        c.dsNome cidade, es.dsestado estado
                FROM    unidades u
                        LEFT JOIN Empresas e ON e.IdEmpresa = u.idempresa
                        LEFT JOIN Cidades c ON c.IdCidade = e.idCidade
                        LEFT JOIN Estados es ON es.IdEstado = c.IdEstado
                WHERE   u.idunidade = {0}", id);
            return executaQuerySqlList(sql);
        }
    }
}
