/*
 * Queries the chart of accounts in the contascontabeis table for listings, exports, grids and
 * ledger extracts, and returns each result as a DataTable. The properties carry one account's
 * columns; Atributo marks idcontacontabil as the key and the id references as foreign keys.
 * Methods build SQL text directly, passing object arguments through texto and formatting integers
 * straight into the statement.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
    public class cContaContabeis : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idcontacontabil { get; set; }
      
        [Atributo(IsFk = true)]
        public int idAgrupamentoPagamento { get; set; }
        [Atributo(IsFk = true)]
        public string idCategoria{ get; set; }
        [Atributo(IsFk = true)]
        public int idcontacontabilpai { get; set; }

        [Atributo(IsFk = true)]
        public int idmoeda { get; set; }

        [Atributo(IsFk = true)]
        public int idnivel { get; set; }

        [Atributo(IsFk = true)]
        public int idunidade { get; set; }

        public string dscodcontabil { get; set; }
        public string dstipo { get; set; }
        public int flcaixa { get; set; }
        public int flexterno { get; set; }

        public string nmcontacontabil { get; set; }
        public int nrecebenavenda { get; set; }

        public cContaContabeis()
            : base("ContasContabeis", null, "") { }

        public cContaContabeis(SqlTransaction ttransacao)
            : base("ContasContabeis")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Null becomes an empty string, and each apostrophe is doubled before the value is placed
        /// inside single quotes.
        /// </summary>
        private static string texto(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }



        public DataTable exportarContasTxt()
        {

            // Level 5 accounts are typed 'A' and all others 'T'. The code is split into groups of
            // 1, 1, 2, 2 and 5 characters joined by dots, so 12345678901 becomes 1.2.34.56.78901.
            // A shorter code still gets every dot, because SUBSTRING past the end yields an empty
            // string, so 1234 becomes 1.2.34 followed by two dots.
            String sql = @"
                            select case when idnivel = 5 then 'A' else 'T' end as tipoconta,
                            substring(contascontabeis.dscodcontabil,1,1)+'.'+
                            substring(contascontabeis.dscodcontabil,2,1)+'.'+
                            substring(contascontabeis.dscodcontabil,3,2)+'.'+
                            substring(contascontabeis.dscodcontabil,5,2)+'.'+
                            substring(contascontabeis.dscodcontabil,7,5) as dscodcontabil,nmcontacontabil,idcontacontabil, dstipo, idnivel
                            from contascontabeis where dscodcontabil is not null
                            order by dscodcontabil
                          ";

            sql = String.Format(sql);

            return executaQuerySql(sql, true);
        }



        public DataTable listaContasContabeisPorNivel(int nivel)
        {
            // The integer level goes straight into the statement, and rows come back ordered by
            // id, not by code.
            String sql = @"
                           SELECT idcontacontabil, dscodcontabil, nmcontacontabil
                           FROM contascontabeis
                           WHERE (idnivel = {0})
                           ORDER BY idcontacontabil
                          ";

            sql = String.Format(sql, nivel);

            return executaQuerySql(sql, true);
        }

        public DataTable selecionarcontasdogrupo(object dsgrupocontabil, Object idunidade)
        {
            // The prefix length is the length of the group code itself, so the SUBSTRING test is a
            // prefix match: a group of 101 matches every code that starts with 101.
            int qteCaracter = 0;
            // A null group throws NullReferenceException here, before any query is built.
            qteCaracter = dsgrupocontabil.ToString().Length;

            // pessoas is joined on category alone, not on the account, so each account appears
            // once per person whose idcategoria contains USU. NomePessoa shows that person's
            // dsrazao only for external accounts (flexterno 1). The WHERE on p.idunidade drops
            // accounts that have no such person in the unit.
            string query = @"
                
                SELECT idcontacontabil, nmcontacontabil,
case flexterno when 1 THEN
 p.dsrazao 
else
 cast('' as varchar(50))
end
as NomePessoa                        
FROM contascontabeis c
left outer join pessoas p on p.idcategoria like '%USU%'
where (substring(dscodcontabil,1,{0}) = '{1}') and
p.idunidade  = '{2}'
and c.idunidade = '{2}' order by p.dsrazao ";
            query = string.Format(query, qteCaracter, texto(dsgrupocontabil), texto(idunidade));

            return executaQuerySql(query, true);
        }

        public DataTable selecionaContas(object idbancocontabil)
        {
            String sql = @"
                            SELECT dscodcontabil, nmcontacontabil
                            FROM contascontabeis
                            WHERE idcontacontabil = '{0}'
                          ";
            sql = String.Format(sql, texto(idbancocontabil));

            return executaQuerySql(sql, true);
        }

        public DataTable getListaContas()
        {
            // Returns only level 5 accounts flagged nrecebenavenda = 1. The outer join keeps
            // accounts with no currency, and their IdMoeda and dsSimbolo come back null.
            String sql = @"SELECT
	cc.nmcontacontabil,
	cc.idcontacontabil,
	cc.flexterno,
	cc.dscodcontabil,
	m.IdMoeda,
	m.dsSimbolo
FROM
	contascontabeis AS cc LEFT OUTER JOIN
	Moedas AS m ON m.IdMoeda = cc.idmoeda
WHERE
	(cc.idnivel = 5) AND (cc.nrecebenavenda = 1)
ORDER BY cc.nmcontacontabil";

            return executaQuerySql(sql, false);
        }

        public DataTable getBotoesExtratos()
        {
            String sql = @"Select idcontacontabil, idmoeda, nmcontacontabil From contascontabeis where dstipo = 'A' order by nmcontacontabil";

            return executaQuerySql(sql, true);
        }

        public DataTable getExtratos(object datai, object dataf, object idreduzido, object idmoeda)
        {
            // Only the dates, the reduced account and the currency vary; every other
            // SP_RAZAOCONTABIL argument, including the CONTAI and CONTAF bounds, is fixed in the
            // text.
            String sql = @"EXEC	[dbo].[SP_RAZAOCONTABIL]
                            @DATAI = N'{0}',
		                    @DATAF = N'{1}',
		                    @NREDUZIDO = '{2}',
		                    @IDEMPRESA = 0,
		                    @IDCENTROCUSTO = 0,
		                    @NEXTERNO = 0,
		                    @IDPACOTE = 0,
		                    @CONTAI = '10000000000',
		                    @CONTAF ='99999999999',
		                    @QUALLANCAMENTO = 0,
		                    @QUALDATA = 0,
		                    @QUALMOEDA = '{3}'";

            sql = String.Format(sql, texto(datai), texto(dataf), texto(idreduzido), texto(idmoeda));

            return executaQuerySql(sql, true);
        }
         public DataTable listaContasContabeis()
        {
            string sql = @"SELECT * FROM contascontabeis";

            return executaQuerySql(sql, true);
        }

        public DataTable getContaById(int id)
        {
            // The outer join to GrupoResultado keeps accounts with no result group, which return a
            // null dsGrupoResultado.
            string sql = @"SELECT idcontacontabil, nmcontacontabil, cc.dstipo, idunidade, flcaixa, flexterno, idmoeda, cc.idGrupoResultado, 
                                        gr.dsNome dsGrupoResultado FROM contasContabeis cc
                                        LEFT OUTER JOIN GrupoResultado gr on gr.IdGrupoResultado = cc.idGrupoResultado
                                        WHERE idcontacontabil = {0}";

            sql = String.Format(sql, id);
            return executaQuerySql(sql, true);
        }

        public DataTable getContasContabeisGrid(string idioma)
        {
            string sql = "";
            // An idioma of "es" selects Spanish labels for dstipo, and any other value, null
            // included, gets the Portuguese ones. Unknown dstipo codes map to an empty string in
            // both.
            if (idioma == "es") {
                sql = @" select case when cc.dstipo ='A' then 'Conta Efetivo'
 when cc.dstipo ='R' then 'Gastos/Ingresos'
 when cc.dstipo ='O' then 'otros'
 when cc.dstipo ='X' then 'Privados'
 else  '' end dstipo, ";
            }
            else {
                sql = @" select case when cc.dstipo ='A' then 'Conta Efetivo'
 when cc.dstipo ='R' then 'Despesa/Receitas'
 when cc.dstipo ='O' then 'outros'
 when cc.dstipo ='X' then 'Particulares'
 else  '' end dstipo, ";
                            };
            
            // The label fragment ends in a comma, so this column list continues the same SELECT.
            // The moedas join supplies the currency name as nomemoeda.
            sql += @"idcontacontabil, idcontacontabilpai, dscodcontabil,nmcontacontabil, 
idunidade, idnivel, flcaixa, flexterno, cc.idmoeda, mo.dsnome as nomemoeda, nrecebenavenda, nconsiderafluxo, idAgrupamentoPagamento, idCategoria,

nPedirCpf, nGerarFatura, cc.idGrupoResultado, gr.dsNome nmGrupoResultado from contascontabeis cc
left outer join GrupoResultado gr on gr.IdGrupoResultado = cc.idGrupoResultado 
left outer join moedas mo on mo.idmoeda = cc.idmoeda ";

            return executaQuerySql(sql, true);
        }
    }
}
