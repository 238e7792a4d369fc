/*
 * Reads invoice-send records and selects card installments due around today. ListarEmailsEnviados
 * and the two Consultar methods query FaturasEnviadas and FaturasNaoEnviadas with optional
 * filters. They return rows as lists of dictionaries, with dates written as dd/mm/yyyy text.
 * BuscarPrimeiroVencimento and BuscarVencidos pick contas rows with a card e-mail whose due date
 * sits at fixed day offsets from today. All SQL is built as text: strings pass through
 * EscaparAspas and ints are written directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seguranca
{
    public class cFaturasEnviadas : cGeradorSql
    {

		[Atributo(IsPk = true)]  public int idFaturaEnviada { get; set; }
		[Atributo(IsFk = true)]  public int idCliente { get; set; }
		public DateTime dataEnvio { get; set; }
		public int fatura { get; set; }

		public int flvencida { get; set; }
		public string tipoFatura { get; set; }

		public string email { get; set; }
		public DateTime vencimento { get; set; }

		/// <summary>
		/// The transaction constructor copies a non-null transaction and its Connection into
		/// trasacao and conexao.
		/// </summary>
		[Atributo(IsPk = true)]  public cFaturasEnviadas() : base("faturasenviadas", null, "") { }  public cFaturasEnviadas(System.Data.SqlClient.SqlTransaction ttransacao) : base("faturasenviadas")  { if (ttransacao != null) { this.trasacao = ttransacao; this.conexao = ttransacao.Connection; } }





        /// <summary>
        /// Lists the invoices sent to one client. Style 103 in CONVERT formats vencimento and
        /// dataEnvio as dd/mm/yyyy. idCliente, an int, is interpolated as digits.
        /// </summary>
        public List<Dictionary<string, object>> ListarEmailsEnviados(int idCliente)
        {
            string queryListarEmailsEnviados = $@"
                    SELECT  fatura,
                            tipoFatura,
                            CONVERT(varchar(10), vencimento, 103) vencimento,
                            CONVERT(varchar(10), dataEnvio, 103) dataEnvio
                    FROM    faturasenviadas
                    WHERE   idCliente = {idCliente}
                ";
            return this.executaQuerySqlListObj(queryListarEmailsEnviados);
        }

        /// <summary>
        /// Filters sent invoices with a non-null fatura by a period and an optional client,
        /// document and email. periodoInicial and periodoFinal are inserted as quoted text, and
        /// BETWEEN includes both ends.
        /// </summary>
        public List<Dictionary<string, object>> ConsultarFaturasEnviadas(
            int idCliente, string qualPeriodo, string periodoInicial, string periodoFinal, string documento,
            string email)
        {
            string sql = $@"select idFaturaEnviada, 
	                        idCliente, 
	                        fatura,
	                        tipoFatura,
	                        CONVERT(varchar(10), dataEnvio, 103) as dataEnvio,
	                        CONVERT(varchar(10), vencimento, 103) as vencimento,
	                        flvencida, email, documento
                        from FaturasEnviadas where fatura is not null ";
            // qualPeriodo "1" tests dataEnvio and "2" tests vencimento. Any other value, null
            // included, keeps rows where either date falls in the range.
            if (qualPeriodo == "1")
            {
                sql += " and dataEnvio  between '" + EscaparAspas(periodoInicial) + "' and '" + EscaparAspas(periodoFinal) + "' ";
            }
            else if (qualPeriodo == "2")
            {
                sql += " and vencimento between '" + EscaparAspas(periodoInicial) + "' and '" + EscaparAspas(periodoFinal) + "' ";
            }
            else
            {
                sql += " and (vencimento between '" + EscaparAspas(periodoInicial) + "' and '" + EscaparAspas(periodoFinal) +
                       "'  or dataEnvio between '" + EscaparAspas(periodoInicial) + "' and '" + EscaparAspas(periodoFinal) + "') ";
            }

            // Zero or a negative idCliente leaves the client filter off.
            if (idCliente > 0)
            {
                sql += $" and idcliente = {idCliente}";
            }

            // An empty string skips the filter. Null passes the test and adds like '%%', because
            // EscaparAspas returns null and concatenation treats it as empty; that keeps only rows
            // with a non-null documento. The email filter below works the same way.
            if (documento != "")
            {
                sql += " and documento like '%" + EscaparAspas(documento) + "%'";
            }

            if (email != "")
            {
                sql += " and email like '%" + EscaparAspas(email) + "%'";
            }

            return executaQuerySqlListObj(sql);
        }
        
                /// <summary>
                /// Same filters and period rules as ConsultarFaturasEnviadas, applied to
                /// FaturasNaoEnviadas. It returns idFaturaNaoEnviada instead of idFaturaEnviada,
                /// and no flvencida.
                /// </summary>
                public List<Dictionary<string, object>> ConsultarFaturasNaoEnviadas(
            int idCliente, string qualPeriodo, string periodoInicial, string periodoFinal, string documento,
            string email)
        {
            string sql = $@"select 
	                        idFaturaNaoEnviada,
	                        idCliente,
	                        email,
	                        CONVERT(varchar(10), dataEnvio, 103) as dataEnvio,
	                        CONVERT(varchar(10), vencimento, 103) as vencimento,
	                        fatura,
	                        tipoFatura, documento
                        from FaturasNaoEnviadas where fatura is not null ";
            if (qualPeriodo == "1")
            {
                sql += " and dataEnvio  between '" + EscaparAspas(periodoInicial) + "' and '" + EscaparAspas(periodoFinal) + "' ";
            }
            else if (qualPeriodo == "2")
            {
                sql += " and vencimento between '" + EscaparAspas(periodoInicial) + "' and '" + EscaparAspas(periodoFinal) + "' ";
            }
            else
            {
                sql += " and (vencimento between '" + EscaparAspas(periodoInicial) + "' and '" + EscaparAspas(periodoFinal) +
                       "'  or dataEnvio between '" + EscaparAspas(periodoInicial) + "' and '" + EscaparAspas(periodoFinal) + "') ";
            }

            if (idCliente > 0)
            {
                sql += $" and idcliente = {idCliente}";
            }

            if (documento != "")
            {
                sql += " and documento like '%" + EscaparAspas(documento) + "%'";
            }

            if (email != "")
            {
                sql += " and email like '%" + EscaparAspas(email) + "%'";
            }

            return executaQuerySqlListObj(sql);
        }





        /// <summary>
        /// The flag picks the day offset. With PrimeiraParcela true, a row qualifies when its due
        /// date plus 7 days is today, meaning it fell due 7 days ago. With false, it qualifies when
        /// the due date minus 2 or minus 10 days is today, meaning it falls due in 2 or 10 days.
        /// </summary>
        public List<Dictionary<string, object>> BuscarPrimeiroVencimento(bool PrimeiraParcela)
        {
            // Both fragments end in AND, because the fixed email condition follows them in the
            // query.
            string query_where = (PrimeiraParcela) ?
                    " DATEADD(DAY, 7, contas.dtvencimento) = CAST(GETDATE() as date) AND " :
                    @"
                                                (
		                                                    DATEADD(DAY, -2,    contas.dtvencimento) = CAST(GETDATE() as date)     OR
		                                                    DATEADD(DAY, -10,   contas.dtvencimento) = CAST(GETDATE() as date)
			                                            ) AND
                                            ";

            // Keeps rows with naberfech 0 and idsequenciaparcela 1 for persons whose idCategoria
            // contains FIN and that have a card e-mail. DISTINCT removes duplicate rows produced
            // by the joins. CAST(GETDATE() as date) drops the time, so each check compares whole
            // days.
            string query_BuscarPrimeiroVencimento = $@"
                    
                    SELECT	DISTINCT contas.idvenda Venda, 
				                CartoesDaVenda.IdLancamento Pagamento, 
				                CartoesDaVenda.dsnome Cliente, 
				                CartoesDaVenda.dscpfcnpj CPF, 
 				                contas.dtvencimento VencimentoReal, 
				                CartoesDaVenda.dsemail Email,
				                agencia.dsRazao Agencia
--				                DATEADD(DAY, 7, contas.dtvencimento) vencimento,
--				                DATEDIFF(day, DATEADD(DAY, 7, contas.dtvencimento), CAST(GETDATE() as date))  dias,
--				                DATEDIFF(DAY, DATEADD(day, 7, contas.dtvencimento), DATEADD(DAY, -7, CAST(GETDATE() as date))) dia7
                    FROM	pessoas
				            JOIN	contas 			ON	contas.idcreddev 			= pessoas.IDPESSOA
				            JOIN    CartoesDaVenda	ON  CartoesDaVenda.IdLancamento	= contas.idCartoesDaVenda
				            JOIN    VendaMes		ON	VendaMes.idVenda			= contas.idvenda
				            JOIN	pessoas agencia ON	agencia.IDPESSOA			= VendaMes.idCliente
                    WHERE	pessoas.idCategoria like '%FIN%' AND
				            contas.naberfech		= 0	AND
                            contas.idsequenciaparcela = 1 AND 			            
                            {query_where}
				            CartoesDaVenda.dsemail IS NOT NULL
                    ORDER BY contas.idvenda
            ";

            return this.executaQuerySqlListDynamic(query_BuscarPrimeiroVencimento);
        }



        /// <summary>
        /// Uses the same joins and FIN filter as BuscarPrimeiroVencimento, plus idcreddev, with any
        /// idsequenciaparcela. It keeps rows whose due date plus 11 days is before today, so a row
        /// due 12 days ago qualifies and one due 11 days ago does not.
        /// </summary>
        public List<Dictionary<string, object>> BuscarVencidos()
        {
            string query_BuscarVencidos = $@"
                    
                    SELECT	DISTINCT contas.idvenda Venda,
                            contas.idcreddev,
				                CartoesDaVenda.IdLancamento Pagamento, 
				                CartoesDaVenda.dsnome Cliente, 
				                CartoesDaVenda.dscpfcnpj CPF, 
				                CartoesDaVenda.dsemail Email,
				                agencia.dsRazao Agencia
                    FROM	pessoas
				            JOIN	contas 			ON	contas.idcreddev 			= pessoas.IDPESSOA
				            JOIN    CartoesDaVenda	ON  CartoesDaVenda.IdLancamento	= contas.idCartoesDaVenda
				            JOIN    VendaMes		ON	VendaMes.idVenda			= contas.idvenda
				            JOIN	pessoas agencia ON	agencia.IDPESSOA			= VendaMes.idCliente
                    WHERE	pessoas.idCategoria like '%FIN%' AND
				            contas.naberfech		= 0	AND
				            DATEADD(DAY, 11, contas.dtvencimento) < CAST(GETDATE() as date) AND
				            CartoesDaVenda.dsemail IS NOT NULL
				            ORDER BY contas.idvenda asc
            ";

            return this.executaQuerySqlListDynamic(query_BuscarVencidos);
        }

        /// <summary>
        /// Doubles single quotes, so a'b becomes a''b; null returns null.
        /// </summary>
        private static string EscaparAspas(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

    }
}
