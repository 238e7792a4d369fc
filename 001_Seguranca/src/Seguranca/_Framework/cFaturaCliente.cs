/*
 * Reads and writes client invoice ("fatura") data in SQL Server by building T-SQL text and running
 * it through the query helpers inherited from cGeradorSql. geraFaturaCliente creates a new invoice
 * inside a caller's transaction, taking its number from a sequence record inserted first. Most
 * other public methods run one query and return a DataTable or a list of dictionaries, or update
 * or delete rows by invoice number. ListaFaturas(int, bool) is the one multi-step path: it loads a
 * client header, then calls the private ListaFaturas overload for the current base and then the
 * previous-year base, and that overload passes rows to MontaFaturaCliente to build nested Cliente,
 * Fatura, Fechamento and Vencimento objects. Text arguments go through EscapaSql or LiteralSql,
 * while integers and dates are formatted straight into the statement text.
 */
using Seguranca;
using System;
using System.Data;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace Seguranca
{
    /// <summary>
    /// Works on the FaturaCliente table, whose name is handed to the base constructor; the nested
    /// classes at the end are the shapes filled by the portal listing path.
    /// </summary>
    public class cFaturaCliente : cGeradorSql
    {
        /// <summary>
        /// Builds an instance with no transaction: the base receives a null SqlTransaction and an
        /// empty string, so connection handling is left to cGeradorSql.
        /// </summary>
        public cFaturaCliente() : base("FaturaCliente", (System.Data.SqlClient.SqlTransaction)null, "")
        {
        }

        /// <summary>
        /// Joins an existing transaction: when one is given, both trasacao and conexao are taken
        /// from it, so later queries run on that transaction's connection. A null argument leaves
        /// the defaults set by base("FaturaCliente") unchanged.
        /// </summary>
        public cFaturaCliente(System.Data.SqlClient.SqlTransaction ttransacao) : base("FaturaCliente")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }

        }

        /// <summary>
        /// Makes a value fit inside a single-quoted SQL literal by doubling every apostrophe; null
        /// becomes an empty string. Example: d'agua becomes d''agua. The caller still has to supply
        /// the surrounding quotes.
        /// </summary>
        private static string EscapaSql(object valor)
        {
            return valor == null ? "" : valor.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Returns a complete quoted SQL literal. One pair of surrounding apostrophes is stripped
        /// first, so callers may pass raw or already quoted text; the inside is then escaped and
        /// quoted again. Example: 'x'y' is stripped to x'y, escaped to x''y and returned as 'x''y'.
        /// Null gives ''.
        /// </summary>
        private static string LiteralSql(string valor)
        {
            var texto = valor ?? "";
            // The Length >= 2 test keeps a lone apostrophe from counting as both the opening and
            // the closing quote.
            if (texto.Length >= 2 && texto.StartsWith("'") && texto.EndsWith("'"))
            {
                // Removes exactly one leading and one trailing apostrophe; any inner ones are left
                // for EscapaSql to double.
                texto = texto.Substring(1, texto.Length - 2);
            }
            return "'" + EscapaSql(texto) + "'";
        }

        /// <summary>
        /// Creates one invoice and returns its number as a string. A sequence row is inserted
        /// first, and its generated key (sequencia.chave) becomes nrfatura; the invoice row is then
        /// inserted with that number. vlfatura starts at 0, dtemissao is the local date at call
        /// time, and every date is written as yyyy-MM-dd text. The work is done on new objects, not
        /// on this instance's own field list.
        /// </summary>
        public string geraFaturaCliente(DateTime dtvencimento, string idcliente, string idemissor, string idunidade, DateTime dtinicial, DateTime dtfinal, string situacao, string bsp, string opcaoFatura, string dsobservacoes, object idusuario, System.Data.SqlClient.SqlTransaction ttransacao)
        {
            var sequencia = new cSequenciaControle(ttransacao);
            // The invoice writer is bound to the sequence object's transaction rather than to
            // ttransacao directly, so both inserts share the transaction cSequenciaControle holds.
            cFaturaCliente gerafatura = new cFaturaCliente(sequencia.trasacao);

            sequencia.addCampo("dsprocedimento", "FATURA CLIENTE", true);
            // Has to run before chave is read, because the invoice number is taken from the key
            // this insert produces.
            sequencia.Insert(idusuario);
            var nrfatura = sequencia.chave.ToString();

            gerafatura.addCampo("nrfatura", sequencia.chave, true);
            gerafatura.addCampo("dtvencimento", dtvencimento.ToString("yyyy-MM-dd"), true);
            gerafatura.addCampo("dsobservacoes", dsobservacoes, true);
            gerafatura.addCampo("idcliente", idcliente, true);
            gerafatura.addCampo("idemissor", idemissor, true);
            gerafatura.addCampo("idunidade", idunidade, true);
            gerafatura.addCampo("situacao", situacao, true);
            // The bsp argument is stored in the fornecedor column.
            gerafatura.addCampo("fornecedor", bsp, true);
            gerafatura.addCampo("opcaoFatura", opcaoFatura, true);
            gerafatura.addCampo("dtinicial", dtinicial.ToString("yyyy-MM-dd"), true);
            gerafatura.addCampo("dtfinal", dtfinal.ToString("yyyy-MM-dd"), true);
            gerafatura.addCampo("vlfatura", 0, true);
            gerafatura.addCampo("idusuario", idusuario, true);
            gerafatura.addCampo("dtemissao", DateTime.Now.ToString("yyyy-MM-dd"), true);
            gerafatura.Insert(idusuario);

            return nrfatura;
        }

        /// <summary>
        /// Builds the portal view of one client. Header data comes from the first row of
        /// fechamento_cliente_cabeca; invoices come from the current database and, when it exists,
        /// from the previous-year database. Faturas are appended in that order, current base first.
        /// faturaCompleta decides whether each invoice also gets its sale and due-date lines.
        /// </summary>
        public Cliente ListaFaturas(int idcliente, bool faturaCompleta = false)
        {
            var query = $@"
                            DECLARE	@return_value int
                            EXEC	@return_value = [dbo].[fechamento_cliente_cabeca]
                                    @Cliente ={idcliente}
                            SELECT	'Return Value' = @return_value";
            try
            {
                var dt = this.executaQuerySql(query);

                // Only row 0 is read; an empty result makes Rows[0] throw, and the exception
                // leaves the method. UnidadeLogo is the urlPortal app setting joined directly to
                // the stored logo path, with no separator added between them.
                var Cliente = new Cliente()
                {
                    Nome = dt.Rows[0]["dsRazao"].ToString(),
                    Telefone = dt.Rows[0]["dsTelefones"].ToString(),
                    Email = dt.Rows[0]["dsEmail"].ToString(),
                    Cnpj = dt.Rows[0]["CnpjCliente"].ToString(),
                    Endereco = dt.Rows[0]["EnderecoCliente"].ToString(),
                    NumeroPredial = dt.Rows[0]["NrCliente"].ToString(),
                    Bairro = dt.Rows[0]["BairroCliente"].ToString(),
                    Cep = dt.Rows[0]["CepCliente"].ToString(),
                    Cidade = dt.Rows[0]["CidadeCliente"].ToString(),
                    Uf = dt.Rows[0]["UFCliente"].ToString(),
                    Unidade = dt.Rows[0]["unidade"].ToString(),
                    Empresa = dt.Rows[0]["empresa"].ToString(),
                    UnidadeEndereco = dt.Rows[0]["enderecounidade"].ToString(),
                    UnidadeNumeroPredial = dt.Rows[0]["numpredialunidade"].ToString(),
                    UnidadeCidade = dt.Rows[0]["dscidade"].ToString(),
                    UnidadeBairro = dt.Rows[0]["bairrounidade"].ToString(),
                    UnidadeUf = dt.Rows[0]["UFUnidade"].ToString(),
                    UnidadeCnpj = dt.Rows[0]["cnpjunidade"].ToString(),
                    UnidadeEmail = dt.Rows[0]["emailunidade"].ToString(),
                    UnidadeTelefone = dt.Rows[0]["telefoneunidade"].ToString(),
                    UnidadeLogo = System.Configuration.ConfigurationManager.AppSettings["urlPortal"] + dt.Rows[0]["logounidade"].ToString(),
                    DadosBancarios = dt.Rows[0]["dsdadosbancarios"].ToString()
                };

                // When no current base is configured, nothing more is loaded, not even the
                // previous-year base, and the client comes back with an empty Faturas list.
                var baseAtual = this.RecuperaBaseAtual();
                if (!string.IsNullOrEmpty(baseAtual))
                {
                    // Situation value 2 is passed for the current base and 0 for the previous one.
                    // It reaches only the per-invoice detail procedures, not the invoice list
                    // query.
                    this.ListaFaturas(idcliente, 2, baseAtual, Cliente, faturaCompleta);

                    var baseAnterior = this.RecuperaBaseAnterior();
                    if (!string.IsNullOrEmpty(baseAnterior))
                    {
                        this.ListaFaturas(idcliente, 0, baseAnterior, Cliente, faturaCompleta);
                    }
                }

                return Cliente;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads one client's invoices from the named database into Cliente.Faturas. The list
        /// procedure is called with fixed arguments: empty dates, all periods, all options, and
        /// only invoices flagged as made available to the client. For one specific database name, a
        /// second history procedure also runs and its rows are added without detail lines.
        /// </summary>
        private void ListaFaturas(int idcliente, byte situacao, string bancoDados, Cliente Cliente, bool faturaCompleta)
        {

            // bancoDados is placed in brackets as the database part of a three-part procedure
            // name, so it must hold a database name.
            var consulta = $@"
                            DECLARE	@return_value int
                            
                            EXEC	@return_value = [{bancoDados}].[dbo].fechamento_cliente_listafatura_portal
                                    @DataInicial = N'',
                                    @DataFinal = N'',
                                    @Qualperiodo = 0,
                                    @situacao =0,  --  0- com pendencia   1-sem pendencia  2-Todas
                                    @Cliente ={idcliente},
                                    @OpcaoFatura = 0,  -- 1 A RECEBER      2 -A PAGAR   -- 0-Todas
                                    @Emissor = 0,  ---0
                                    @Filial = 0,  ---0
                                    @Bsp = 2,  --0,1,  2-Todos
                                    @DisponibilizarParaCliente = 1   -- 0-nao   -sim ---Passar 1 para pegar apenas os disponibilizados
                                    
                            SELECT	'Return Value' = @return_value";
            var dt = this.executaQuerySql(consulta);
            // An empty result adds nothing, because MontaFaturaCliente is skipped rather than
            // called with zero rows.
            if (dt.Rows.Count > 0)
            {
                this.MontaFaturaCliente(situacao, dt, Cliente, bancoDados, faturaCompleta);
            }

            // Exact, case-sensitive comparison; any other database name skips the history query.
            if (bancoDados == "dbBriverix-frt")
            {
                var consulta2 = $@"
                            DECLARE	@return_value int
                            
                            EXEC	@return_value = [{bancoDados}].[dbo].fechamento_cliente_listafatura_portal_hitorico
                                    @DataInicial = N'',
                                    @DataFinal = N'',
                                    @Qualperiodo = 0,
                                    @situacao =1,  --  0- com pendencia   1-sem pendencia  2-Todas
                                    @Cliente ={idcliente},
                                    @OpcaoFatura = 0,  -- 1 A RECEBER      2 -A PAGAR   -- 0-Todas
                                    @Emissor = 0,  ---0
                                    @Filial = 0,  ---0
                                    @Bsp = 2,  --0,1,  2-Todos
                                    @DisponibilizarParaCliente = 1   -- 0-nao   -sim ---Passar 1 para pegar apenas os disponibilizados
                                    
                            SELECT	'Return Value' = @return_value";
                // dt is reused for the history result; the first result has already been consumed
                // above.
                dt = this.executaQuerySql(consulta2);
                if (dt.Rows.Count > 0)
                {
                    // semHistorico = false makes MontaFaturaCliente skip the detail queries for
                    // these rows, even when faturaCompleta is true.
                    this.MontaFaturaCliente(situacao, dt, Cliente, bancoDados, faturaCompleta, false);
                }
            }
        }

        /// <summary>
        /// Turns each row of an invoice list into a Fatura and appends it to Cliente.Faturas in row
        /// order. Dates become dd/MM/yyyy strings, and emission also keeps HH:mm:ss; Situacao comes
        /// from VerificarSituacaoDaFatura. When semHistorico and faturaCompleta are both true, two
        /// more procedures run for each invoice, so every row costs two extra queries.
        /// </summary>
        private void MontaFaturaCliente(byte situacao, DataTable dt, Cliente Cliente, string BancoDeDados, bool faturaCompleta, bool semHistorico = true)
        {
            for (var i = 0; i < dt.Rows.Count; i++)
            {
                // Convert.ToInt32, ToDecimal and ToDateTime throw on DBNull, so the list procedure
                // must return non-null values in these columns.
                var f = new Fatura()
                {
                    FaturaNumero = Convert.ToInt32(dt.Rows[i]["nrfatura"]),
                    FaturaValor = Convert.ToDecimal(dt.Rows[i]["vlfatura"]),
                    ClienteId = Convert.ToInt32(dt.Rows[i]["idcliente"]),
                    Cliente = dt.Rows[i]["dscliente"].ToString(),
                    Emissor = dt.Rows[i]["dsusuario"].ToString(),
                    DataInicial = Convert.ToDateTime(dt.Rows[i]["dtinicial"]).ToString("dd/MM/yyyy"),
                    DataFinal = Convert.ToDateTime(dt.Rows[i]["dtfinal"]).ToString("dd/MM/yyyy"),
                    DataVencimento = Convert.ToDateTime(dt.Rows[i]["dtvencimento"]).ToString("dd/MM/yyyy"),
                    DataEmissao = Convert.ToDateTime(dt.Rows[i]["dtemissao"]).ToString("dd/MM/yyyy HH:mm:ss"),
                    Situacao = VerificarSituacaoDaFatura(dt.Rows[i]),
                    Pago = Convert.ToDecimal(dt.Rows[i]["valorpago"]),
                    Saldo = Convert.ToDecimal(dt.Rows[i]["saldo"]),
                    Tarifas = Convert.ToDecimal(dt.Rows[i]["vltarifas"]),
                    Taxas = Convert.ToDecimal(dt.Rows[i]["vltaxas"]),
                    TaxasDU = Convert.ToDecimal(dt.Rows[i]["vltaxasdu"]),
                    Repassado = Convert.ToDecimal(dt.Rows[i]["vlrepassado"]),
                    CCFinanciado = Convert.ToDecimal(dt.Rows[i]["vlccfinanciado"]),
                    Entrada = Convert.ToDecimal(dt.Rows[i]["vlentrada"]),
                    Impostos = Convert.ToDecimal(dt.Rows[i]["vlimpostos"]),
                    Reembolso = Convert.ToDecimal(dt.Rows[i]["vlreembolsos"]),
                };

                // Details load only for non-history rows requested in full; otherwise Fechamentos
                // and Vencimentos stay null.
                if (semHistorico)
                {
                    if (faturaCompleta)
                    {

                        #region fechamento_cliente_listavendasSemPct

                        // The situacao byte from the caller (2 or 0) is forwarded here as
                        // @Situacao, against the same database the invoice came from.
                        var consulta2 = $@"
                                    DECLARE	@return_value int

                                    EXEC	@return_value = [{BancoDeDados}].[dbo].[fechamento_cliente_listavendasSemPct]
                                            @nrfatura = {f.FaturaNumero},
                                            @Situacao = {situacao}
                                    

                                    SELECT	'Return Value' = @return_value";
                        var dt2 = this.executaQuerySql(consulta2);
                        // The list is attached only when the procedure returned rows, so an
                        // invoice with no sales keeps Fechamentos null rather than empty.
                        var fechamentos = new System.Collections.Generic.List<Fechamento>();
                        if (dt2.Rows.Count > 0)
                        {
                            //linha por linha
                            for (var e = 0; e < dt2.Rows.Count; e++)
                            {
                                // DataIn falls back to the literal text 0001/01/01 when the column
                                // is null, while DataOut stays null in that case, so the two
                                // fields handle missing dates differently.
                                var item = new Fechamento()
                                {
                                    VendaId = Convert.ToInt32(dt2.Rows[e]["idvenda"]),
                                    Pax = dt2.Rows[e]["Pax"].ToString(),
                                    Bilhete = dt2.Rows[e]["Bilhete"].ToString(),
                                    LocalizadorPortal = dt2.Rows[e]["LocPortal"].ToString(),
                                    Emissor = dt2.Rows[e]["NomeEmissor"].ToString(),
                                    Descricao = dt2.Rows[e]["Descricao"].ToString(),
                                    DataIn = dt2.Rows[e]["DataIn"] != DBNull.Value ? Convert.ToDateTime(dt2.Rows[e]["DataIn"]).ToString("dd/MM/yyyy") : "0001/01/01",
                                    Taxas = Convert.ToDecimal(dt2.Rows[e]["Taxas"]),
                                    TaxaDU = Convert.ToDecimal(dt2.Rows[e]["TaxasDu"]),
                                    Repassado = Convert.ToDecimal(dt2.Rows[e]["TotalRepasse"]),
                                    CCFinanciado = Convert.ToDecimal(dt2.Rows[e]["PagoCartao"]),
                                    ValorDevido = Convert.ToDecimal(dt2.Rows[e]["TotalDevido"])
                                };

                                // Set after construction so that a null DataOut leaves the
                                // property at its default null.
                                if (dt2.Rows[e]["DataOut"] != DBNull.Value)
                                {
                                    item.DataOut = Convert.ToDateTime(dt2.Rows[e]["DataOut"]).ToString("dd/MM/yyyy");
                                }

                                fechamentos.Add(item);
                            }

                            f.Fechamentos = fechamentos;
                        }
                        #endregion

                        #region fechamento_cliente_listavencimento

                        // Uses the same database and the same @Situacao as the sales query above.
                        var consulta3 = $@"
                                    DECLARE	@return_value int

                                    EXEC	@return_value = [{BancoDeDados}].[dbo].[fechamento_cliente_listavencimento]
                                            @nrfatura = {f.FaturaNumero},
                                            @Situacao = {situacao}

                                    SELECT	'Return Value' = @return_value";

                        var dt3 = this.executaQuerySql(consulta3);

                        var lista = new System.Collections.Generic.List<Vencimento>();
                        // The initial value is overwritten on the first row and never reaches a
                        // Vencimento.
                        var tipoMovimento = "1";
                        decimal vlTitulo;
                        decimal vlPago;
                        decimal vlSaldo;

                        if (dt3.Rows.Count > 0)
                        {
                            //linha por linha
                            for (var e = 0; e < dt3.Rows.Count; e++)
                            {
                                tipoMovimento = dt3.Rows[e]["TC"].ToString();
                                vlTitulo = Convert.ToDecimal(dt3.Rows[e]["vltitulo"]);
                                vlPago = Convert.ToDecimal(dt3.Rows[e]["VLPago"]);
                                vlSaldo = Convert.ToDecimal(dt3.Rows[e]["Saldo"]);

                                // Lines whose TC column is P are stored negated. Example: vltitulo
                                // 200, VLPago 50 and Saldo 150 with TC P become -200, -50 and
                                // -150; any other TC keeps the signs.
                                if (tipoMovimento == "P")
                                {
                                    vlTitulo *= -1;
                                    vlPago *= -1;
                                    vlSaldo *= -1;
                                }

                                var itemVencimento = new Vencimento()
                                {
                                    VendaId = Convert.ToInt32(dt3.Rows[e]["idvenda"]),
                                    LocalizadorPortal = dt3.Rows[e]["LocalizadorPortal"].ToString(),
                                    DataEmissao = Convert.ToDateTime(dt3.Rows[e]["dtemissao"]).ToString("dd/MM/yyyy HH:mm:ss"),
                                    Pax = dt3.Rows[e]["PaxPrincipal"].ToString(),
                                    TituloId = Convert.ToInt32(dt3.Rows[e]["idtitulo"]),
                                    ParcelaId = Convert.ToInt32(dt3.Rows[e]["idparcela"]),
                                    DataVencimento = Convert.ToDateTime(dt3.Rows[e]["dtvencimento"]).ToString("dd/MM/yyyy"),
                                    ServicoId = Convert.ToInt32(dt3.Rows[e]["idservico"]),
                                    TipoTitulo = dt3.Rows[e]["TipoTitulo"].ToString(),
                                    TC = tipoMovimento,
                                    ValorTitulo = vlTitulo,
                                    Pago = vlPago,
                                    Saldo = vlSaldo,
                                };

                                lista.Add(itemVencimento);
                            }
                            // As with Fechamentos, an empty result leaves Vencimentos null.
                            f.Vencimentos = lista;
                        }

                        #endregion
                    }
                }
                // Added even when the detail queries return nothing, so each list row yields
                // exactly one Fatura.
                Cliente.Faturas.Add(f);
            }
        }


        /// <summary>
        /// Returns 1 or 0 from three decimal columns of an invoice row, using one of two rules
        /// picked by the sign of vltotaldevido. When the amount owed is positive, the result is 1
        /// if something was paid (valorpago not zero) and saldo is below 1; for example, owed 500,
        /// paid 499.50 and saldo 0.50 gives 1. When it is zero or negative, the result is 1 if owed
        /// plus the absolute payment is at least -1 and saldo is above -1. For example, owed -300,
        /// paid -300 and saldo 0 gives 1, while owed -300 with nothing paid gives 0.
        /// </summary>
        public int VerificarSituacaoDaFatura(DataRow fatura)
        {
            var situacao = 0;

            // Because of the < 1 and > -1 limits, a small leftover saldo such as 0.40 still yields
            // 1.
            if (Convert.ToDecimal(fatura["vltotaldevido"]) > 0)
            {
                situacao = ((Convert.ToDecimal(fatura["valorpago"]) < 0) || (Convert.ToDecimal(fatura["valorpago"]) > 0)) && (Convert.ToDecimal(fatura["saldo"]) < 1) ? 1 : 0;
            }
            else
            {
                // The absolute value of valorpago is used, so a payment recorded with either sign
                // offsets a negative amount owed in the same way.
                var vlPagoFatura = (Convert.ToDecimal(fatura["valorpago"]) < 0) ? 
                    -1 * Convert.ToDecimal(fatura["valorpago"]) : 
                    Convert.ToDecimal(fatura["valorpago"]);

                situacao = (Convert.ToDecimal(fatura["vltotaldevido"]) + vlPagoFatura >= -1) && (Convert.ToDecimal(fatura["saldo"]) > -1) ? 1 : 0;
            }

            return situacao;
        }

        /// <summary>
        /// Runs fechamento_cliente_listafatura_Web with the date range reduced to yyyy-MM-dd text,
        /// which drops the time of day, and with Situacao and Cliente inserted as integers. The
        /// DataTable is returned as the procedure produced it.
        /// </summary>
        public DataTable ListaFaturasAPI(ParametrosManuaisAPI parametros)
        {
            var dataInicial = parametros.DataInicial.ToString("yyyy-MM-dd");
            var dataFinal = parametros.DataFinal.ToString("yyyy-MM-dd");
            var situacao = parametros.Situacao;
            var cliente = parametros.Cliente;


            var consulta = $@"
                                    DECLARE	@return_value int

                                    EXEC	@return_value = [dbo].[fechamento_cliente_listafatura_Web]
                                    @DataInicial = N'{dataInicial}',
                                    @DataFinal = N'{dataFinal}',
                                    @Situacao = {situacao},
                                    @Cliente = {cliente}

                                       SELECT	'Return Value' = @return_value";

            var dt = this.executaQuerySql(consulta);

            return dt;
        }

        /// <summary>
        /// Lists the items of one invoice number through fechamento_cliente_listaItens; the number
        /// is inserted as an integer.
        /// </summary>
        public DataTable ListaItensFaturasAPI(int Fatura)
        {
            var consulta = $@"
                            DECLARE	@return_value int

                            EXEC	@return_value = [dbo].[fechamento_cliente_listaItens]
                            @nrfatura = {Fatura} 

                            SELECT	'Return Value' = @return_value";
            var dt = this.executaQuerySql(consulta);
            
            return dt;
        }

        /// <summary>
        /// Calls sp_faturacliente with positional arguments in this order: start date, end date,
        /// period selector, situation. Reordering the format arguments would swap procedure
        /// parameters.
        /// </summary>
        public DataTable ListaFaturas(DateTime dataInicial, DateTime dataFinal, int qualperiodo, int situacao)
        {
            var query = "exec dbo.sp_faturacliente '{0}','{1}',{2},{3}";

            query = string.Format(query, dataInicial.ToString("yyyy-MM-dd"), dataFinal.ToString("yyyy-MM-dd"), qualperiodo, situacao);

            return this.executaQuerySql(query);
        }

        /// <summary>
        /// Returns at most one row for the given invoice number, joined to the client and issuer in
        /// pessoas and to unidades; left joins keep the invoice even when those rows are missing.
        /// Nullable ids and flags come back as 0, idmoeda is the constant 1, and DisponivelCliente
        /// reports the made-available flag.
        /// </summary>
        public DataTable getDadosFaturaCliente(string nfatura)
        {
            var query = @"
                         SELECT top (1)
                            dbo.FaturaCliente.idfatura,
                            dbo.FaturaCliente.nrfatura,
                            dbo.FaturaCliente.dtvencimento,
                            dbo.FaturaCliente.dsobservacoes,
                            isnull(dbo.FaturaCliente.idcliente,0) idcliente,
                            cliente.dsRazao AS dscliente,
                            isnull(dbo.FaturaCliente.idemissor,0) idemissor,
                            emissor.dsRazao AS dsemissor,
                            isnull(dbo.FaturaCliente.idunidade,0) idunidade,
                            dbo.unidades.nmunidade,
                            isnull(dbo.FaturaCliente.situacao,0) situacao,
                            isnull(dbo.FaturaCliente.fornecedor,0) fornecedor,
                            isnull(dbo.FaturaCliente.opcaoFatura,0) opcaoFatura,
                            dbo.FaturaCliente.dtinicial,
                            case when dbo.FaturaCliente.dtfinal is null then 
                            (select max(dtemissao) from contas where contas.nrfatura = dbo.FaturaCliente.nrfatura ) 
                            else 
                             dbo.FaturaCliente.dtfinal
                            end
                            dtfinal,
                            dbo.FaturaCliente.dtfinal,
                            1 as idmoeda,
                            isnull(dbo.FaturaCliente.fldisponibilizarparacliente,0) DisponivelCliente

                            FROM
                            dbo.FaturaCliente
                            LEFT JOIN dbo.pessoas AS cliente ON dbo.FaturaCliente.idcliente = cliente.idPessoa
                            LEFT JOIN dbo.pessoas AS emissor ON dbo.FaturaCliente.idemissor = emissor.idPessoa
                            LEFT JOIN dbo.unidades ON dbo.FaturaCliente.idunidade = dbo.unidades.idunidade                            
                            WHERE dbo.FaturaCliente.nrfatura = '{0}'
                         ";

            // The first dtfinal column falls back to the latest contas.dtemissao for the same
            // invoice number when the stored value is null; the raw stored column is then selected
            // again under the same name.
            query = string.Format(query, EscapaSql(nfatura));

            return this.executaQuerySql(query);
        }

        /// <summary>
        /// Returns the emission date, company, client and issuer of one sale from vendames, with
        /// names looked up in pessoas and unidades. m.idempresa is returned twice, as idempresa and
        /// as idunidade.
        /// </summary>
        public DataTable getdadosVenda(string idvenda)
        {
            var query = @" select ddataemissao, m.idempresa, m.idcliente, cli.dsrazao as dscliente, uni.nmunidade, m.idempresa idunidade,
            emi.dsrazao as dsemissor, m.idemissor from vendames m
            left outer join unidades uni on uni.idunidade = m.idempresa
            left outer join pessoas cli on cli.idpessoa = m.idcliente
            left outer join pessoas emi on emi.idpessoa = m.idemissor 
            where m.idvenda = '" + EscapaSql(idvenda) + "' ";

            query = string.Format(query);

            return this.executaQuerySql(query);
        }

        /// <summary>
        /// Builds an invoice-like header directly from contas: the client comes from idcreddev,
        /// dtinicial and dtfinal are the earliest and latest dtemissao of contas with that number,
        /// and fornecedor is the constant 2. The escaped number fills all three {0} slots.
        /// </summary>
        public DataTable getDadosFaturaBonus(string nfatura)
        {
            var query = @"select top(1)  c.nrfatura nrfatura, c.idcreddev as idcliente, c.idmoeda,
p.dsRazao as dscliente,  c.idunidade, 
 (select top(1) dtemissao from contas where nrfatura = '{0}'  order by dtemissao) as dtinicial,
(select top(1) dtemissao from contas where nrfatura = '{0}' order by dtemissao desc) as dtfinal,
2 as fornecedor
from contas c
left outer join pessoas p on p.idpessoa = c.idcreddev
                                WHERE c.nrfatura = '{0}'";
            query = string.Format(query, EscapaSql(nfatura));

            return this.executaQuerySql(query);
        }

        /// <summary>
        /// Has the same header shape as getDadosFaturaBonus, but for a single title: idtitulo is
        /// returned as nrfatura, and its dtemissao serves as both dtinicial and dtfinal. The
        /// currency filter is appended only when idmoeda is not the empty string; with the default,
        /// string.Format simply ignores the extra argument.
        /// </summary>
        public DataTable getDadosTitulo(string idtitulo, string idmoeda = "")
        {
            var query = @"select top(1)  idtitulo nrfatura, c.idcreddev as idcliente, p.dsRazao as dscliente,  c.idunidade, dtemissao  dtinicial, dtemissao dtfinal,
                        2 as fornecedor
                        from  contas c
                        left outer join pessoas p on p.idpessoa = c.idcreddev                   
                        WHERE c.idtitulo = '{0}'  ";

            // A null idmoeda passes this test and, through EscapaSql, becomes the filter c.idmoeda
            // = ''.
            if (idmoeda !="")
            {
                query += " and c.idmoeda = '{1}' ";
            }

            query = string.Format(query, EscapaSql(idtitulo), EscapaSql(idmoeda));

            return this.executaQuerySql(query);
        }

        /// <summary>
        /// Calls fechamento_cliente_sempacotes with named parameters: the four dates as yyyy-MM-dd
        /// N-strings and the other eight arguments as plain integers. The parameter names are
        /// written out, so their order in the text does not have to match the procedure's
        /// declaration.
        /// </summary>
        public DataTable fechamento_cliente_sempacotes(DateTime EmissaoInicial, DateTime EmissaoFinal, DateTime VctoInicial, DateTime VctoFinal,
                                                int Cliente, int Emissor, int Filial, int Situacao, int PorPrestador, int bsp, int OpcaoFatura, int nrfatura)
        {
            var query = "[dbo].[fechamento_cliente_sempacotes] @EmissaoInicial = N'" + EmissaoInicial.ToString("yyyy-MM-dd") + "', " +
                        " @EmissaoFinal = N'" + EmissaoFinal.ToString("yyyy-MM-dd") + "', " +
                        " @VctoInicial = N'" + VctoInicial.ToString("yyyy-MM-dd") + "', " +
                        " @VctoFinal = N'" + VctoFinal.ToString("yyyy-MM-dd") + "',  @Cliente = " + Cliente.ToString() + ", " +
                        " @Emissor = " + Emissor.ToString() + ", @Filial = " + Filial.ToString() + ", " +
                        " @Situacao = " + Situacao.ToString() + ", @PorPrestador = " + PorPrestador.ToString() + ", " +
                        " @bsp = " + bsp.ToString() + ", @OpcaoFatura = " + OpcaoFatura.ToString() + ", @nrfatura = " + nrfatura.ToString();

            return this.executaQuerySql(query, false);

        }

        /// <summary>
        /// Identical to fechamento_cliente_sempacotes except for the procedure name, so a change to
        /// the parameter list has to be made in both.
        /// </summary>
        public DataTable fechamento_cliente_sopacotes(DateTime EmissaoInicial, DateTime EmissaoFinal, DateTime VctoInicial, DateTime VctoFinal,
                                                     int Cliente, int Emissor, int Filial, int Situacao, int PorPrestador, int bsp, int OpcaoFatura, int nrfatura)
        {
            var query = "[dbo].[fechamento_cliente_sopacotes] @EmissaoInicial = N'" + EmissaoInicial.ToString("yyyy-MM-dd") + "', " +
                        " @EmissaoFinal = N'" + EmissaoFinal.ToString("yyyy-MM-dd") + "', " +
                        " @VctoInicial = N'" + VctoInicial.ToString("yyyy-MM-dd") + "', " +
                        " @VctoFinal = N'" + VctoFinal.ToString("yyyy-MM-dd") + "',  @Cliente = " + Cliente.ToString() + ", " +
                        " @Emissor = " + Emissor.ToString() + ", @Filial = " + Filial.ToString() + ", " +
                        " @Situacao = " + Situacao.ToString() + ", @PorPrestador = " + PorPrestador.ToString() + ", " +
                        " @bsp = " + bsp.ToString() + ", @OpcaoFatura = " + OpcaoFatura.ToString() + ", @nrfatura = " + nrfatura.ToString();

            return this.executaQuerySql(query, false);
        }

        /// <summary>
        /// Deletes every FaturaCliente row with that invoice number. nrFatura is turned into
        /// escaped text, so an int and a string produce the same statement.
        /// </summary>
        public void RemoveFaturaFechamentoCliente(object nrFatura )
        {
            var query = "DELETE from faturacliente WHERE nrfatura = '{0}'";
            query = string.Format(query, EscapaSql(nrFatura));

            this.executaQuerySql(query, false);
        }

        /// <summary>
        /// Marks an invoice as made available to the client (flag 1) and records the acting user
        /// and the application's local time as yyyy-MM-dd HH:mm:ss. fechamentoClienteFatura filters
        /// on this same flag when DisponibilizarParaCliente is 0 or 1.
        /// </summary>
        public void DisponibilizaParaCliente(object nrFatura, string idusuario)
        {
            var scriptUpdate = @"UPDATE faturacliente SET fldisponibilizarparacliente = 1, idusuario = '{1}', dthora = '{2}' 
                           WHERE nrfatura = '{0}' ";

            scriptUpdate = string.Format(scriptUpdate, EscapaSql(nrFatura), EscapaSql(idusuario), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            this.executaQuerySql(scriptUpdate, false);
        }

        /// <summary>
        /// Does the reverse of DisponibilizaParaCliente: it sets the flag to 0 and writes the same
        /// user and time stamp, so the two methods act as a toggle.
        /// </summary>
        public void NaoDisponibilizaParaCliente(object nrFatura, string idusuario)
        {
            var scriptUpdate = @"UPDATE faturacliente SET fldisponibilizarparacliente = 0,  idusuario = '{1}', dthora = '{2}' 
                           WHERE nrfatura = '{0}' ";

            scriptUpdate = string.Format(scriptUpdate, EscapaSql(nrFatura), EscapaSql(idusuario), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            this.executaQuerySql(scriptUpdate, false);
        }

        /// <summary>
        /// Reads the current database name from the parametro row named baseAtual. No row gives "",
        /// which ListaFaturas treats as nothing to load.
        /// </summary>
        public string RecuperaBaseAtual()
        {
            var query = "select vlparametro as name  from parametro where nmparametro = 'baseAtual'";
            var baseAtual = this.executaQuerySql(query);
            return baseAtual.Rows.Count <= 0 ? "" : baseAtual.Rows[0]["name"].ToString();
        }

        /// <summary>
        /// Looks for a database named by a fixed prefix followed by the previous calendar year on
        /// the local clock; in year Y the name ends in Y-1. The name is returned only when
        /// sys.databases lists it; otherwise the result is "".
        /// </summary>
        public string RecuperaBaseAnterior()
        {
            var baseHistorica = "dbonasys-frt-";
            var anoAnterior = DateTime.Now.AddYears(-1).Year.ToString();
            var queryAnoAnterior = "SELECT name FROM sys.databases WHERE name = '" + baseHistorica + anoAnterior + "' ";

            
            var dtAnoAnterior = this.executaQuerySql(queryAnoAnterior);

            return dtAnoAnterior.Rows.Count <= 0 ? "" : dtAnoAnterior.Rows[0]["name"].ToString();
        }

        /// <summary>
        /// Lists sent invoice e-mails whose dataEnvio lies between the two dates, given as
        /// yyyy-MM-dd text. Dates are reformatted with style 103 (dd/mm/yyyy) and the client name
        /// is joined in. An idCliente of 0 means all clients; rows are ordered by send date, then
        /// client name.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> gridEmailEnviados(int idCliente, DateTime dtInicial, DateTime dtFinal)
        {
            var dtInicialString = dtInicial.ToString("yyyy-MM-dd");
            var dtFinalString = dtFinal.ToString("yyyy-MM-dd");

            var query = @"select fat.*, convert(varchar(10),fat.vencimento,103) as dtVencimento, convert(varchar(10),fat.dataEnvio,103) as dtEnvio, pes.dsRazao from FaturasEnviadas fat 
                                    left outer join pessoas pes on fat.idcliente = idpessoa where dataEnvio between '" + dtInicialString + "' and '" + dtFinalString + "' ";

            if (idCliente != 0)
            {
                // Starts with "and" because the base query already ends with a WHERE condition
                // followed by a space.
                query += string.Format("and fat.idCliente = {0} ", idCliente);
            }

            query += "order by dataEnvio, pes.dsRazao ";

            return this.executaQuerySqlList(query, false);
        }

        /// <summary>
        /// Returns all sent e-mail entries for one invoice number, in the same column shape as
        /// gridEmailEnviados.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> gridEmail(int fatura)
        {
            var query = string.Format(@"select fat.*, convert(varchar(10),fat.vencimento,103) as dtVencimento, convert(varchar(10),fat.dataEnvio,103) as dtEnvio, pes.dsRazao from FaturasEnviadas fat 
                                    left outer join pessoas pes on fat.idcliente = idpessoa 
                                    where fatura = {0}", fatura);

            return this.executaQuerySqlList(query, false);
        }

        /// <summary>
        /// Lists the titles in contas grouped under a temporary invoice key for one client, with
        /// REC or PAG and a signed value. When tpconta is 1 the value is kept; otherwise it is
        /// negated, so tpconta 2 with vltitulo 100 gives PAG and -100. Branch order matters:
        /// qualperiodoGerar 3 takes precedence over tipoTitulo 6, and the last branch matches
        /// through vendames and excludes type 6.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> gridClientes(int idCliente, string faturaTemporaria, int tipoTitulo, int qualperiodoGerar)
        {
            var query = "";

            // Only the first 19 characters are used; a shorter or null faturaTemporaria throws
            // before any query runs.
            faturaTemporaria = EscapaSql(faturaTemporaria.Substring(0, 19));
            if (qualperiodoGerar == 3)
            {
                query += string.Format(@"select idtitulo,dtemissao,dtvencimento,
                                    case when tpconta =1 then 'REC' else 'PAG' end tpconta,
                                    case when tpconta = 1 then vltitulo else vltitulo*-1 end vltitulo,FaturaTemporaria from contas
                                    where FaturaTemporaria = '{0}' and idcreddev = {1} ", faturaTemporaria, idCliente);
            }
            else if (tipoTitulo == 6)
            {
                query += string.Format(@"select idtitulo,dtemissao,dtvencimento,
                                    case when tpconta =1 then 'REC' else 'PAG' end tpconta,
                                    case when tpconta = 1 then vltitulo else vltitulo*-1 end vltitulo,FaturaTemporaria from contas
                                    where FaturaTemporaria = '{0}' and idcreddev = {1} and idtptitulo = 6 ", faturaTemporaria, idCliente);

            }
            else
            {
                // Only this branch formats dtemissao and dtvencimento as dd/mm/yyyy text; the
                // other two return them unconverted.
                query += string.Format(@"select idtitulo, convert(varchar(10), dtemissao,103) as dtemissao , convert(varchar(10), dtvencimento,103) as dtvencimento,
                                    case when tpconta =1 then 'REC' else 'PAG' end tpconta,
                                    case when tpconta = 1 then vltitulo else vltitulo*-1 end vltitulo,m.FaturaTemporaria from contas
                                    join vendames m on m.idvenda = contas.idvenda
                                    where m.FaturaTemporaria = '{0}' and idcreddev = {1} and idtptitulo <> 6", faturaTemporaria, idCliente);
            }
            return this.executaQuerySqlList(query, false);

        }

        /// <summary>
        /// Builds the invoice list for the closing screen from FaturaCliente joined with client,
        /// user, contas, unit and title type, then narrows it with filters chosen by the arguments.
        /// The group by collapses the duplicate rows the contas join produces, and the having
        /// clause selects open or settled invoices. Each row also carries the latest payment date
        /// and the net paid amount, which sums pagamentos with tpconta 1 as positive and all others
        /// as negative.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> fechamentoClienteFatura(int Situacao, int qualPeriodo, string dataInicial, string dataFinal, int opcaoFatura, int Cliente, int Filial, int DisponibilizarParaCliente)
        {
            string query = "SELECT ";

            // Situacao 3 only limits the list to five rows; it adds no having clause.
            if (Situacao == 3)
                query += "TOP (5) ";

            query += @" tp.dstipotitulo, fat.vlfatura, 0 vlContas,0 saldo,fat.nrfatura, 0 valorpago,
                                        convert(varchar(10), fat.dtvencimento,103) as dtvencimento ,
                                        convert(varchar(10), fat.dtemissao,103) as dtemissao,
                                        convert(varchar(10), fat.dtinicial,103) as dtinicial,
                                        convert(varchar(10), fat.dtfinal,103) as dtfinal,
                                        fat.vltotaldevido,												
                                        fat.idcliente,
                                        fat.idemissor,
                                        isnull(fat.idunidade, 0) idunidade,
                                        fat.situacao,
                                        fat.fornecedor,
                                        fat.opcaofatura,
                                        case fat.opcaofatura when 0 then 'Fatura a Receber'   when 1 then 'Fatura a Pagar' else 'TODOS' end as dsopcaofatura,
                                        cliente.dsRazao dscliente,

                                        'DADOS BANCARIOS: ' + isnull(cliente.dsBancoDeposito, ' ') + ' - ' + isnull(cast(cliente.nBancoDepositoDig as varchar (1)), ' ')
                                        + '  AGENCIA: ' + isnull(cliente.dsAgenciaDeposito, ' ') + ' - ' + isnull(cast(cliente.nAgenciaDepositoDig as varchar(1)), ' ')
                                        + '  CONTA: ' + isnull(cliente.dsContaDeposito, ' ') + ' - ' + isnull(cast(cliente.nContaDepositoDig as varchar(1)), ' ')
                                        + ' TITULAR: ' + isnull(cliente.dsTitularContaDeposito, ' ') + '  DOC: ' + isnull(cliente.dsDocumentoContaDeposito, ' ')
                                             as dsdadosbancarios,	

                                        case len(rtrim(cliente.dscnpjcpf)) when 11 then substring(cliente.dscnpjcpf,1,3) + '.' + substring(cliente.dscnpjcpf, 4, 3) + '.' + substring(cliente.dscnpjcpf, 7, 3) + '.' + substring(cliente.dscnpjcpf, 10, 2)
                                        when 14 then substring(cliente.dscnpjcpf,1,2) + '.' + substring(cliente.dscnpjcpf, 3, 3) + '.' + substring(cliente.dscnpjcpf, 6, 3) + ' / ' + substring(cliente.dscnpjcpf, 9, 4) + '.' + substring(cliente.dscnpjcpf, 13, 2)
                                        else cliente.dscnpjcpf end as dsdocumento,
                                        isnull(cliente.dsBancoDeposito, ' ') + ' - ' + isnull(cast(cliente.nBancoDepositoDig as varchar (1)), ' ')   dsBancoDeposito,
                                        isnull(cliente.dsAgenciaDeposito, ' ') + ' - ' + isnull(cast(cliente.nAgenciaDepositoDig as varchar(1)), ' ')  dsAgenciaDeposito,
                                        isnull(cliente.dsContaDeposito, ' ') + ' - ' + isnull(cast(cliente.nContaDepositoDig as varchar(1)), ' ') dsContaDeposito, 
                                        case isnull(len(rtrim(cliente.dsTitularContaDeposito)), 0) when 0 then cliente.dsrazao else cliente.dsTitularContaDeposito end dsTitularContaDeposito,
                                        case isnull(len(rtrim(cliente.dsDocumentoContaDeposito)), 0) when 0 then
                                        case len(rtrim(cliente.dscnpjcpf)) when 11 then substring(cliente.dscnpjcpf,1,3) + '.' + substring(cliente.dscnpjcpf, 4, 3) + '.' 
                                        + substring(cliente.dscnpjcpf, 7, 3) + '.' + substring(cliente.dscnpjcpf, 10, 2) when 14 then substring(cliente.dscnpjcpf,1,2) + '.' 
                                        + substring(cliente.dscnpjcpf, 3, 3) + '.' + substring(cliente.dscnpjcpf, 6, 3) + ' / ' + substring(cliente.dscnpjcpf, 9, 4) + '.' + substring(cliente.dscnpjcpf, 13, 2)
                                        else cliente.dscnpjcpf end else cliente.dsDocumentoContaDeposito end dsDocumentoContaDeposito,
                                        usuario.nmusuario dsusuario,
                                        fat.dtemissao,
                                        ISNULL(vltarifas, 0) vltarifas, ISNULL(vltaxas, 0) vltaxas,ISNULL(vltaxasdu, 0) vltaxasdu,ISNULL(vlrepassado, 0) vlrepassado , ISNULL(vlccfinanciado, 0) vlccfinanciado, ISNULL(vlentrada, 0) vlentrada, ISNULL(vlimpostos, 0) vlimpostos, isnull(vlreembolsos, 0) vlreembolsos, fat.idunidade, uni.nmunidade,
                                        (select  top(1) convert(varchar(10), max(ddata), 103)
                                        from Pagamentos Pg
                                        left outer join  contas c on c.idconta = pg.idconta
                                        where c.nrfatura = fat.nrfatura group by c.nrfatura) as dtPagoFatura,
                                        isnull((select  sum(case con.tpconta when 1 then pag.nvalor else pag.nvalor * -1 end) 
                                        from pagamentos pag
                                        left outer join contas con on con.idconta = pag.idconta
                                        where con.nrfatura = fat.nrfatura),0) as vlPagoFatura
                                        FROM
                                        dbo.FaturaCliente fat
                                        LEFT outer JOIN dbo.pessoas cliente ON fat.idcliente = cliente.idPessoa
                                        LEFT outer JOIN dbo.usuarios usuario ON fat.idusuario = usuario.idusuario
                                        left outer join contas con on con.nrfatura = fat.nrfatura
                                        left outer join unidades uni on uni.idunidade = cliente.idunidade
                                        left outer join tipotitulo tp on tp.idtipotitulo = fat.idtipotitulo
                                        WHERE cliente.idcategoria like '%CLI%' ";

            // A constant true condition, so every later filter can begin with AND.
            var query2 = " and 0=0 ";

            // qualPeriodo 1 filters by due date and 2 by emission date; any other value applies no
            // date filter. LiteralSql accepts the dates with or without surrounding quotes.
            if (qualPeriodo == 1)
            {
                query2 += " AND fat.dtvencimento BETWEEN " + LiteralSql(dataInicial) + " AND " + LiteralSql(dataFinal) + " ";
            }
            else if (qualPeriodo == 2)
            {
                query2 += " AND fat.dtemissao BETWEEN " + LiteralSql(dataInicial) + " AND " + LiteralSql(dataFinal) + " ";
            }

            // Any nonzero option must equal fat.OpcaoFatura. Options 1 and 2 also add a sign check
            // on vlfatura below, so a row must pass both conditions.
            if (opcaoFatura != 0)
            {
                query2 += string.Format(" and fat.OpcaoFatura = cast({0} as varchar(1)) ", opcaoFatura);
            }

            if (Cliente > 0)
            {
                query2 += string.Format(" and fat.idcliente = cast({0} as varchar(10)) ", Cliente);
            }

            if (Filial > 0)
            {
                query2 += string.Format(" and cliente.idunidade = cast({0} as varchar(10)) ", Filial);
            }

            // Invoices whose vltarifas is null never appear in this list.
            query2 += " and (fat.vltarifas is not null ) ";


            // A value of 2 means both states; 0 or 1 keeps only invoices with that made-available
            // flag, with null counted as 0.
            if (DisponibilizarParaCliente != 2)
            {
                query2 += string.Format(" and (isnull(fldisponibilizarparacliente,0) = cast({0} as varchar(10)))", DisponibilizarParaCliente);
            }

            if (opcaoFatura == 1)
            {
                query2 += " and (fat.vlfatura >= 0) ";

            }
            else if (opcaoFatura == 2)
            {
                query2 += " and (fat.vlfatura < 0) ";
            }



            // The grouping clause has to come after every WHERE filter and before any having
            // clause added below.
            query2 += @" group by tp.dstipotitulo,fat.nrfatura,fat.dtvencimento,fat.dtemissao,fat.dtinicial,fat.dtfinal,fat.idunidade,uni.nmunidade,
                                           fat.vltotaldevido,fat.vlfatura,fat.vlpago,fat.idcliente,fat.idunidade,fat.situacao,fat.opcaofatura,fat.fornecedor,cliente.dsRazao,fat.idemissor,dsdadosbancarios,
                                           dscnpjcpf,usuario.nmusuario,fat.dtemissao,vltarifas,vltaxas,vltaxasdu ,vlrepassado ,vlccfinanciado ,vlentrada ,vlimpostos, vlreembolsos, 
                                           cliente.dsBancoDeposito,cliente.nBancoDepositoDig,cliente.dsAgenciaDeposito,cliente.nAgenciaDepositoDig,cliente.dsContaDeposito, cliente.nContaDepositoDig,
                                           cliente.dsTitularContaDeposito,cliente.dsDocumentoContaDeposito  ";

            // Situacao 0 keeps invoices whose value minus net payments is not zero, and Situacao 1
            // keeps those where it is exactly zero. Example: vlfatura 1000, with 600 paid on a
            // tpconta 1 title and 100 on another title, nets 500 paid and leaves 500, so the
            // invoice appears under 0.
            if (Situacao == 0)
            {
                query2 += " having fat.vlfatura - isnull((select sum(case con.tpconta when 1 then pag.nvalor else pag.nvalor *-1 end) from pagamentos pag left outer join contas con on con.idconta = pag.idconta where con.nrfatura = fat.nrfatura ),0) <> 0 ";
            }
            else if (Situacao == 1)
            {
                query2 += " having  fat.vlfatura - isnull((select sum(case con.tpconta when 1 then pag.nvalor else pag.nvalor *-1 end) from pagamentos pag left outer join contas con on con.idconta = pag.idconta where con.nrfatura = fat.nrfatura ),0) = 0 ";
            }

            // Sorted by client, then by invoice number with the newest first.
            query2 += " order by  fat.idcliente,fat.nrfatura desc ";


            var query3 = query + query2;

            var dt = this.executaQuerySqlList(query3);
            return dt;
        }

        /// <summary>
        /// Uses the same columns and grouping as fechamentoClienteFatura, for a single invoice
        /// number. There are no optional filters, having clause or ordering, so the vltarifas and
        /// made-available filters do not apply here.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> fechamentoClienteFaturaFatura(int nrFatura)
        {
            string query = string.Format(
                                   @"SELECT 	tp.dstipotitulo, fat.vlfatura, 0 vlContas,0 saldo,fat.nrfatura, 0 valorpago,
                                        convert(varchar(10), fat.dtvencimento,103) as dtvencimento ,
                                        convert(varchar(10), fat.dtemissao,103) as dtemissao,
                                        convert(varchar(10), fat.dtinicial,103) as dtinicial,
                                        convert(varchar(10), fat.dtfinal,103) as dtfinal,
                                        fat.vltotaldevido,												
                                        fat.idcliente,
                                        fat.idemissor,
                                        isnull(fat.idunidade, 0) idunidade,
                                        fat.situacao,
                                        fat.fornecedor,
                                        fat.opcaofatura,
                                        case fat.opcaofatura when 0 then 'Fatura a Receber'   when 1 then 'Fatura a Pagar' else 'TODOS' end as dsopcaofatura,
                                        cliente.dsRazao dscliente,
                                        'DADOS BANCARIOS: ' + isnull(cliente.dsBancoDeposito, ' ') + ' - ' + isnull(cast(cliente.nBancoDepositoDig as varchar (1)), ' ')
                                        + '  AGENCIA: ' + isnull(cliente.dsAgenciaDeposito, ' ') + ' - ' + isnull(cast(cliente.nAgenciaDepositoDig as varchar(1)), ' ')
                                        + '  CONTA: ' + isnull(cliente.dsContaDeposito, ' ') + ' - ' + isnull(cast(cliente.nContaDepositoDig as varchar(1)), ' ')
                                        + ' TITULAR: ' + isnull(cliente.dsTitularContaDeposito, ' ') + '  DOC: ' + isnull(cliente.dsDocumentoContaDeposito, ' ')
                                             as dsdadosbancarios,	
                                        case len(rtrim(cliente.dscnpjcpf)) when 11 then substring(cliente.dscnpjcpf,1,3) + '.' + substring(cliente.dscnpjcpf, 4, 3) + '.' + substring(cliente.dscnpjcpf, 7, 3) + '.' + substring(cliente.dscnpjcpf, 10, 2)
                                        when 14 then substring(cliente.dscnpjcpf,1,2) + '.' + substring(cliente.dscnpjcpf, 3, 3) + '.' + substring(cliente.dscnpjcpf, 6, 3) + ' / ' + substring(cliente.dscnpjcpf, 9, 4) + '.' + substring(cliente.dscnpjcpf, 13, 2)
                                        else cliente.dscnpjcpf end as dsdocumento,
                                        isnull(cliente.dsBancoDeposito, ' ') + ' - ' + isnull(cast(cliente.nBancoDepositoDig as varchar (1)), ' ')   dsBancoDeposito,
                                        isnull(cliente.dsAgenciaDeposito, ' ') + ' - ' + isnull(cast(cliente.nAgenciaDepositoDig as varchar(1)), ' ')  dsAgenciaDeposito,
                                        isnull(cliente.dsContaDeposito, ' ') + ' - ' + isnull(cast(cliente.nContaDepositoDig as varchar(1)), ' ') dsContaDeposito, 
                                        case isnull(len(rtrim(cliente.dsTitularContaDeposito)), 0) when 0 then cliente.dsrazao else cliente.dsTitularContaDeposito end dsTitularContaDeposito,
                                        case isnull(len(rtrim(cliente.dsDocumentoContaDeposito)), 0) when 0 then case len(rtrim(cliente.dscnpjcpf)) when 11 then substring(cliente.dscnpjcpf,1,3) + '.' + substring(cliente.dscnpjcpf, 4, 3) + '.' +
                                        substring(cliente.dscnpjcpf, 7, 3) + '.' + substring(cliente.dscnpjcpf, 10, 2) when 14 then substring(cliente.dscnpjcpf,1,2) + '.' + substring(cliente.dscnpjcpf, 3, 3) + '.' + substring(cliente.dscnpjcpf, 6, 3)
                                        + ' / ' + substring(cliente.dscnpjcpf, 9, 4) + '.' + substring(cliente.dscnpjcpf, 13, 2) else cliente.dscnpjcpf end else cliente.dsDocumentoContaDeposito end dsDocumentoContaDeposito, usuario.nmusuario dsusuario,
                                        fat.dtemissao,
                                        ISNULL(vltarifas, 0) vltarifas, ISNULL(vltaxas, 0) vltaxas,ISNULL(vltaxasdu, 0) vltaxasdu,ISNULL(vlrepassado, 0) vlrepassado ,
                                        ISNULL(vlccfinanciado, 0) vlccfinanciado, ISNULL(vlentrada, 0) vlentrada, ISNULL(vlimpostos, 0) vlimpostos, isnull(vlreembolsos, 0) vlreembolsos, fat.idunidade, uni.nmunidade,
                                        (select  top(1) convert(varchar(10), max(ddata), 103)
                                        from Pagamentos Pg
                                        left outer join  contas c on c.idconta = pg.idconta
                                        where c.nrfatura = fat.nrfatura group by c.nrfatura) as dtPagoFatura,
                                        isnull((select  sum(case con.tpconta when 1 then pag.nvalor else pag.nvalor * -1 end) 
                                        from pagamentos pag
                                        left outer join contas con on con.idconta = pag.idconta
                                         where con.nrfatura = fat.nrfatura),0) as vlPagoFatura
                                        FROM
                                        dbo.FaturaCliente fat
                                        lEFT outer JOIN dbo.pessoas cliente ON fat.idcliente = cliente.idPessoa
                                        LEFT outer JOIN dbo.usuarios usuario ON fat.idusuario = usuario.idusuario
                                        left outer join contas con on con.nrfatura = fat.nrfatura
                                        left outer join unidades uni on uni.idunidade = cliente.idunidade
                                        left outer join tipotitulo tp on tp.idtipotitulo = fat.idtipotitulo
                                         WHERE cliente.idcategoria like '%CLI%' and fat.nrfatura =  {0} ", nrFatura);

            query += @" group by tp.dstipotitulo,fat.nrfatura,fat.dtvencimento,fat.dtemissao,fat.dtinicial,fat.dtfinal,fat.idunidade,uni.nmunidade,fat.vltotaldevido,fat.vlfatura,fat.vlpago,fat.idcliente,fat.idunidade,fat.situacao,
                                        fat.opcaofatura,fat.fornecedor,cliente.dsRazao,fat.idemissor,dsdadosbancarios,dscnpjcpf,usuario.nmusuario,fat.dtemissao,vltarifas,vltaxas,vltaxasdu ,vlrepassado ,vlccfinanciado ,vlentrada ,vlimpostos, vlreembolsos, 
                                        cliente.dsBancoDeposito,cliente.nBancoDepositoDig,cliente.dsAgenciaDeposito,cliente.nAgenciaDepositoDig,cliente.dsContaDeposito, 
                                        cliente.nContaDepositoDig,cliente.dsTitularContaDeposito,cliente.dsDocumentoContaDeposito  ";

            var dt = this.executaQuerySqlList(query);
            return dt;
        }

       /// <summary>
       /// Lists the INCLUSAO entries of FaturaCliente_log, narrowed by invoice number, emission
       /// range, client and unit when those are given. A value of 0 for a numeric filter means no
       /// filter.
       /// </summary>
       public System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> ListaFaturaFechamentoCliente_Log(int nrfatura, string DataInicial, string DataFinal, int Cliente, int Filial)
        {
            string query = @"SELECT 	fat.vlfatura,   fat.nrfatura, fat.vlpago valorpago,
                                        convert(varchar(10), fat.dtvencimento,103) as dtvencimento ,
                                        convert(varchar(10), fat.dtemissao,103) as dtemissao,
                                        convert(varchar(10), fat.dtinicial,103) as dtinicial,
                                        convert(varchar(10), fat.dtfinal,103) as dtfinal,
                                        fat.vltotaldevido,												
                                        fat.idcliente,
                                        fat.idemissor,
                                        isnull(fat.idunidade,0) idunidade,
                                        fat.situacao,
                                        fat.fornecedor,
                                        fat.opcaofatura,
                                        case fat.opcaofatura when 0 then 'Fatura a Receber' when 1 then 'Fatura a Pagar' else 'TODOS' end as dsopcaofatura,
                                        cliente.dsRazao dscliente,								
                                        usuario.nmusuario dsusuario,
                                        cast(fat.dthora as varchar(20)) dthora,
                                        vltarifas,vltaxas,vlrepassado,vlccfinanciado,vlentrada,vlimpostos,vlpago,vltotaldevido,vlreembolsos,
                                        faturatemporaria,vltaxasdu
                                        FROM
                                        dbo.FaturaCliente_log fat
                                        LEFT outer JOIN dbo.pessoas cliente ON fat.idcliente = cliente.idPessoa
                                        LEFT outer JOIN dbo.usuarios usuario ON fat.idusuario = usuario.idusuario
                                            left outer join unidades uni on uni.idunidade = cliente.idunidade
                                        WHERE ";

            string query2 = " fat.operacao = 'INCLUSAO' ";

            if (nrfatura > 0)
            {
                query2 += string.Format(" and fat.nrfatura = + cast({0} as varchar(10)) ", nrfatura);
            }
            // A DataInicial of exactly '' (two apostrophes) means no date filter; DataFinal is
            // used only together with DataInicial.
            if (DataInicial != "''")
            {
                query2 += " AND fat.dtemissao BETWEEN " + LiteralSql(DataInicial) + " AND " + LiteralSql(DataFinal);
            }

            if (Cliente > 0)
            {
                query2 += string.Format(" and fat.idcliente = + cast({0} as varchar(10)) ", Cliente);
            }

            if (Filial > 0)
            {
                query2 += string.Format(" and cliente.idunidade = + cast({0} as varchar(10))", Filial);
            }

            var query3 = query + query2;

            return this.executaQuerySqlList(query3);
        }

       /// <summary>
       /// Returns one timeline for an invoice. It holds the invoice's log operations with user
       /// names, plus one EMAIL ENVIADO line under a fixed user label for each FaturasEnviadas
       /// entry, sorted by the third column. Since dthora is cast to text in both parts, the sort
       /// compares text.
       /// </summary>
       public System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> ListaFaturaFechamentoCliente_LogEventos( int nrfatura )
       {
           var query = string.Format(@"select l.nrfatura, u.nmusuario, cast(dthora as varchar(20)) dthora, Operacao from FaturaCliente_Log l
                                        left outer join usuarios u on u.idusuario = l.idusuario
                                        where l.nrfatura = {0}
                                        union all
                                        select fatura nrfatura, 'Briverix', cast(dataenvio as varchar(20)) dthora, 'EMAIL ENVIADO' from FaturasEnviadas
                                        where fatura = {1}
                                        order by 3", nrfatura, nrfatura);

           return this.executaQuerySqlList(query);
       }

       /// <summary>
       /// Lists the sales recorded against an invoice in FaturaCliente_LogVendas, with each sale's
       /// emission date as dd/mm/yyyy, ordered by idvenda.
       /// </summary>
       public System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> ListaFaturaFechamentoCliente_LogVendas(int nrfatura)
       {
           var query = string.Format(@"select l.nrfatura, l.faturatemporaria,l.idvenda, 
                                        convert(varchar(10), m.ddataemissao ,103) as ddataemissao from FaturaCliente_LogVendas l
                                        left outer join vendames m on m.idvenda = l.idvenda
                                        where l.nrfatura = {0} order by l.idvenda", nrfatura);

           return this.executaQuerySqlList(query);
       }

        public DataTable BuscaFatura(int fatura, string BancoDeDados)
        {
            var consulta2 = $@"
                            DECLARE	@return_value int

                            EXEC	@return_value = [{BancoDeDados}].[dbo].[fechamento_cliente_listavendasSemPct]
                                    @nrfatura = {fatura},
                                    @Situacao = 0
                                    

                            SELECT	'Return Value' = @return_value";
            var dt2 = this.executaQuerySql(consulta2);
            return dt2;
        }

        /// <summary>
        /// Returns the header of one invoice from fechamento_cliente_cabecadadaFatura as
        /// dictionaries mapping column name to value. fechaConexao is forwarded unchanged to
        /// executaQuerySqlListDynamic, as in listaVencimentoFatura and listaVendasFatura.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.Dictionary<string,object>> CabecaFatura(int nrFatura, bool fechaConexao)
        {
            var query = $@" [dbo].[fechamento_cliente_cabecadadaFatura] @nrfatura = {nrFatura}";

            return this.executaQuerySqlListDynamic(query, fechaConexao, false);
        }

        /// <summary>
        /// Returns the due-date lines of one invoice, using the same calling pattern as
        /// CabecaFatura.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.Dictionary<string,object>> listaVencimentoFatura(int nrFatura, bool fechaConexao)
        {
            var query =
                $@" [dbo].[fechamento_cliente_listavencimentodaFatura] @nrfatura = {nrFatura}";

            return this.executaQuerySqlListDynamic(query, fechaConexao, false);
        }

        /// <summary>
        /// Returns the sale lines of one invoice, using the same calling pattern as CabecaFatura.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.Dictionary<string,object>> listaVendasFatura(int nrFatura, bool fechaConexao)
        {
            var query = $@" [dbo].[fechamento_cliente_listavendasdaFatura] @nrfatura = {nrFatura}";

            return this.executaQuerySqlListDynamic(query, fechaConexao, false);
        }

        #region classe item

        /// <summary>
        /// Portal client model filled by ListaFaturas: header strings from row 0 of the header
        /// procedure and one Fatura per invoice row.
        /// </summary>
        public class Cliente
        {
            public string Nome { get; set; }
            public string Telefone { get; set; }
            public string Email { get; set; }
            public string Cnpj { get; set; }
            public string Endereco { get; set; }
            public string NumeroPredial { get; set; }
            public string Bairro { get; set; }
            public string Cep { get; set; }
            public string Cidade { get; set; }
            public string Uf { get; set; }
            public string Empresa { get; set; }
            public string Unidade { get; set; }
            public string UnidadeEndereco { get; set; }
            public string UnidadeNumeroPredial { get; set; }
            public string UnidadeCidade { get; set; }
            public string UnidadeBairro { get; set; }
            public string UnidadeUf { get; set; }
            public string UnidadeCnpj { get; set; }
            public string UnidadeEmail { get; set; }
            public string UnidadeTelefone { get; set; }
            public string UnidadeLogo { get; set; }
            public string DadosBancarios { get; set; }
            /// <summary>
            /// Initialised here so MontaFaturaCliente can add to it directly, without a null check.
            /// </summary>
            public System.Collections.Generic.List<Fatura> Faturas = new System.Collections.Generic.List<Fatura>();
        }

        /// <summary>
        /// One invoice as built by MontaFaturaCliente. The dates are already-formatted strings, and
        /// Situacao is 0 or 1 from VerificarSituacaoDaFatura.
        /// </summary>
        public class Fatura
        {
            public int FaturaNumero { get; set; }
            public decimal FaturaValor { get; set; }
            public int ClienteId { get; set; }
            public string Cliente { get; set; }
            public string Emissor { get; set; }
            public string DataInicial { get; set; }
            public string DataFinal { get; set; }
            public string DataVencimento { get; set; }
            public string DataEmissao { get; set; }
            public int Situacao { get; set; }
            public decimal Pago { get; set; }
            public decimal Saldo { get; set; }
            public decimal Tarifas { get; set; }
            public decimal Taxas { get; set; }
            public decimal TaxasDU { get; set; }
            public decimal Repassado { get; set; }
            public decimal CCFinanciado { get; set; }
            public decimal Entrada { get; set; }
            public decimal Impostos { get; set; }
            public decimal Reembolso { get; set; }
            /// <summary>
            /// Null unless the invoice came from a non-history query, was loaded with
            /// faturaCompleta, and the sales procedure returned rows.
            /// </summary>
            public System.Collections.Generic.List<Fechamento> Fechamentos { get; set; }
            /// <summary>
            /// Follows the same rule as Fechamentos, with the amounts negated for TC P.
            /// </summary>
            public System.Collections.Generic.List<Vencimento> Vencimentos { get; set; }
        }
        /// <summary>
        /// Sale fields shared with Reembolso.
        /// </summary>
        public abstract class FechamentoBase
        {
            public int VendaId { get; set; }
            public string Pax { get; set; }
            public string Bilhete { get; set; }
            public decimal Tarifa { get; set; }
        }

        public class Reembolso: FechamentoBase
        {
            public int ReembolsoId { get; set; }
            public string Moeda { get; set; }
            public decimal MoedaTarifa { get; set; }
            public decimal Multa { get; set; }
            public decimal ValorCliente { get; set; }
            public string DataVencimento { get; set; }
        }

        /// <summary>
        /// One sale line of a full invoice, read from fechamento_cliente_listavendasSemPct.
        /// </summary>
        public class Fechamento
        {
            public int VendaId { get; set; }
            public string Pax { get; set; }
            public string Bilhete { get; set; }
            public string LocalizadorPortal { get; set; }
            public int idEmissor { get; set; }
            public string Emissor { get; set; }
            public string Descricao { get; set; }
            /// <summary>
            /// Holds dd/MM/yyyy, or the text 0001/01/01 when the source column is null.
            /// </summary>
            public string DataIn { get; set; }
            /// <summary>
            /// Holds dd/MM/yyyy, or null when the source column is null.
            /// </summary>
            public string DataOut { get; set; }
            public decimal Tarifa { get; set; }
            public decimal Taxas { get; set; }
            public decimal TaxaDU { get; set; }
            public decimal Repassado { get; set; }
            public decimal CCFinanciado { get; set; }
            public decimal ValorDevido { get; set; }
        }

        /// <summary>
        /// One due-date line of a full invoice, read from fechamento_cliente_listavencimento.
        /// </summary>
        public class Vencimento
        {
            public int VendaId { get; set; }
            public string LocalizadorPortal { get; set; }
            public string DataEmissao { get; set; }
            public string Pax { get; set; }
            public int TituloId { get; set; }
            public int ParcelaId { get; set; }
            public string DataVencimento { get; set; }
            public int ServicoId { get; set; }
            public string TipoTitulo { get; set; }
            /// <summary>
            /// The raw TC column; P marks lines whose three amounts were negated.
            /// </summary>
            public string TC { get; set; }
            public decimal ValorTitulo { get; set; }
            public decimal Pago { get; set; }
            public decimal Saldo { get; set; }
        }

        /// <summary>
        /// Arguments for ListaFaturasAPI; only the date parts of DataInicial and DataFinal reach
        /// the query.
        /// </summary>
        public class ParametrosManuaisAPI
        {
            public DateTime DataInicial { get; set; }
            public DateTime DataFinal { get; set; }
            public int Situacao { get; set; }
            public int Cliente { get; set; }
        }

        #endregion
        #region Calsses fatura doc legal

        /// <summary>
        /// Sale data for a legal document: buyer fields, a total and the item lines.
        /// </summary>
        public class DadosDaVendaDocLegal
        {
            public string Nome { get; set; }
            public string RUC { get; set; }
            public string Endereco { get; set; }
            public string Telefone { get; set; }
            public decimal TotalVenda { get; set; }
            public System.Collections.Generic.List<ListaItensDocLegal> Itens { get; set; }
        }

        /// <summary>
        /// One item line of DadosDaVendaDocLegal; each amount field has a paired MO field.
        /// </summary>
        public class ListaItensDocLegal
        {
            public string Servico { get; set; }
            public decimal unitario { get; set; }
            public decimal unitarioMO { get; set; }
            public decimal taxa { get; set; }
            public decimal taxaMO { get; set; }
            public decimal Cambio { get; set; }
            public decimal isentas { get; set; }
            public decimal isentasMO { get; set; }
            public decimal iva10 { get; set; }
            public decimal iva10MO { get; set; }
            public decimal per10 { get; set; }
            public decimal per10MO { get; set; }
            public int nPax { get; set; }
        }


        #endregion

    }
}
