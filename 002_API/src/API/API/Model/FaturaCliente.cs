/*
 * Reads invoice data from SQL Server and defines the plain data classes that carry invoice, sale
 * and customer figures. Each query method builds one fixed SQL text and passes it to an executor
 * inherited from cGeradorSql, which returns the rows as a list of dictionaries. The queries share
 * no state beyond the inherited connection fields. The transaction constructor stores a caller's
 * transaction and its connection in those fields before any query runs, and the nested classes are
 * plain property holders with no behaviour.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;

namespace API.Model
{
    public class FaturaCliente : Seguranca.cGeradorSql
    {
        /// <summary>
        /// Binds the object to the FaturaCliente table name with no transaction attached; the null
        /// and empty-string arguments are handed to the base as they stand.
        /// </summary>
        public FaturaCliente() : base("FaturaCliente", null, "") { }

        /// <summary>
        /// Uses the one-argument base constructor. A given transaction and its connection are
        /// written into the inherited fields, and a null argument leaves those fields as the base
        /// constructor set them.
        /// </summary>
        public FaturaCliente(SqlTransaction ttransacao) : base("FaturaCliente")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Returns the invoices released to the customer that are not yet due and still have an
        /// open account row, with the customer's billing email and the unit's message subject and
        /// body for sending them.
        /// </summary>
        public List<Dictionary<string, string>> ListaFaturasDisponiveis()
        {
            // Joining contas can give several rows per invoice, so the GROUP BY collapses them to
            // one. Only invoices due strictly after today's date pass, so one due today is
            // excluded. Title type 1 shows as FATURA and 6 as ENTRADA; any other type, or no match
            // in the left join, gives an empty string. Style 103 formats dates as dd/mm/yyyy, and
            // dtvencimento is also returned unformatted. The body is converted to VARCHAR(max) in
            // both SELECT and GROUP BY so the two expressions match.
            string SQL = string.Format(@"
                SELECT  fc.idcliente,
                        p.dsRazao cliente, 			            
                        p.dsemailfinanceiro email,
                        fc.idfatura, 
                        case t.idtipotitulo
                            when 1 then 'FATURA'
                            when 6 then 'ENTRADA' ELSE ''
                        end  tipotitulo,
                        t.idtipotitulo,
                        fc.nrfatura fatura, 
                        fc.dtvencimento dtvencimento,
                        CONVERT(VARCHAR(10), fc.dtvencimento, 103) vencimento,
                        CONVERT(VARCHAR(10), fc.dtinicial, 103)dtinicial,
                        CONVERT(VARCHAR(10), fc.dtfinal, 103) dtfinal,
                        fc.vlfatura,
                        fc.vltotaldevido,
                        u.dsmensagem subject,
                        convert(VARCHAR(max), u.body) body
                FROM    FaturaCliente		    fc
				        JOIN	    contas	    c   ON  c.nrfatura      = fc.nrfatura
                        LEFT JOIN	tipotitulo	t	ON	t.idtipotitulo  = fc.idTipotitulo
                        LEFT JOIN	pessoas     p	ON	p.idPessoa	    = fc.idcliente
                        LEFT JOIN   unidades	u	ON	u.idunidade	    = p.idunidade
                WHERE 	fldisponibilizarparacliente = 1 AND
                        fc.dtvencimento > CAST(GETDATE() as date)	AND
                        c.naberfech = 0
                GROUP BY    fc.idcliente,
                            p.dsRazao, 			            
                            p.dsemailfinanceiro,
                            fc.idfatura,
                            t.idtipotitulo,
                            t.idtipotitulo,
                            fc.nrfatura, 
                            fc.dtvencimento,
                            fc.dtvencimento,
                            fc.dtinicial,
                            fc.dtfinal,
                            fc.vlfatura,
                            fc.vlpago,				
                            fc.vltotaldevido,
                            u.dsmensagem,
                            convert(VARCHAR(max), u.body)                        
            ");

            // The second argument is passed through to the inherited executor unchanged.
            return executaQuerySqlList(SQL, true);
        }

        /// <summary>
        /// Returns unpaid overdue invoices on a reminder schedule, each with the client's name,
        /// email, document and the unit's overdue-notice subject and body.
        /// </summary>
        public List<Dictionary<string, string>> BuscarFaturasVencidas()
        {
            // Both branches keep only invoices with a positive value, at least one contas row and
            // no payments, where a missing payment sum counts as zero. With due date D and today
            // T, the first branch needs D+4 < T-4 and an even DIAS = T-D-8. An invoice due on the
            // 1st therefore appears on the 11th (DIAS 2), the 13th, the 15th and so on. The second
            // branch catches the day D+4 = T, where DIAS is 0. vencimento is the due date plus
            // four days, while vencimentoReal is the real date as dd/mm/yyyy. The ORDER BY sorts
            // the whole UNION.
            string SQL = string.Format(@"

                    SELECT  fc.idcliente cliente, 
				            fc.nrfatura fatura, 
				            fc.vlfatura,
				            CONVERT(VARCHAR(10), fc.dtvencimento, 103) vencimentoReal, 
				            DATEADD(day, 4, fc.dtvencimento) vencimento,
				            DATEDIFF(DAY, DATEADD(day, 4, fc.dtvencimento), DATEADD(DAY, -4, CAST(GETDATE() as date))) DIAS,
				            DATEDIFF(DAY, DATEADD(day, 4, fc.dtvencimento), DATEADD(DAY, -4, CAST(GETDATE() as date))) % 2 MODS,
				            p.dsRazao nomeCliente,
				            p.dsemailfinanceiro email,                            
                            p.dscnpjcpf documento,
				            u.assuntoFaturaVencida assunto,
				            CONVERT(VARCHAR(max), u.bodyFaturaVencida) corpo
                    FROM    FaturaCliente  fc
				            JOIN	pessoas p	ON	p.idpessoa = fc.idcliente
				            LEFT JOIN	UNIDADES u ON	u.idunidade	= p.idunidade
                    WHERE   isnull((SELECT  sum(nvalor) 
								    FROM    pagamentos 
											JOIN contas ON	contas.idconta = pagamentos.idconta 
								    WHERE   contas.nrfatura = fc.nrfatura),0) = 0
				            AND exists (select top(1) nrfatura from contas where nrfatura = fc.nrfatura)
				            AND	fc.vlfatura > 0					
				            and DATEADD(DAY, 4, fc.dtvencimento) < DATEADD(DAY, -4, CAST(GETDATE() as date))
				            and (DATEDIFF(DAY, DATEADD(day, 4, fc.dtvencimento), DATEADD(DAY, -4, CAST(GETDATE() as date))) % 2) = 0

                    UNION

                    SELECT  fc.idcliente cliente, 
				            fc.nrfatura fatura, 
				            fc.vlfatura,
				            CONVERT(VARCHAR(10), fc.dtvencimento, 103) vencimentoReal,  
				            DATEADD(day, 4, fc.dtvencimento) vencimento,
				            DATEDIFF(DAY, DATEADD(day, 4, fc.dtvencimento), GETDATE()) DIAS,
				            DATEDIFF(DAY, DATEADD(day, 4, fc.dtvencimento), GETDATE()) % 2 MODS,
				            p.dsRazao nomeCliente,
                            p.dsemailfinanceiro email,                            
                            p.dscnpjcpf documento,
				            u.assuntoFaturaVencida assunto,
				            CONVERT(VARCHAR(max), u.bodyFaturaVencida) corpo
                    FROM    FaturaCliente  fc
				            JOIN	pessoas p	ON	p.idpessoa = fc.idcliente
				            LEFT JOIN	UNIDADES u ON	u.idunidade	= p.idunidade
                    WHERE   isnull((SELECT  sum(nvalor) 
								    FROM    pagamentos 
											JOIN contas ON	contas.idconta = pagamentos.idconta 
								    WHERE   contas.nrfatura = fc.nrfatura),0) = 0
				            AND exists (select top(1) nrfatura from contas where nrfatura = fc.nrfatura)
				            AND	fc.vlfatura > 0										
				            and DATEADD(DAY, 4, fc.dtvencimento) = CAST(GETDATE() as date)	
				    ORDER BY  vencimento asc, cliente
                ");

            // The rows come back as string dictionaries, so vencimento and the numeric columns
            // arrive as text.
            return executaQuerySqlList(SQL, true);
        }

        /// <summary>
        /// Returns one row per item of the given sale, with customer header fields and the item's
        /// amount split into exempt and taxed parts in two sets of columns.
        /// </summary>
        public List<Dictionary<string, object>> BuscaDocumentosLegales(int Venda)
        {
            // The integer Venda is written into the WHERE clause through string.Format, and only
            // sales with nSituacao = 0 match. Because the item join is a left join, a sale with no
            // items still gives one row with null item fields. Let base = NPAGOOUTROS +
            // NPAGODIRETO minus (quantity times the four taxes, plus NADICLUCROMO). When nNacInt
            // is 1, isentas is 0, iva10 is the base and per10 is base/11. Otherwise, including a
            // null nNacInt, base 1100 gives isentas 825, iva10 275 and per10 25. Endereco joins
            // its parts with null replaced by empty text, so missing parts leave extra spaces.
            // vendaFatura reads idvenda/nrfatura.
            string SQL = string.Format(@"
               select	Nome ,
			        Endereco ,
			        RUC,
			        Telefone,
			        IDDOCUMENTOLEGAL,
			        IDDOCUMENTOLEGALFATURA ,
			        Venda,
			        VENDAFATURA,
			        SEQITENS , 
			        SEQITENS1,
			        nPax,
			        Servico,
			        unitario,
			        taxa,
			        isentas,
			        iva10,
			        per10,
			        unitarioMO,
			        taxaMO,
			        isentasMO,
			        iva10MO,
 			        per10MO,
			        totalVenda,
			        IDTIMBRADO,
			        Cambio
                from 	(
					        SELECT	cli.dsrazao Nome,
							        (isnull(cli.dsendereco,'')+' '+isnull(cli.dsbairro,'')+' '+ isnull(cid.dsNome,'') +' '+isnull(est.dsestado,'')) Endereco,
							        cli.dscnpjcpf ruc,
							        cli.dstelefones telefone,
							        '' idDocumentoLegal,
							        0 idDocumentoLegalFatura,
							        vi.idvenda Venda ,
							        vm.ntotaldavenda totalVenda,
							        cast(vm.idvenda as varchar(10)) +'/'+ cast(vm.nrfatura as varchar(10)) vendaFatura,
							        vi.IDSEQITENS SEQITENS,
							        vi.IDSEQITENS SEQITENS1,
							        s.nNacInt internacional,
							        0 idTimbrado,
							        vi.NCAMBIOCLIENTE Cambio,
							        
							        coalesce(vi.NQUANTIDADE, 0) nPax,
							        (s.dsnome +' - '+ isnull(vi.dsdescricao1,'') + (CASE WHEN vi.nimportadorvenda is null then '' else  ' - '+ vi.nimportadorvenda end) + 
											(CASE WHEN vi.DSLOCALIZADORHOTEL is null then '' else  ' - '+ vi.DSLOCALIZADORHOTEL  end))  Servico,
							         (vi.NPAGOOUTROS  + VI.NPAGODIRETO  -  ((vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS)) + NADICLUCROMO)) unitario,
							        (vi.nQUANTIDADE  * (vi.nTAXADU + vi.NTAXAEMBARQUE + vi.NSEGUROS + NOUTRASTAXAS )) + NADICLUCROMO taxa,                            
							        CASE    WHEN s.nNacInt = 1
											THEN   0
											ELSE    (((vi.NPAGOOUTROS  + VI.NPAGODIRETO  -  ((vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS)) + NADICLUCROMO)) * 0.75))               
							        end	AS    isentas,
							        CASE    WHEN  s.nNacInt = 1
											THEN    CAST((NPAGOOUTROS  + NPAGODIRETO  -  ((vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS))  + NADICLUCROMO)) AS decimal(18,2))
											ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  ((vi.NQUANTIDADE *  (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS)) + NADICLUCROMO)) * 0.25 )  AS decimal(18,2)) 
							        end AS    iva10,
                        
							        CASE    WHEN  s.nNacInt = 1
											THEN    CAST((NPAGOOUTROS  + NPAGODIRETO   -  ((vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS))+ NADICLUCROMO)) / 11 AS decimal(18,2))
											ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  ((vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS))+ NADICLUCROMO)) * 0.25 ) / 11 AS decimal(18,2)) 
							        end per10,
							        
							        vi.nQUANTIDADE  * vi.NTARIFA  unitarioMO,
							        (vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS)) + NADICLUCROMO taxaMO,
                    
							        CASE    WHEN s.nNacInt = 1
											THEN    0
											ELSE    CAST((((NPAGOOUTROS  + NPAGODIRETO  -  ((vi.NQUANTIDADE *  (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS))+ NADICLUCROMO)) * 0.75)) AS decimal(18,2))                                              
							        end  AS isentasMO,
							        			
							        CASE    WHEN  s.nNacInt = 1
							        		    THEN    CAST((NPAGOOUTROS  + NPAGODIRETO   -  ((vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS)) + NADICLUCROMO)) AS decimal(18,2))
							        		    ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  ((vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS)) + NADICLUCROMO)) * 0.25 ) AS decimal(18,2)) 
							        end  iva10MO,

							        CASE    WHEN  s.nNacInt = 1
											THEN    CAST((NPAGOOUTROS  + NPAGODIRETO  -  ((vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS)) + NADICLUCROMO)) / 11 AS decimal(18,2))
											ELSE    CAST(((NPAGOOUTROS  + NPAGODIRETO  -  ((vi.NQUANTIDADE  * (NTAXADU + NTAXAEMBARQUE + NSEGUROS + NOUTRASTAXAS)) + NADICLUCROMO)) * 0.25 ) / 11 AS decimal(18,2) )
							        end per10MO
				            from  	VendaMes                vm
                                    LEFT JOIN VendaItens    vi  ON vi.idvenda   = vm.idvenda
                                    LEFT JOIN Servicos      s   ON s.IdServico  = vi.IDSERVICO
                                    left join pessoas       f   on f.idpessoa   = vi.IDFORNECEDOR
                                    LEFT JOIN pessoas       CLI ON CLI.idpessoa = VM.idcliente
									LEFT JOIN cidades       CID on cid.IdCidade = cli.idCidade
									LEFT JOIN estados       ESt ON est.IdEstado = cid.IdEstado
 				            WHERE   vm.nSituacao = 0    AND (vm.idvenda = {0})			
					
				        ) as t     
                
                ", Venda);

            // The outer SELECT drops the internacional column, so the returned dictionaries hold
            // only the listed fields, with object values.
            return executaQuerySqlListDynamic(SQL, true, false);
        }

        /// <summary>
        /// Pairs a status code with a list of invoices.
        /// </summary>
        public class RetornoFatura
        {
            public int StatusCode { get; set; }
            public List<FaturaAPI> Fatura { get; set; }

        }

        /// <summary>
        /// Invoice summary with money as decimal and dates kept as strings.
        /// </summary>
        public class FaturaAPI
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

        }

        /// <summary>
        /// Groups item lines under a single invoice number.
        /// </summary>
        public class ItensFaturaAPI
        {
            public int Fatura { get; set; }
            public List<ItensFatura> Itens { get; set; }
        }

        /// <summary>
        /// One sale line of an invoice, with its amounts in decimal and its check-in and check-out
        /// dates as strings.
        /// </summary>
        public class ItensFatura
        {
            public int VendaId { get; set; }
            public string Pax { get; set; }
            public string Bilhete { get; set; }
            public string LocalizadorPortal { get; set; }
            public string Emissor { get; set; }
            public string Descricao { get; set; }
            public string DataIn { get; set; }
            public string DataOut { get; set; }
            public decimal Tarifa { get; set; }
            public decimal Taxas { get; set; }
            public decimal TaxaDU { get; set; }
            public decimal Repassado { get; set; }
            public decimal CCFinanciado { get; set; }
            public decimal ValorDevido { get; set; }
        }

        /// <summary>
        /// Combines customer contact data, the issuing company's data, invoice totals and two lists
        /// for sales and due dates.
        /// </summary>
        public class Clientes
        {
            public string Cliente { get; set; }
            public string CEP { get; set; }
            public string Endereco { get; set; }
            public string Numero { get; set; }
            public string Bairro { get; set; }
            public string Cidade { get; set; }
            public string UF { get; set; }
            public string Telefones { get; set; }
            public string Email { get; set; }
            public string CNPJ { get; set; }

            public string Empresa { get; set; }
            public string CNPJEmpresa { get; set; }
            public string Unidade { get; set; }

            public string EnderecoEmpresa { get; set; }
            public string NumeroEmpresa { get; set; }
            public string BairroEmpresa { get; set; }
            public string CidadeEmpresa { get; set; }
            public string UFEmpresa { get; set; }
            public string EmailEmpresa { get; set; }
            public string TelefoneEmpresa { get; set; }
            public string LogoEmpresa { get; set; }
            public string DadosBancarios { get; set; }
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

            public List<VendasFatura> ListaVendasFatura { get; set; }
            public List<VencimentoFatura> ListaVencimentosFatura { get; set; }
        }

        /// <summary>
        /// One title of a sale; Parcela is a long while Venda and Titulo are int.
        /// </summary>
        public class VencimentoFatura
        {
            public int Venda { get; set; }
            public string Localizador { get; set; }
            public string Emissao { get; set; }
            public string Pax { get; set; }
            public int Titulo { get; set; }
            public string TipoTitulo { get; set; }
            public long Parcela { get; set; }
            public string Vencimento { get; set; }
            public decimal ValorTitulo { get; set; }
            public decimal Pago { get; set; }
            public decimal Saldo { get; set; }
            public string Conta { get; set; }
        }

        /// <summary>
        /// One sale line for the customer view, with In and Out dates as strings.
        /// </summary>
        public class VendasFatura
        {
            public int Venda { get; set; }
            public string Pax { get; set; }
            public string Bilhete { get; set; }
            public string Localizador { get; set; }
            public string Emissor { get; set; }
            public string Descricao { get; set; }
            public string In { get; set; }
            public string Out { get; set; }
            public decimal Tarifa { get; set; }
            public decimal TaxasDu { get; set; }
            public decimal Taxas { get; set; }
            public decimal Repassado { get; set; }
            public decimal TotalDevido { get; set; }
            public decimal CCFinanciado { get; set; }
        }

        /// <summary>
        /// Header of a sale; Nome, RUC, Endereco, Telefone and TotalVenda use the same names as the
        /// columns returned by BuscaDocumentosLegales.
        /// </summary>
        public class DadosDaVenda
        {
            public string Nome { get; set; }
            public string RUC { get; set; }
            public string Endereco { get; set; }
            public string Telefone { get; set; }
            public decimal TotalVenda { get; set; }
            public List<ListaItens> Itens { get; set; }
        }

        /// <summary>
        /// Property names match the item columns of BuscaDocumentosLegales, including the lowercase
        /// unitario, taxa, isentas, iva10 and per10 pairs and nPax.
        /// </summary>
        public class ListaItens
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
    }
}
