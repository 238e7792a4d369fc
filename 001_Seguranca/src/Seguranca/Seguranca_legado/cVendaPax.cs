/*
 * Reads and updates passenger rows (the VendaPax table) for sales and their items. Every query is
 * built as SQL text, using string.Format or concatenation, and is handed to the inherited
 * cGeradorSql executors, which return a DataTable, a list of dictionaries, a scalar or nothing.
 * Text values are run through EscapaSql before they are placed inside quoted literals; numeric
 * arguments are formatted in directly. The supplier conference flow spans several methods:
 * GravarRegistrosConferidos writes ConferenciaPax and log rows, and MarcarRegistrosComoConferidos
 * stamps the passengers with status 2. marcarRegistrosComoNaoConferidos reverts both and can
 * rebalance the invoice accounts through recalculavalorfatura.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Data;
using Newtonsoft.Json.Linq;

namespace Seguranca
{
    /// <summary>
    /// Entity mapped to the "vendapax" table through the base generator, plus query helpers that
    /// share the base connection and transaction fields.
    /// </summary>
    public class cVendaPax : cGeradorSql 
    {
        /// <summary>
        /// IsPk marks the key column for the base generator; idVendaPax is also the id the
        /// conference methods pass around as text.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idVendaPax { get; set; }
        /// <summary>
        /// The IsFk-marked integers from here to idVenda tie a passenger to its sale (idVenda),
        /// item (IDITEM and idSeqItens), grouped invoices and receptive passenger record.
        /// </summary>
        [Atributo(IsFk = true)]
        public int idFatAgrupada { get; set; }
        [Atributo(IsFk = true)]
        public int IdFatAgrupadaComissao { get; set; }
        [Atributo(IsFk = true)]
        public int IDITEM { get; set; }
        [Atributo(IsFk = true)]
        public int idPaxReceptivo { get; set; }
        [Atributo(IsFk = true)]
        public int idSeqItens { get; set; }
        [Atributo(IsFk = true)]
        public int idSeqPax { get; set; }
        [Atributo(IsFk = true)]
        public int idVenda { get; set; }
        
        /// <summary>
        /// These three dates are non-nullable, so an unset value is DateTime.MinValue rather than
        /// null; only dNascimento below can hold null.
        /// </summary>
        public DateTime dDatain { get; set; }
        public DateTime ddataout { get; set; }
        public DateTime dDataVencimento { get; set; }

        public DateTime? dNascimento { get; set; }
        public string dsAcompanhante { get; set; }
        public string dsBilheteLocFinal { get; set; }
        public string dsBilheteLocInicial { get; set; }
        public string dsDocumento { get; set; }
        public string dsEmail { get; set; }
        public string dsLocalizador { get; set; }
        public string dsNome { get; set; }
        public string dsObsSolReembolso { get; set; }
        public string dsSobrenome { get; set; }
        public string dsTelefone { get; set; }
        public string dsTipoPassagem { get; set; }
        public string dsTipoPax { get; set; }        
        public int nControleQuarto { get; set; }
        public string nimportadorvenda { get; set; }
        public int tpContaReembolso { get; set; }
        public string EntradaEvento { get; set; }
        public string tipoPaxAnterior { get; set; }
        public string tipoMeiaEntrada { get; set; }
        public int idCentroCustoPessoa { get; set; }
        public int flJustificativa { get; set; }
        public string Nacionalidade { get; set; }

        /// <summary>
        /// Binds the entity to the "vendapax" table and passes null and an empty string as the base
        /// constructor's remaining arguments.
        /// </summary>
        public cVendaPax() : base("vendapax", null, "") { }
        /// <summary>
        /// Used by marcarRegistrosComoNaoConferidos to create helpers that run inside the caller's
        /// transaction. When ttransacao is null, the base-class defaults are left untouched.
        /// </summary>
        public cVendaPax(SqlTransaction ttransacao) : base("vendapax") 
        {
            if (ttransacao != null)
            {
                // The connection is taken from the transaction so that commands from this instance
                // run on the same connection and inside the same transaction.
                trasacao = ttransacao;
                conexao = ttransacao.Connection; 
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' literal: O'Brien becomes
        /// O''Brien. A null argument returns null, which string.Format and concatenation then
        /// render as empty text, so the literal becomes ''.
        /// </summary>
        private static string EscapaSql(object valor)
        {
            return valor == null ? null : valor.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Calls the FECHAMENTOFORNECEDOR procedure for a date range and a supplier. The date
        /// arguments are objects, so whatever their ToString produces is quoted into the call as
        /// is.
        /// </summary>
        public DataTable marcar(object DataInicial, object DataFinal, int Fornecedor)
        {
            // Only the first three positions are filled from arguments; the remaining positional
            // values are fixed and sent unchanged on every call.
            var query = "FECHAMENTOFORNECEDOR '{0}', '{1}', '{2}', 0, 0, 0, 1, 3, 2, T, 0, 2, 0, 10, 0, 1, 0";
            var util = string.Format(query, DataInicial, DataFinal, Fornecedor);
            return executaQuerySql(util);
        }

        /// <summary>
        /// Returns the refund-request column for one passenger. The id arrives as text and is
        /// compared as a quoted literal, so SQL Server converts it to the column type.
        /// </summary>
        public DataTable getReembolsoSolicita1(string idVendaPax1)
        {
            DataTable dt = new DataTable();
            string query = @"select idVendaPax, dsSolicitouReembolso
                           from VendaPax 
                           where idVendaPax = '{0}'
                        ";
            query = string.Format(query, EscapaSql(idVendaPax1));
            return executaQuerySql(query);
        }
        /// <summary>
        /// Same lookup shape as getReembolsoSolicita1, but returns the client refund value column
        /// for the passenger.
        /// </summary>
        public DataTable getReembolsoPagamento1(string idVendaPax2)
        {
            DataTable dt = new DataTable();
            string query = @"select idVendaPax, nValorReeembolsoCliente
                           from VendaPax 
                           where idVendaPax = '{0}'
                        ";
            query = string.Format(query, EscapaSql(idVendaPax2));
            return executaQuerySql(query);
        }

        /// <summary>
        /// Lists passengers whose ddataout falls between dtin and dtout (both ends included) for
        /// sales of one emissor, together with the client contact data from Pessoas. Because the
        /// filter on m.idEmissor sits in the WHERE clause, passengers with no VendaMes row never
        /// match, although the join is written as an outer join.
        /// </summary>
        public DataTable listaRetornoPax(int emissor, string dtin, string dtout)
        {
            DataTable dt = new DataTable();
            string query = @"select p.idVenda, p.dsnome, p.dssobrenome, p.dDatain, p.ddataout,
                            pe.dsRazao,pe.dsTelefones,pe.dsCelular,pe.dsEmail, i.DSDESCRICAO1, i.DSDESCRICAO2
                            from vendapax p
                            left outer join VendaItens i on i.IDVENDA = p.idvenda and i.IDSEQITENS = p.idSeqItens
                            left outer join VendaMes m on m.idVenda  = p.idVenda
                            left outer join Pessoas pe on pe.idPessoa = m.idcliente
                            where p.ddataout >= '{0}'
                            and p.ddataout <= '{1}'
                            and m.idEmissor = {2}
                        ";
            // The two dates are quoted as text, so SQL Server converts them to dates; they must be
            // in a format the server accepts.
            query = string.Format(query, EscapaSql(dtin), EscapaSql(dtout), emissor);
            return executaQuerySql(query, false);
        }

        /// <summary>
        /// Returns one page of the passengers of a sale, optionally limited to one item and to a
        /// free-text filter. ROW_NUMBER is computed inside a derived table and the outer query
        /// keeps rows whose number lies between iDisplayStart and iDisplayLength, both included.
        /// The second value is therefore the last row number, not a count: 11 and 20 return rows 11
        /// to 20.
        /// </summary>
        public DataTable listaVendaPessoa(string dsfiltro, int iDisplayStart, int iDisplayLength, string idvenda, string idseqitens = "")
        {
            string query = @"
                    select *
                    from (SELECT
                            pax.idVenda,
                            pax.idSeqItens,
                            pax.idSeqPax,
                            REPLACE(REPLACE(ISNULL(pax.dsSobrenome, '') + '/ ' + ISNULL(pax.dsNome, ''), ' MR', ''), ' MRS', '') AS nome,
                            item.DSLOCALIZADORHOTEL AS dsLocalizador,
                            pax.dsBilheteLocFinal,
                            pax.dsBilheteLocInicial,
                            CONVERT(varchar, item.DDATAIN, 103) AS DDATAIN,
                            CONVERT(varchar, item.DDATAOUT, 103) AS DDATAOUT,
                            pax.dsDocumento,
                            pax.idVendaPaxOriginal,
                            vpOriginal.idvenda as idvendaOriginal,
                            ROW_NUMBER() OVER (ORDER BY pax.idVenda, pax.idSeqItens) AS RowNumber
                        FROM
                            VendaPax AS pax 
                        LEFT OUTER JOIN VendaItens AS item ON pax.IDITEM = item.IDITEM
                        LEFT JOIN VendaPax vpOriginal on vpOriginal.idVendaPax = pax.idVendaPaxOriginal
                        WHERE
                            pax.idVenda = '{2}' ";
                 
            // An empty idseqitens means "all items"; the {3} placeholder only appears in the text
            // when an item is given.
            if (idseqitens != "")
            {
                query += "AND pax.idseqitens = '{3}'";
            }

            // The filter is matched with LIKE '%text%' against ids, names, locators, tickets and
            // dates; numeric and date columns are compared through SQL Server's implicit
            // conversion to text. Because the filter is concatenated before string.Format runs, it
            // must not contain braces.
            if (dsfiltro != "")
            {
                dsfiltro = EscapaSql(dsfiltro);
                query += " AND (pax.idvenda LIKE '%" + dsfiltro + "%'";
                query += " OR pax.idseqitens LIKE '%" + dsfiltro + "%'";
                query += " OR pax.idseqpax LIKE '%" + dsfiltro + "%'";
                query += " OR pax.dsNome LIKE '%" + dsfiltro + "%'";
                query += " OR item.DSLOCALIZADORHOTEL LIKE '%" + dsfiltro + "%'";
                query += " OR pax.dsBilheteLocFinal LIKE '%" + dsfiltro + "%'";
                query += " OR pax.dsBilheteLocInicial LIKE '%" + dsfiltro + "%'";
                query += " OR item.ddatain LIKE '%" + dsfiltro + "%'";
                query += " OR item.ddataout LIKE '%" + dsfiltro + "%'";
                query += " OR pax.dsDocumento LIKE '%" + dsfiltro + "%')";
            }

            // Closes the derived table. The page bounds are applied to the row numbers computed
            // after all the WHERE filters.
            query += ") Derived where RowNumber between {0} and {1}";

            // The array order fixes the placeholder meaning: {0} first row, {1} last row, {2}
            // sale, {3} item.
            query =  string.Format(query,new object[] { iDisplayStart, iDisplayLength, EscapaSql(idvenda), EscapaSql(idseqitens) });
            return executaQuerySql(query);

        }
        

        /// <summary>
        /// Counts the rows the list would show by loading them all and reading Rows.Count; no COUNT
        /// is sent to the server. Here the filter checks VendaPax's own dsLocalizador, ddatain and
        /// ddataout, whereas listaVendaPessoa checks the joined item's locator and dates.
        /// </summary>
        public int countListaVendaPessoa(string dsfiltro, string idvenda, string idseqitens = "")
        {
            string query = @"
                            SELECT  idvenda, idseqitens, idseqpax, dsNome + ' ' + dsSobrenome AS nome, dsLocalizador, dsBilheteLocFinal,
                                    dsBilheteLocInicial, ddatain, ddataout, dsDocumento, idVendaPaxOriginal,
                                    ROW_NUMBER() OVER (order by  idvenda, idseqitens) as RowNumber
                            FROM    VendaPax
                            WHERE   1=1 AND  idvenda =  '{0}'
                        ";
            // As in the list method, {1} only enters the query when an item is given; otherwise
            // the second format argument is ignored.
            if (idseqitens != "")
            {
                query += "AND idseqitens = '{1}'";
            }


            if (dsfiltro != "")
            {
                dsfiltro = EscapaSql(dsfiltro);
                query += " AND (idvenda LIKE '%" + dsfiltro + "%'";
                query += " OR idseqitens LIKE '%" + dsfiltro + "%'";
                query += " OR idseqpax LIKE '%" + dsfiltro + "%'";
                query += " OR dsNome LIKE '%" + dsfiltro + "%'";
                query += " OR dsLocalizador LIKE '%" + dsfiltro + "%'";
                query += " OR dsBilheteLocFinal LIKE '%" + dsfiltro + "%'";
                query += " OR dsBilheteLocInicial LIKE '%" + dsfiltro + "%'";
                query += " OR ddatain LIKE '%" + dsfiltro + "%'";
                query += " OR ddataout LIKE '%" + dsfiltro + "%'";
                query += " OR dsDocumento LIKE '%" + dsfiltro + "%')";
            }

            query = string.Format(query, EscapaSql(idvenda), EscapaSql(idseqitens));
            return executaQuerySql(query).Rows.Count;

        }

        /// <summary>
        /// Loads one passenger by sale, item and sequence, adding the service name, supplier name
        /// and provider name. The provider name falls back to the item's DSNOMEPRESTADOR when no
        /// provider person is linked.
        /// </summary>
        public DataTable getVendaPessoa(string idvenda, string idseqitens, string idseqpax)
        {
            string query = @"
                            SELECT  vp.*, S.dsnome AS dsservico  , P.dsrazao AS dsfornecedor, ISNULL(P2.dsrazao,VI.DSNOMEPRESTADOR) AS dsprestador, vp.nNotaFiscal
                            FROM    vendapax AS VP 
                            LEFT JOIN vendaitens AS VI ON VI.idvenda = VP.idvenda AND VI.idseqitens = VP.idseqitens 
                            LEFT JOIN servicos AS S ON S.idservico = VI.idservico 
                            LEFT JOIN pessoas as P ON P.idpessoa = VI.idfornecedor    
                            LEFT JOIN pessoas as P2 ON P2.idpessoa = VI.idprestador  
                            WHERE   VP.idvenda = '{0}' and VP.idseqitens = '{1}' and VP.idseqpax = '{2}';
                        ";

            query = string.Format(query, EscapaSql(idvenda), EscapaSql(idseqitens), EscapaSql(idseqpax));
            return executaQuerySql(query);

        }

        /// <summary>
        /// Returns the next passenger sequence for an item as MAX(idSeqPax)+1, or 1 when the item
        /// has no passengers yet: with sequences 1, 2 and 4 it returns 5. The result goes through
        /// Convert.ToInt16, so a value above 32767 throws OverflowException.
        /// </summary>
        public int geraSeqPax(object idvenda, object idseqitens, bool conexao = true)
        {
            var sql = "SELECT ISNULL(MAX(dbo.VendaPax.idSeqPax),0)+1 IDSEQPAX FROM VendaPax WHERE IDVENDA = {0} AND dbo.VendaPax.idSeqItens = {1}";
            sql = string.Format(sql, idvenda, idseqitens);
            return Convert.ToInt16(executaEscalar(sql,conexao));
        }

        /// <summary>
        /// Lists distinct passenger details from the sale's items, excluding the item whose
        /// IDSEQITENS equals the second argument. DISTINCT collapses a person repeated across items
        /// into one row when every selected column matches.
        /// </summary>
        public DataTable listaPaxVenda(string idVenda, string idItem)
        {
            string query =
          @"SELECT DISTINCT
        ITEM.IDVENDA,
        PAX.dsNome,
        PAX.dsSobrenome,
        PAX.dsDocumento,
        PAX.dNascimento,
        PAX.dsTelefone,
        PAX.dsAcompanhante,
        PAX.dsEmail
FROM
        VendaItens AS ITEM INNER JOIN VendaPax AS PAX ON PAX.idVenda = ITEM.IDVENDA AND PAX.IDITEM = ITEM.IDITEM
WHERE
        (ITEM.IDVENDA = {0}) AND (ITEM.IDSEQITENS <> {1}) AND EXISTS
        (SELECT 1 AS e FROM VendaPax AS P 
        WHERE (idVenda = ITEM.IDVENDA) AND (IDITEM = ITEM.IDITEM) AND (dsNome = PAX.dsNome) AND (dsSobrenome = PAX.dsSobrenome))";

            // Both values are formatted in unquoted, so they must be numeric text.
            query = string.Format(query, idVenda, idItem);
            return executaQuerySql(query);
        }

        /// <summary>
        /// Lists passengers of sales in package idPacote whose flTipoVendaPacote is 0 and whose
        /// idVendaPaxOriginal is empty or null. The optional arguments narrow the result: idvenda
        /// "0" means no sale is excluded, and empty names mean no name filter. The filters on VENDA
        /// in WHERE drop items that have no VendaMes row.
        /// </summary>
        public DataTable listaPaxVendaPacote(string idPacote, string idvenda = "0", string dsNomePax = "", string dsSobrenomePax = "")
        {
            string query = @"select DISTINCT 
		                       		ITEM.IDVENDA ,
                                    PAX.idVendaPax,
                                    PAX.dsNome,
                                    PAX.dsSobrenome,
                                    PAX.dsDocumento,
                                    PAX.dNascimento,
                                    PAX.dsTelefone,     
                                    SER.DSNOME as Servico,
                                    VENDA.IdPacote,        
                                    PAX.idVendaPaxOriginal,
                                    VENDA.flTipoVendaPacote
                        from VendaItens ITEM 
                        left outer join VendaPax PAX on PAX.idVenda = ITEM.idVenda AND PAX.IDITEM = ITEM.IDITEM
                        left outer join VendaMes VENDA on VENDA.idvenda = ITEM.Idvenda
                        left outer join Servicos SER on SER.IDSERVICO = ITEM.IDSERVICO
                        where VENDA.IdPacote ={0}            
                        and VENDA.flTipoVendaPacote = 0 
                        and (PAX.idVendaPaxOriginal is null or PAX.idVendaPaxOriginal = '') ";
            
            if (idvenda != "0")
            {
                // Excludes the caller's own sale, so only passengers from other sales of the same
                // package are returned.
                query += " and VENDA.idVenda <> '" + EscapaSql(idvenda) + "' ";
            }

            if (!String.IsNullOrEmpty(dsNomePax))
            {
                query += " and PAX.dsnome like '%" + EscapaSql(dsNomePax) + "%' ";
            }

            if (!String.IsNullOrEmpty(dsSobrenomePax))
            {
                query += " and PAX.dsSobrenome like '%" + EscapaSql(dsSobrenomePax) + "%' ";
            }

            // The name filters are concatenated before string.Format runs, so braces in them would
            // be read as format items.
            query += " order by PAX.dsNome, PAX.dsSobrenome asc; ";

            query = string.Format(query, idPacote);
            return executaQuerySql(query);
        }
        /// <summary>
        /// Returns one line per distinct item, ticket, locator and name for a sale, the name
        /// prefixed with "-". With SQL Server's default null handling, a null first or last name
        /// makes the whole nmPax null.
        /// </summary>
        public DataTable listaPaxVenda(string idVenda)
        {
            string query = @"SELECT DISTINCT
    idVenda,
    idSeqItens,
    dsBilheteLocInicial,
    dsLocalizador,
    '-' + REPLACE(REPLACE(dsSobrenome + '/ ' + dsNome, ' MR', ''), ' MRS', '') AS nmPax
FROM
    VendaPax AS PAX
WHERE
    (idVenda = {0})
ORDER BY idSeqItens, nmPax";

            query = string.Format(query, idVenda);
            return executaQuerySql(query, false);
        }
        /// <summary>
        /// Returns the supplier and commission status pair for each passenger of an item, one row
        /// per passenger, for the caller to inspect.
        /// </summary>
        public DataTable verificaSituacaoFornecedor(int idVenda, int idSeqItens)
        {
            string query = @"SELECT
    nStatusFornecedor,
    nStatusFornecedorComissao
FROM
    VendaPax AS vp
WHERE
    (idVenda = {0}) AND (idSeqItens = {1})";

            query = string.Format(query, idVenda, idSeqItens);
            return executaQuerySql(query, false);
        }

        /// <summary>
        /// Returns the name in "Sobrenome / Nome" form, the document and the final ticket for each
        /// passenger of an item, sorted by last name and then first name.
        /// </summary>
        public DataTable getDadosPax(int idVenda, int idSeqItem)
        {
            string query = @"SELECT
    dsSobrenome + ' / ' + dsNome AS nmPax,
    dsDocumento AS documento,
    dsBilheteLocFinal AS bilhete
FROM
    VendaPax AS vp
WHERE
    (idVenda = {0}) AND (idSeqItens = {1})
ORDER BY dsSobrenome, dsNome";

            query = string.Format(query, idVenda, idSeqItem);
            return executaQuerySql(query, false);
        }

        /// <summary>
        /// For the passenger idVendaPax, looks for passengers in other sales whose initial ticket
        /// equals dsBilheteLocInicial. Only sales with nSituacao other than 3 and suppliers whose
        /// dsfatura is 'B' are considered. Each match yields the current passenger's trimmed name
        /// and "otherSale/currentItem", so several matches give several rows.
        /// </summary>
        public DataTable consultaBilhetePax(string idVendaPax, string dsBilheteLocInicial)
        {
            string query = @"SELECT        RTRIM(LTRIM(atual.dsSobrenome)) + '/' + RTRIM(LTRIM(atual.dsNome)) AS nmPaxAtual, CAST(outro.idVenda AS varchar) + '/' + RTRIM(LTRIM(atual.idSeqItens)) 
                         AS vendaItem
FROM            VendaMes AS vm INNER JOIN
                         VendaItens AS vi ON vi.IDVENDA = vm.idVenda INNER JOIN
                         VendaPax AS atual ON atual.idVenda = vi.IDVENDA AND atual.idSeqItens = vi.IDSEQITENS INNER JOIN
                         VendaPax AS outro ON atual.idVenda <> outro.idVenda INNER JOIN
                         pessoas AS forn ON vi.IDFORNECEDOR = forn.idPessoa
WHERE        (forn.dsfatura = 'B') AND (vm.nSituacao <> 3) AND (atual.idVendaPax = {0}) AND (outro.dsBilheteLocInicial = '{1}')";
            query = string.Format(query, idVendaPax, EscapaSql(dsBilheteLocInicial));
            return executaQuerySql(query, false);
        }
        /// <summary>
        /// Finds passengers in other sales (nSituacao not 3) that already hold the given initial
        /// ticket. Category "A" searches without a supplier restriction; any other category also
        /// requires an item of that other sale with the given supplier. A null dscateg throws
        /// NullReferenceException at the Equals call.
        /// </summary>
        public DataTable BilhetePax(object idvenda, object idfornecedor, object dsBilheteLocInicial, object dscateg,bool fechaconexao = true)
        {
            var query = "";

            if (dscateg.Equals("A"))
            {

                query = string.Format(@"
                SELECT vp.idvenda, vp.idseqitens, vp.idseqpax
                FROM    vendapax vp
                        JOIN vendames vm ON vm.idvenda = vp.idvenda
                WHERE   vp.idvenda <> {0} AND vp.dsBilheteLocInicial = '{1}' AND vm.nSituacao <> 3", idvenda, EscapaSql(dsBilheteLocInicial));
            }
            else
            {
                query = string.Format(@"
                SELECT vp.idvenda, vp.idseqitens, vp.idseqpax
                FROM    vendapax vp
                        JOIN vendames vm ON vm.idvenda = vp.idvenda
                        JOIN vendaitens vi ON vi.idvenda = vp.idvenda
                WHERE   vp.idvenda <> {0} AND vp.dsBilheteLocInicial = '{1}' AND vm.nSituacao <> 3 AND 
                        vi.idfornecedor = {2}", idvenda, EscapaSql(dsBilheteLocInicial), idfornecedor);
            }

            return executaQuerySql(query, fechaconexao);
        }
        /// <summary>
        /// Runs fluxo_saldo_apagar for today's local date, formatted as yyyy-MM-dd.
        /// </summary>
        public DataTable saldoPagar()
        {
            string query = " fluxo_saldo_apagar '" + DateTime.Today.ToString("yyyy-MM-dd") + "'";
            return executaQuerySql(query);
        }

        /// <summary>
        /// Returns the ids of an item's passengers that have no grouped invoice (0 or null) and no
        /// conference code, as comma-separated text. Aggregate appends "id," for each row and the
        /// last comma is then cut: rows 10 and 11 give "10,11", and no rows give "".
        /// </summary>
        public String ListaPaxSemFatura(int idvenda, int idseqitem)
        {
            var query = string.Format(@"
                select idVendaPax
                from VendaPax
                where idvenda = {0} and idSeqItens = {1} and (idfatagrupada = 0 or idfatagrupada is null)
                and dsfaturaconferencia is null;
                ", idvenda, idseqitem);

            var lista = executaQuerySql(query, false).Rows.Cast<DataRow>().Aggregate("", (atual, dtr) => atual + dtr["idVendaPax"] + ",");
            if (lista.Length > 0) lista = lista.Substring(0, lista.Length - 1);
            return lista;
        }
        /// <summary>
        /// Same comma-list building as ListaPaxSemFatura. It keeps passengers that already have a
        /// conference code and either no grouped invoice or an idContaFatura set.
        /// </summary>
        public String ListaPaxComFatura(int idvenda, int idseqitem)
        {
            var query = string.Format(@"
                select  idVendaPax
                from    VendaPax
                where   idvenda = {0} and idSeqItens = {1} and (idfatagrupada = 0 or idfatagrupada is null  or  idContaFatura is not null)
                        and not dsfaturaconferencia is null


                ", idvenda, idseqitem);

            var lista = executaQuerySql(query, false).Rows.Cast<DataRow>().Aggregate("", (atual, dtr) => atual + dtr["idVendaPax"] + ",");
            if (lista.Length > 0) lista = lista.Substring(0, lista.Length - 1);
            return lista;
        }

        /// <summary>
        /// The argument, despite its name, is matched against PassageiroGrupo.idVenda; rows come
        /// back in idPassageiroGrupo order.
        /// </summary>
        public DataTable ListaDePaxDoGrupo(int idVendaPax)
        {
            var query = string.Format("SELECT * FROM PassageiroGrupo WHERE idVenda = {0} ORDER BY idPassageiroGrupo ASC", idVendaPax);
            return executaQuerySql(query, false);
        }
        
        /// <summary>
        /// Builds the passenger report as string dictionaries from many optional filters, each
        /// given as text where "" (or "0" for idempresa) means "no filter". nSistema "1" selects a
        /// query driven by sale items and receptive passengers; any other value selects a query
        /// driven by vendapax rows. Both shapes return the same column names, so the caller can
        /// read either.
        /// </summary>
        public List<Dictionary<string, string>> ListaDePax(string dtinicial,
                                                           string dtfinal,
                                                           Int32 idServico,
                                                           string idpac_eve,
                                                           string idfornecedor,
                                                           string idempresa,
                                                           string idemissor,
                                                           string categoriaServico,
                                                           string ordenarPor,
                                                           string qualPeriodo,
                                                           string mostrarFornecedor,
                                                           string imprimirFone,
                                                           string DSORIGEMAEROPORTO,
                                                           string DSDESTINOAEROPORTO,
                                                           string idcidade,
                                                           string idcliente,
                                                           string nSistema,
                                                           string idTipoTurismo)
        {
            #region VAriaveis Locais
            string comandoInterno = "";
            string condicao = "";
            string ordem = "";

            string comandoExterno = "";
            #endregion

            // These four values are escaped once here and concatenated into the filters further
            // down; the other text filters are escaped where they are used.
            dtinicial = EscapaSql(dtinicial);
            dtfinal = EscapaSql(dtfinal);
            DSORIGEMAEROPORTO = EscapaSql(DSORIGEMAEROPORTO);
            DSDESTINOAEROPORTO = EscapaSql(DSDESTINOAEROPORTO);

            // This branch covers sales with nSistema other than 1. The passenger name, type and
            // contact come from vendapax itself.
            if (nSistema != "1")
            {
                // Each date column is emitted twice: once as a hidden yyyymmdd span followed by
                // dd/mm/yyyy, so the text orders chronologically when compared as strings, and
                // once as plain dd/mm/yyyy for printing.
                comandoInterno += @"select  
   concat('<span class=''hideData''>',convert(varchar(8), m.dDataEmissao, 112), '</span>', convert(varchar(10), m.dDataEmissao, 103)) dDataEmissao,
    convert(varchar(10), m.dDataEmissao, 103) dDataEmissaoImpressao,
i.idseqitens, m.nsistema,m.IdPacote as idGrupo, g.DsNome as NomeGrupo, i.nimportadorvenda as nImportadorVenda, ";

                if (mostrarFornecedor == "1")
                {
                    comandoInterno += "f.dsRazao as NomeFornecedor, ";
                }
                else
                {
                    // When suppliers are hidden, the column is still emitted as a literal, so the
                    // result keeps the same column set.
                    comandoInterno += " '''' as NomeFornecedor, ";

                }
                comandoInterno += "i.DSNOMEPRESTADOR as NomePrestador,s.dsCateg as Servico, s.dsNome as NomeServico, e.dsrazao as Emissor,  cli.dsrazao as NomeCliente, ";
                // Air items (category 'A') take their destination from dsdestinos; every other
                // category uses dsdestinohotel. TipoTurismo is an empty literal here so the
                // columns line up with the other branch.
                comandoInterno += "u.nmunidade as Filial, p.idvenda,  m.dsSolicitante, i.dsorigem as Origem,   case s.dsCateg when 'A' then  i.dsdestinos else i.dsdestinohotel end as Destino,\r\ni.DSLOCALIZADORHOTEL as Localizador, i.DSTIPOAPARTAMENTO as TipoApto, dsregime as Regime,i.NNOITES as nnoites, \r\n   concat('<span class=''hideData''>',convert(varchar(8), i.ddatain, 112), '</span>', convert(varchar(10), i.ddatain, 103)) ddatain,\r\n    convert(varchar(10), i.ddatain, 103) dDataInImpressao,\r\n   concat('<span class=''hideData''>',convert(varchar(8), i.ddataout, 112), '</span>', convert(varchar(10), i.ddataout, 103)) ddataout,\r\n    convert(varchar(10), i.ddataout, 103) dDataOutImpressao,\r\np.dsTipoPax, p.dsSobrenome + ' / ' + p.dsNome as NomePax, p.dsDocumento, p.dNascimento, '' TipoTurismo, ";

                if (imprimirFone == "1")
                {
                    comandoInterno += " p.dsTelefone, p.dsEmail ";
                }
                else
                {
                    // Phone and e-mail columns are always present; imprimirFone only decides
                    // whether they carry data.
                    comandoInterno += " '''' as dsTelefone,  '''' as dsEmail ";
                }
                // Only sales with nsituacaoprocessada 0, nsituacao other than 3 and nSistema other
                // than 1 enter this branch's result.
                comandoInterno += " from vendapax p\r\nleft outer join vendames m on m.idvenda = p.idvenda\r\nleft outer join vendaitens i on i.idvenda = p.idvenda and i.IDSEQITENS = p.idSeqItens\r\nleft outer join unidades u on u.idunidade = m.idEmpresa\r\nleft outer join pessoas e on e.idpessoa = m.idemissor\r\nleft outer join Pacotes g on g.IdPacote = m.IdPacote\r\nleft outer join servicos s on s.IdServico = i.IDSERVICO\r\nleft outer join pessoas f on f.idpessoa = i.IDFORNECEDOR\r\nleft outer join pessoas cli on cli.idpessoa = m.idcliente\r\nwhere m.nsituacaoprocessada = 0 and m.nsituacao <> 3 and m.nSistema <> 1 ";


                // qualPeriodo picks the date the range applies to: 1 emission date, 2 check-in, 3
                // check-out, and 4 items with neither date, where the range is ignored. Any other
                // value applies no date filter. Only one branch can match, so using = instead of
                // += in the later branches loses nothing.
                if (qualPeriodo == "1")
                {
                    condicao += "and (m.dDataEmissao >= '" + dtinicial + "' and m.dDataEmissao <= '" + dtfinal + "')";
                }
                if (qualPeriodo == "2")
                {
                    condicao = "and ((i.DDATAIN >= '" + dtinicial + "' and i.DDATAIN <= '" + dtfinal + "') ) ";
                }
                if (qualPeriodo == "3")
                {
                    condicao = "and (i.DDATAOUT >= '" + dtinicial + "' and i.DDATAOUT <= '" + dtfinal + "')";
                }
                if (qualPeriodo == "4")
                {
                    condicao = "and i.ddatain is null and i.DDATAOUT is null ";
                }
                // Zero means no service filter; any other id is cast to varchar before the
                // comparison.
                if (idServico != 0)
                {
                    condicao += String.Format("and (s.idServico = Cast({0} as varchar(10))) ", idServico);
                }
                if (idcidade != "")
                {
                    condicao = condicao + "AND (i.IDCIDADE= Cast('" + EscapaSql(idcidade) + "' as varchar(10))) ";
                }
                if (idpac_eve != "")
                {
                    condicao = condicao + "and (m.idPacote = Cast('" + EscapaSql(idpac_eve) + "' as varchar(10))) ";
                }
                if (idfornecedor != "")
                {
                    condicao = condicao + "and (I.idFornecedor = Cast('" + EscapaSql(idfornecedor) + "' as varchar(10))) ";
                }
                // idempresa uses "0" rather than "" as its "all companies" value.
                if (idempresa != "0")
                {
                    condicao = condicao + "and (m.idempresa = Cast('" + EscapaSql(idempresa) + "' as varchar(10))) ";
                }
                if (idemissor != "")
                {
                    condicao = condicao + "and (m.idEmissor = Cast('" + EscapaSql(idemissor) + "' as varchar(10))) ";
                }
                if (idcliente != "")
                {
                    condicao = condicao + "and (m.idcliente = Cast('" + EscapaSql(idcliente) + "' as varchar(10))) ";
                }
                // Category codes: 1 hotels (H), 2 air (A), 3 and 4 both R or S, 5 O. Any other
                // code leaves the category open.
                if (categoriaServico == "1") { condicao += "and (s.dsCateg = 'H') "; }
                if (categoriaServico == "2") { condicao += "and (s.dsCateg = 'A') "; }
                if (categoriaServico == "3") { condicao += "and ((s.dsCateg = 'R' ) OR (s.dsCateg = 'S')) "; }
                if (categoriaServico == "4") { condicao += "and ((s.dsCateg = 'R') OR (s.dsCateg = 'S')) "; }
                if (categoriaServico == "5") { condicao += "and (s.dsCateg = 'O') "; }


                // Origin and destination are matched as case-insensitive substrings by
                // upper-casing both sides. This filter exists only in this branch.
                if (DSORIGEMAEROPORTO != "")
                {
                    condicao = condicao + " and (upper(i.dsOrigem) like upper('%" + DSORIGEMAEROPORTO + "%'))";
                }
                if (DSDESTINOAEROPORTO != "")
                {
                    condicao = condicao + " AND  (upper(dsdestinos) like upper('%" + DSDESTINOAEROPORTO + "%'))";
                }
                // Only ordering codes 0 and 2 are handled here; any other code leaves the row
                // order to the server.
                if (ordenarPor == "0")
                {
                    ordem += " order by m.idpacote,i.dsnomeprestador,i.idprestador,s.dsnome ";
                }
                else if (ordenarPor == "2")
                {
                    ordem += " order by i.ddatain  "; ;
                }
            }
            else
            {
                // This branch covers nSistema 1. The passenger data comes from paxreceptivo,
                // nImportadorVenda is filled from the item's dsfilecliente, and nnoites is
                // computed as the day difference between check-in and check-out.
                comandoInterno += @" select
    concat('<span class=''hideData''>',convert(varchar(8), m.dDataEmissao, 112), '</span>', convert(varchar(10), m.dDataEmissao, 103)) dDataEmissao,
convert(varchar(10), m.dDataEmissao, 103) dDataEmissaoImpressao,

i.idseqitens,m.nsistema,m.IdPacote as idGrupo, g.DsNome as NomeGrupo, i.dsfilecliente as nImportadorVenda, ";

                if (mostrarFornecedor == "1")
                {
                    comandoInterno += " f.dsRazao as NomeFornecedor, ";
                }
                else
                {
                    comandoInterno += " '''' as NomeFornecedor, ";
                }
                // The same mostrarFornecedor flag controls the provider column too, so here the
                // provider name is the supplier's name.
                if (mostrarFornecedor == "1")
                {
                    comandoInterno += " f.dsRazao as NomePrestador, ";
                }
                else
                {
                    comandoInterno += " '''' as NomePrestador, ";
                }
                comandoInterno += " s.dsCateg as Servico, s.dsNome as NomeServico, e.dsrazao as Emissor,  cli.dsrazao as NomeCliente,";
                comandoInterno += " u.nmunidade as Filial, i.idvenda,  dsreserva dsSolicitante, \r\n'''' Origem,  '''' as Destino, i.DSLOCALIZADORHOTEL as Localizador, i.DSTIPOAPARTAMENTO as TipoApto, dsregime as Regime, DATEDIFF(DAY,i.DDATAIN, i.DDATAOUT) as nnoites, \r\n concat('<span class=''hideData''>',convert(varchar(8), i.ddatain, 112), '</span>', convert(varchar(10), i.ddatain, 103)) ddatain,\r\n    convert(varchar(10), i.ddatain, 103) dDataInImpressao,\r\n   concat('<span class=''hideData''>',convert(varchar(8), i.ddataout, 112), '</span>', convert(varchar(10), i.ddataout, 103)) ddataout,\r\n    convert(varchar(10), i.ddataout, 103) dDataOutImpressao,\r\np.tpPax dsTipoPax, p.nmPax as NomePax, p.dsDocumento, p.dtNascimento dNascimento, tp.dsNome TipoTurismo, ";

                if (imprimirFone == "1")
                {
                    comandoInterno += " p.dsTelefone, '''' as dsEmail ";
                }
                else
                {
                    comandoInterno += " '''' as dsTelefone,  '''' as dsEmail ";
                }
                // Rows start from vendaitens, so an item with no passenger still appears, with
                // null passenger columns. The emissor is taken per item (idemissoritem), not from
                // the sale.
                comandoInterno += " from vendaitens i\r\nleft outer join vendames m on m.idvenda = i.idvenda\r\nleft outer join vendapax vp on vp.idvenda = i.idvenda and vp.idSeqItens = i.idseqitens\r\nleft outer join paxreceptivo p on p.idPaxReceptivo = vp.idPaxReceptivo\r\nleft outer join unidades u on u.idunidade = m.idEmpresa\r\nleft outer join pessoas e on e.idpessoa = i.idemissoritem\r\nleft outer join Pacotes g on g.IdPacote = m.IdPacote\r\nleft outer join servicos s on s.IdServico = i.IDSERVICO\r\nleft outer join pessoas f on f.idpessoa = i.IDFORNECEDOR\r\nleft outer join pessoas cli on cli.idpessoa = m.idcliente\r\nleft outer join tipoturismo tp on tp.idTipoTurismo = m.idTipoTurismo\r\nwhere m.nSituacao <> 3 and m.nSistema = 1 ";


                // In this branch, 1 filters by reservation date and 3 by check-out. Option 2 uses
                // check-in, falling back to check-out when check-in is null. There is no option 4.
                if (qualPeriodo == "1")
                {
                    condicao = "and (i.ddatareserva >= '" + dtinicial + "' and i.ddatareserva <= '" + dtfinal + "')";
                }
                if (qualPeriodo == "2")
                {
                    // Appended to comandoInterno instead of condicao; the filters and ordering are
                    // appended after comandoInterno anyway, so the final SQL text comes out in the
                    // same order.
                    comandoInterno = comandoInterno + " and   (case when i.ddatain is null then i.ddataout else i.dDatain end >= '" + dtinicial + "'  and case when i.ddatain is null then i.ddataout else i.dDatain end <= '" + dtfinal + "')";
                }
                if (qualPeriodo == "3")
                {
                    condicao = condicao + "and (i.DDATAOUT >= '" + dtinicial + "' and i.DDATAOUT <= '" + dtfinal + "')";
                }
                if (idServico != 0)
                {
                    // The service id is compared as a quoted literal here, whereas the other
                    // branch casts it to varchar.
                    condicao += String.Format("and (s.idServico = '{0}') ", idServico);
                }

                if (idempresa != "0")
                {
                    // Company filtering in this branch uses the item's idunidade, not the sale's
                    // idempresa.
                    condicao = condicao + "and (i.idunidade = Cast('" + EscapaSql(idempresa) + "' as varchar(10))) ";
                }
                if (idcliente != "")
                {
                    condicao = condicao + "and (m.idcliente = Cast('" + EscapaSql(idcliente) + "' as varchar(10))) ";
                }
                if (idpac_eve != "")
                {
                    condicao = condicao + "and (m.idPacote = Cast('" + EscapaSql(idpac_eve) + "' as varchar(10))) ";
                }
                if (idfornecedor != "")
                {
                    condicao = condicao + "and (I.idFornecedor = Cast('" + EscapaSql(idfornecedor) + "' as varchar(10))) ";
                }
                if (idemissor != "")
                {
                    // The emissor filter matches the per-item emissor, consistent with the join
                    // above.
                    condicao = condicao + "and (i.idEmissoritem = Cast('" + EscapaSql(idemissor) + "' as varchar(10))) ";
                }
                if (categoriaServico == "1") { condicao += "and (s.dsCateg = 'H') "; }
                if (categoriaServico == "2") { condicao += "and (s.dsCateg = 'A') "; }
                if (categoriaServico == "3") { condicao += "and ((s.dsCateg = 'R') OR (s.dsCateg = 'S')) "; }
                if (categoriaServico == "4") { condicao += "and ((s.dsCateg = 'R') OR (s.dsCateg = 'S')) "; }
                if (categoriaServico == "5") { condicao += "and (s.dsCateg = 'O') "; }



                // Ordering codes: 0 passenger name, 2 check-in, 3 check-out, 4 room type, 5 sale
                // id descending; other codes leave the order unspecified.
                if (ordenarPor == "0")
                {
                    ordem += " order by p.nmPax ";
                }
                else if (ordenarPor == "2")
                {
                    ordem += " order by i.ddatain  "; ;
                }
                else if (ordenarPor == "3")
                {
                    ordem += " order by i.ddataout  "; ;
                }
                else if (ordenarPor == "4")
                {
                    ordem += " order by i.DSTIPOAPARTAMENTO   "; ;
                }
                else if (ordenarPor == "5")
                {
                    ordem += " order by i.idvenda desc  "; ;
                }
            }
            
            // The SQL is assembled in this fixed order: select and joins, then filters, then
            // ordering.
            comandoExterno += comandoInterno + condicao + ordem;

            // The assembled text contains no numbered format items of its own, so this call
            // returns it unchanged unless a concatenated value holds braces, which string.Format
            // would then read as format syntax.
            comandoExterno = String.Format(comandoExterno, new object[]{dtinicial,
                                                           dtfinal,
                                                           idServico,
                                                           idpac_eve,
                                                           idfornecedor,
                                                           idempresa,
                                                           idemissor,
                                                           categoriaServico,
                                                           ordenarPor,
                                                           qualPeriodo,
                                                           mostrarFornecedor,
                                                           imprimirFone,
                                                           DSORIGEMAEROPORTO,
                                                           DSDESTINOAEROPORTO,
                                                           idcidade,
                                                           idcliente,
                                                           idTipoTurismo });

            return executaQuerySqlList(comandoExterno);
        }

        /// <summary>
        /// Returns every passenger of a sale with receptive details: name, type, principal flag and
        /// special needs. The LEFT JOIN keeps passengers with no paxReceptivo link, with nulls in
        /// those columns. The birth date comes back as dd/mm/yyyy text.
        /// </summary>
        public List<Dictionary<string,string>>  CarregarDadosDoPaxReceptivo(object idvenda)
        {
            var query =string.Format( @"
                    SELECT	vp.idVenda,
                            vp.idItem,
                            vp.idSeqItens, 
                            vp.idSeqPax, 
                            pr.nmPax, 
                            vp.dsDocumento,
                            CONVERT(varchar, vp.dNascimento, 103) dNascimento,
                            vp.dsTelefone,
                            pr.tpPax, 
                            pr.flPrincipal, 
                            pr.flNecessidadeEspecial,
                            pr.dsNecessidadeEspecial,
                            vp.EntradaEvento
                    FROM    VendaPax	vp
                            LEFT JOIN	paxReceptivo pr	ON	pr.idPaxReceptivo	=	vp.idPaxReceptivo
                    WHERE   vp.idVenda	= {0}
            ", idvenda);

            return executaQuerySqlList(query);
        }

        /// <summary>
        /// Lists the principal passengers ('SIM') that a guide accompanies on a given presentation
        /// date. It keeps only nSistema 1 sales, categories other than A and H, service status 1
        /// and items with an IDESCALA. The date filter falls back to ddatain when DATAAPRESENTACAO
        /// is null, while the returned column falls back to the sale's dDataChegada. GROUP BY
        /// removes duplicate passenger lines per schedule.
        /// </summary>
        public List<Dictionary<string, string>> BuscaListaPax(string dataApresentacao, int idguia)
        {
            string query = string.Format(@"
                    SELECT	gi.dsrazao Guia, pr.nmPax Pax, vi.IDESCALA, sr.dscateg, vm.idvenda,
                            CASE 
                                WHEN vi.DATAAPRESENTACAO      IS NULL THEN vm.dDataChegada  ELSE vi.DATAAPRESENTACAO  
                            end as DATAAPRESENTACAO
                    FROM    VendaItens 					vi
                            LEFT JOIN	VendaMes		vm	ON	vm.idVenda			=	vi.idvenda
                            LEFT JOIN	servicos		sr 	ON	sr.idservico		=   vi.idservico
                            LEFT JOIN	VendaPax		vp	ON	vp.IDITEM			=	vi.IDITEM
                            LEFT JOIN	paxReceptivo	pr	ON	pr.idPaxReceptivo	=   vp.idPaxReceptivo
                            LEFT JOIN	statusservicos	st	ON	st.IDSTATUSSERVICO	=	vi.IDSTATUSSERVICO
                            LEFT JOIN	pessoas			gi	ON	gi.idPessoa	        =	vi.IDGUIA
                    WHERE	vm.nsistema 		    = 1 
                            and sr.dsCateg NOT IN ('A', 'H')
                            and st.statusservico    = 1
                            and (case when vi.DATAAPRESENTACAO is null THEN vi.ddatain ELSE vi.DATAAPRESENTACAO END) = '{0}'
                            and	NOT vi.IDESCALA is null
                            and gi.idPessoa	        = {1}
                            and pr.flPrincipal      = 'SIM'
                    GROUP BY gi.dsrazao, pr.nmPax, vi.IDESCALA, sr.dscateg,  vm.idvenda,
                            CASE 
                                WHEN vi.DATAAPRESENTACAO      IS NULL THEN vm.dDataChegada  ELSE vi.DATAAPRESENTACAO  
                            end
                    ORDER BY	vi.IDESCALA, sr.dscateg, nmPax
            ", EscapaSql(dataApresentacao), idguia);

            return executaQuerySqlList(query);
        }

        /// <summary>
        /// Sums ConferenciaPax.nValor for one conference code, grouped by the item's nights,
        /// commission, exchange rate, charge currency and the two account ids, giving one row per
        /// distinct combination. The result is empty when no rows carry the code.
        /// </summary>
        public DataTable recalculavalorfatura(string dsfaturaconferencia)
        {

            var query = " select  isnull(sum(nvalor),0)  as Apagar, i.nnoites,\r\n" +
                                "    i.ncomissaoempresacob, i.ncambiofornecedor, i.idmoedacob, p.idContaFatura, p.idContaFaturaComissao" +
                                "  from ConferenciaPax P\r\n  left outer join VendaItens I on I.IDVENDA = P.idVenda and I.IDSEQITENS = P.idSeqItens\r\n" +
                                "where p.dsfaturaconferencia =   '" + EscapaSql(dsfaturaconferencia) + "' group by i.nnoites, i.ncomissaoempresacob, i.ncambiofornecedor, i.idmoedacob, p.idContaFatura, p.idContaFaturaComissao";

            return executaQuerySql(query, false);
        }

        /// <summary>
        /// Stamps the listed passengers as conferred: both statuses become 2 and the conference
        /// code, dates, supplier invoice, commission mode, account and user are written. Rows whose
        /// nStatusFornecedor is 1 are left untouched. Each id is escaped and quoted, so ["5","7"]
        /// becomes '5','7'; an empty array would produce IN (), which SQL Server rejects.
        /// </summary>
        public void MarcarRegistrosComoConferidos(string[] idVendaPax, string[] faturaConferidas, string dsFaturaConferencia, DateTime dtConferencia, DateTime dtvencimento, string dsFaturaFornecedor, Int32 nFormaRecComissao, int idContaFatura, int idContaComissao, int idusuarioSession)
        {
            // The commission account falls back to the invoice account when idContaComissao is 0
            // or negative.
            var condcontacomissao = idContaComissao > 0 ? string.Format("idContaFaturaComissao = {0}", idContaComissao) : string.Format("idContaFaturaComissao = {0}", idContaFatura);
            var vtIdVendaPax = string.Join(",", idVendaPax.Select(s => "'" + EscapaSql(s) + "'"));
            var sql = string.Format(@"
                UPDATE  vendapax 
                SET     nStatusFornecedor           = 2,
                        nStatusFornecedorComissao   = 2,
                        dsfaturaconferencia         = '{0}',
                        dDataConferencia            = '{1}',
                        dDataVencimento             = '{2}',
                        dsFaturaFornecedor          = '{3}',
                        nFormaRecComissao           = {4},
                        idContaFatura               = {5}, 
                        idusuarioconferiu           = {6},
{7}
                WHERE   idVendaPax in ({8}) AND
                        nStatusFornecedor != 1
                ", EscapaSql(dsFaturaConferencia), dtConferencia.ToString("yyyy-MM-dd"), dtvencimento.ToString("yyyy-MM-dd"), EscapaSql(dsFaturaFornecedor), nFormaRecComissao, idContaFatura, idusuarioSession, condcontacomissao, vtIdVendaPax);

            executaNaoQuery(sql, false);
        }

        /// <summary>
        /// Records newly conferred passengers for one conference code from the JSON rows in
        /// lstValores. For each row not already in ConferenciaPax under that code, it prepares an
        /// insert into ConferenciaPax, an identical insert into ConferenciaPax_Log and an update of
        /// VendaPax.vlconferidocob. Nothing is sent until the loop ends.
        /// </summary>
        public void GravarRegistrosConferidos(string[] idVendaPax, string dsFaturaConferencia, DateTime dtConferencia, int idContaFatura, int idusuarioSession, JToken lstValores)
        {
            StringBuilder sqlConferenciaPax = new StringBuilder();
            StringBuilder sqlVendasPax = new StringBuilder();
            string sql = "";
            string sqllog = "";
            string sqlPax = "";
            string dsNome;
            string dsSobrenome;

            dsFaturaConferencia = EscapaSql(dsFaturaConferencia);

            // The existing ids are read once, before the loop, so an idvendapax repeated inside
            // lstValores itself is inserted once for each occurrence.
            List<Dictionary<string, object>> lstJaIncluidos = executaQuerySqlListDynamic("select idvendapax from conferenciapax where dsFaturaConferencia = '" + dsFaturaConferencia + "'", false, false);

            lstValores.ToList().ForEach(f => { 
                int idvendapax = Convert.ToInt32(f["idvendapax"]);
                if (!lstJaIncluidos.Where(w => (dynamic)w["idvendapax"] == idvendapax).ToList().Any())
                {
                    // The amount's decimal comma is turned into a dot so SQL Server can parse it:
                    // "1234,56" becomes "1234.56".
                    string vlApagar     = EscapaSql(f["vlrapagar"].ToString().Replace(",", "."));
                    dsNome              = "";
                    dsSobrenome         = "";
                    // The name is escaped before it is split, so the name parts keep the doubled
                    // quotes. "SILVA / JOAO" gives dsSobrenome "SILVA" and dsNome "JOAO"; a name
                    // without "/" goes entirely into dsSobrenome and leaves dsNome empty.
                    string NomePax      = EscapaSql(f["NomePax"].ToString());

                    if (!String.IsNullOrEmpty(NomePax))
                    {
                        string[] nomes  = NomePax.Split('/');
                        if (nomes != null && nomes.Length > 0)
                        {
                            dsSobrenome = nomes[0].Trim();
                            dsNome      = nomes.Length > 1 ? nomes[1].Trim() : "";
                        }
                    }

                    // Every value, numbers included, is quoted and left for SQL Server to convert.
                    // Both status columns are written as 2, and idContaFatura also fills
                    // idContaFaturaComissao.
                    sql = string.Format(@"
                        INSERT INTO [dbo].[ConferenciaPax]
                                   ([idVendaPax]
                                   ,[dsFaturaConferencia]
                                   ,[dDataConferencia]
                                   ,[nValor]
                                   ,[idUsuarioConferiu]
                                   ,[idContaFatura]
                                   ,[idContaFaturaComissao]
                                   ,[dtInclusao]
                                   ,[idSeqPax]
                                   ,[idSeqItens]
                                   ,[idVenda]
                                   ,[NomePax]
                                   ,[nStatusFornecedor]
                                   ,[nStatusFornecedorComissao]
                                   ,[dsNome]
                                   ,[dsSobrenome]
                                   ,[dsbilheteLocInicial]) 
                        VALUES (
                            '{0}',
                            '{1}',
                            '{2}',
                            '{3}',
                            '{4}',
                            '{5}',
                            '{6}',
                            '{7}',
                            '{8}',
                            '{9}',
                            '{10}',
                            '{11}',
                            '2',
                            '2',
                            '{12}',
                            '{13}',
                            '{14}') ", idvendapax,
                                         dsFaturaConferencia,
                                         dtConferencia.ToString("yyyy-MM-dd"),
                                         vlApagar,
                                         idusuarioSession,
                                         idContaFatura,
                                         idContaFatura,
                                         DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffff"),
                                         EscapaSql(f["idseqpax"]),
                                         EscapaSql(f["idseqitens"]),
                                         EscapaSql(f["idvenda"]),
                                         NomePax,
                                         dsNome,
                                         dsSobrenome,
                                         EscapaSql(f["Etickt"]));

                    // The log row repeats the main insert's values, without the two status
                    // columns.
                    sqllog = string.Format(@"
                        INSERT INTO [dbo].[ConferenciaPax_Log]
                                   ([idVendaPax]
                                   ,[dsFaturaConferencia]
                                   ,[dDataConferencia]
                                   ,[nValor]
                                   ,[idUsuarioConferiu]
                                   ,[idContaFatura]
                                   ,[idContaFaturaComissao]
                                   ,[dtInclusao]
                                   ,[idSeqPax]
                                   ,[idSeqItens]
                                   ,[idVenda]
                                   ,[NomePax] 
                                   ,[dsNome]
                                   ,[dsSobrenome]
                                   ,[dsbilheteLocInicial]) 
                        VALUES (
                            '{0}',
                            '{1}',
                            '{2}',
                            '{3}',
                            '{4}',
                            '{5}',
                            '{6}',
                            '{7}',
                            '{8}',
                            '{9}',
                            '{10}',
                            '{11}', 
                            '{12}',
                            '{13}',
                            '{14}') ", idvendapax,
                                         dsFaturaConferencia,
                                         dtConferencia.ToString("yyyy-MM-dd"),
                                         vlApagar,
                                         idusuarioSession,
                                         idContaFatura,
                                         idContaFatura,
                                         DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffff"),
                                         EscapaSql(f["idseqpax"]),
                                         EscapaSql(f["idseqitens"]),
                                         EscapaSql(f["idvenda"]),
                                         NomePax,
                                         dsNome,
                                         dsSobrenome,
                                         EscapaSql(f["Etickt"]));

                    // Copies the conferred amount onto the passenger row so that VendaPax reflects
                    // the total just recorded.
                    sqlPax = string.Format(" update VendaPax set vlconferidocob = '{0}' where idVendaPax = {1}; ", vlApagar, idvendapax);

                    sqlConferenciaPax.Append(sql);
                    sqlConferenciaPax.Append(sqllog);
                    sqlVendasPax.Append(sqlPax);
                }
            });
            // The inserts and the VendaPax updates go to the server as two separate batches, and
            // each batch is skipped when it is empty.
            if (sqlConferenciaPax.Length > 0) executaNaoQuery(sqlConferenciaPax.ToString(),false);
            if (sqlVendasPax.Length > 0) executaNaoQuery(sqlVendasPax.ToString(),false);
        }

        /// <summary>
        /// Reverts the conference for the selected passengers under one code. It resets the
        /// VendaPax columns, deletes their ConferenciaPax rows and frees the matching
        /// importacaobilhetes rows. When flgerarcontasfatfornecedor is "1", it then recomputes the
        /// invoice accounts from the ConferenciaPax rows still left under the code. The helpers
        /// built here take the caller's transaction, while the three statements run through this
        /// instance.
        /// </summary>
        public void marcarRegistrosComoNaoConferidos(string[] registrosSelecionados,string dsFaturaConferencia, SqlTransaction transacao, string flgerarcontasfatfornecedor, int idusuarioSession)
        {
            var pdt = new cVendaPax(transacao);
            var pimp = new cImportacaoBilhete(transacao);
            var pconta = new cContas(transacao);

            // Quotes and escapes each selected id and joins them for the IN lists used by all
            // three statements below.
            var selected = string.Join(",", registrosSelecionados.Select(s => "'" + EscapaSql(s) + "'"));
            // Matching both the ids and the conference code means a passenger that has since moved
            // to another code is not reverted; rows with nStatusFornecedor 1 are also left alone.
            var sql = string.Format(@"
                UPDATE  vendapax 
                SET     nStatusFornecedor           = 0,
                        nStatusFornecedorComissao   = 0,
                        vlconferidocob              = 0,      
                        dsfaturaconferencia         = null,
                        dDataConferencia            = null,
                        dDataVencimento             = null,
                        dsFaturaFornecedor          = null,
                        nFormaRecComissao           = 0,
                        idContaFatura               = 0,
                        idContaFaturaComissao       = 0,
                        idusuariodesconferiu        = {0}
                WHERE   idVendaPax in ({1}) AND
                        nStatusFornecedor != 1 and dsfaturaconferencia = '{2}' 
                ", idusuarioSession,selected,EscapaSql(dsFaturaConferencia));

            executaNaoQuery(sql, false);


            // Removes the conference rows so the recalculation below no longer counts them; this
            // delete has to run before recalculavalorfatura.
            sql = "  delete from  ConferenciaPax WHERE   idVendaPax in (" + selected + ")  and dsfaturaconferencia = '" + EscapaSql(dsFaturaConferencia) + "'  ";
            executaNaoQuery(sql, false);

            // Clears the ticket-import rows tied to these passengers and this code, so they count
            // as unused again.
            sql = "update importacaobilhetes set utilizado=null,idvendapax=null,dsFaturaFornecedor=null, dsfaturaconferencia=null where\r\n                idVendaPax in (" + selected + ") AND  dsfaturaconferencia = '" + EscapaSql(dsFaturaConferencia) + "' ";
            executaNaoQuery(sql, false);

            #region Contas e Contas Fatura Para fornecedor - Legado                            
            // The account rebalancing runs only when the flag is exactly "1".
            if (flgerarcontasfatfornecedor == "1")
            {
                DataTable dt = new DataTable();
                dt = pdt.recalculavalorfatura(dsFaturaConferencia);
                decimal vlapagar = 0;
                decimal vlapagarmoedalocal = 0;
                decimal comissaoconta = 0;
                decimal comissaoitemcobmovoedalocal = 0;
                decimal cambiomoeda = 1;
                decimal noites = 1;
                int idContaFatura = 0;
                int idContaFaturaComissao = 0;

                // Accumulates totals across the remaining rows. Charge currency 1 uses rate 1,
                // otherwise ncambiofornecedor; 0 nights counts as 1. Example: APagar 100, rate
                // 5.2, commission 10, 3 nights gives vlapagar 100, local 520, comissaoconta 30 and
                // local commission 156.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (dt.Rows[i]["idMoedacob"].ToString() == "1") { cambiomoeda = 1; } else { cambiomoeda = Convert.ToDecimal(dt.Rows[i]["ncambiofornecedor"]); }
                    if (dt.Rows[i]["nnoites"].ToString() == "0") { noites = 1; } else { noites = Convert.ToInt16(dt.Rows[i]["nnoites"]); }



                    vlapagar += Convert.ToDecimal(dt.Rows[i]["APagar"]);
                    vlapagarmoedalocal += Convert.ToDecimal(dt.Rows[i]["APagar"]) * cambiomoeda;


                    comissaoconta += Convert.ToDecimal(dt.Rows[i]["ncomissaoempresacob"]) * noites;
                    comissaoitemcobmovoedalocal += Convert.ToDecimal(dt.Rows[i]["ncomissaoempresacob"]) * cambiomoeda * noites;

                    // When several rows carry account ids, the last non-empty value read wins.
                    if (!string.IsNullOrEmpty(dt.Rows[i]["idContaFaturaComissao"].ToString())) { idContaFaturaComissao = Convert.ToInt32(dt.Rows[i]["idContaFaturaComissao"]); }
                    if (!string.IsNullOrEmpty(dt.Rows[i]["idContaFatura"].ToString())) { idContaFatura = Convert.ToInt32(dt.Rows[i]["idContaFatura"]); }

                }
                // When nothing is left to pay and no commission remains, the accounts whose
                // idTitulo is the conference code are deleted. Execution continues, so the updates
                // below still run.
                if (vlapagar == 0 && comissaoconta == 0)
                {
                    pconta.AllClean();
                    pconta.addWhere("idTitulo", dsFaturaConferencia);
                    pconta.Delete(idusuarioSession);
                }

                // With a commission account, the commission is added to the invoice totals, and
                // the commission account receives the local-currency commission in vlfatura and
                // vltitulo and the original-currency commission in the *mo columns.
                if (idContaFaturaComissao > 0)
                {
                    vlapagar += comissaoconta;
                    vlapagarmoedalocal += comissaoconta;

                    pconta.AllClean();
                    pconta.addCampo("vlfatura", comissaoitemcobmovoedalocal, true);
                    pconta.addCampo("vltitulo", comissaoitemcobmovoedalocal, true);
                    pconta.addCampo("vlfaturamo", comissaoconta, true);
                    pconta.addCampo("vltitulomo", comissaoconta, true);
                    pconta.addWhere("idconta", idContaFaturaComissao);
                    pconta.Update(idusuarioSession);
                }
                // Rewrites the main invoice account with the recomputed totals: local currency in
                // vlfatura and vltitulo, original currency in vlfaturamo and vltitulomo. In the
                // worked example with a commission account, vlfaturamo becomes 100 + 30 = 130.
                pconta.AllClean();
                pconta.addCampo("vlfatura", vlapagarmoedalocal, true);
                pconta.addCampo("vltitulo", vlapagarmoedalocal, true);
                pconta.addCampo("vlfaturamo", vlapagar, true);
                pconta.addCampo("vltitulomo", vlapagar, true);
                pconta.addWhere("idconta", idContaFatura);
                pconta.Update(idusuarioSession);
            }
            #endregion

        }
        
        /// <summary>
        /// Returns the supplier-invoice grid, one row per passenger with item prices converted to
        /// per-passenger shares. The caller supplies raw SQL fragments: extra columns (select),
        /// extra joins (join), filters (where), text after the fixed ORDER BY p.dsbilhetelocinicial
        /// (orderby), and text after the derived table's closing parenthesis (linhas). The
        /// derived-table alias and any paging filter must therefore come from linhas.
        /// </summary>
        public List<Dictionary<string, object>> BuscarFaturasFornecedor(string sSearch, Int32 iDisplayStart, Int32 iDisplayFinish, string select, string join, string where, string orderby, string linhas)
        {
            // Per-passenger values divide item totals by i.npax, so an item with npax 0 makes the
            // query fail. PrePagto, for example, is (NVALORPREPAGTOCOB plus the item-level
            // payments with null idseqpax) / npax: 300 + 100 over 2 passengers gives 200. Currency
            // 1 sums nvalor; other currencies sum nvalorMO.
            var query = @"
                SELECT  *
                FROM    (
                            Select 	isnull(f.nFormaRecComissao,0) nFormaRecComissao, 
                                    i.iditem, 
                                    CASE nsituacao 
                                            WHEN 0 THEN 'PRO' 
                                            WHEN 1 THEN 'RAS' 
                                            WHEN 2 THEN 'APR' 
                                            WHEN 3 THEN 'CAN' 
                                            ELSE 'X' 
                                    END AS SituacaodaVenda, 
                                    p.dsfaturaconferencia as dsFaturaConferencia, 
                                    p.dsFaturaFornecedor, 
                                    p.dDataConferencia, 
                                    m.idempresa,
                                    i.dslocalizadorhotel as Localizador,
                                    p.dsacompanhante as Acompanhante, 
                                    i.nimportadorvenda as nImportador, 
                                    p.dsbilheteLocInicial as Etickt, 
                                    i.dvencimentofornecedor as vencimento,
                                    i.ddatain,
                                    i.ddataout,
                                    p.dstipoPassagem, 
                                    p.nstatusfornecedor, 
                                    i.idfornecedor, 
                                    f.dsrazao as NomeFornecedor, 
                                    e.dsrazao as nomeemissor,
                                    em.nmunidade as Filial, 
                                    c.dsrazao as nomecliente, 
                                    m.dssolicitante,
                                    m.idvenda, 
                                    i.idseqitens, 
                                    p.idseqpax,  
                                    i.DDATAEMISSAOITEM as DataEmissao, 
                                    mc.dsSimbolo as MoedaCobr,
                                    mo.dsSimbolo as NomeMoeda,  
                                    CONCAT(p.dsSobrenome, '/', p.dsnome) as NomePax,
                                    idVendaPax, 
                                    idFatAgrupada, 
                                    idFatAgrupadaComissao, 
                                    ((SELECT	sum(isnull(nvalor,0)) 
                                        FROM		Pagamentos pg 
                                                        LEFT JOIN	Contas Co on Co.IdConta = pg.IdConta 
                                        where 	co.IdVenda = i.IdVenda)+(m.nTotaldaVenda-m.nPagoCreditoLoja)
                                    ) /i.npax as PgtoCliente,
                        
                                    CAST(CASE i.idmoedacob WHEN 1                                             
                                                    THEN    isnull((NVALORPREPAGTOCOB+isnull((SELECT	sum(nvalor) 
                                                                                              FROM		PagamentosPax pp 
                                                                                              WHERE		pp.idvenda      = i.idvenda 	AND
                                                                                                        pp.idseqitens   = i.Idseqitens  AND
                                                                                                        pp.idseqpax is null),0)) ,0) / npax 
                                    
                                                    ELSE	isnull((NVALORPREPAGTOCOB+isnull((SELECT	sum(nvalorMO) 
                                                                                              FROM		PagamentosPax pp 
                                                                                              WHERE		pp.idvenda		= i.idvenda 	AND
                                                                                                        pp.idseqitens   = i.Idseqitens	AND	
                                                                                                        pp.idseqpax is null),0)) ,0) / npax
                                    end as numeric(18,2)) as PrePagto,
                                    isnull(i.idmoedacob,0) as MoedaCobranca, 
                                    ncambiofornecedor as CambioFornec, 
                                    isnull(nCambioComprado,0) as CambioCompra,
                                    isnull(ntarifaCOB,0) as Tarifa,
                                    isnull(i.idmoeda,0) as MoedaLancada,
                                    cast(isnull(npagodiretoCOB/npax,0) as numeric(18,2)) as PagoDireto,
                                    isnull(ntarifaCOB,0) as TarifaMoeda,
                                    isnull(ntaxaduCOB,0) as TaxaDu,
                                    isnull(ntaxaembarqueCOB+nsegurosCOB+noutrastaxasCOB,0) as Taxas,
                                    isnull(ncomissaooverCOB,0) as ComissaoOver,
                                    isnull(ncomissaonormalCOB,0) as Comissao,
                                    isnull(NTAXACCCFCOB,0) as TaxaAdm,
                                    isnull(ncomissaoempresaCOB,0) as TotalComissao,
                                    isnull(ncomissaoempresa,0) as TotalComissaoOrigem,
                                    cast(isnull(ntotalnetCOB/npax,0) as numeric(18,2)) as  ValorNet,
                                    CAST(CASE i.idmoedacob WHEN 1 
                                                    THEN	(isnull((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((SELECT	SUM(nvalor) 
                                                                                                            FROM	PagamentosPax pp 
                                                                                                            WHERE	pp.idvenda		= i.idvenda 	AND
                                                                                                                    pp.idseqitens	= i.Idseqitens  AND	pp.idseqpax is null),0)) ,0) / npax) -
                                                            (isnull((SELECT SUM(nvalor) 
                                                                     FROM	PagamentosPax pp 
                                                                     WHERE  pp.idvenda		= i.idvenda 	AND pp.idseqitens   = i.Idseqitens	AND
                                                                            pp.idseqpax 	= p.idseqpax),0)) 
                                                    ELSE	((isnull((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((SELECT sum(nvalorMO) 
                                                                                                             FROM	PagamentosPax pp 
                                                                                                             WHERE 	pp.idvenda		= i.idvenda		AND 
                                                                                                                    pp.idseqitens   = i.Idseqitens	AND 
                                                                                                                    pp.idseqpax is null),0)) ,0)  / npax) -
                                                              isnull((SELECT    SUM(nvalorMO) 
                                                                      FROM		PagamentosPax pp 
                                                                      WHERE		pp.idvenda		= i.idvenda 	AND		
                                                                                pp.idseqitens   = i.Idseqitens	AND	
                                                                                pp.idseqpax 	= p.idseqpax),0)) * i.NCAMBIOFORNECEDOR
                                    end as numeric(18,2))	as ValorNetOrigem,
                                    CASE	p.nstatusfornecedor WHEN 1 THEN	(SELECT	MAX(ddatapagamento) 
                                                                                 FROM	PagamentosPax pp 
                                                                                 WHERE	pp.idvenda		= p.idvenda 	AND 
                                                                                        pp.idseqitens   = p.Idseqitens 	AND	
                                                                                        pp.idseqpax 	= p.idseqpax)
                                                                        ELSE	p.dDataConferencia 
                                    END	as dDataPagto, 
                                    CAST(CASE	i.idmoedacob WHEN		1 
                                                    THEN	(isnull((NVALORPREPAGTOCOB+isnull((SELECT	SUM(nvalor) 
                                                                                               FROM		PagamentosPax pp 
                                                                                               WHERE	pp.idvenda		= i.idvenda 	AND	
                                                                                                        pp.idseqitens	= i.Idseqitens 	AND	
                                                                                                        pp.IdSeqPax is null),0)) ,0) / npax) +
                                                             isnull((SELECT	SUM(nvalor) 
                                                                     FROM	PagamentosPax pp 
                                                                     WHERE	pp.idvenda		= i.idvenda 	AND	
                                                                            pp.idseqitens   = i.Idseqitens	AND 
                                                                            pp.idseqpax 	= p.idseqpax),0)
                                                    ELSE	(isnull((NVALORPREPAGTOCOB+isnull(( SELECT	SUM(nvalorMO) 
                                                                                                FROM    PagamentosPax pp 
                                                                                                WHERE	pp.idvenda	    = i.idvenda 	AND 
                                                                                                        pp.idseqitens   = i.Idseqitens	AND	
                                                                                                        pp.IdSeqPax is null),0)) ,0)  / npax) +
                                                             isnull((SELECT	SUM(nvalorMO) 
                                                                     FROM	PagamentosPax pp 
                                                                     WHERE	pp.idvenda		= i.idvenda     AND
                                                                            pp.idseqitens   = i.Idseqitens	AND	
                                                                            pp.idseqpax 	= p.idseqpax),0)   
                                    end as numeric(18,2))	as nTotalPago	
                                    " + select + @"
                                    , ROW_NUMBER() OVER (order by  i.iditem) as RowNumber
                            FROM	vendapax p
                                    LEFT JOIN vendaitens 	i 	on i.idvenda 		= p.idvenda and i.idseqitens = p.idseqitens " + join + @"
                                    LEFT JOIN vendames 		m 	on m.Idvenda 		= i.idVenda
                                    LEFT JOIN Pessoas 		e 	on e.IdPessoa 	    = m.idEmissor
                                    LEFT JOIN Pessoas 		f 	on f.IdPessoa 	    = i.idfornecedor
                                    LEFT JOIN Pessoas 		c 	on c.IdPessoa 	    = m.idCliente
                                    LEFT JOIN Unidades 		em	on em.idunidade	    = m.idempresa
                                    LEFT JOIN Servicos 		s   on s.idservico 	    = i.idservico
                                    LEFT JOIN Moedas 			Mo on Mo.idmoeda    = i.idmoeda
                                    LEFT JOIN Moedas	 	 	Mc on Mc.idmoeda 	= i.idmoedaCob
                            WHERE	0=0 				            
                                    " + where + @"
                            ORDER BY	p.dsbilhetelocinicial " + orderby + @"
                        ) " + linhas + @"
";
            
            return executaQuerySqlListObj(query, false);
        }

        /// <summary>
        /// Lighter grid query: passenger id, row number, item, situation label and name. The status
        /// and currency conditions sit in the vendaitens join, so a passenger failing them keeps
        /// null item columns. Those rows then fail the m.nSituacao filter because the vendames join
        /// yields null. sSearch is appended as raw filter text and linhas after the derived table.
        /// </summary>
        public List<Dictionary<string, object>> BuscarFaturasFornecedor2(string sSearch, string linhas)
        {

            var query = @"

                    
            SELECT  *
            FROM    (
                        Select						
                                                    p.idvendapax,						
                                                    ROW_NUMBER() OVER (order by  p.idvendapax) as RowNumber,
-- 						ROW_NUMBER() as RowNumber2,
                                i.iditem, 
                                CASE nsituacao 
                                        WHEN 0 THEN 'PRO' 
                                        WHEN 1 THEN 'RAS' 
                                        WHEN 2 THEN 'APR' 
                                        WHEN 3 THEN 'CAN' 
                                        ELSE 'X'
                                END AS SituacaodaVenda,
                                CONCAT(p.dsSobrenome, '/', p.dsnome) as NomePax
                        FROM	vendapax p
                                                                    LEFT JOIN vendaitens 	i 	on i.idvenda 		= p.idvenda and i.idseqitens = p.idseqitens  
                                                                    AND (p.nStatusFornecedor <> 1 OR p.nStatusFornecedorComissao <> 1) AND (i.idmoedacob = 0 or i.idmoedacob = 1)
                                                                    LEFT JOIN vendames 		m 	on m.Idvenda 		= i.idVenda
                                                                    LEFT JOIN Pessoas 		e 	on e.IdPessoa 	= m.idEmissor
                                                                    LEFT JOIN Pessoas 		f 	on f.IdPessoa 	= i.idfornecedor
                                                                    LEFT JOIN Pessoas 		c 	on c.IdPessoa 	= m.idCliente
                                                                    LEFT JOIN Unidades 		em	on em.idunidade	= m.idempresa
                                                                    LEFT JOIN Servicos 		s   on s.idservico 	= i.idservico
                                                                    LEFT JOIN Moedas 			Mo on Mo.idmoeda   = i.idmoeda
                                                                    LEFT JOIN Moedas	 	 	Mc on Mc.idmoeda 	= i.idmoedaCob
                                                    WHERE	0=0 				            
                                  AND (m.nSituacao<>3) 
                                                                        -- --AND p.dsTipoPassagem     = 'T'
                            " + sSearch + @"								
--
--

                                                     ) " + linhas + @"
-- 

                ";
            return executaQuerySqlListObj(query, false);
        }

        /// <summary>
        /// Counts the rows BuscarFaturasFornecedor2 would page through, using the same joins and
        /// the caller's raw sSearch filter. COUNT returns an int, so the unboxing cast to Int32
        /// matches.
        /// </summary>
        public Int32 BuscarQuantidadeDeRegistros(string sSearch)
        {
            var query = @"

                Select
                    Count(p.idvendapax) totalDeLinhas
                        FROM	vendapax p
                                                                    LEFT JOIN vendaitens 	i 	on i.idvenda 		= p.idvenda and i.idseqitens = p.idseqitens  
                                                                    AND (p.nStatusFornecedor <> 1 OR p.nStatusFornecedorComissao <> 1) AND (i.idmoedacob = 0 or i.idmoedacob = 1)
                                                                    LEFT JOIN vendames 		m 	on m.Idvenda 		= i.idVenda
                                                                    LEFT JOIN Pessoas 		e 	on e.IdPessoa 	= m.idEmissor
                                                                    LEFT JOIN Pessoas 		f 	on f.IdPessoa 	= i.idfornecedor
                                                                    LEFT JOIN Pessoas 		c 	on c.IdPessoa 	= m.idCliente
                                                                    LEFT JOIN Unidades 		em	on em.idunidade	= m.idempresa
                                                                    LEFT JOIN Servicos 		s   on s.idservico 	= i.idservico
                                                                    LEFT JOIN Moedas 			Mo on Mo.idmoeda   = i.idmoeda
                                                                    LEFT JOIN Moedas	 	 	Mc on Mc.idmoeda 	= i.idmoedaCob
                                                    WHERE	0=0 				            
                                " + sSearch + @"
                                  AND (m.nSituacao<>3) 
                                
            ";

            return (Int32)executaEscalar(query);
        }

        /// <summary>
        /// Counts the passengers already registered on an item. The COUNT result is unboxed
        /// directly to int.
        /// </summary>
        public int QuantidadeDePaxCadastrado(int idVenda, int idSeqItem, bool fechaConexao = true)
        {
            string query = string.Format(@"   SELECT count(idvenda) idvenda
                            FROM    vendapax
                            WHERE   idvenda     = {0} AND
                                    idseqitens  = {1}		
                ", idVenda,idSeqItem);
            
           return (int)executaEscalar(query, fechaConexao);
        }

        /// <summary>
        /// Returns the item's passengers whose receptive record has the given type, newest
        /// idVendaPax first; the inner join drops passengers without a paxReceptivo link.
        /// </summary>
        public List<Dictionary<string, object>> QuantidadePorTipoDepax(int item, string tipoPax, bool fechaConexao = true)
        {
            string query = string.Format(@"  
                SELECT  vp.idvenda, 
                        vp.iditem, 
                        vp.idVendaPax, 
                        vp.idSeqItens, 
                        vp.idSeqPax, 
                        vp.idPaxReceptivo, 
                        pr.flPrincipal
                FROM	VendaPax                vp
				        JOIN	paxReceptivo	pr	ON	pr.idPaxReceptivo = vp.idPaxReceptivo
                WHERE	vp.IDITEM	= {0}	AND
				        pr.tpPax	= '{1}'
                ORDER BY  vp.idVendaPax desc
                ", item, EscapaSql(tipoPax));

            return executaQuerySqlListDynamic(query, fechaConexao, false);
        }

        /// <summary>
        /// Accepts ids as comma-separated text, trimming, escaping and quoting each one: "12, 15"
        /// becomes '12','15'. It returns each passenger's conference code with the item's supplier;
        /// the inner joins drop passengers whose item or supplier is missing.
        /// </summary>
        public List<Dictionary<string, object>> ListaFornecedoresVenda(string paxs,bool fechaConexao = true)
        {
            string query = @"
                SELECT  vp.dsfaturaconferencia, vi.idvenda, vi.IDFORNECEDOR, p.DSRAZAO
                FROM 	VendaPax            vp
                        JOIN	vendaitens  vi  ON	vi.idvenda = vp.idvenda and vp.idSeqItens =  vi.idseqitens
                        JOIN    pessoas     p   ON  p.idpessoa = vi.IDFORNECEDOR
                WHERE vp.idVendaPax IN	(" + string.Join(",", paxs.Split(',').Select(s => "'" + EscapaSql(s.Trim()) + "'")) + @")                
            ";

            return executaQuerySqlListDynamic(query, fechaConexao, false);
        }

        /// <summary>
        /// Counts the item's passengers of one receptive type and also returns the highest IdSeqPax
        /// in the whole sale and the item's NPAX. campoTipoPax is inserted as raw SQL in both the
        /// select list and GROUP BY, so it must name a column or expression valid in both places.
        /// When no passenger has that type, the list is empty rather than holding a zero.
        /// </summary>
        public List<Dictionary<string, object>> QuantidadeAtual(int venda, int item, string tipoPax, string campoTipoPax, bool fechaConexao = true)
        {
            string query = string.Format(@"
                    SELECT  COUNT(idvendapax) totalPaX, 
                            (SELECT TOP(1) IdSeqPax FROM	VendaPax WHERE idvenda = {0} ORDER BY idSeqPax desc) sequencia,
                            vi.NPAX,
                            {1} qtdTipoPax,
                            (SELECT NPAX FROM vendaitens where iditem = {2}) itemNpax
					FROM 	VendaPax	vp
					JOIN	paxReceptivo pr	ON	pr.idPaxReceptivo = vp.idPaxReceptivo
                    JOIN	vendaitens vi ON	vi.iditem = vp.IDITEM
					WHERE	vp.IDITEM	= {3}	 AND
					        pr.tpPax 	= '{4}'
                    GROUP BY vi.NPAX, {5}
                ", venda, campoTipoPax, item, item, EscapaSql(tipoPax), campoTipoPax);

            return executaQuerySqlListDynamic(query, fechaConexao, false);
        }

        /// <summary>
        /// Returns the sale's receptive passengers of a given type that no VendaPax row on this
        /// item points to yet. It uses a RIGHT JOIN with IS NULL as an anti-join. sequencia holds
        /// the highest IdSeqPax on the sale and item, or null when there is none.
        /// </summary>
        public List<Dictionary<string, object>> NaoInseridos(int venda, int item, string tipoPax, bool fechaConexao = true)
        {
            string query = string.Format(@"
	
                    SELECT	ppr.*,
                            (SELECT TOP(1) IdSeqPax FROM	VendaPax WHERE idvenda = {0} AND IDITEM = {1} ORDER BY idSeqPax desc) sequencia
                    FROM	(
					            SELECT	vp.idPaxReceptivo
    					        FROM    VendaPax	vp
							    		JOIN	paxReceptivo	pr	ON	pr.idPaxReceptivo = vp.idPaxReceptivo
    					        WHERE	vp.IDITEM	= {2}	AND
							    		pr.tpPax	= '{3}'
				            ) vvp
				            RIGHT JOIN 
				            ( SELECT    *
					            FROM	paxReceptivo		
					            WHERE	idVenda	    = {4}	AND
								        tpPax       = '{5}'
				            ) ppr ON	ppr.idPaxReceptivo = vvp.idPaxReceptivo
                    WHERE	vvp.idPaxReceptivo IS NULL
            ", venda, item, item, EscapaSql(tipoPax), venda, EscapaSql(tipoPax));

            return executaQuerySqlListDynamic(query, fechaConexao, false);
        }

        /// <summary>
        /// Minimal passenger list for a sale: item, sequence, names and initial ticket, returned as
        /// object dictionaries.
        /// </summary>
        public List<Dictionary<string, object>> listaPaxAPI(int idVenda,  bool fechaConexao = false)
        {
            var sql = string.Format(@"select vp.idseqitens, vp.idseqpax, vp.dsnome, vp.dssobrenome,vp.dsBilheteLocInicial
                            from vendapax vp
                            where idvenda = {0}", idVenda);
            return executaQuerySqlListDynamic(sql,fechaConexao,false);
        }

        /// <summary>
        /// Returns the item's total passengers and those of one receptive type in a single row.
        /// Each branch contributes its count with a zero in the other column, and SUM merges them:
        /// 5 passengers, 2 of the type give (5,0) and (0,2), so 5 and 2. UNION removing an
        /// identical pair only happens for (0,0), which leaves the sums unchanged.
        /// </summary>
        public List<Dictionary<string, object>> QuantidadeTotalPax(int item, string tipoPax)
        {
            string query = string.Format(@"

                SELECT  SUM(totalPax) totalPax, SUM(totalTipoPax) totalTipoPax
                FROM    (
                            SELECT  COUNT(idvendapax) totalPax, 0 totalTipoPax 
                            FROM    vendapax
                            WHERE   iditem = {0}
                            
                            UNION

                            SELECT	0 totalPax, count(vp.idVendaPax) totalTipoPax 
                            FROM	VendaPax	vp
					                JOIN	paxReceptivo pr  ON	pr.idPaxReceptivo = vp.idPaxReceptivo
                            WHERE	vp.IDITEM = {1}  AND
					                pr.tpPax	= '{2}'
                        ) totaisdePax", item, item, EscapaSql(tipoPax));

            return executaQuerySqlListDynamic(query, false, false);
        }

        /// <summary>
        /// Runs the api_Viajantes procedure, passing the dates as N'' text literals and qualPeriodo
        /// as an integer.
        /// </summary>
        public List<Dictionary<string, object>> apiViajantes(string periodoInicial, string periodoFinal,int qualPeriodo)
        {
            var sql = string.Format("EXEC [dbo].[api_Viajantes] @DataInicial = N'{0}', @DataFinal = N'{1}', @QualPeriodo = {2} ", EscapaSql(periodoInicial),EscapaSql(periodoFinal),qualPeriodo);
            var ret = executaQuerySqlListDynamic(sql, false, false);
            return ret;
        }

        /// <summary>
        /// Lists a sale's passengers with their refund state, supplier, service, user and linked
        /// emissive and received refunds; rows named 'REEMBOLSO' are left out. The status CASE
        /// takes the first branch that matches, top to bottom. The join to reembolsos_recebidos is
        /// per passenger, so a passenger with several received refunds appears once per refund.
        /// </summary>
        public DataTable listaVendaPaxReembolso(int idVenda)
        {
            string query = string.Format(@"select
	                            pax.idVenda,
	                            pax.idVendaPax,
	                            pax.idSeqItens,
	                            pax.idSeqPax,
	                            REPLACE(REPLACE(ISNULL(pax.dsSobrenome, '') + '/ ' + ISNULL(pax.dsNome, ''), ' MR', ''), ' MRS', '') AS Nome,
	                            item.DSLOCALIZADORHOTEL AS dsLocalizador,
	                            CONVERT(varchar, item.DDATAIN,  103) AS DDATAIN,
	                            CONVERT(varchar, item.DDATAOUT, 103) AS DDATAOUT,
                                forn.idPessoa as idfornecedor,
	                            forn.dsRazao NomeFornecedor,
	                            ser.dsNome NomeServico,	                     
                                case when pax.tipoStatus = 'CLIENTE' and pax.dsSolicitouReembolso = 'C' then 'REEMB. AO CLIENTE' 
	                                when pax.idReembolsosEmissivo > 0 and pax.dsSolicitouReembolso = 'S' then 'REEMB. AO CLIENTE/SOLIC. DO FORNECEDOR'  --para quando o reemb. ao cliente já estiver feito
			                            when pax.idReembolsosEmissivo = 0 and pax.tipoStatus = 'FORNECEDOR' and pax.dsSolicitouReembolso = 'S' then 'SOLIC. DO FORNECEDOR'  -- para quando o reemb. ao cliente não foi feito ainda
	                                    when pax.tipoStatus = 'FORNECEDOR' and pax.dsSolicitouReembolso = 'F' then 'REEMB. DO FORNECEDOR'
                                        when pax.tipoStatus = 'AMBOS' then 'REEMB. CLIENTE/FORNECEDOR' 
	                            ELSE ''
	                            END as dsSolicitouReembolso,
	                             pax.dDataSolReembolso,
	                            pax.idUsuarioReembolso,
	                            u.nmusuario NomeUsuario,
                                isnull( pax.idReembolsosEmissivo,0) as idReembolsosEmissivo,
                                re.idItem as itemReembolso,
	                            re.idconta as idcontaReembolso,
	                            pax.dsTrechoReembolso,
	                            pax.dsObsSolReembolso,
	                            isnull(rr.idreembolso,0) as idReembolsosRecebidos,	                            
	                            rr.datapagamento,
                                item.IDMOEDA,
	                            mo.dssigla as moedacob,
	                            pax.tipoStatus,
	                            isnull(pax.agrupaReembRecebidos,0) as agrupaReembRecebidos,
	                            (select count(vp.idReembolsosEmissivo)
		                            from VendaPax vp where vp.idvenda = pax.idvenda and vp.idReembolsosEmissivo = pax.idReembolsosEmissivo) as qtdeEmissivo,
	                            (select count(rr.idreembolso) as qtdeRecebidos
		                            from reembolsos_recebidos rr
		                            where rr.idvenda = pax.idvenda and rr.agrupaReembRecebidos = pax.agrupaReembRecebidos) as qtdeRecebidos
                            FROM VendaPax AS pax
                            LEFT OUTER JOIN VendaItens AS item ON pax.IDITEM = item.IDITEM
                            LEFT OUTER JOIN Pessoas forn on forn.idpessoa = item.IDFORNECEDOR
                            LEFT OUTER JOIN Servicos ser on ser.IdServico = item.IDSERVICO
                            LEFT OUTER JOIN usuarios u on u.idusuario = pax.idUsuarioReembolso
                            LEFT OUTER JOIN moedas mo on mo.idmoeda = item.idmoedacob  
                            LEFT OUTER JOIN reembolsos_emissivo re on re.idVenda = pax.idVenda  and re.idReembolsosEmissivo = pax.idReembolsosEmissivo
                            LEFT OUTER JOIN reembolsos_recebidos rr on rr.idVenda = pax.idVenda  and rr.idVendaPax = pax.idVendaPax
                            WHERE pax.idVenda = {0} AND pax.dsNome <> 'REEMBOLSO' ", idVenda);
            // Appended after string.Format, so this ordering text is not run through formatting.
            query += " order by pax.dsNome, pax.dsSobrenome, idSeqItens, idSeqPax ";

            return executaQuerySql(query);
        }

        /// <summary>
        /// Plain holder for one passenger's basic details. DataNascimento is a string, so its
        /// format is whatever the code filling it uses.
        /// </summary>
        public class Pax
        {
            public int SequenciaPax { get; set; }
            public string Nome { get; set; }
            public string Sobrenome { get; set; }
            public string Documento { get; set; }
            public string DataNascimento { get; set; }
            public string Telefone { get; set; }
            public string Acompanhante { get; set; }
            public string Email { get; set; }
            public string PaxOriginal { get; set; }
        }

    }
}
