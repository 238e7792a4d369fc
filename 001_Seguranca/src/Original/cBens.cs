/*
 * Queries the bens table and its related tables. cBem lists and loads items with their category,
 * unit, product, sector, responsible user and supplier, and finds an item by plate number that is
 * not currently lent. cBemCategoria lists and loads categories, cBens feeds autocomplete
 * suggestions, and cBensImagens reads an item's highest image counter. Every class binds to its
 * table through the cGeradorSql base and has the same constructor pair, where the transactional
 * one reuses the given transaction and its connection. Each argument goes inside a quoted SQL
 * literal after its single quotes are doubled.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cBem : cGeradorSql
    {
        public cBem() :
            base("bens", null, "")
        {

        }

        public cBem(SqlTransaction ttransacao) :
            base("bens")
        {
            // Every constructor of this shape in the file behaves the same way: a null transaction
            // leaves the base setup untouched.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable listaBens()
        {
            // The INNER JOIN on benscategoria drops items without a matching category. The LEFT
            // JOINs keep items that lack a unit, product, sector or responsible user, with NULL in
            // those columns. flconvalescenca shows SIM for 1 and NÃO for any other value.
            string Sql = @"
                            SELECT  benscategoria.dscategoriabem, bens.idplaqueta, bens.idbem, unidades.nmunidade,
				                    produtos.nmproduto, bens.dsdescricaoproduto, setor.dssetor, usuarios.nmusuario AS dsresponsavel,
                                    CASE flconvalescenca WHEN 1 THEN 'SIM' ELSE 'NÃO' END AS flconvalescenca, bens.vlpreco
                            FROM    bens INNER JOIN
					                benscategoria ON bens.idcategoriabem = benscategoria.idcategoriabem LEFT JOIN
					                unidades ON bens.idunidade = unidades.idunidade  LEFT JOIN
					                produtos ON bens.idproduto = produtos.idproduto   LEFT JOIN
					                setor ON bens.idsetor = setor.idsetor  LEFT JOIN
					                usuarios on bens.idusuarioresponsavel = usuarios.idusuario
                        ";
            return this.executaQuerySql(Sql, true);
        }

        public DataTable getBens(string idbem)
        {
            // Produtos is an inner join here, so an item whose idproduto has no product row comes
            // back as an empty table even though the item exists.
            String Sql = @"
                            SELECT  bens.idcategoriabem, bens.idplaqueta, bens.idbem,
					                bens.dtaquisicao, bens.dsnotafiscal, bens.idunidade, bens.vlpreco,
					                bens.vldepreciado, bens.idusuarioresponsavel, bens.dsdescricaoproduto,
					                bens.dscor, bens.dsmarca, bens.dsmodelo, bens.dssituacao, bens.dsobservacao, bens.flconvalescenca,
					                bens.dtbaixa, bens.dsbaixa, produtos.nmproduto, produtos.idproduto, setor.idsetor, setor.dssetor,
					                P.idpessoa, P.dsRazao
                            FROM    bens JOIN 
					                produtos ON bens.idproduto = produtos.idproduto LEFT JOIN
					                setor ON bens.idsetor = setor.idsetor LEFT JOIN
					                pessoas AS P ON P.idpessoa = bens.idfornecedor
                            WHERE   idbem = '{0}'
                        ";

            // Doubling quotes keeps the value inside the literal, so 12'3 becomes 12''3; a null id
            // is searched as an empty string.
            Sql = String.Format(Sql, (idbem ?? "").Replace("'", "''"));

            return this.executaQuerySql(Sql, true);
        }



        public DataTable buscaProdutoAuto(string idplaqueta)
        {
            // An item qualifies only when flconvalescenca = 1, its plate matches, and no
            // emprestimo row for that plate has status E or M. The placeholder {0} appears twice,
            // so one escaped value fills both the item filter and the loan filter.
            string Sql = @"
                           SELECT   B.idbem, B.dsdescricaoproduto
                           FROM	    bens AS B 
                           WHERE	B.flconvalescenca = 1 AND  B.idplaqueta = '{0}'  AND  
                                    (SELECT COUNT(E.idemprestimo) FROM emprestimo AS E WHERE E.nrplaca = '{0}' and flstatus IN ('E','M')) = 0
                                ";
            Sql = String.Format(Sql, (idplaqueta ?? "").Replace("'", "''"));
            return this.executaQuerySql(Sql, true);
        }
    }

    public class cBemCategoria : cGeradorSql
    {
        public cBemCategoria() :
            base("benscategoria", null, "")
        {

        }

        public cBemCategoria(SqlTransaction ttransacao) :
            base("benscategoria")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable listaCategoria()
        {
            string Sql = @"
                            SELECT  idcategoriabem, dscategoriabem
                            FROM    benscategoria
                        ";

            return this.executaQuerySql(Sql, true);

        }

        public DataTable getCategoria(string idcategoriabem)
        {
            String Sql = @"
                            SELECT  idcategoriabem, dscategoriabem
                            FROM    benscategoria
                            WHERE   idcategoriabem = '{0}'
                        ";

            Sql = String.Format(Sql, (idcategoriabem ?? "").Replace("'", "''"));

            return this.executaQuerySql(Sql, true);
        }
    }


    public class cBens : cGeradorSql
    {

        public int idpessoa { get; set; }
        public Int32? idunidade { get; set; }
        public string dscnpjcpf { get; set; }

        /// <summary>
        /// Construtor Sem Transação
        /// </summary>
        public cBens()
                : base("bens", null, "")
            {
            }

        /// <summary>
        /// Construtor com Transação
        /// </summary>
        /// <param name="ttransacao">Transação</param>
        public cBens(SqlTransaction ttransacao)
            : base("bens")
            {
                if (ttransacao != null)
                {
                    trasacao = ttransacao;
                    conexao = ttransacao.Connection;
                }
            }

        public DataTable buscaIdentificacao(object produto)
        {
            // The inner query builds labels like Cadeira - Plaqueta: 15 for items with
            // flconvalescenca = 1 and flemprestimo = 0, and the outer LIKE filters on that label.
            // Convert.ToString turns a null argument into an empty string, so LIKE '%%' keeps
            // every non-null label.
            String lSql = @"SELECT * FROM (SELECT (B.dsdescricaoproduto  + ' - Plaqueta: ' + Cast(B.idplaqueta as VARCHAR(10))) AS label, B.idproduto as idproduto
                        FROM bens AS B
                        WHERE flconvalescenca = 1 AND flemprestimo = 0 ) bens
                        WHERE  label LIKE '%{0}%' ";
            lSql = String.Format(lSql, Convert.ToString(produto).Replace("'", "''"));
            return this.executaQuerySql(lSql, true);
        }

        public DataTable sugestProduto(object produto)
        {
            // The text is matched against the description or the id. For idbem 12 the label reads
            // description - ID:12, and a search for 2 also finds ids such as 20 or 112 because the
            // id is compared as text.
            string lSql = @"SELECT dsdescricaoproduto + ' - ' + 'ID:' + CAST(idbem AS varchar(20)) AS label, idbem AS idexterno
                            FROM bens
                            WHERE dsdescricaoproduto LIKE '%{0}%' OR idbem LIKE '%{0}%' ";
            lSql = String.Format(lSql, Convert.ToString(produto).Replace("'", "''"));
            return this.executaQuerySql(lSql, true);
        }
        /// <summary>
        /// This has the same label shape as sugestProduto but is keyed on dsmarca only; the id is
        /// not searched.
        /// </summary>
        public DataTable sugestMarca(object marca)
        {
            string lSql = @"SELECT dsmarca + ' - ' + 'ID:' + CAST(idbem AS varchar(20)) AS label, idbem AS idexterno
                            FROM bens 
                            WHERE dsmarca LIKE '%{0}%' ";
            lSql = String.Format(lSql, Convert.ToString(marca).Replace("'", "''"));
            return this.executaQuerySql(lSql, true);
        }
        /// <summary>
        /// This has the same label shape as sugestProduto but is keyed on dsmodelo only.
        /// </summary>
        public DataTable sugestModelo(object modelo)
        {
            string lSql = @"SELECT dsmodelo + ' - ' + 'ID:' + CAST(idbem AS varchar(20)) AS label, idbem AS idexterno
                            FROM bens
                            WHERE dsmodelo LIKE '%{0}%' ";
            lSql = String.Format(lSql, Convert.ToString(modelo).Replace("'", "''"));
            return this.executaQuerySql(lSql, true);
        }

    }



    public class cBensImagens : cGeradorSql
    {
        /// <summary>
        /// Construtor Sem Transação
        /// </summary>
        public cBensImagens()
            : base("bensimagens", null, "")
        {
        }

        /// <summary>
        /// Construtor com Transação
        /// </summary>
        /// <param name="ttransacao">Transação</param>
        public cBensImagens(SqlTransaction ttransacao)
            : base("bensimagens")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        #region solicitarCartao

        /// <summary>
        /// Pesquisar que o proximo codigo da imagem
        /// </summary>
        public DataTable listaUltimoIncremento(string idbem)
        {
            // Returns one row with the item's highest ctimagem, so counters 1, 2 and 5 give 5. An
            // item with no images gives 0, because ISNULL turns the NULL from MAX over no rows
            // into 0.
            string Sql = @"
                            SELECT	ISNULL(MAX(ctimagem), 0) as ctimagem
                            FROM	bensimagens
                            WHERE	idbem = '{0}';
                          ";
            Sql = String.Format(Sql, (idbem ?? "").Replace("'", "''"));
            return this.executaQuerySql(Sql, true);
        }

        #endregion


    }
}
