/*
 * Reads card data for contracts and their dependents from SQL Server through the cGeradorSql base,
 * which is bound to the contratocarteirinha table. Each query method builds a SQL string, splices
 * its arguments in with string.Format and hands the text to executaQuerySql, returning the
 * resulting DataTable. String arguments first pass through cQuote or cQuoteLista, which wrap
 * values in single quotes and double any embedded quote. pesquisaContratoCarteirinha and
 * listaDependenteServico insert their arguments as given. Building the object with a
 * SqlTransaction makes it use that transaction and its connection in place of what the base
 * constructor set.
 */
namespace Seguranca
{
    using System;
    using System.Data;
    using System.Data.SqlClient;

    /// <summary>
    /// cContratoCarteirinha
    /// </summary>
    public class cContratoCarteirinha : cGeradorSql
    {
        /// <summary>
        /// Construtor Padrão
        /// </summary>
        public cContratoCarteirinha()
            : base("contratocarteirinha")
        {
        }

        /// <summary>
        /// Construtor com parametros
        /// parametro {SqlTransaction} transação do Banco de Dados
        /// </summary>
        /// <param name="ttransacao">transação do Banco de Dados</param>
        public cContratoCarteirinha(SqlTransaction ttransacao)
            : base("contratocarteirinha")
        {
            // A null transaction leaves trasacao and conexao as the base constructor set them;
            // otherwise both are taken from the transaction, so this object works inside the
            // caller's transaction.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// listaCarteirinhas
        /// </summary>
        /// <returns></returns>
        public DataTable listaCarteirinhas()
        {
            // Lists active cards not yet put in a batch (idlote NULL) for active, numbered
            // contracts: dependents come from the first SELECT and titulares from the second.
            // UNION ALL keeps every row and takes its column names from the first SELECT, so the
            // 'Titular' label lands in dsparentesco. Parentesco codes 1 to 12 map to fixed labels
            // and 13 uses the free text; any other code yields NULL, because the CASE has no ELSE.
            string cSql = @"
				SELECT	* 
				FROM   (SELECT	CC.idcarteirinha, C.nrcontrato, P.dsRazao, CD.nrsolicitacao, cc.vlcarteirinha,
								CASE    CD.idparentesco
											WHEN '1'  THEN 'Companheiro(a)'
											WHEN '2'  THEN 'Enteado(a)'
											WHEN '3'  THEN 'Esposa'
											WHEN '4'  THEN 'Filho(a)'
											WHEN '5'  THEN 'Irmã(o)'
											WHEN '6'  THEN 'Mãe'
											WHEN '7'  THEN 'Marido'
											WHEN '8'  THEN 'Neto(a)'
											WHEN '9'  THEN 'Pai'
											WHEN '10' THEN 'Tio(a)'
											WHEN '11' THEN 'Sobrinho(a)'
											WHEN '12' THEN 'Avô(ó)'
											WHEN '13' THEN  CD.dsparentesco
								END AS dsparentesco
						FROM    dbo.contratocarteirinha AS CC 
								JOIN dbo.contratos AS C ON C.idcontrato = CC.idcontrato
								JOIN dbo.pessoas AS P ON P.idPessoa = CC.idpessoa
								JOIN dbo.contratodependentes AS CD ON CD.idpessoa = P.idPessoa AND CD.idpessoa = P.idPessoa AND CD.idcontrato = CC.idcontrato
						WHERE	CC.flativo = 1 AND CC.idlote is NULL AND CD.flinativo = 'N' AND  not C.nrcontrato is NULL AND C.flativo = 1
						UNION ALL

						SELECT	CC.idcarteirinha, C.nrcontrato, P.dsRazao, C.nrsolicitacao, cc.vlcarteirinha, 'Titular' AS idparentesco
						FROM    dbo.contratocarteirinha AS CC
										 JOIN dbo.contratos AS C ON C.idpessoa = CC.idpessoa
										JOIN dbo.pessoas AS P ON P.idPessoa = C.idpessoa
						WHERE	CC.flativo = 1 AND CC.idlote is NULL AND C.flativo = 1  AND NOT C.nrcontrato IS NULL
				)as carteirinhas
				ORDER By nrcontrato, dsRazao ASC
				";
            return executaQuerySql(cSql);
        }

        public DataTable listaCarteirinhas(string idlote, bool fechaconexao = true)
        {
            // The same quoted idlote fills both {0} slots, so quantidade repeats the batch's card
            // count on every row, e.g. 12 on each of 12 rows. The LEFT JOIN keeps people with no
            // contratodependentes row; for them, flcarteirinhafree is NULL. ORDER BY 5, 6 sorts by
            // TitularDependente and then by dtadesao, which is dd/mm/yyyy text (style 103), so the
            // dates order by day first.
            string cSql = @"
				SELECT	CC.idlote, CC.idpessoa, C.nrcontrato, P.dsRazao AS dsrazao,  CASE P.idcategoria WHEN 'CON' THEN 'Titular' ELSE 'Dependente' END TitularDependente,
						CONVERT(varchar(10), C.dtadesao, 103) AS dtadesao, C.idunidade, U.nmunidade, U.idempresa, CD.flcarteirinhafree, CC.vlcarteirinha,
						CASE P.idcategoria WHEN 'CON' THEN 'Titular' ELSE 'Dependente' END AS parentesco, C.idcontrato,
						(SELECT COUNT(CC2.idlote) from contratocarteirinha CC2 where CC2.idlote = {0}) as quantidade
				FROM    contratocarteirinha AS CC
						LEFT JOIN contratodependentes AS CD ON CD.idpessoa = CC.idpessoa
						JOIN pessoas AS P ON P.idPessoa = CC.idpessoa
						JOIN contratos AS C ON C.idcontrato = CC.idcontrato
						JOIN unidades AS U ON U.idunidade = C.idunidade
				WHERE	CC.idlote = {0}
				order by 5, 6 asc 
				";

            cSql = string.Format(cSql, cQuote(idlote));

            return executaQuerySql(cSql, fechaconexao);
        }

        public DataTable carregaLoteCarteirinha(string idcarteirinha, string idlote)
        {
            // The batch join is not tied to CC, so each selected card is paired with the one batch
            // row matched by {1}, and an unknown batch id returns no rows. Statuses A, F and E get
            // text labels; other codes give NULL.
            string cSql = @"
				SELECT	CCL.idlote, CCL.idunidade, CC.idcarteirinha, C.nrcontrato, P.dsrazao,
						CASE CCL.flstatus
								WHEN 'A' THEN 'ABERTO'
								WHEN 'F' THEN 'FECHADO'
								WHEN 'E' THEN 'ENVIADO'						
						END AS flstatus 
				FROM    contratocarteirinha AS CC
							JOIN contratocarteirinhalote AS CCL ON CCL.idlote = {1}
							JOIN contratos AS C ON C.idcontrato = CC.idcontrato
							JOIN pessoas AS P ON P.idpessoa = CC.idpessoa
				WHERE	CC.idcarteirinha in  ({0})
				";

            // idcarteirinha is a comma-separated list; for example, "3, 7" becomes '3','7' inside
            // IN ( ).
            cSql = string.Format(cSql, cQuoteLista(idcarteirinha), cQuote(idlote));

            return executaQuerySql(cSql);
        }

        public DataTable pesquisaContratoCarteirinha(object idcontrato, object carteirinhaT, object carteirinhaD)
        {
            // {0} filters both branches, while {1} filters only the titular branch and {2} only
            // the dependent branch. Each is inserted verbatim, so a caller passes either an empty
            // value or a fragment starting with AND. The dependent branch also aliases contratos
            // as C, so a {0} fragment on C works in both branches. In dependent rows, the
            // idcontrato column carries iddependente, and UNION drops rows repeated across the
            // branches.
            string cSql = @"
								SELECT C.idcontrato as idcontrato, C.nrcontrato, P.dsRazao, 'Titular' AS Categoria, C.nrcarteirinha, U.nmunidade
								FROM contratos AS  C
								JOIN pessoas AS P ON C.idpessoa = P.idPessoa
								JOIN unidades AS U ON C.idunidade = U.idunidade
								WHERE Not C.nrcarteirinha IS NULL {0} {1}

								UNION 

								SELECT CD.iddependente as idcontrato, C.nrcontrato, P.dsRazao, 'Dependente' AS Categoria, CD.nrcarteirinha, U.nmunidade
								FROM contratodependentes AS  CD
								JOIN pessoas AS P ON CD.idpessoa = P.idPessoa
								JOIN contratos AS C ON CD.idcontrato = C.idcontrato
								JOIN unidades AS U ON C.idunidade = U.idunidade
								WHERE Not CD.nrcarteirinha IS NULL  {0} {2}

					  ";

            // string.Format writes a null argument as an empty string, which leaves that filter
            // out.
            cSql = string.Format(cSql, idcontrato, carteirinhaT, carteirinhaD);

            return executaQuerySql(cSql);
        }

        public DataTable listaDependenteServico(int idcontrato)
        {
            // Returns every dependent of the contract with the same parentesco labels; unlike
            // pesquisaDependente, there is no flinativo filter. idcontrato is an int, so it goes
            // in unquoted.
            string cSql = @"
						 SELECT CD.iddependente, P.dsrazao, CD.idpessoa,
								CASE    CD.idparentesco
											WHEN '1'  THEN 'Companheiro(a)'
											WHEN '2'  THEN 'Enteado(a)'
											WHEN '3'  THEN 'Esposa'
											WHEN '4'  THEN 'Filho(a)'
											WHEN '5'  THEN 'Irmã(o)'
											WHEN '6'  THEN 'Mãe'
											WHEN '7'  THEN 'Marido'
											WHEN '8'  THEN 'Neto(a)'
											WHEN '9'  THEN 'Pai'
											WHEN '10' THEN 'Tio(a)'
											WHEN '11' THEN 'Sobrinho(a)'
											WHEN '12' THEN 'Avô(ó)'
											WHEN '13' THEN  CD.dsparentesco
								END AS dsparentesco
						 FROM   contratodependentes AS CD 
								JOIN pessoas AS P ON P.idpessoa = CD.idpessoa
						 WHERE  CD.idcontrato ={0}
						 ";

            cSql = string.Format(cSql, idcontrato);

            return executaQuerySql(cSql);
        }

        public DataTable getCarteirinhasTitular(string nrcarteirinha, string idcontrato)
        {
            // Builds an HTML option element in SQL, where '' inside the literal is one quote: for
            // idpessoa 42 it gives <option value='42-T-Titular-42'> followed by the name. Because
            // the query must match both the card number and the contract id, an empty result means
            // the two do not belong together.
            string cSql = @"
						SELECT 	U.idunidade, C.idcontrato, P.dsrazao + '  -  Contrato: ' + CONVERT(varchar(10), C.nrcontrato) as Contrato, 
								'<option value=''' + CAST(C.idpessoa AS VARCHAR(10)) + '-T-Titular-' + CAST(C.idpessoa AS VARCHAR(10)) + '''>' + P.dsrazao +  '</option>' AS Cliente,'Titular' AS Categoria,
								C.nrcarteirinha
						FROM 	contratos AS C
								JOIN unidades AS U ON C.idunidade = U.idunidade
								JOIN pessoas AS P ON C.idpessoa = P.idPessoa
								JOIN pessoas AS PES ON C.idpessoa = PES.idPessoa                    
						WHERE   C.nrcarteirinha = {0} AND C.idcontrato = {1}
					  ";
            cSql = string.Format(cSql, cQuote(nrcarteirinha), cQuote(idcontrato));

            return executaQuerySql(cSql);
        }

        public DataTable getCarteirinhasDependente(string nrcarteirinha, string idcontrato)
        {
            // Dependent counterpart of getCarteirinhasTitular: the Contrato label uses the
            // contract holder's name (PES) and the option text uses the dependent's own name (PE).
            // The value is built from the dependent's idpessoa, e.g. '42-T-Dependente-42'.
            string cSql = @"
							SELECT  UN.idunidade, CD.idcontrato,  PES.dsrazao + '  -  Contrato: ' + CONVERT(varchar(10), CTS.nrcontrato) as Contrato,  
									'<option value=''' + CAST(CD.idpessoa AS VARCHAR(10)) + '-T-Dependente-' + CAST(CD.idpessoa AS VARCHAR(10)) + '''>' + PE.dsrazao +  '</option>'AS Cliente, 
									'Dependente' AS Categoria, 
									CASE    CD.idparentesco
										WHEN '1'  THEN 'Companheiro(a)'
										WHEN '2'  THEN 'Enteado(a)'
										WHEN '3'  THEN 'Esposa'
										WHEN '4'  THEN 'Filho(a)'
										WHEN '5'  THEN 'Irmã(o)'
										WHEN '6'  THEN 'Mãe'
										WHEN '7'  THEN 'Marido'
										WHEN '8'  THEN 'Neto(a)'
										WHEN '9'  THEN 'Pai'
										WHEN '10' THEN 'Tio(a)'
										WHEN '11' THEN 'Sobrinho(a)' 
										WHEN '12' THEN 'Avô(ó)'
										WHEN '13' THEN CD.dsparentesco
									END AS dsparentesco, CD.nrcarteirinha
							FROM    contratodependentes AS CD
										JOIN contratos AS CTS ON CD.idcontrato = CTS.idcontrato
										JOIN pessoas AS PES ON CTS.idpessoa = PES.idPessoa
										JOIN unidades AS UN ON CTS.idunidade = UN.idunidade
										JOIN pessoas AS PE ON CD.idpessoa = PE.idPessoa
							WHERE   CD.nrcarteirinha = {0} AND CD.idcontrato = {1} 
					  ";
            cSql = string.Format(cSql, cQuote(nrcarteirinha), cQuote(idcontrato));

            return executaQuerySql(cSql);
        }

        private static string cQuote(string valor)
        {
            // Null becomes the bare keyword NULL; any other value is single-quoted with embedded
            // quotes doubled, so a'b turns into 'a''b'.
            return valor == null ? "NULL" : "'" + valor.Replace("'", "''") + "'";
        }

        private static string cQuoteLista(string valores)
        {
            if (valores == null)
                return "NULL";
            // Splits on commas and quotes each trimmed part, so "3,,7" yields '3','','7'. A null
            // list gives NULL, and IN (NULL) matches no row.
            return string.Join(",", Array.ConvertAll(valores.Split(','), v => cQuote(v.Trim())));
        }
    }
}
