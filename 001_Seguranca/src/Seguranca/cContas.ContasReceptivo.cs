/*
 * Reads and writes rows of the contas and lancamentos tables for sales, scales and card payments.
 * Each method builds SQL text with string.Format and runs it through the inherited query helpers.
 * Where a method runs several statements, only the last helper call receives the fechaConexao
 * flag, and the earlier ones pass false. GerarContasEscala fills fields on the cContas instance it
 * is given with addCampo, inserts that row and then clears the fields. FormatarValorSql turns
 * loosely typed inputs into SQL literals for the methods that take object or dictionary arguments.
 */
namespace Seguranca {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    
    
    public partial class cContas : cGeradorSql {
        
        /// <summary>
        /// Returns all contas rows of one title, renaming some columns for the caller (idparcela as
        /// parcela, dsnfautorizacao as nrnotafiscal). idTitulo is an int, so formatting it into the
        /// SQL always yields a plain number.
        /// </summary>
        public System.Data.DataTable BuscarPagamentosPorTitulo(int idTitulo) {
            string sqlBusca = @" select idparcela as parcela, 
	                           vltitulo, 
	                           vltitulomo, 
	                           dtvencimento as dtvencimentomo, 
                               dsnfautorizacao as nrnotafiscal, 
	                           idconta, 
	                           idtitulo
                         from contas 
                         where idtitulo = {0}";
            
            // Formatando a query com os parâmetros fornecidos
            sqlBusca = string.Format(sqlBusca, idTitulo);
            
            // Executando a query e retornando o resultado
            return this.executaQuerySql(sqlBusca, true);
        }
        
        public System.Collections.Generic.Dictionary<string, object> ListaContasReceptivo(string origem, bool fechaConexao) {
            // With origem "MAPA" the unit id comes from a subquery on the parametro row
            // unidadereceptivo. Any other origin, including null, uses unit 1. The resulting text
            // replaces {0} in the WHERE clause.
            string unidadeReceptivo = ((origem == "MAPA") 
                        ? "(SELECT vlparametro FROM parametro WHERE nmparametro = \'unidadereceptivo\')" : "1");
            // All joins are inner joins, so a parametroscontabeis row whose account or category
            // reference has no match yields no result.
            string sql = @"
                SELECT  pc.contaReceitaReceptivo  idReceitaReceptivo, --idconta_rec,
				        crec.dscodcontabil  receitaReceptivo,
				        nDespesaGuia  idContaGuia,
				        cguia.dscodcontabil  contaGuia,
				        nDespesaEstac idContaEstaciomaneto,
				        cesta.dscodcontabil  contaEstacionamento,
				        cforn.idcontacontabil idContaFornecedor, --idconta_fornece,
				        cforn.dscodcontabil	contaFornecedor, --dsconta_fornece,
                        pc.tituloTransfer,
				        pc.tituloEstacionamento,
				        pc.tituloGuia,
				        pc.tituloResgate,
				        pc.tituloParada,
				        pc.categoriaTransporte,
				        pc.categoriaEstacionamento,
				        pc.categoriaGuia,
 				        tpTran.idcontacontabil contabilTransporte,
				        tpEsta.idcontacontabil contabilEstacionamento,
				        tpGuia.idcontacontabil contabilguia
                FROM 	parametroscontabeis     pc
				        JOIN contascontabeis	cguia 	ON	 cguia.idcontacontabil	= pc.nDespesaGuia
				        JOIN contascontabeis	cesta  	ON	 cesta.idcontacontabil	= pc.nDespesaEstac
				        JOIN contascontabeis	crec    ON	 crec.idcontacontabil 	= pc.contaReceitaReceptivo
				        JOIN contascontabeis	cforn 	ON	 cforn.idcontacontabil 	= pc.contaFornecedorReceptivo
                        JOIN tipoCategoria	    tpTran 	ON	 tpTran.idtpcategoria 	= pc.categoriaTransporte
                        JOIN tipoCategoria	    tpEsta 	ON	 tpEsta.idtpcategoria 	= pc.categoriaEstacionamento
                        JOIN tipoCategoria	    tpGuia 	ON	 tpGuia.idtpcategoria 	= pc.categoriaGuia
                WHERE 	pc.idunidade = {0}
            ";
            // Only the first row is returned as a column-to-value map. When nothing matches, the
            // map is empty, so callers must check for keys before reading them.
            Dictionary<string, object> result = new Dictionary<string, object>();
            List<Dictionary<string, object>> dataList = this.executaQuerySqlListDynamic(string.Format(sql, unidadeReceptivo), fechaConexao, false);
            if (dataList.Any()) 
                result = dataList[0];
            
            return result;
        }
        
        /// <summary>
        /// Removes the entries generated for a set of items of one scale and supplier. For every
        /// service except FATPAGARITEM, it first zeroes a value column in vendaitens for the whole
        /// scale.
        /// </summary>
        public void DeletarContasMapaPorTipoFornecedor(string itens, int escala, int fornecedor, string servico, bool fechaConexao=true) {
            string sql = "";
            if ((servico != "FATPAGARITEM")) {
                // "FATPAGARGUIA" maps to VLGUIA and "FATPAGARPARADA" to VLPARADA. Any other value,
                // null included, maps to VLRESGATE.
                string campoVendaItem = ((servico == "FATPAGARGUIA") 
                            ? "VLGUIA" : ((servico == "FATPAGARPARADA") ? "VLPARADA" : "VLRESGATE"));
                sql = string.Format(@"
                    UPDATE vendaitens set {0} = 0
                    WHERE idescala = ({1});
                ", campoVendaItem, escala);
                // This update runs before the item list is checked, so it happens even when itens
                // is empty.
                this.executaNaoQuery(sql, false);
            }
            
            if (string.IsNullOrEmpty(itens)) 
                return;

            // Keeps only the trimmed comma-separated pieces that parse as long. For example, " 12,
            // abc,7 " becomes "12,7". If no piece survives, the method returns before building an
            // empty IN ().
            itens = string.Join(",", itens.Split(',').Select(i => i.Trim()).Where(i => { long numero; return long.TryParse(i, out numero); }));
            if (string.IsNullOrEmpty(itens)) 
                return;

            // Null becomes an empty string, and single quotes are doubled so the value stays
            // inside the quoted '{3}' literal.
            string servicoSql = (servico ?? "").Replace("'", "''");
            
            // Matches contas to the listed items through idvenda plus idseqitens, limited to this
            // scale, supplier (idcreddev) and operation.
            sql = string.Format(@"
                    DELETE  c
                    FROM    contas c
							JOIN vendaitens	vi	ON	vi.idvenda = c.idvenda and vi.idseqitens	= c.idseqitens
                    WHERE	vi.iditem       IN  ({0})       AND
							c.idescala 		=   {1}        AND
							c.idcreddev 	=   {2}    AND
							c.dsoperacao 	=   '{3}';
                ", new object[] {
                        itens,
                        escala,
                        fornecedor,
                        servicoSql});
            this.executaNaoQuery(sql, false);
            // In lancamentos the supplier is stored in idexterno and the operation in
            // dsoperacaocontas.
            sql = string.Format(@"
                    DELETE  l   
                    FROM    lancamentos l
                    WHERE  	l.idescala			= {0}      AND				
							l.idexterno 		= {1}	AND
							l.dsoperacaocontas  = '{2}' 	AND
							l.iditem			IN ({3});

                ", new object[] {
                        escala,
                        fornecedor,
                        servicoSql,
                        itens});
            this.executaNaoQuery(sql, false);
            // Commission entries (FATCOMISSAOITEM) for the same items are deleted whatever their
            // scale or supplier. As the last statement, only this call receives fechaConexao.
            sql = ("\r\n                    DELETE  l   \r\n                    FROM    lancamentos l\r\n\t\t\t\t    WHERE   l.dsoperacaocontas  = \'FATCOMISSAOITEM\' AND\r\n\t\t\t\t            l.iditem\t\t\tIN ("
                        + (itens + ");                \r\n            "));
            this.executaNaoQuery(sql, fechaConexao);
        }
        
        /// <summary>
        /// Inserts one contas row for a scale item, but only when valorLancamento is above zero.
        /// item must contain Venda, Sequencia, Escala, DataReserva, Servico, Unidade, Localizador
        /// and CentroCusto, or the dictionary lookup throws before Insert. The fields go onto the
        /// contas argument, not this.
        /// </summary>
        public void GerarContasEscala(cContas contas, Dictionary<string, dynamic> item, decimal valorLancamento, int fornecedor, int receber, int tipoTitulo, int categoria, string operacao, int parcela, int contaContabil, int usuario) {
            if ((valorLancamento <= 0)) 
                return;
            
            // The sale id fills both idtitulo and idvenda. Later, Unidade fills both idunidade and
            // idempresa.
            contas.addCampo("idtitulo", item["Venda"]);
            contas.addCampo("idvenda", item["Venda"]);
            contas.addCampo("idseqitens", item["Sequencia"]);
            contas.addCampo("idescala", item["Escala"]);
            contas.addCampo("idescala", item["Escala"]);
            // The reservation date serves as both emission and due date.
            contas.addCampo("dtemissao", item["DataReserva"]);
            contas.addCampo("dtvencimento", item["DataReserva"]);
            contas.addCampo("idmoeda", 1, true);
            // The same amount goes into all four value columns: fatura and titulo, each with and
            // without the mo suffix.
            contas.addCampo("vlfaturamo", valorLancamento, true);
            contas.addCampo("vltitulomo", valorLancamento, true);
            contas.addCampo("vlfatura", valorLancamento, true);
            contas.addCampo("vltitulo", valorLancamento, true);
            contas.addCampo("dsobservacao", "", true);
            contas.addCampo("idcreddev", fornecedor, true);
            contas.addCampo("idservico", item["Servico"]);
            contas.addCampo("idunidade", item["Unidade"]);
            contas.addCampo("idempresa", item["Unidade"]);
            contas.addCampo("naberfech", 0, true);
            contas.addCampo("tpconta", receber, true);
            contas.addCampo("idtptitulo", tipoTitulo, true);
            contas.addCampo("idcategoria", categoria, true);
            contas.addCampo("dsnfautorizacao", item["Localizador"]);
            contas.addCampo("dsoperacao", operacao, true);
            // parcela fills both idparcela and nrparcelas, so a value of 1 records installment 1
            // of 1.
            contas.addCampo("idparcela", parcela, true);
            contas.addCampo("nrparcelas", parcela, true);
            contas.addCampo("idPartida", contaContabil, true);
            contas.addCampo("idcentrocusto", item["CentroCusto"]);
            // AllClean runs after Insert so the same object can be filled again. If Insert throws,
            // AllClean is skipped and the added fields remain on the object.
            contas.Insert(usuario);
            contas.AllClean();
        }
        
        /// <summary>
        /// Returns the earliest due date among open (naberfech = 0) contas of the sale and creddev.
        /// financiamento must hold the keys "Venda" and "idcreddev".
        /// </summary>
        public System.DateTime BuscarVencimentoReal(System.Collections.Generic.Dictionary<string, object> financiamento, bool fechaConexao=false) {
            string sql = string.Format(@"
                SELECT  top(1) con.dtvencimento 
                FROM    contas con 
                WHERE   con.idvenda     = {0}    AND	
                        con.idcreddev   = {1}  AND 
                        con.naberfech   = 0 
                ORDER BY con.dtvencimento asc
            ", FormatarValorSql(financiamento["Venda"]), FormatarValorSql(financiamento["idcreddev"]));
            object result = this.executaEscalar(sql, fechaConexao);
            // If no row matches or the value fails funcoes.ValidarData, 0001-01-01 is returned as
            // a "not found" value instead of throwing.
            if (!funcoes.ValidarData(System.Convert.ToString(result))) 
                return System.Convert.ToDateTime("0001-01-01");
            
            return System.Convert.ToDateTime(result);
        }

        /// <summary>
        /// Calls the stored procedure with four positional arguments. Each argument goes through
        /// FormatarValorSql, so null is sent as NULL and text is quoted.
        /// </summary>
        public List<Dictionary<string, object>> getExtratosGruposPacotesContas(object idPacote, object idCliente, object abertoFechado, object statusPacote) {
            string sql = "exec dbo.CTAS_EXTRATO_GRUPOS_PACOTES {0},{1},{2},{3}";
            sql = string.Format(sql, FormatarValorSql(idPacote), FormatarValorSql(idCliente), FormatarValorSql(abertoFechado), FormatarValorSql(statusPacote));
            return this.executaQuerySqlListObj(sql, false);        
        }

        /// <summary>
        /// Maps null or DBNull to NULL and bool to 1 or 0. Text that parses as a signed decimal,
        /// such as "-12.5" or "007", is returned unquoted. Anything else, dates included, is quoted
        /// with its single quotes doubled: d'agua becomes 'd''agua'.
        /// </summary>
        private static string FormatarValorSql(object valor) {
            if (valor == null || valor is DBNull) 
                return "NULL";
            if (valor is bool) 
                return ((bool)valor) ? "1" : "0";
            // Invariant culture keeps '.' as the decimal separator, so 1.5m becomes "1.5" rather
            // than a culture-specific "1,5" that would split the SQL argument.
            string texto = Convert.ToString(valor, CultureInfo.InvariantCulture) ?? "";
            decimal numero;
            if (decimal.TryParse(texto, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out numero)) 
                return texto;
            return "'" + texto.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Returns nCambio for the card entry with the given idlancamento. isnull turns a null
        /// column into 0, and any failure returns the initial 0.
        /// </summary>
        public decimal getCambioCartoesdaVenda(int idCartoesDaVenda) {
            decimal vlRetorno = 0.0M;
            try {
                string sql = " select top(1) isnull(nCambio,0) nCambio from cartoesdavenda where idlancamento = {0} ";
                sql = string.Format(sql, idCartoesDaVenda);
                // The cast is an unbox, so it only succeeds if the scalar is a boxed decimal. A
                // missing row gives null, and the cast then throws and is caught.
                vlRetorno = (decimal)this.executaEscalar(sql, false);
                return vlRetorno;
            } catch {
                return vlRetorno;
            }
        }

        /// <summary>
        /// Same pattern for nNumParcelas, which the query aliases as nCambio. It returns 0 on a
        /// missing row, a null value or any exception.
        /// </summary>
        public int getParcelasCartoesdaVenda(int idCartoesDaVenda) {
            int vlRetorno = 0;
            try {
                string sql = " select top(1) isnull(nNumParcelas,0) nCambio from cartoesdavenda where idlancamento = {0} ";
                sql = string.Format(sql, idCartoesDaVenda);
                // The unbox to int only succeeds when the column comes back as a boxed Int32.
                vlRetorno = (int)this.executaEscalar(sql, false);
                return vlRetorno;
            } catch {
                return vlRetorno;
            }
        }
    }
}
