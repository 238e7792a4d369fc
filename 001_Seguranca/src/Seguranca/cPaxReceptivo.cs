/*
 * Maps the paxreceptivo table, whose rows are the passengers of a sale (idVenda), and runs SQL
 * over it that is built with string.Format and executed through the inherited cGeradorSql helpers.
 * Results come back as DataTables or as lists of dictionaries. Several queries read VENDAPAX to
 * add per-item data for a passenger, keyed by idSeqItens. Text parameters pass through Escapar
 * before they go inside quoted literals, and a comma list of ids passes through ListaIds.
 * DeletarPaxCadastrados is the only method that changes data.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System;
using System.Collections.Generic;

namespace Seguranca
{
    public class cPaxReceptivo : cGeradorSql
    {

        [Atributo(IsPk = true)]
        public int idPaxReceptivo { get; set; }

        [Atributo(IsFk = true)]
        public int idVenda { get; set; }

        public string dsDocumento { get; set; }

        public string dsNecessidadeEspecial { get; set; }

        public string dsTelefone { get; set; }

        public DateTime dtNascimento { get; set; }

        public string flNecessidadeEspecial { get; set; }

        public string flPrincipal { get; set; }

        public string nmPax { get; set; }

        public string tpPax { get; set; }

        public string email { get; set; }

        public string Nacionalidade { get; set; }

        public cPaxReceptivo() : base("paxreceptivo")
        {
        }
        public cPaxReceptivo(SqlTransaction ttransacao) : base("paxreceptivo")
        {
            // A null transaction is ignored, so the inherited fields keep whatever the base
            // constructor set.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Doubles every single quote so a value can sit inside a '...' SQL literal; for example
        /// ab'c becomes ab''c. A null stays null, and string.Format or concatenation then inserts
        /// nothing for it.
        /// </summary>
        private static string Escapar(string valor)
        {
            return valor?.Replace("'", "''");
        }

        /// <summary>
        /// Rebuilds a comma-separated id list that holds only integers. Each part is trimmed of
        /// spaces and single quotes, empty parts are dropped, and int.Parse normalizes the rest, so
        /// " '12', 7 ,," becomes "12,7". A non-numeric or out-of-range part makes int.Parse throw,
        /// and a null argument throws at Split.
        /// </summary>
        private static string ListaIds(string valor)
        {
            var ids = new List<string>();
            foreach (var parte in valor.Split(','))
            {
                var t = parte.Trim().Trim('\'').Trim();
                if (t.Length > 0)
                    ids.Add(int.Parse(t).ToString());
            }
            return string.Join(",", ids);
        }

        /// <summary>
        /// Lists every passenger of a sale. ISNULL turns missing flags into 'Não', and rows are
        /// ordered by flPrincipal descending, then by name.
        /// </summary>
        public DataTable consultaPaxVenda(int idVenda)
        {
            string sql = "SELECT        idPaxReceptivo, idVenda, nmPax, dsDocumento, dtNascimento, dsTelefone, tpPax, ISNULL(flPrincipal, 'Não') flPrincipal, ISNULL(flNecessidadeEspecial, 'Não') flNecessidadeEspecial, dsNecessidadeEspecial\r\n" + 
                         "FROM            paxReceptivo\r\n" + 
                         "WHERE        (idVenda = {0})\r\n" + 
                         "ORDER BY flPrincipal DESC, nmPax";
            sql = string.Format(sql, idVenda);
            return this.executaQuerySql(sql);
        }

        public List<Dictionary<string,object>> CarregarPaxBaseDaVenda(int venda, bool fechaConexao = false)
        {
            // Turns the five head-count columns of the sale's VendaMes row (nadt, nchd, ncolo,
            // nMidade, RED) into rows of Quantidade and TipoPax, ordered ADT, CHD, COLO, MI, RED.
            // The same id fills all five placeholders because each SELECT has its own. UNION drops
            // duplicate rows, and a sale with no VendaMes row yields an empty list. Example: nadt
            // 2 and nchd 1 give the rows (2, ADT) and (1, CHD) among the five.
            var sql = string.Format(@"

                SELECT	nadt Quantidade, 'ADT' TipoPax
                FROM	VendaMes
                WHERE	idVenda = {0}

                UNION

                SELECT	nchd Quantidade, 'CHD' TipoPax
                FROM	VendaMes
                WHERE	idVenda = {1}

                UNION

                SELECT	ncolo Quantidade, 'COLO' TipoPax
                FROM	VendaMes
                WHERE	idVenda = {2}

                UNION

                SELECT	nMidade Quantidade, 'MI' TipoPax
                FROM	VendaMes
                WHERE	idVenda = {3}
         
                UNION

                SELECT	RED Quantidade, 'RED' TipoPax
                FROM	VendaMes
                WHERE	idVenda = {4}
                ORDER BY TipoPax"
            , venda, venda, venda, venda, venda);

            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        public List<Dictionary<string, object>> ConsultaContasPorPax(string nomePax)
        {
            // Finds open refund accounts (dsoperacao REEMBOLSORECEPTIVO, naberFech 0) whose
            // dsnfautorizacao contains the name. vltitulo is the title value minus the sum of its
            // pagamentos, with ISNULL counting no payments as 0, so 100 with payments of 30 and 20
            // gives 50; vltitulo2 repeats that figure. Style 103 formats dtemissao as dd/mm/yyyy,
            // and IdTemporario numbers the rows by idvenda descending. A null name becomes LIKE
            // '%%'.
            string sql =  @"
                            SELECT
                                (row_number() over (order by c.idvenda DESC)) as IdTemporario,
	                            c.idvenda,
	                            c.idconta,
	                            c.vltitulo-isnull(
								(select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0)
								as vltitulo,
	                            c.vltitulo-isnull(
				                (select sum(pagamentos.nvalor) from pagamentos where pagamentos.idconta = c.idconta),0)
				                as vltitulo2,
	                            convert(varchar(10), c.dtemissao, 103) as dtemissao,
	                            dsnfautorizacao as nomePax
                            FROM
	                            contas c
                            WHERE
	                            c.dsoperacao = 'REEMBOLSORECEPTIVO'
                                AND c.naberFech = 0
	                            AND c.dsnfautorizacao like '%" + Escapar(nomePax) + "%'";

            return executaQuerySqlListDynamic(sql);
        }

        /// <summary>
        /// Same columns and ordering as consultaPaxVenda, narrowed to one tpPax value.
        /// </summary>
        public List<Dictionary<string, object>> ConsultaPaxVendaPorTipo(int idVenda, string tipoPax)
        {
            var sql = string.Format(@"
                    SELECT	idPaxReceptivo, 
				            idVenda, 
				            nmPax, 
				            dsDocumento, 
				            dtNascimento, 
				            dsTelefone, 
				            tpPax, 
				            ISNULL(flPrincipal, 'Não') 
				            flPrincipal, 
				            ISNULL(flNecessidadeEspecial, 'Não') 
				            flNecessidadeEspecial, 
				            dsNecessidadeEspecial
                    FROM    paxReceptivo
                    WHERE  	idVenda = {0} AND
                            tpPax   = '{1}'
                    ORDER BY flPrincipal DESC, nmPax
                ", idVenda, Escapar(tipoPax));
            return executaQuerySqlListDynamic(sql);
        }

        public DataTable CarregarItemPax(int idVenda, int idSeqItens)
        {
            // Lists every passenger of the sale, whether linked to the item or not, with per-item
            // values read from VENDAPAX by correlated TOP(1) subqueries keyed by idSeqItens and
            // passenger. TipoPax takes dstipopax when it is neither null nor empty, and otherwise
            // the passenger's own tpPax. Without a link, idItem and idSeqItens fall back to -1.
            // vinculado is 'SIM' only when the VENDAPAX row also matches the sale, and rows are
            // sorted by it first. Placeholders {0} to {6} all receive idSeqItens, and {7} receives
            // idVenda.
            var sql = string.Format(@"
                    SELECT  pr.idPaxReceptivo, 
		                    pr.idVenda, 
		                    pr.nmPax, 
		                    pr.dsDocumento, 
		                    pr.dtNascimento, 
		                    pr.tpPax, 
		                    ISNULL(pr.flPrincipal, 'Não') AS flPrincipal, 
		                    ISNULL(pr.flNecessidadeEspecial, 'Não') AS flNecessidadeEspecial, 
		                    pr.dsNecessidadeEspecial,
							CASE WHEN ISNULL((SELECT top(1)	vp.dstipopax	        FROM VENDAPAX vp WHERE vp.IDSEQITENS = {0}  and vp.idPaxReceptivo  = pr.idPaxReceptivo), '')  != ''
									THEN	(SELECT	 top(1)	vp.dstipopax	        FROM VENDAPAX vp WHERE vp.IDSEQITENS = {0}  and vp.idPaxReceptivo  = pr.idPaxReceptivo) 
									ELSE 	pr.tpPax
							END TipoPax,		
                            (SELECT top(1)  vp.EntradaEvento	    FROM VENDAPAX vp WHERE vp.IDSEQITENS = {0}  and vp.idPaxReceptivo  = pr.idPaxReceptivo) EntradaEvento,	                  
		                    (SELECT top(1)  vp.tipoPaxAnterior      FROM VENDAPAX vp WHERE vp.IDSEQITENS = {1}  and vp.idPaxReceptivo  = pr.idPaxReceptivo) tipoPaxAnterior,
                            (SELECT top(1)  vp.idVendaPax 		    FROM VENDAPAX vp WHERE vp.IDSEQITENS = {2}  and vp.idPaxReceptivo  = pr.idPaxReceptivo) idVendaPax,                          
                            (SELECT top(1)  vp.tipoMeiaEntrada      FROM VENDAPAX vp WHERE vp.IDSEQITENS = {3}  and vp.idPaxReceptivo  = pr.idPaxReceptivo) tipoMeiaEntrada,
		                    ISNULL((SELECT top(1)   vp.idItem       FROM VENDAPAX vp WHERE vp.IDSEQITENS = {4}  and vp.idPaxReceptivo  = pr.idPaxReceptivo), -1) idItem,
		                    ISNULL((SELECT top(1)   vp.idSeqItens   FROM VENDAPAX vp WHERE vp.IDSEQITENS = {5}  and vp.idPaxReceptivo  = pr.idPaxReceptivo), -1) idSeqItens,
							CASE
								WHEN ISNULL((SELECT top(1) vp.idSeqItens    FROM VENDAPAX vp WHERE vp.IDSEQITENS = {6}  and vp.idPaxReceptivo  = pr.idPaxReceptivo and vp.idvenda = pr.idvenda), -1) > - 1 
									THEN 'SIM' ELSE 'NÃO'
							end as vinculado
                    FROM    paxReceptivo AS pr
                    WHERE   pr.idVenda = {7}
                    ORDER BY vinculado desc, flPrincipal DESC, nmPax", idSeqItens, idSeqItens, idSeqItens, idSeqItens, idSeqItens, idSeqItens, idSeqItens, idVenda);
            return executaQuerySql(sql);
        }

        public DataTable CarregarItemPaxII(int idVenda, int idSeqItens)
        {
            // Unlike CarregarItemPax, the inner join returns only passengers that have a VendaPax
            // row for this sale and item, one row per such VendaPax row. TipoPax falls back to
            // tpPax only when dstipopax is null, so an empty string is kept. dsBilheteLocInicial
            // is exposed as dsBilhete.
            var sql = string.Format(@"
                SELECT	pr.idVenda, pr.idPaxReceptivo,
				        pr.nmPax,
                        pr.dsDocumento Documento,
				        pr.dtNascimento Nascimento,
				        pr.dsTelefone Telefone,
				        pr.Nacionalidade,
				        pr.tpPax,
				        CASE 
							WHEN vp.dstipopax is null THEN pr.tpPax
							ELSE vp.dstipopax 
						END TipoPax,
				        vp.EntradaEvento,				
				        vp.tipoMeiaEntrada,
				        ISNULL(pr.flPrincipal, 'Não') AS flPrincipal,
				        ISNULL(pr.flNecessidadeEspecial, 'Não') AS flNecessidadeEspecial,								
				        vp.idVendaPax,
				        vp.idItem,
				        vp.idSeqItens, vp.dsBilheteLocInicial dsBilhete
                FROM	VendaPax				vp
                		JOIN	paxReceptivo	pr	ON	pr.idPaxReceptivo = vp.idPaxReceptivo
                WHERE	vp.idVenda		= {0}		AND	
                		vp.IDSEQITENS	= {1}
                ORDER BY flPrincipal DESC, nmPax", idVenda, idSeqItens);
            return executaQuerySql(sql);
        }

        public DataTable getDadosPaxReceptivo(int idPaxReceptivo)
        {
            // Same columns as consultaPaxVenda for a single passenger id; an unknown id gives an
            // empty table.
            string sql = "SELECT        idPaxReceptivo, idVenda, nmPax, dsDocumento, dtNascimento, dsTelefone, tpPax, ISNULL(flPrincipal, 'Não') flPrincipal, ISNULL(flNecessidadeEspecial, 'Não') flNecessidadeEspecial, dsNecessidadeEspecial\r\n" + 
                         "FROM            paxReceptivo\r\n" + 
                         "WHERE        (idPaxReceptivo = {0})";
            sql = string.Format(sql, idPaxReceptivo);
            return this.executaQuerySql(sql);
        }

        public int QuantidadePaxCadastrados(int idvenda, string tipopax)
        {
            // COUNT without GROUP BY always yields one row, so a type with no passengers returns
            // 0.
            var sql = string.Format(@"
                    SELECT  COUNT(idpaxreceptivo)  qty
                    FROM	paxReceptivo
                    WHERE	idvenda = {0}
				            AND	tppax = '{1}'", idvenda, Escapar(tipopax));
            return Convert.ToInt32(this.executaEscalar(sql));
        }

        /// <summary>
        /// Removes the qtyPax newest non-principal passengers of one type from a sale, where newest
        /// means highest idPaxReceptivo. Their VendaPax links go first. Both statements re-run the
        /// same TOP subquery over paxReceptivo, so it selects the same ids only while those
        /// passenger rows still exist. Deleting the passengers first would make the second subquery
        /// pick the next-newest ones and leave the original links. Rows with a null flPrincipal
        /// never equal 'NÃO' and are never chosen. Example: non-principal ids 10, 11 and 12 with
        /// qtyPax 2 remove 12 and 11.
        /// </summary>
        public void DeletarPaxCadastrados(int idvenda, string tipopax, int qtyPax)
        {
            var sql = string.Format(@"
                DELETE	FROM vendapax
                WHERE   idPaxReceptivo	in (SELECT  top({0}) idPaxReceptivo 
											FROM	paxReceptivo 
											where	idVenda 		= {1}
												AND tpPax 		= '{2}'
												AND	flPrincipal = 'NÃO'
										    ORDER BY idPaxReceptivo desc
										   )", qtyPax, idvenda, Escapar(tipopax));
            this.executaNaoQuery(sql);

            var sql2 = string.Format(@"
                DELETE	FROM paxReceptivo
                WHERE   idPaxReceptivo	in (SELECT  top({0}) idPaxReceptivo 
											FROM	paxReceptivo 
											where	idVenda 		= {1}
												AND tpPax 		= '{2}'
												AND	flPrincipal = 'NÃO'
										    ORDER BY idPaxReceptivo desc
										   )", qtyPax, idvenda, Escapar(tipopax));
            this.executaNaoQuery(sql2);
        }

        public List<Dictionary<string, string>> CarregarPaxModal(int idVenda, int idSeqItens)
        {
            var sql = "";
            // With idSeqItens 0, every passenger of the sale is returned with fixed values:
            // EntradaEvento and tipoPaxAnterior 'INTEIRA', idVendaPax 0, idSeqItens '-1' and
            // vinculado 'SIM'. Otherwise VENDAPAX is read per passenger as in CarregarItemPax.
            // Apart from TipoPax, those subqueries have no TOP(1), so more than one VENDAPAX row
            // for a passenger and item makes SQL Server raise an error. Both branches add alterado
            // 0.
            if (idSeqItens == 0)
            {
                sql = string.Format(@"
					SELECT  pr.idPaxReceptivo, 
		                    pr.idVenda, 
		                    pr.nmPax,
                            pr.dsDocumento Documento,
				            pr.dtNascimento Nascimento,
				            pr.dsTelefone Telefone,
				            pr.Nacionalidade,		                    
		                    pr.tpPax, 
		                    ISNULL(pr.flPrincipal, 'Não') AS flPrincipal, 
		                    ISNULL(pr.flNecessidadeEspecial, 'Não') AS flNecessidadeEspecial, 
		                    pr.dsNecessidadeEspecial,				
		                    'INTEIRA' EntradaEvento,		                  
		                    'INTEIRA'  tipoPaxAnterior,
                            0 idVendaPax,                          
                            '' tipoMeiaEntrada,								
							'-1' idSeqItens,
							'SIM' vinculado,
							0 alterado
		                    	
                    FROM    paxReceptivo AS pr
                    WHERE   pr.idVenda = {0}
                    ORDER BY flPrincipal DESC, nmPax

            ", idVenda);
            }
            else
            {
                sql = string.Format(
					@"
					 SELECT pr.idPaxReceptivo, 
                            pr.idVenda, 
                            pr.nmPax, 
                            pr.dtNascimento, 
                            pr.tpPax, 
                            ISNULL(pr.flPrincipal, 'Não') AS flPrincipal, 
                            ISNULL(pr.flNecessidadeEspecial, 'Não') AS flNecessidadeEspecial, 
                            pr.dsNecessidadeEspecial,
				            CASE WHEN ISNULL((SELECT top(1)	vp.dstipopax	        FROM VENDAPAX vp WHERE vp.IDSEQITENS = {0}  and vp.idPaxReceptivo  = pr.idPaxReceptivo), '')  != ''
									THEN	(SELECT	 top(1)	vp.dstipopax	        FROM VENDAPAX vp WHERE vp.IDSEQITENS = {0}  and vp.idPaxReceptivo  = pr.idPaxReceptivo) 
									ELSE 	pr.tpPax
							END TipoPax,
                            (SELECT vp.EntradaEvento	    FROM VENDAPAX vp WHERE vp.IDSEQITENS = {0}  and vp.idPaxReceptivo  = pr.idPaxReceptivo) EntradaEvento,	                  
                            (SELECT vp.tipoPaxAnterior		FROM VENDAPAX vp WHERE vp.IDSEQITENS = {1}  and vp.idPaxReceptivo  = pr.idPaxReceptivo) tipoPaxAnterior,
                            (SELECT vp.idVendaPax 		    FROM VENDAPAX vp WHERE vp.IDSEQITENS = {2}  and vp.idPaxReceptivo  = pr.idPaxReceptivo) idVendaPax,                          
                            (SELECT vp.tipoMeiaEntrada      FROM VENDAPAX vp WHERE vp.IDSEQITENS = {3}  and vp.idPaxReceptivo  = pr.idPaxReceptivo) tipoMeiaEntrada,
                            ISNULL((SELECT vp.idSeqItens    FROM VENDAPAX vp WHERE vp.IDSEQITENS = {4}  and vp.idPaxReceptivo  = pr.idPaxReceptivo), -1) idSeqItens,
							CASE
								WHEN ISNULL((SELECT vp.idSeqItens    FROM VENDAPAX vp WHERE vp.IDSEQITENS = {5}  and vp.idPaxReceptivo  = pr.idPaxReceptivo), -1) > - 1 
									THEN 'SIM' ELSE 'NÃO'
							end as vinculado,
							0 alterado

					FROM    paxReceptivo AS pr
					WHERE   pr.idVenda	= {6}
					ORDER BY flPrincipal DESC, nmPax
				", idSeqItens, idSeqItens, idSeqItens, idSeqItens, idSeqItens, idSeqItens, idVenda);
            }
            return executaQuerySqlList(sql, true);
        }

        public List<Dictionary<string, object>> BuscarQuantidadePorTipoPax(int venda, int item, string tipoPax, bool fechaConexao = true)
        {
            // Counts the passengers of one type in the sale as qtdPaxReceptivo, with qtdVendaPax
            // fixed at 0, giving a one-row list.
            var sql = string.Format(@"
				            SELECT	COUNT(tpPax) qtdPaxReceptivo, 0 qtdVendaPax
				            FROM    paxReceptivo 
				            WHERE   idVenda = {0}       AND	
						            tppax   = '{1}'
            ", venda, Escapar(tipoPax));
            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        public List<Dictionary<string, object>> BuscarQuantidadePorTipoPax(int venda, bool fechaConexao = true)
        {
            // Returns one row with a count column per type. RED is counted by nmPax equal to 'PAX
            // RED' rather than by tpPax, which matches how ListaIDSPorTipoPax finds RED
            // passengers. All six placeholders receive the same sale id.
            var sql = string.Format(@"
                    SELECT  
                            (SELECT	COUNT(tpPax) from paxReceptivo where idVenda = {0}	AND	tppax = 'ADT') ADT,
				            (SELECT	COUNT(tpPax) from paxReceptivo where idVenda = {1}	AND	tppax = 'CHD') CHD,
				            (SELECT	COUNT(tpPax) from paxReceptivo where idVenda = {2}	AND	tppax = 'MI') MI,
				            (SELECT	COUNT(tpPax) from paxReceptivo where idVenda = {3}	AND	nmPax = 'PAX RED') RED,
				            (SELECT	COUNT(tpPax) from paxReceptivo where idVenda = {4}	AND	tppax = 'COLO') COLO,
				            (SELECT	COUNT(tpPax) from paxReceptivo where idVenda = {5}	AND	tppax = 'FREE') FREE

            ", venda, venda, venda, venda, venda, venda);
            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        public int BuscarQuantidadePax(int venda, string tipoPax, bool fechaConexao = true)
        {
            var sql = string.Format(@"
            
                    SELECT	COUNT(idPaxReceptivo) quantidade  
                    FROM    paxReceptivo
                    WHERE	idVenda = {0} AND
				            tpPax 	= '{1}'
                ", venda, Escapar(tipoPax));
            // Unlike Convert.ToInt32 in QuantidadePaxCadastrados, this direct cast succeeds only
            // when executaEscalar returns a boxed int; any other type throws InvalidCastException.
            return (int)executaEscalar(sql, fechaConexao);
        }

        public List<Dictionary<string,object>> ListaIDSPorTipoPax(int idVenda, string tpPax)
        {
           var sql ="";
            // RED passengers are found by a name containing 'PAX RED', and every other type by an
            // exact tpPax match.
            if (tpPax == "RED")
            {
                sql = string.Format("SELECT idPaxReceptivo FROM paxReceptivo WHERE idVenda = {0} and nmPax like '%PAX RED%'", idVenda);
            } else
            {
                sql = string.Format("SELECT idPaxReceptivo FROM paxReceptivo WHERE idVenda = {0} and tpPax = '{1}'", idVenda, Escapar(tpPax));
            }
            return executaQuerySqlListDynamic(sql, false);
        }

        public List<Dictionary<string, object>> consultaPaxPrincipalPeriodo(string perInicial, string perFinal)
        {
            string sql = "";
            // Selects principal passengers of sales that have an item whose DATAAPRESENTACAO lies
            // between the two string bounds, inclusive. NomeTitular joins the sale id, the name
            // and the arrival date as dd/mm/yyyy, separated by three spaces. DataServico comes
            // from a TOP(1) over vendaitens with no ORDER BY, so which item supplies it is not
            // fixed. The outer GROUP BY collapses the rows that the vendaitens join multiplies.
            sql = "\r\nselect idvenda, NomeTitular, Telefone, DataServico from (\r\nselect\r\nv.idVenda, CONCAT(v.idvenda, '   ',p.nmpax,'   ',\r\nconvert(varchar(10), v.dDataChegada ,103)) NomeTitular, \r\ndstelefone Telefone,\r\n(select top(1) DATAAPRESENTACAO from vendaitens where idvenda = v.idvenda) DataServico\r\nfrom paxReceptivo p\r\nleft outer join vendames v on v.idVenda = p.idVenda\r\nleft outer join vendaitens vi on vi.idvenda= v.idvenda\r\nwhere flprincipal = 'SIM' and \r\nvi.DATAAPRESENTACAO  between '" + Escapar(perInicial) + "' and '" + Escapar(perFinal) + "'\r\n) as t\r\ngroup by idvenda, NomeTitular, Telefone, DataServico\r\norder by DataServico ";
            return executaQuerySqlListDynamic(sql, false);
        }

        /// <summary>
        /// Holds a period as two strings, the same form consultaPaxPrincipalPeriodo takes.
        /// </summary>
        public class ParametrosManuaisAPI
        {
            public string periodoInicial { get; set; }
            public string periodoFinal { get; set; }
        }

        public List<Dictionary<string, object>> consultarPaxPrincipalPorDia(string dataApresentacao)
        {
            // Like consultaPaxPrincipalPeriodo, but for one date matched by equality. It returns
            // the plain name, the sale's e-mail and the language name from Idiomas, and GROUP BY
            // again removes the duplicates that come from several items on that date.
            string sql = "            \r\nselect idvenda, NomeTitular, Telefone, Email, DataServico, Idioma \r\nfrom (\r\nselect\r\nv.idVenda,\r\np.nmpax NomeTitular, \r\ndstelefone Telefone, \r\nv.dsemail Email,\r\nDATAAPRESENTACAO DataServico,\r\nidi.dsNome Idioma\r\nfrom paxReceptivo p\r\nleft outer join vendames v on v.idVenda = p.idVenda\r\nleft outer join vendaitens vi on vi.idvenda= v.idvenda\r\nLEFT outer JOIN Idiomas idi on idi.idIdioma = v.idIdioma \r\nwhere flprincipal = 'SIM' and \r\nvi.DATAAPRESENTACAO  = '" + Escapar(dataApresentacao) + "'\r\n) as t\r\ngroup by idvenda, NomeTitular, Telefone, DataServico, Email, Idioma\r\norder by DataServico ";
            return executaQuerySqlListDynamic(sql, false);
        }

        public List<Dictionary<string, object>> BuscarPaxReceptivoPorQuantidadeETipo(int venda, string tipoPax, int quantidade, bool fechaConexao = false)
        {
            // TOP limits the result to quantidade rows, principal first and then lowest id. A
            // quantidade of 0 returns no rows, and a negative one makes SQL Server reject the
            // query. The GROUP BY includes the key, so it never merges rows.
            var sql = string.Format(@"
                SELECT	top({0}) idPaxReceptivo, idvenda, nmPax, tpPax, flPrincipal
                FROM		paxReceptivo
                WHERE		idVenda = {1} AND	
				            tpPax	= '{2}'				
                GROUP BY	idPaxReceptivo, idvenda, nmPax, tpPax, flPrincipal
                ORDER BY	flprincipal DESC, idPaxReceptivo asc				
            ", quantidade, venda, Escapar(tipoPax));
            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        public DataTable consultaPaxPrincipalVendaPortal(int idVenda, string nomePaxPrincipal)
        {
            // The name goes to LIKE without added wildcards, so it matches whole names, although %
            // or _ in the input still act as wildcards. TOP(1) keeps the first match by
            // flPrincipal descending.
            string sql = "\r\nSELECT   TOP(1)     idPaxReceptivo, idVenda, nmPax, dsDocumento, dtNascimento, dsTelefone, tpPax, ISNULL(flPrincipal, 'Não') flPrincipal, ISNULL(flNecessidadeEspecial, 'Não') flNecessidadeEspecial, dsNecessidadeEspecial\r\nFROM            paxReceptivo\r\nWHERE        (idVenda = {0}) and (nmPax like '{1}')\r\nORDER BY flPrincipal DESC, nmPax";
            sql = string.Format(sql, idVenda, Escapar(nomePaxPrincipal));
            return this.executaQuerySql(sql);
        }

        public List<Dictionary<string,object>> buscaIdPaxReceptivoPaxPrincipalPortal(int venda, string nome)
        {
            // Equality counterpart of consultaPaxPrincipalVendaPortal that returns a list instead
            // of a DataTable.
            var sql = string.Format(@"      
select top(1)   idPaxReceptivo, idVenda, nmPax, dsDocumento, dtNascimento, dsTelefone, tpPax,
ISNULL(flPrincipal, 'Não') flPrincipal, 
ISNULL(flNecessidadeEspecial, 'Não') flNecessidadeEspecial, dsNecessidadeEspecial
FROM            paxReceptivo
WHERE        (idVenda = {0}) and (nmPax = '{1}')
ORDER BY flPrincipal DESC, nmPax

            ", venda, Escapar(nome));
            return this.executaQuerySqlListDynamic(sql);
        }

        public List<Dictionary<string, object>> MostrarListaPax(int Venda, string paxReceptivo)
        {
            // Lists the sale's passengers except those whose ids appear in paxReceptivo. ListaIds
            // normalizes that comma list so only integers reach NOT IN, and results are ordered by
            // id with display aliases.
            var sql = string.Format(@"
                    SELECT	idPaxReceptivo,
				            nmPax Pax,
				            dsDocumento Documento,
				            dtNascimento Nascimento,
				            tpPax Tipo,
				            flPrincipal Principal,
				            dsTelefone Telefone,
				            Nacionalidade
                    FROM	paxReceptivo
                    WHERE	idvenda = {0} AND
                            idPaxReceptivo NOT IN ({1})
                    ORDER BY idPaxReceptivo
                ", Venda, ListaIds(paxReceptivo));
            return executaQuerySqlListDynamic(sql, true);
        }
    }
}
