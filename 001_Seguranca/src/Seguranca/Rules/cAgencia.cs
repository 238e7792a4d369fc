/*
 * Holds agency fields and reads agencies from the agencias table. listaAgencias returns a short
 * summary of every agency. getAgencia returns the full record for one id, adding state and country
 * from the agency's city. Both return DataTables from the inherited executaQuerySql.
 */
using System;
using System.Data;

namespace Seguranca
{
    public class cAgencia : cGeradorSql
    {





        /// <summary>
        /// With a non-null transaction, trasacao and conexao are taken from it; otherwise the base
        /// constructor's setup stands.
        /// </summary>
        public cAgencia() : base("agencias", null, "") { }  public cAgencia(System.Data.SqlClient.SqlTransaction ttransacao) : base("agencias")  { if (ttransacao != null) { this.trasacao = ttransacao; this.conexao = ttransacao.Connection; } }


        /// <summary>
        /// Most of these properties share names with agencias columns selected by getAgencia.
        /// </summary>
        public int idagencia { get; set; }
        public int idempresa { get; set; }
        public string dsrazaosocial { get; set; }
        public string dsnomefantasia { get; set; }
        public int idpais { get; set; }
        public string dscnpj { get; set; }
        public string dsembratur { get; set; }
        public string dsendereco { get; set; }
        public string dsnumero { get; set; }
        public string dscomplemento { get; set; }
        public string dsbairro { get; set; }
        public int idcidade { get; set; }
        public string dsemailprincipal { get; set; }
        public string dswebsite { get; set; }
        public DateTime dtcadastro { get; set; }
        public bool flativo { get; set; }
        public int idformulariopagamento { get; set; }
        public decimal vlsaldo { get; set; }
        public bool flformpagamentocomgateway { get; set; }
        public int idhoteisnet { get; set; }
        public string erro { get; set; }
        public string dica { get; set; }
        public string mensagem { get; set; }
        public string imgagencia { get; set; }
        public int idperfildemarkup { get; set; }
        public bool flusafaturado { get; set; }
        public decimal vlsaldoagencia { get; set; }

        /// <summary>
        /// lista agencias muito util para o uso de tornar listas nao acessiveis
        /// </summary>
        /// <returns></returns>
        public DataTable listaAgencias()
        {
            // Selects both vlsaldo and vlsaldoagencia for each agency, with no filter or ordering.
            DataTable dt = new DataTable();
            string sql = @"SELECT idagencia, dsrazaosocial, dsnomefantasia,dsemailprincipal,vlsaldoagencia,vlsaldo
                            FROM agencias
                        ";
            dt = executaQuerySql(sql);
            return dt;
        }


        /// <summary>
        /// Esse metodo lista as agencias onde obtenho todos os detalhes mostro formulario de agencia de forma nao editavel
        /// </summary>
        /// <returns></returns>
        public DataTable getAgencia(int idagencia)
        {
            DataTable dt = new DataTable();
            // The LEFT JOINs keep an agency whose idcidade matches no city, returning it with null
            // idestado and idpais. idpais comes from the state row, not from the agency itself.
            string sql = @"SELECT agencias.idagencia,idhotelbeds, agencias.dsrazaosocial,agencias.vlsaldoagencia, agencias.dsnomefantasia, agencias.dscnpj, agencias.dsembratur, agencias.dsendereco, agencias.dsnumero, 
                             agencias.dscomplemento, agencias.dsbairro, agencias.idcidade, agencias.dscep, agencias.dsemailprincipal, agencias.dswebsite, agencias.flativo, agencias.imgagencia, 
                             agencias.idformulariopagamento, agencias.vlsaldo, agencias.flformpagamentocomgateway, agencias.idhoteisnet, estados.idestado, estados.idpais,agencias.idempresa,agencias.idperfildemarkup,
                             agencias.idtourico
                            FROM agencias 
                            LEFT JOIN cidades ON agencias.idcidade = cidades.idcidade 
                            LEFT JOIN estados ON cidades.idestado = estados.idestado
                            where idagencia = {0}
                        ";
            // idagencia is an int, so it is written as plain digits with no quoting or escaping.
            sql = string.Format(sql, idagencia);
            dt = executaQuerySql(sql);
            return dt;
        }
        

    }
}
