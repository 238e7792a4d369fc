/*
 * Builds 240-column fixed-width payment remittance files from stored layout tables and reads the
 * matching return files. The public Buscar* queries pick open payables (expenses and supplier
 * invoices, transfers, bonuses) whose due date falls in a range and that are not yet tied to a
 * remittance file. Other queries read one file's header, batch, segment and trailer rows, keyed by
 * IDHeaderArquivo. gerarLayout turns those rows into text lines through formataCampo and appends
 * them to a file under C:\cnab240_bradesco. IDHeaderArquivo must be set before the keyed queries
 * run, and LoteComModalidadePix is shared state that gerarLayout sets per batch before the fill
 * methods read it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Seguranca
{
    /// <summary>
    /// Inherits query helpers (executaQuerySqlListObj, executaEscalar) and the connection and
    /// transaction fields from cGeradorSql. Every record writer builds one 240-character line by
    /// chaining formataCampo calls whose widths add up to 240. For example, the file header adds
    /// 3+4+1+9+1+14+20+5+1+12+1+1+30+30+10+1+8+6+6+3+5+20+20+29 = 240.
    /// </summary>
    public class cLayoutBradesco : cGeradorSql
    {
        /// <summary>
        /// These constants match the SQL Server DATA_TYPE names. Column metadata rows can then pass
        /// their type straight to formataCampo, as the segment O and N writers do, and hand-written
        /// calls use the same two values.
        /// </summary>
        const string CAMPO_NUM = "numeric";
        const string CAMPO_ALFA = "varchar";

        /// <summary>
        /// Holds column metadata rows with the keys TABLE_NAME, COLUMN_NAME, DATA_TYPE,
        /// NUMERIC_PRECISION and CHARACTER_MAXIMUM_LENGTH. Only preencherSegmentoO and
        /// preencherSegmentoN read it, to find each field's type and width instead of using
        /// hard-coded widths. Names are compared in upper case, so the rows must carry upper-case
        /// table and column names.
        /// </summary>
        List<Dictionary<string, object>> listaDeTabelasDoLayout;

        /// <summary>
        /// This is the base folder for generated remittance files. criarArquivo creates it when it
        /// is missing, and the default file name in pegarCaminhoELocalArquivo is built under it.
        /// </summary>
        const string CAMINHO = @"C:\cnab240_bradesco";
        /// <summary>
        /// Return files are read only from this folder. pegarCaminhoELocalArquivoRetorno joins it
        /// with NomeArquivo, so a return read needs NomeArquivo to be a bare file name.
        /// </summary>
        const string CAMINHO_RETORNO = @"C:\cnab240_bradesco\retorno";
        /// <summary>
        /// Has two meanings that depend on the caller. For generation, a non-empty value replaces
        /// the whole default path, so it must be a full path. For return reading, it is appended to
        /// CAMINHO_RETORNO, so it must be a file name only.
        /// </summary>
        public string NomeArquivo { get; set; }

        /// <summary>
        /// This key of the file header row is interpolated unquoted into most keyed queries
        /// (buscarHeaderArquivo, buscarHeaderLote, getDadosRemessa, consultarLayouts,
        /// buscarTrailerArquivo). It must be set, directly or through gerarLayout's argument,
        /// before those run. A value of 0 makes gerarLayout throw.
        /// </summary>
        public int IDHeaderArquivo { get; set; }
        /// <summary>
        /// gerarLayout sets this once per batch from the batch's formaLancamento ("45" turns it
        /// on). preencherHeaderDoArquivo and preencherSegmentoB read it to choose the Pix field
        /// layout, so its value depends on which batch is being written at that moment.
        /// </summary>
        public bool LoteComModalidadePix { get; set; }
        /// <summary>
        /// This text is inserted into the default file name. Setting it to "20240101120000", for
        /// example, gives the path C:\cnab240_bradesco\r20240101120000.txt when NomeArquivo is
        /// empty.
        /// </summary>
        public string DataHoraGeracaoArquivo { get; set; }

        /// <summary>
        /// Every record writer appends this CRLF after each 240-character line. File.ReadAllLines
        /// in the read methods splits on it again.
        /// </summary>
        string delimitadorLinha = "\r\n";
        /// <summary>
        /// This parameterless constructor relies on cGeradorSql's own connection handling with no
        /// outside transaction.
        /// </summary>
        public cLayoutBradesco() : base("LayoutBradesco240")
        {
        }

        /// <summary>
        /// Lets this object's queries run inside a transaction that the caller already opened.
        /// </summary>
        public cLayoutBradesco(SqlTransaction ttransacao) : base("LayoutBradesco240")
        {
            // A null transaction leaves the base class fields untouched, so the object then
            // behaves like the parameterless constructor.
            if (ttransacao != null)
            {
                // The connection is taken from the transaction itself, so the transaction and
                // connection assigned to the base fields always belong together.
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Lists the generated files for one generation date, excluding rows marked as deleted.
        /// Each row becomes a dictionary of column name to value.
        /// </summary>
        public List<Dictionary<string, object>> BuscarArquivosGerados(string dataGeracaoArquivo)
        {
            // localNomeArquivo is stored with '%' in place of the path separator, and replace
            // turns each '%' back into a backslash. In T-SQL, '\' is simply a one-character
            // string. homologado 0 shows 'NÃO' and any other value shows 'SIM'; a NULL fails the
            // equality test and also shows 'SIM'. COALESCE treats a NULL excluido as not deleted.
            // The date is quoted and has its quotes doubled by escaparValorSql.
            var query = $@"select
	                        idLayoutBradesco240_Capa,
	                        idHeaderArquivo,
	                        dataGeracaoArquivo,
	                        horaGeracaoArquivo,
	                        replace(localNomeArquivo,'%','\') as localNomeArquivo,
	                        layout,
	                        (CASE WHEN homologado = 0 THEN 'NÃO' ELSE 'SIM' END) AS homologado,
	                        baixaexecutada,
                            idsconta, 
                            numeroFatura, 
                            excluido
                        from
	                        LayoutBradesco240_Capa lbc
                        where dataGeracaoArquivo = '{escaparValorSql(dataGeracaoArquivo)}' AND COALESCE(lbc.excluido,0) = 0 ";

            return executaQuerySqlListObj(query);
        }

        /// <summary>
        /// Returns the payables for the due-date range as one row set built from two UNION ALL
        /// branches. The first branch takes confirmed supplier invoices from ConferenciaPax, summed
        /// per invoice. The second takes open expense accounts. Both branches classify how each
        /// payable will be paid (FormaLancamento) and which detail segment carries it
        /// (SegmentoEnvolvido).
        /// </summary>
        public List<Dictionary<string, object>> BuscarContasDespesas(string dtInicial, string dtFinal)
        {
            // Both UNION ALL branches must keep the same column count and order, because UNION
            // pairs columns by position, not by alias. The FormaLancamento CASE is tested top-down
            // and stops at the first match: a person-level override, then barcode prefix '237',
            // any other barcode, Pix key, deposit account, then bank digit '237'. For example,
            // with no override and no barcode, a person with both a Pix key and a deposit account
            // gets '45-PIX'. When nothing matches, the result is NULL. Style 103 formats dates as
            // dd/mm/yyyy.
            var query = $@"SELECT tipoServico,lote,
                            (CASE 
                                WHEN ISNULL(pe.formaPagtoMultipag, '') <> '' THEN pe.formaPagtoMultipag
		                        WHEN SUBSTRING(sc.numeroboleto, 1, 3) = '237' THEN '30-PROPRIOBANCO'
		                        WHEN ISNULL(sc.numeroboleto, '') <> '' AND SUBSTRING(sc.numeroboleto, 1, 3) <> '237' THEN '31-OUTROBANCO'
		                        WHEN ISNULL(pe.chavepix,'') <> '' THEN '45-PIX' 		
		                        WHEN ISNULL( pe.dsContaDeposito,'') <> '' THEN '98-TED'
		                        when ISNULL(pe.nBancoDepositoDig,'') = '237' then '01-CreditoEmConta' 
	                        END) as FormaLancamento, 
                           -- SegmentoEnvolvido,
                           (CASE 
		                        WHEN SUBSTRING(sc.numeroboleto, 1, 3) = '237' THEN 'J'
		                        WHEN ISNULL(sc.numeroboleto, '') <> '' AND SUBSTRING(sc.numeroboleto, 1, 3) <> '237' THEN 'J'
		                        WHEN isnull(pe.chavepix,'') <> '' THEN 'A' 		
		                        WHEN isnull( pe.dsContaDeposito,'') <> '' THEN 'A'
		                        when isnull(pe.nBancoDepositoDig,'') = '237' then 'A' 
	                        END) as  SegmentoEnvolvido,
                            pe.dscnpjcpf as dsdocumentopessoa,
                            pe.dsBancoDeposito,
                            pe.nBancoDepositoDig,
                            pe.dsAgenciaDeposito,
                            pe.nAgenciaDepositoDig ,
                            pe.dsContaDeposito,
                            pe.nContaDepositoDig,
                            case isnull(len(rtrim(pe.dsTitularContaDeposito)),0) when 0 then pe.dsrazao else pe.dsTitularContaDeposito end dsTitularContaDeposito,
                            case isnull(len(rtrim(pe.dsDocumentoContaDeposito)),0) when 0 then pe.dscnpjcpf else pe.dsDocumentoContaDeposito end dsDocumentoContaDeposito,
                            pe.chavepix,
                            pe.dsTipoChavePix,
                            idconta,NumeroDocumento, 
                            sc.idpessoa as idcreddev, pe.dsrazao as pessoa,
                            pe.dsEndereco, pe.nrnumero, pe.dscomplemento, pe.dsBairro, pe.idCidade, pe.nrcep,
                            cp.dscidade, e.IdEstado, e.dsestado,
                            tpconta,vlrPagamento,dtemissao,convert(varchar, sc.dtVencimento, 103) as dtvencimento,idtitulo,
                            nrparcelas,naberfech,mo.dssigla as moeda,isnull(pe.fltributo,0) as fltributo,
                            isnull(notafiscal,0) as notafiscal,
                            tipoTitulo,sc.numeroboleto as codigoBarras, coalesce(pe.dsTipoContaOperacao,0) as codFinalidadeTED
                         FROM (
                                SELECT 'PAGAMENTO FORNECEDOR' as tipoServico, 
                                        'FATURAS' as lote,
                                        0 idconta,
                                        dsFaturaConferencia as NumeroDocumento, 
                                        2 tpconta,
                                        sum(coalesce(nvalor,0)) as vlrPagamento,
                                        convert(varchar, dDataConferencia, 103) as dtemissao,                                     
                                        dsFaturaConferencia idtitulo,
                                        1 nrparcelas,
                                        0 naberfech,  
                                        dsFaturaFornecedor as notafiscal,
                                        'FAT' as tipoTitulo,
                                        'J' as SegmentoEnvolvido
                       FROM ConferenciaPax c
                       WHERE nstatusfornecedor=2 and (c.idVenda is null or c.idVenda = '')                     
                       GROUP BY dsFaturaConferencia,dDataConferencia,dsFaturaFornecedor
                       HAVING sum(nvalor) > 0 
                            ) as t
                        JOIN SequenciaControle sc on cast(sc.idsequencial as varchar) = t.NumeroDocumento and sc.dtVencimento BETWEEN '{escaparValorSql(dtInicial)}' and '{escaparValorSql(dtFinal)}'  and isnull(sc.arqremessa,'') = ''
                        JOIN pessoas pe on pe.idpessoa  = sc.idpessoa
                        JOIN cepcidades cp on cp.idcepcidade = pe.idCidade 
                        JOIN Estados e on e.IdEstado = cp.IdEstado 
                        LEFT OUTER JOIN moedas mo on mo.idmoeda = sc.idmoedacob 
                        UNION ALL 
                        SELECT 
                            tiposervico,lote,
                        (CASE 
                            WHEN ISNULL(pe.formaPagtoMultipag, '') <> '' THEN pe.formaPagtoMultipag
		                    WHEN SUBSTRING(codigoBarras, 1, 3) = '237' THEN '30-PROPRIOBANCO'
		                    WHEN ISNULL(codigoBarras, '') <> '' AND SUBSTRING(codigoBarras, 1, 3) <> '237' THEN '31-OUTROBANCO'
		                    WHEN isnull(pe.chavepix,'') <> '' THEN '45-PIX' 		
		                    WHEN isnull(pe.dsContaDeposito,'') <> '' THEN '98-TED'
		                    WHEN isnull(pe.nBancoDepositoDig,'') = '237' then '01-CreditoEmConta' 
	                    END) as FormaLancamento,
                        (CASE 
		                    WHEN SUBSTRING(codigoBarras, 1, 3) = '237' THEN 'J'
		                    WHEN ISNULL(codigoBarras, '') <> '' AND SUBSTRING(codigoBarras, 1, 3) <> '237' THEN 'J'
		                    WHEN isnull(pe.chavepix,'') <> '' THEN 'A' 		
		                    WHEN isnull( pe.dsContaDeposito,'') <> '' THEN 'A'
		                    WHEN isnull(pe.nBancoDepositoDig,'') = '237' then 'A' 
	                    END) as  SegmentoEnvolvido,
                         --SegmentoEnvolvido,
                            pe.dscnpjcpf as dsdocumentopessoa,
                            pe.dsBancoDeposito,
                            pe.nBancoDepositoDig,
                            pe.dsAgenciaDeposito,
                            pe.nAgenciaDepositoDig ,
                            pe.dsContaDeposito,
                            pe.nContaDepositoDig,
                            case isnull(len(rtrim(pe.dsTitularContaDeposito)),0) when 0 then pe.dsrazao else pe.dsTitularContaDeposito end dsTitularContaDeposito,
                            case isnull(len(rtrim(pe.dsDocumentoContaDeposito)),0) when 0 then pe.dscnpjcpf else pe.dsDocumentoContaDeposito end dsDocumentoContaDeposito,
                            pe.chavepix,
                            pe.dsTipoChavePix,
                            idconta,NumeroDocumento, 
                            t.idcreddev, pe.dsrazao as pessoa,
                            pe.dsEndereco, pe.nrnumero, pe.dscomplemento, pe.dsBairro, pe.idCidade, pe.nrcep,
                            '' as dscidade, '' as IdEstado, '' as dsestado,
                            tpconta,vlrPagamento,dtemissao,dtvencimento,idtitulo,
                            nrparcelas,naberfech,t.moeda,isnull(pe.fltributo,0) as fltributo,isnull(notafiscal,0) as notafiscal,
                            tipoTitulo,codigoBarras, coalesce(pe.dsTipoContaOperacao,0) as codFinalidadeTED
                        FROM (
                                SELECT t.TipoServicoMultipag as tipoServico,
                                            'DESPESAS' as lote,
                                            idconta,
                                            c.dsnfautorizacao as NumeroDocumento,
                                            c.idcreddev,  
                                            c.tpconta,
                                            c.vltitulo as vlrPagamento,
                                            convert(varchar, c.dtemissao, 103) as dtemissao,
                                            convert(varchar, c.dtvencimento, 103) as dtvencimento,
                                            c.idtitulo,
                                            c.nrparcelas,
                                            c.naberfech, 
                                   mo.dssigla as moeda,
                                            c.dsnfautorizacao as notafiscal,
                                            t.dstipotitulo as tipoTitulo,
                                            c.dsnumeroboleto as codigoBarras,
                                            t.SegmentoEnvolvido
                                FROM contas c 
                                JOIN tipotitulo t on t.idtipotitulo  = c.idtptitulo 
                                JOIN Moedas mo on mo.IdMoeda = c.idmoeda  
                                WHERE tpconta = 2
                                AND naberfech = 0
                                AND dtvencimento BETWEEN '{escaparValorSql(dtInicial)}' and '{escaparValorSql(dtFinal)}'
                                AND t.TipoServicoMultipag is not null
                                AND ISNULL(c.arqremessa,'') = '' 
                                AND c.idmoeda = 1 and (c.idVenda is null or c.idVenda = '')) as t 
                        JOIN pessoas pe on pe.idPessoa = t.idcreddev                     
                        WHERE (pe.fltributo = 0 or pe.fltributo is null) ";

            // string.Format with no arguments returns the text unchanged only when it holds no
            // brace. A '{' or '}' inside an interpolated value makes it throw FormatException.
            query = string.Format(query);
            return executaQuerySqlListObj(query, false);
        }

        /// <summary>
        /// Returns transfer payments that are still owed, one row per person and customer invoice,
        /// for titles due inside the range. Only invoice groups whose net balance is negative are
        /// kept. The balance sign is carried into vlrPagamento.
        /// </summary>
        public List<Dictionary<string, object>> BuscarContasRepasse(string dtInicial, string dtFinal)
        {
            // For each account, the open balance is vltitulo minus everything paid in Pagamentos.
            // The balance keeps its sign when tpconta = 1 and is negated otherwise. Example: a
            // tpconta 2 title of 1000 with 300 paid gives -700, and a tpconta 1 title of 500 with
            // nothing paid gives 500. Grouped together they sum to -200, which passes HAVING sum <
            // 0. isfaturacliente becomes 0 when the invoice is missing from FaturaCliente, and the
            // WHERE > 0 then drops it. SegmentoEnvolvido is fixed at 'A', and there is no barcode
            // branch.
            var query = $@"
                           select       
                                'PAGAMENTO FORNECEDOR' as tipoServico,
                                lote,
                               (CASE 	
                                    WHEN ISNULL(p.formaPagtoMultipag, '') <> '' THEN p.formaPagtoMultipag 	
		                            WHEN ISNULL(p.chavepix,'') <> '' THEN '45-PIX' 		
		                            WHEN ISNULL( p.dsContaDeposito,'') <> '' THEN '98-TED'
		                            when ISNULL(p.nBancoDepositoDig,'') = '237' then '01-CreditoEmConta' 
	                            END) as FormaLancamento,
                                'A' as SegmentoEnvolvido,
                                p.dscnpjcpf as dsdocumentopessoa,
                                p.dsBancoDeposito,
                                p.nBancoDepositoDig,
                                p.dsAgenciaDeposito,
                                p.nAgenciaDepositoDig,
                                p.dsContaDeposito, 
                                p.nContaDepositoDig,
                                case
                                    isnull(len(rtrim(p.dsTitularContaDeposito)),0)
                                    when 0 then p.dsrazao
                                    else p.dsTitularContaDeposito
                                end dsTitularContaDeposito,
                                p.dsDocumentoContaDeposito AS dsDocumentoContaDeposito,
                                p.chavepix,
                                p.dsTipoChavePix,                           
                                0 as idconta,
                                '' as NumeroDocumento, 
                                idcreddev,
                                p.dsrazao as pessoa,
                                p.dsEndereco, p.nrnumero, p.dscomplemento, p.dsBairro, p.nrcep,
                                p.idCidade, cp.dscidade, e.IdEstado, e.dsestado,        
                                sum(vltitulo) as vlrPagamento, 
                                convert(varchar, fc.dtemissao, 103) as dtemissao,
                                convert(varchar, fc.dtvencimento, 103) as dtvencimento,     
                                0 as nrparcelas,
                                t.naberfech,
                                'BRL' as moeda,
                                isnull(p.fltributo,0) as fltributo,
                                fc.nrfatura as notafiscal,       
                                '' as codigoBarras,
                                isfaturacliente,
                                fc.nrfatura as idtitulo,
                                p.dsTipoContaOperacao as codFinalidadeTED,
                                'FAT/REP' as tipoTitulo,
	                            t.arqremessa
                            from
                                (
                                select
                                    'REPASSES' as lote,
                                    nrfatura,
                                    idtptitulo,
                                    idcreddev,
                                    case
                                        when tpconta = 1 then (vltitulo-isnull((
                                                                    select
                                                                        isnull(sum(nvalor),
                                                                        0)
                                                                    from Pagamentos Pg
                                                                    where pg.idconta = ct.idconta),
                                                                0))
                                        else
                                        (
                                            (vltitulo-isnull(
                                                (select
                                                    isnull(sum(nvalor),	0)
                                                 from Pagamentos Pg
                                                 where pg.idconta = ct.idconta),
                                            0))*-1
                                        )
                                    end as vltitulo,
                                    isnull(
                                        (select 
                                                top(1) nrfatura
                                         from faturacliente
                                         where faturacliente.nrfatura = ct.nrfatura),
                                    0) as isfaturacliente,                   
                                     ct.naberfech,           
                                     ct.dsnfautorizacao,
			                         ct.arqremessa             
                                from contas ct
                                where idmoeda = 1                                    
                                    and ct.naberfech = 0
                                    and ct.idpartida = 124
                                    and ct.dtvencimento >= '{escaparValorSql(dtInicial)}'
                                    and ct.dtvencimento <= '{escaparValorSql(dtFinal)}'
                            ) as t
                            left outer join pessoas p on p.idpessoa = t.idcreddev
                            left join FaturaCliente fc on fc.nrfatura = t.nrfatura
                            left JOIN cepcidades cp on cp.idcepcidade = p.idCidade 
                            left JOIN Estados e on e.IdEstado = cp.IdEstado 
                            where isfaturacliente > 0 AND ISNULL(t.arqremessa,'') = ''   
                            group by
                                isfaturacliente,       
                                p.dsrazao,
                                idcreddev,
                                p.dscnpjcpf,
                                dsBancoDeposito,
                                nBancoDepositoDig,
                                dsAgenciaDeposito,
                                nAgenciaDepositoDig,
                                dsContaDeposito,
                                nContaDepositoDig,                          
                                dsTitularContaDeposito,
                                dsDocumentoContaDeposito,                  
                                p.chavepix,
                                p.dsEndereco, p.nrnumero, p.dscomplemento, p.dsBairro, p.nrcep,
                                p.idCidade, cp.dscidade, e.IdEstado, e.dsestado,
                                fc.dtemissao,
                                fc.dtvencimento,
                                t.naberfech,
                                p.fltributo,
                                t.dsnfautorizacao,        
                                p.dsTipoChavePix,
                                p.dsTipoContaOperacao,
                                lote,
                                fc.nrfatura,
                                p.formaPagtoMultipag,
	                            t.arqremessa
                            having sum(vltitulo) < 0    ";

            query = string.Format(query);
            return executaQuerySqlListObj(query, false);
        }

        /// <summary>
        /// Returns bonus payouts owed to a customer's dependents. Account rows booked with the
        /// 'FATPAGARBONUS' operation against the bonus creditor from parametroscontabeis are
        /// grouped per dependent and invoice. Rows whose dependent cannot be matched are dropped.
        /// </summary>
        public List<Dictionary<string, object>> BuscarContasBonus(string dtInicial, string dtFinal)
        {
            // The dependent is found through the sale's customer and by comparing names with all
            // spaces removed. For example, 'Ana  Souza' and 'Ana Souza' both become 'AnaSouza'.
            // The inner balance uses the same sign rule as the transfers query. HAVING sum < 0
            // keeps groups owed out, and sum*-1 turns them back into a positive payment, so -250
            // becomes 250. Emission and due dates are both today's date in dd/mm/yyyy.
            // FormaLancamento tests the Pix key first, then bank digit '237', then any other bank
            // digit.
            var queryBonus = $@"select
                           tp.TipoServicoMultipag as tipoServico,
                            'BONUS' as lote,
                              (CASE 	
			                        WHEN ISNULL(p.chavepixDep,'') <> '' THEN '45-PIX' 		
			                        when ISNULL(nBancoDepositoDigDep,'') = '237' then '01-CreditoEmConta' 
			                        WHEN ISNULL( nBancoDepositoDigDep,'') <> '' THEN '98-TED'
		                        END) as FormaLancamento,
                            tp.SegmentoEnvolvido as SegmentoEnvolvido,
                            p.nrcpf as dsdocumentopessoa,
                            p.dsBancoDepositodep AS dsBancoDeposito,
                            p.nBancoDepositoDigdep as nBancoDepositoDig,
                            p.dsAgenciaDepositodep as dsAgenciaDeposito,
                            p.nAgenciaDepositoDigDep as nAgenciaDepositoDig,
                            p.dsContaDepositoDep as dsContaDeposito, 
                            p.nContaDepositoDigDep as nContaDepositoDig,
                            case
                                isnull(len(rtrim(p.dsTitularContaDepositoDep)),0)
                                when 0 then p.nome + ' ' + p.sobreNome
                                else p.dsTitularContaDepositoDep
                            end dsTitularContaDeposito,       
                            p.nrcpf as dsDocumentoContaDeposito,
                            p.chavepixDep as chavepix,
                            p.dsTipoChavePixDep as dsTipoChavePix,
                            0 as idconta,
                            '' as NumeroDocumento, 
                            p.idpessoa as idcreddev,
                            p.dsnome as pessoa,
                            '' as dsEndereco, '' as nrnumero, '' as dscomplemento, '' as dsBairro, '' as nrcep,
		                    '' as idCidade, '' dscidade, 0 IdEstado, '' dsestado,
                            2 as tpconta,
                            sum(vltitulo)*-1 as vlrPagamento, 
                            t.dtemissao,
                            t.dtvencimento,
                            t.nrfatura as idtitulo,
                            0 as nrparcelas,
                            t.naberfech,
                            'BRL' as moeda,
                            0 as fltributo,
                            t.nrfatura as notafiscal,
                            tp.dstipotitulo as tipoTitulo,
                            '' as codigoBarras,                            
                            t.nrfatura,
                            p.dsTipoContaOperacaoDep as codFinalidadeTED
                        from
                            (
                            select
                                nrfatura,
                                idtptitulo,
                                idcreddev,
                                case
                                    when tpconta = 1 then (vltitulo-isnull((
                                                                select isnull(sum(nvalor), 0)
                                                                from Pagamentos Pg
                                                                where pg.idconta = ct.idconta),
                                                            0))
                                    else
                                    (
                                        vltitulo-isnull(
                                            (select isnull(sum(nvalor),	0)
                                             from Pagamentos Pg
                                             where pg.idconta = ct.idconta),
                                        0)
                                    ) *-1
                                end as vltitulo,                               
                                convert(varchar, GETDATE(), 103) as dtemissao,
                                convert(varchar, GETDATE() , 103) as dtvencimento,
                                ct.naberfech,           
                                ct.dsnfautorizacao, 
                                ct.idvenda           
                            from contas ct
                            where idmoeda = 1
                                and ct.nrfatura is not null
                                and ct.naberfech = 0
                                and ct.idcreddev = (select top(1) nforbonus from parametroscontabeis)  
                                and ct.dsoperacao = 'FATPAGARBONUS'
                                and ct.dtvencimento >= '{escaparValorSql(dtInicial)}'
                               and ct.dtvencimento <= '{escaparValorSql(dtFinal)}'
                        ) as t
                    left outer join vendames vm on vm.idvenda = t.idvenda -- pra achar o cliente
                    left outer join dependentespessoa p on p.idpessoa = vm.idcliente and replace(p.dsnome, ' ','') = replace(t.dsnfautorizacao, ' ','')
                    left outer join tipotitulo tp on tp.idtipotitulo = t.idtptitulo
                    WHERE ISNULL(p.idpessoa,0) <> 0                           
                    group by                              
                        p.dsnome,
                        p.idpessoa,
                        p.nrcpf,
                        dsBancoDepositoDep,
                        nBancoDepositoDigDep,
                        dsAgenciaDepositoDep,
                        nAgenciaDepositoDigDep,
                        dsContaDepositoDep, 
                        nContaDepositoDigDep,
                        dsTitularContaDepositoDep,    
                        dsDocumentoContaDepositoDep,
                        p.nome, p.sobreNome,
                        p.chavepixDep,
                        p.dsTipoChavePixDep,
                        idtptitulo,
                        dsTipoTitulo,
                        tp.TipoServicoMultipag,
                        tp.SegmentoEnvolvido,    
                        t.naberfech,  
                        t.dsnfautorizacao,
                        t.nrfatura ,
                        p.dsTipoContaOperacaoDep,
                        t.dtemissao,
                            t.dtvencimento
                    having sum(vltitulo) < 0";

            queryBonus = string.Format(queryBonus);
            return executaQuerySqlListObj(queryBonus, false);
        }
        /// <summary>
        /// Summarises one generated file per batch: company data, agreement, bank, service type,
        /// payment method, batch number and batch total. Rows come sorted by batch number. Service
        /// codes other than '20' and '22', and methods other than '1', '45' and '3', come out as
        /// NULL.
        /// </summary>
        public List<Dictionary<string, object>> getDadosRemessa()
        {
            var query = $@"SELECT 
	                        capa.idLayoutBradesco240_Capa,
	                        capa.idHeaderArquivo,
	                        capa.idsconta,
	                        capa.numeroFatura,
	                        capa.dataGeracaoArquivo,
	                        capa.horaGeracaoArquivo,
                            arq.tipoInscricaoEmpresa,
	                        arq.numInscricaoEmpresa as documentoEmpresa,
	                        lote.nomeEmpresa as Pagador,
	                        arq.codConvenioBanco as convenio,	                      
	                        (cast(arq.idBanco as varchar) + ' - ' + arq.nomeBanco) as nomeBancoPagador,	
	                        case when lote.tipoServico = '20' then '20-PAGAMENTO FORNECEDOR' 
		                         when lote.tipoServico = '22' then '22-PAGAMENTO DESPESA' 
	                        end as tipoServico,
	                        case when lote.formaLancamento = '1' then '01-CRÉDITO EM CONTA' 
		                         when lote.formaLancamento = '45' then '45-PIX' 
		                         when lote.formaLancamento = '3' then '03-TED' 
	                        end as formaLancamento,
	                        trLote.lote,
	                        trLote.somatorioValroes
                        FROM LayoutBradesco240_Capa capa
                        JOIN LayoutBradesco240_HeaderArquivo arq on arq.idLayoutBradesco_HeaderArq = capa.idHeaderArquivo
                        JOIN LayoutBradesco240_HeaderLote lote on lote.idLayoutBradesco_HeaderArq = arq.idLayoutBradesco_HeaderArq
                        JOIN LayoutBradesco240_TrailerLote trLote on trLote.idLayoutBradesco_HeaderLote = lote.idLayoutBradesco_HeaderLote
                        WHERE capa.idHeaderArquivo = {IDHeaderArquivo}
                        ORDER BY trLote.lote ";
            query = string.Format(query);

            return executaQuerySqlListObj(query, false);
        }

        /// <summary>
        /// Fetches the stored text lines (file header, batch header, segment A and batch trailer)
        /// for segment A records that have no return status yet and belong to the given invoice
        /// numbers. A file with several matching records repeats its header columns on each row.
        /// </summary>
        public List<Dictionary<string, object>> pegarDadosDoArquivo(string numeroFatura)
        {
            // numeroFatura may be a comma-separated list. montarListaSql turns it into quoted
            // items for the IN clause, so "12,34" becomes '12','34'.
            var query = $@"SELECT 
	                        capa.localNomeArquivo,
                            --substring(replace(arq.nomeEmpresa,'_',''),0, 18) as chave, 
                            arq.nomeEmpresa,
                            --substring(arq.nomeEmpresa,0, 16) as nomeArquivo, 
                            arq.idLayoutBradesco_HeaderArq,	
                            lote.idLayoutBradesco_HeaderLote,
                            trLote.idLayoutBradesco_TrailerLote,
                            trLote.lote,
                            arq.linha as linhaArquivo,
                            lote.linha as linhaLote,
                            segA.linha as linhaA,
                            trLote.linha as linhaTrLote,
                            segA.idcontas as idconta,
                            segA.numeroFatura as numeroFatura                     
                        FROM LayoutBradesco240_HeaderArquivo arq
                        JOIN LayoutBradesco240_Capa capa on capa.idHeaderArquivo = arq.idLayoutBradesco_HeaderArq
                        JOIN LayoutBradesco240_HeaderLote lote on lote.idLayoutBradesco_HeaderArq = arq.idLayoutBradesco_HeaderArq
                        JOIN LayoutBradesco240_TrailerLote trLote on trLote.idLayoutBradesco_HeaderLote = lote.idLayoutBradesco_HeaderLote
                        JOIN LayoutBradesco240_RegDet_SegmentoA segA on segA.idLayoutBradesco_HeaderLote = lote.idLayoutBradesco_HeaderLote                        
                        WHERE segA.statusRetorno is null and segA.numeroFatura in ({montarListaSql(numeroFatura)})";

            return executaQuerySqlListObj(query);
        }

        /// <summary>
        /// Returns a single row whose idconta column holds every account id of the invoice joined
        /// by commas. FOR XML PATH('') concatenates ",5,8", and STUFF(...,1,1,'') removes the
        /// leading comma to give "5,8".
        /// </summary>
        public List<Dictionary<string, object>> pegarContasPorFatura(string nrfatura)
        {
            var query = $@"SELECT STUFF((SELECT ',' + cast(idconta as varchar)
                                       FROM contas
                                       WHERE nrfatura = '{escaparValorSql(nrfatura)}'
                                       FOR XML PATH('')) ,1,1,'') AS idconta";

            return executaQuerySqlListObj(query);
        }
        /// <summary>
        /// Builds the settlement view of one file: each segment A and B record joined to its return
        /// code, the bank's ledger account and the original account. It includes totals paid and
        /// remaining balances in local and foreign currency, and the ledger codes for entry,
        /// counter-entry and exchange difference.
        /// </summary>
        public List<Dictionary<string, object>> pegarDadosRemessa()
        {
            // Because the joins to the return-code table, segment B and bancos are inner joins, a
            // record without a matching occurrence code or bank is left out. saldo is vltitulo
            // minus the sum of payments. saldomo uses vltitulomo and nvalormo when idmoeda is not
            // 1: for example, 100 in foreign currency with 40 paid gives 60.
            // DescricaoCodigoRetorno joins the code and its description with +. The GROUP BY
            // repeats every non-aggregated column so that SUM can run over the joined payments.
            var query = $@"SELECT
	                        arq.idBanco,
	                        b.idcontacontabil, substring(arq.nomeEmpresa,0, 19) as nomeArquivo, 
	                        arq.idLayoutBradesco_HeaderArq,
	                        lote.idLayoutBradesco_HeaderLote,
	                        trLote.idLayoutBradesco_TrailerLote,
	                        trLote.lote,	
	                        isnull(segA.idcontas,0) as idconta,
	                        isnull(segA.numeroFatura,0) as idfatura,
	                        arq.tipoInscricaoEmpresa,
	                        arq.numInscricaoEmpresa as documentoEmpresa,
	                        lote.nomeEmpresa as Pagador,
	                        arq.codConvenioBanco as convenio,
	                        arq.idBanco,
	                        arq.nomeBanco as nomeBancoPagador,
	                        case
		                        when lote.tipoServico = '20' then '20-PAGAMENTO FORNECEDOR'
	                        end as tipoServico,
	                        case
		                        when lote.formaLancamento = '1' then '01-CRÉDITO EM CONTA'
		                        when lote.formaLancamento = '45' then '45-PIX'
		                        when lote.formaLancamento = '3' then '03-TED'
	                        end as formaLancamento,
	                        trLote.somatorioValroes,
	                        segA.valorPagamento,
	                        segB.dataVencimento,
	                        segB.valorVencimento,
	                        segB.valorAbatimento,
	                        segB.valorDesconto,
	                        segB.valorMora,
	                        segB.valorMulta,
	                        -- contas	
	                        ct.idtitulo,
	                        convert(varchar, ct.dtemissao, 103) as dtEmissao,
	                        convert(varchar, ct.dtvencimento, 103) as dtVencimento,
	                        coalesce(ct.vltitulo, 0) as vlrPagamento,
	                        ct.arqremessa as arquivoContas,
	                        ct.idcategoria,
	                        ct.idcreddev,
	                        ct.flprovisao,
	                        ct.vltitulomo,
	                        ct.idcentrocusto,
	                        ct.tpconta,
	                        ct.idempresa,
	                        ct.idservico,
	                        ct.idvenda,
	                        ct.idparcela,
	                        ct.dsobservacao,
	                        capa.idsconta,
	                        ct.idmoeda,
	                        isnull(SUM(pg.nvalor), 0) as vlpago,
	                        (isnull(ct.vltitulo, 0) - isnull(SUM(pg.nvalor), 0)) as saldo, 
	                        (isnull(CASE 
				                        WHEN ct.idmoeda = 1 THEN ct.vltitulo
				                        ELSE ct.vltitulomo
			                        END, 0) - isnull( SUM(CASE WHEN ct.idmoeda = 1 THEN pg.nvalor ELSE pg.nvalormo END), 0)) as saldomo,
	                        cont.dscodcontabil as dsPartida,
	                        ctc.dscodcontabil as dsContraPartida,
	                        ctpa.dscodcontabil as dsDifeCambio,
	                        ctpa.flexterno as flexternodifecambio,
	                        mo.dsfatorconversaoinverso,
	                        ct.idpartida, ct.idcontrapartida,p.dsRazao,
	                        pa.nDifeCambio,
	                        pa.nJurosRec, ct.vltaxacobranca, 
	                        segA.ocorrencias as CodigoRetorno, 
	                        (segA.ocorrencias + ret.descricao) as DescricaoCodigoRetorno,
	                        ret.tipoRetorno,
                            capa.localNomeArquivo 
                        FROM LayoutBradesco240_HeaderArquivo arq
                        JOIN LayoutBradesco240_Capa capa ON capa.idHeaderArquivo = arq.idLayoutBradesco_HeaderArq
                        JOIN LayoutBradesco240_HeaderLote lote on lote.idLayoutBradesco_HeaderArq = arq.idLayoutBradesco_HeaderArq
                        JOIN LayoutBradesco240_TrailerLote trLote on trLote.idLayoutBradesco_HeaderLote = lote.idLayoutBradesco_HeaderLote
                        JOIN LayoutBradesco240_RegDet_SegmentoA segA on segA.idLayoutBradesco_HeaderLote = lote.idLayoutBradesco_HeaderLote
                        JOIN LayoutBradesco240_RegDet_SegmentoB segB on segB.idLayoutBradesco240_RDsegA = segA.idLayoutBradesco240_RDsegA
                        JOIN LayoutBradesco240_CodigoDeRetorno ret on ret.codigoRetorno = segA.ocorrencias
                        JOIN bancos b on b.nrbanco = arq.idBanco
                        LEFT JOIN Contas ct on ct.idconta = segA.idcontas
                        LEFT OUTER JOIN Pagamentos pg on ct.idconta = pg.idconta
                        LEFT OUTER JOIN parametroscontabeis pa on pa.idUnidade = ct.idunidade
                        LEFT OUTER JOIN ContasContabeis cont on cont.idcontacontabil = ct.idpartida
                        LEFT OUTER JOIN ContasContabeis Ctc on ctc.idcontacontabil = ct.idcontrapartida
                        LEFT OUTER JOIN ContasContabeis Ctpa on ctpa.idcontacontabil = pa.nDifeCambio
                        LEFT OUTER JOIN pessoas p on p.idPessoa = ct.idcreddev
                        LEFT OUTER JOIN moedas mo on mo.idmoeda = ct.idmoeda
                        WHERE arq.idLayoutBradesco_HeaderArq = '{IDHeaderArquivo}'
                        GROUP BY
                            arq.nomeEmpresa,
	                        ct.idconta,
	                        pa.nDifeCambio,
	                        pa.nJurosRec,
	                        ctpa.dscodcontabil,
	                        ctpa.flexterno ,
	                        ct.tpconta,
	                        ct.idmoeda,
	                        mo.dsfatorconversaoinverso,
	                        ct.vltitulo,
	                        ct.vltitulomo,
	                        ct.idcentrocusto,
	                        ct.idcreddev,
	                        ct.idempresa,
	                        ct.idservico,
	                        ct.idvenda,
	                        ct.flprovisao,
	                        ct.idpartida,
	                        ct.idcontrapartida,
	                        ct.idtitulo,
	                        ct.idparcela,
	                        cont.dscodcontabil,
	                        ctc.dscodcontabil,
	                        ct.idcategoria,
	                        ct.dsobservacao,
	                        ct.vltaxacobranca,
	                        arq.idBanco,
	                        b.idcontacontabil,
	                        arq.idLayoutBradesco_HeaderArq,
	                        lote.idLayoutBradesco_HeaderLote,
	                        trLote.idLayoutBradesco_TrailerLote,
	                        trLote.lote,	
	                        segA.idcontas,
	                        segA.numeroFatura,
	                        arq.tipoInscricaoEmpresa,
	                        arq.numInscricaoEmpresa,
	                        lote.nomeEmpresa,
	                        arq.codConvenioBanco,
	                        arq.idBanco,
	                        arq.nomeBanco,
	                        lote.tipoServico,
	                        lote.formaLancamento,
	                        trLote.somatorioValroes,
	                        segA.valorPagamento,
	                        segB.dataVencimento,
	                        segB.valorVencimento,
	                        segB.valorAbatimento,
	                        segB.valorDesconto,
	                        segB.valorMora,
	                        segB.valorMulta,
	                        ct.dtemissao,
	                        ct.dtvencimento,
	                        ct.arqremessa,
	                        capa.idsconta,
	                        p.dsRazao, 
	                        segA.ocorrencias,
	                        ret.descricao,
	                        ret.tipoRetorno,
                            capa.localNomeArquivo ";
            return executaQuerySqlListObj(query);
        }

        /// <summary>
        /// Returns a fully flattened view of one file, with every column of the cover, file header,
        /// batch header, segments A and B, batch trailer and file trailer. The result has one row
        /// per segment B under each segment A, batch header and trailer.
        /// </summary>
        public List<Dictionary<string, object>> consultarLayouts()
        {
            // Every join is an inner join, so a file missing any one of these record types, such
            // as a file trailer, returns no rows at all.
            var query = $@"select capa.idLayoutBradesco240_Capa
                              ,capa.idHeaderArquivo
                              ,capa.dataGeracaoArquivo
                              ,capa.horaGeracaoArquivo
                              ,capa.localNomeArquivo
                              ,capa.layout
                              ,capa.homologado
                              ,capa.baixaExecutada
                              ,capa.idsconta
                              ,capa.numeroFatura
                              ,capa.excluido
	                          -- headerarquivo
	                          ,arquivo.idLayoutBradesco_HeaderArq
                              ,arquivo.idBanco
                              ,arquivo.lote
                              ,arquivo.tipoRegistro  
                              ,arquivo.tipoInscricaoEmpresa
                              ,arquivo.numInscricaoEmpresa
                              ,arquivo.codConvenioBanco
                              ,arquivo.agenciaConta
                              ,arquivo.agenciaDV
                              ,arquivo.contaCorrenteNumero
                              ,arquivo.contaCorrenteDV
                              ,arquivo.agenciaContaCorrenteDV
                              ,arquivo.nomeEmpresa
                              ,arquivo.nomeBanco     
                              ,arquivo.codRemessaRetorno
                              ,arquivo.dataGeracaoArquivo
                              ,arquivo.horaGeracaoArquivo
                              ,arquivo.numSequencialArquivo
                              ,arquivo.numVersaoLayoutArquivo
                              ,arquivo.densidade
                              ,arquivo.campoReservadoBanco
                              ,arquivo.campoReservadoEmpresa    
                              ,arquivo.identificacaoPix
                              ,arquivo.gerouRemessa
                              ,arquivo.linha
	                          -- lote
	                          ,lote.idLayoutBradesco_HeaderLote
                              ,lote.idLayoutBradesco_HeaderArq
                              ,lote.idBanco
                              ,lote.lote
                              ,lote.tipoRegistro
                              ,lote.tipoOperacao
                              ,lote.tipoServico
                              ,lote.formaLancamento
                              ,lote.numVersaoLayoutLote
                              ,lote.CNAB_1
                              ,lote.tipoInscricaoEmpresa
                              ,lote.numInscricaoEmpresa
                              ,lote.codConvenioBanco
                              ,lote.agenciaConta
                              ,lote.agenciaDV
                              ,lote.contaCorrenteNumero
                              ,lote.contaCorrenteDV
                              ,lote.agenciaContaDV
                              ,lote.nomeEmpresa
                              ,lote.mensagem
                              ,lote.logradouro
                              ,lote.numero
                              ,lote.complemento
                              ,lote.cidade
                              ,lote.cep
                              ,lote.cepComplemento
                              ,lote.estado
                              ,lote.indicativoFormaPagamento
                              ,lote.CNAB_2
                              ,lote.ocorrencias
                              ,lote.segmento
                              ,lote.linha
	                          -- segmento A
	                          ,segA.idLayoutBradesco240_RDsegA
                              ,segA.idLayoutBradesco_HeaderLote
                              ,segA.idBanco
                              ,segA.lote
                              ,segA.tipoRegistro
                              ,segA.numSequencialRegLote
                              ,segA.codSegmentoRegDetalhe
                              ,segA.tipoMovimento
                              ,segA.codInstrucaoMovimento
                              ,segA.codCamaraCentralizadora
                              ,segA.codBancoFav
                              ,segA.agenciaFav
                              ,segA.agenciaDVFav
                              ,segA.numContaCorrenteFav
                              ,segA.contaCorrenteDVFav
                              ,segA.agenciaContaDVFav
                              ,segA.nomeFavorecido
                              ,segA.numDocEmpresa
                              ,segA.dataPagamento
                              ,segA.tipoMoeda
                              ,segA.qtdeMoeda
                              ,segA.valorPagamento
                              ,segA.numDocBanco
                              ,segA.dataRealEfetivacaoPagto
                              ,segA.valorRealEfetivacaoPagto
                              ,segA.informacoes
                              ,segA.codFinalidadeDOC
                              ,segA.codFinalidadeTED
                              ,segA.codFinalidadeCompl
                              ,segA.CNAB
                              ,segA.avisoFavorecido
                              ,segA.ocorrencias
                              ,segA.idcontas
                              ,segA.numeroFatura
                              ,segA.linha
	                          -- segmento B
	                          ,segB.idLayoutBradesco240_RDsegB
                              ,segB.idLayoutBradesco_HeaderLote
                              ,segB.idBanco
                              ,segB.lote
                              ,segB.tipoRegistro
                              ,segB.numSequencialRegLote
                              ,segB.codSegmentoRegDetalhe
                              ,segB.cnab
                              ,segB.tipoInscricaoFavorecido
                              ,segB.numInscricaoFavorecido
                              ,segB.logradouro
                              ,segB.numero
                              ,segB.complemento
                              ,segB.bairro
                              ,segB.cidade
                              ,segB.cep
                              ,segB.cepComplemento
                              ,segB.estado
                              ,segB.dataVencimento
                              ,segB.valorVencimento
                              ,segB.valorAbatimento
                              ,segB.valorDesconto
                              ,segB.valorMora
                              ,segB.valorMulta
                              ,segB.docFavorecido
                              ,segB.aviso
                              ,segB.codUGCentralizadora
                              ,segB.codISPB
                              ,segB.formaIniciacao
                              ,segB.informacao10
                              ,segB.informacao11
                              ,segB.informacao12
                              ,segB.idLayoutBradesco240_RDsegA
                              ,segB.linha
	                          --trailer lote
	                          ,trlote.idLayoutBradesco_TrailerLote
                              ,trlote.idLayoutBradesco_HeaderLote
                              ,trlote.idBanco
                              ,trlote.lote
                              ,trlote.tipoRegistro
                              ,trlote.CNAB
                              ,trlote.qtdeLotes
                              ,trlote.somatorioValroes
                              ,trlote.somatorioQtdeMoedas
                              ,trlote.numAvisoDebito
                              ,trlote.CNAB_2
                              ,trlote.ocorrencias
                              ,trlote.linha
	                          -- trailer arquivo
	                          ,trarquivo.idLayoutBradesco_TrailerArq
                              ,trarquivo.idLayoutBradesco_HeaderArq
                              ,trarquivo.idBanco
                              ,trarquivo.lote
                              ,trarquivo.tipoRegistro
                              ,trarquivo.CNAB
                              ,trarquivo.qtdeLotes
                              ,trarquivo.qtdeRegistrosArquivo
                              ,trarquivo.qtdeContasConciliadas
                              ,trarquivo.CNAB_2
                              ,trarquivo.linha
                        from LayoutBradesco240_Capa capa 
                        JOIN LayoutBradesco240_HeaderArquivo arquivo on arquivo.idLayoutBradesco_HeaderArq = capa.idHeaderArquivo
                        JOIN LayoutBradesco240_HeaderLote lote ON lote.idLayoutBradesco_HeaderArq = capa.idHeaderArquivo
                        JOIN LayoutBradesco240_RegDet_SegmentoA segA ON segA.idLayoutBradesco_HeaderLote = lote.idLayoutBradesco_HeaderLote
                        JOIN LayoutBradesco240_RegDet_SegmentoB segB ON segB.idLayoutBradesco240_RDsegA = segA.idLayoutBradesco240_RDsegA
                        JOIN LayoutBradesco240_TrailerLote trlote on trlote.idLayoutBradesco_HeaderLote = lote.idLayoutBradesco_HeaderLote
                        JOIN LayoutBradesco240_TrailerArquivo trarquivo ON trarquivo.idLayoutBradesco_HeaderArq = capa.idHeaderArquivo
                        where capa.idHeaderArquivo = {IDHeaderArquivo}";
            return executaQuerySqlListObj(query);
        }
        /// <summary>
        /// Loads the paying company together with its bank account for the given bank number and
        /// company id. Bank rows are linked through the bank's unit being the company id. The
        /// convenio column is a fixed literal in the query, not a table value.
        /// </summary>
        public List<Dictionary<string, object>> getEmpresa(string numerobanco, int idempresa)
        {
            var query = $@" select e.IdEmpresa, e.dsRazao as Empresa, e.dsCnpj, b.idbanco, b.dsbanco as Banco, 
                                 b.nrbanco, b.nragencia, b.dgagencia, b.nrcedente, b.dgcedente,'313144' as convenio,
                                 e.dsEndereco, e.nrnumero, e.dscomplemento, e.dsBairro, e.idCidade, 
                                 c.dsNome as Cidade, e.nrcep, e2.dsestado as estado, u.dsIncricaoMunicipal 
                            from Empresas e 
                            join bancos b on b.idunidade = e.IdEmpresa 
                            left join Cidades c on c.IdCidade = e.idCidade 
                            left join Estados e2 on e2.IdEstado = c.IdEstado 
                            left join unidades u on u.idunidade = e.IdEmpresa 
                            where b.nrbanco = '{escaparValorSql(numerobanco)}' and e.IdEmpresa = {idempresa}";
            // This argument-less Format follows the same brace rule as in the other queries: any
            // '{' or '}' left in the text makes it throw.
            query = string.Format(query);
            return executaQuerySqlListObj(query, false);
        }
        /// <summary>
        /// Reads the file header row for IDHeaderArquivo. Its column names are the dictionary keys
        /// that preencherHeaderDoArquivo reads, so renaming a column here requires the same change
        /// there.
        /// </summary>
        private List<Dictionary<string, object>> buscarHeaderArquivo()
        {
            var query = $@"SELECT 
	                        idLayoutBradesco_HeaderArq, 
	                        idBanco, 
	                        lote, 
	                        tipoRegistro, 
	                        CNAB, 
	                        tipoInscricaoEmpresa,
	                        numInscricaoEmpresa, 
	                        codConvenioBanco,
	                        agenciaConta, 
	                        agenciaDV, 
	                        contaCorrenteNumero, 
	                        contaCorrenteDV, 
	                        agenciaContaCorrenteDV, 
	                        nomeEmpresa, 
	                        nomeBanco, 
	                        CNAB_empresa,
	                        codRemessaRetorno, 
	                        dataGeracaoArquivo, 
	                        horaGeracaoArquivo, 
	                        numSequencialArquivo, 
	                        numVersaoLayoutArquivo, 
	                        densidade,
	                        campoReservadoBanco, 
	                        campoReservadoEmpresa, 
	                        CNAB_arquivo,
                            identificacaoPix
                         FROM 
                            LayoutBradesco240_HeaderArquivo
                         WHERE idLayoutBradesco_HeaderArq = {IDHeaderArquivo};  ";

            return executaQuerySqlListObj(query);
        }

        /// <summary>
        /// Reads every batch header of the file. gerarLayout loops over these rows; each row's
        /// segmento column picks which detail writer runs, and its formaLancamento decides Pix
        /// mode.
        /// </summary>
        private List<Dictionary<string, object>> buscarHeaderLote()
        {
            var query = $@"SELECT 
	                    idLayoutBradesco_HeaderLote, 
	                    idLayoutBradesco_HeaderArq, 
	                    idBanco, 
	                    lote, 
	                    tipoRegistro, 
	                    tipoOperacao, 
	                    tipoServico, 
	                    formaLancamento, 
	                    numVersaoLayoutLote, 
	                    CNAB_1, 
	                    tipoInscricaoEmpresa, 
	                    numInscricaoEmpresa, 
	                    codConvenioBanco, 
	                    agenciaConta, 
	                    agenciaDV, 
	                    contaCorrenteNumero, 
	                    contaCorrenteDV, 
	                    agenciaContaDV, 
	                    nomeEmpresa, 
	                    mensagem, 
	                    logradouro, 
	                    numero, 
	                    complemento, 
	                    cidade, 
	                    cep, 
	                    cepComplemento, 
	                    estado, 
	                    indicativoFormaPagamento, 
	                    CNAB_2, 
	                    ocorrencias,
                        segmento
                    FROM 
                        LayoutBradesco240_HeaderLote
                    WHERE idLayoutBradesco_HeaderArq = {IDHeaderArquivo}";

            return executaQuerySqlListObj(query);
        }

        /// <summary>
        /// Proposes the next sequential file number. It returns MAX + 1, or 1 when the table is
        /// empty because ISNULL turns the NULL maximum into 0. With 41 as the highest stored
        /// number, it returns 42.
        /// </summary>
        public int getUltimoNumSequencial()
        {
            string query = $@"SELECT    ISNULL(MAX(numSequencialArquivo),0)+1 AS numSequencialArquivo 
						  FROM      LayoutBradesco240_HeaderArquivo
						 ";
            return Convert.ToInt32(executaEscalar(query));
        }

        /// <summary>
        /// Reads one batch's segment A records, ordered by id and then by sequence number, so lines
        /// are written in insertion order. The batch's formaLancamento is joined in because
        /// preencherSegmentoA switches a field's format on it.
        /// </summary>
        private List<Dictionary<string, object>> buscarSegmentoA(int IDHeaderLote)
        {
            var query = $@"SELECT 
	                        idLayoutBradesco240_RDsegA,
	                        sa.idLayoutBradesco_HeaderLote,
	                        sa.idBanco,
	                        sa.lote,
	                        sa.tipoRegistro,
	                        numSequencialRegLote,
	                        codSegmentoRegDetalhe,
	                        tipoMovimento,
	                        codInstrucaoMovimento,
	                        codCamaraCentralizadora,
	                        codBancoFav,
	                        agenciaFav,
	                        agenciaDVFav,
	                        numContaCorrenteFav,
	                        contaCorrenteDVFav,
	                        agenciaContaDVFav,
	                        nomeFavorecido,
	                        numDocEmpresa,
	                        dataPagamento,
	                        tipoMoeda,
	                        qtdeMoeda,
	                        valorPagamento,
	                        numDocBanco,
	                        dataRealEfetivacaoPagto,
	                        valorRealEfetivacaoPagto,
	                        informacoes,
	                        codFinalidadeDOC,
	                        codFinalidadeTED,
	                        codFinalidadeCompl,
	                        CNAB,
	                        avisoFavorecido,
	                        sa.ocorrencias,
	                        lote.formaLancamento
                        FROM
	                        LayoutBradesco240_RegDet_SegmentoA sa
                        JOIN LayoutBradesco240_HeaderLote lote on lote.idLayoutBradesco_HeaderLote = sa.idLayoutBradesco_HeaderLote
                        WHERE sa.idLayoutBradesco_HeaderLote = {IDHeaderLote}
                        ORDER BY idLayoutBradesco240_RDsegA, numSequencialRegLote; ";

            return executaQuerySqlListObj(query);
        }

        /// <summary>
        /// Reads the segment B records belonging to one segment A. Both ids arrive as text taken
        /// from the segment A row and are placed unquoted into the query.
        /// </summary>
        private List<Dictionary<string, object>> buscarSegmentoB(string IDHeaderLote, string IDSegA)
        {
            var query = $@"SELECT 
	                        idLayoutBradesco240_RDsegB, 
	                        idLayoutBradesco_HeaderLote, 
	                        idBanco, 
	                        lote, 
	                        tipoRegistro, 
	                        numSequencialRegLote, 
	                        codSegmentoRegDetalhe, 
	                        cnab, 
	                        tipoInscricaoFavorecido, 
	                        numInscricaoFavorecido, 
	                        logradouro, 
	                        numero, 
	                        complemento, 
	                        bairro, 
	                        cidade, 
	                        cep, 
	                        cepComplemento, 
	                        estado, 
	                        dataVencimento, 
	                        valorVencimento, 
	                        valorAbatimento, 
	                        valorDesconto, 
	                        valorMora, 
	                        valorMulta, 
	                        docFavorecido, 
	                        aviso, 
	                        codUGCentralizadora, 
	                        codISPB,
	                        formaIniciacao,
	                        informacao10,
	                        informacao11,
	                        informacao12
                        FROM 
                            LayoutBradesco240_RegDet_SegmentoB
                        WHERE idLayoutBradesco_HeaderLote = {IDHeaderLote}
                        AND idLayoutBradesco240_RDsegA = {IDSegA} 
                        ORDER BY idLayoutBradesco240_RDsegB, numSequencialRegLote; ";

            return executaQuerySqlListObj(query);
        }

        /// <summary>
        /// Reads all segment C records of a batch, with tax and deduction amounts and the payee
        /// account.
        /// </summary>
        private List<Dictionary<string, object>> buscarSegmentoC(int IDHeaderLote)
        {
            var query = $@"SELECT
	                        idLayoutBradesco240_RDsegC,
	                        idLayoutBradesco_HeaderLote,
	                        idBanco,
	                        lote,
	                        tipoRegistro,
	                        numSequencialRegLote,
	                        codSegmentoRegDetalhe,
	                        cnab_1,
	                        valorIR,
	                        valorISS,
	                        valorIOF,
	                        valorOutrasDeducoes,
	                        valorOutrosAcrescimos,
	                        agenciaFav,
	                        agenciaDVFav,
	                        contaCorrenteFav,
	                        contaCorrenteDVFav,
	                        agenciaCCDVFav,
	                        valorINSS,
	                        cnab_2
                        FROM
	                        LayoutBradesco240_RegDet_SegmentoC
                        WHERE idLayoutBradesco_HeaderLote = {IDHeaderLote};  ";
            return executaQuerySqlListObj(query);
        }

        /// <summary>
        /// Reads a batch's segment J records. The id column and idLayoutBradesco_HeaderLote are
        /// what preencherSegmentoJ passes back to fetch the J52 lines of each record.
        /// </summary>
        private List<Dictionary<string, object>> buscarSegmentoJ(int IDHeaderLote)
        {
            var query = $@"SELECT
	                        idLayoutBradesco240_RDsegJ,
	                        idLayoutBradesco_HeaderLote,
	                        idBanco,
	                        lote,
	                        tipoRegistro,
	                        numSequencialRegLote,
	                        codSegmentoRegDetalhe,
	                        tipoMovimento,
	                        codInstrucaoMovimento,
	                        codigoBarras,
	                        nomeCedente,
	                        dataVencimento,
	                        valorTitulo,
	                        valorDescontoMaisAbatimento,
	                        valorMoraMaisMulta,
	                        dataPagamento,
	                        valorPagamento,
	                        qtdeMoedas,
	                        numDoctoEmpresa,
	                        numDoctoBanco,
	                        codigoMoeda,
	                        CNAB,
	                        ocorrencias
                        FROM
	                        LayoutBradesco240_RegDet_SegmentoJ
                        WHERE idLayoutBradesco_HeaderLote = {IDHeaderLote}; ";

            return executaQuerySqlListObj(query);
        }

        /// <summary>
        /// Reads the J52 records attached to one segment J record, identified by its batch header
        /// and segment J ids passed as text.
        /// </summary>
        private List<Dictionary<string, object>> buscarSegmentoJ52(string IDHeaderLote, string IDSegJ)
        {
            var query = $@"SELECT
	                        idLayoutBradesco240_RDsegJ52,
	                        idLayoutBradesco_HeaderLote,
	                        idBanco,
	                        lote,
	                        tipoRegistro,
	                        numSequencialRegLote,
	                        codSegmentoRegDetalhe,
	                        CNAB,
	                        codMovimentoRemessa,
	                        identificacaoRegOpcional,
	                        tipoInscricaoSacado,
	                        numeroInscricaoSacado,
	                        nomeSacado,
	                        tipoInscricaoCedente,
	                        numeroInscricaoCedente,
	                        nomeCedente,
	                        tipoInscricaoSacador,
	                        numeroInscricaoSacador,
	                        nomeSacador,
	                        CNAB_2
                        FROM
	                        LayoutBradesco240_RegDet_SegmentoJ52
                        WHERE idLayoutBradesco_HeaderLote = {IDHeaderLote}
                        AND idLayoutBradesco240_RDsegJ = {IDSegJ};  ";

            return executaQuerySqlListObj(query);
        }

        /// <summary>
        /// Reads all segment N records of a batch. The column names match the keys
        /// preencherSegmentoN reads.
        /// </summary>
        private List<Dictionary<string, object>> buscarSegmentoN(int IDHeaderLote)
        {
            var query = $@"SELECT
	                        idLayoutBradesco240_RDsegN,
	                        idLayoutBradesco_HeaderLote,
	                        idBanco,
	                        lote,
	                        tipoRegistro,
	                        numSequencialRegLote,
	                        codSegmentoRegDetalhe,
	                        tipoMovimento,
	                        codInstrucaoMovimento,
	                        numDoctoEmpresa,
	                        numDoctoBanco,
	                        nomeContribuinte,
	                        dataPagamento,
	                        valorTotalPagamento,
	                        informacoesComplementares,
	                        ocorrencias
                        FROM
	                        LayoutBradesco240_RegDet_SegmentoN  
                        WHERE idLayoutBradesco_HeaderLote = {IDHeaderLote};   ";

            return executaQuerySqlListObj(query);
        }

        /// <summary>
        /// Reads all segment O records of a batch. The column names match the keys
        /// preencherSegmentoO reads.
        /// </summary>
        private List<Dictionary<string, object>> buscarSegmentoO(int IDHeaderLote)
        {
            var query = $@"SELECT
	                        idLayoutBradesco240_RDsegO,
	                        idLayoutBradesco_HeaderLote,
	                        idBanco,
	                        lote,
	                        tipoRegistro,
	                        numSequencialRegLote,
	                        codSegmentoRegDetalhe,
	                        tipoMovimento,
	                        codInstrucaoMovimento,
	                        codigoBarras,
	                        nomeConcessionaria,
	                        dataVencimentoNominal,
	                        dataPagamento,
	                        valorPagamento,
	                        numDoctoEmpresa,
	                        numDoctoBanco,
	                        CNAB,
	                        ocorrencias
                        FROM
	                        LayoutBradesco240_RegDet_SegmentoO
                        WHERE idLayoutBradesco_HeaderLote = {IDHeaderLote};  ";

            return executaQuerySqlListObj(query);
        }

        /// <summary>
        /// Reads all segment 5 records of a batch. This table spells its sequence and segment-code
        /// columns numSeqRegLote and codSegRegDetalhe, and preencherSegmento5 uses those keys.
        /// </summary>
        private List<Dictionary<string, object>> buscarSegmento5(int IDHeaderLote)
        {
            var query = $@"SELECT
	                        idLayoutBradesco240_RDseg5,
	                        idLayoutBradesco_HeaderLote,
	                        idBanco,
	                        lote,
	                        tipoRegistro,
	                        numSeqRegLote,
	                        codSegRegDetalhe,
	                        cnab_1,
	                        numListaDebito,
	                        horarioDebito,
	                        msgPrimeiraLinhaExtrato,
	                        msgSegundaLinhaExtrato,
	                        usoEmpresa,
	                        tipoDocumento,
	                        numDocumento,
	                        serieDocumento,
	                        cnab_2,
	                        dataEmissao,
	                        nomeReclamanteTEDJudicial,
	                        numProcessoTEDJudicial,
	                        pis_pasepTEDJudicial,
	                        cnab_3,
	                        ocorrencias
                        FROM
	                        LayoutBradesco240_RegDet_Segmento5
                        WHERE idLayoutBradesco_HeaderLote = {IDHeaderLote};  ";

            return executaQuerySqlListObj(query);
        }

        /// <summary>
        /// Reads all segment Z records of a batch. Its record-type column is named regDetalheLote,
        /// not tipoRegistro.
        /// </summary>
        private List<Dictionary<string, object>> buscarSegmentoZ(int IDHeaderLote)
        {
            var query = $@"SELECT
	                        idLayoutBradesco240_RDsegZ,
	                        idLayoutBradesco_HeaderLote,
	                        idBanco,
	                        lote,
	                        regDetalheLote,
	                        numSequencialRegLote,
	                        codSegmentoRegDetalhe,
	                        autenticacao,
	                        controleBancario,
	                        cnab,
	                        ocorrencias
                        FROM
	                        LayoutBradesco240_RegDet_SegmentoZ
                        WHERE idLayoutBradesco_HeaderLote = {IDHeaderLote};  ";

            return executaQuerySqlListObj(query);
        }

        /// <summary>
        /// Reads the trailer of one batch, which holds the record count and the value and
        /// currency-amount totals.
        /// </summary>
        private List<Dictionary<string, object>> buscarTrailerLote(int IDHeaderLote)
        {
            var query = $@"SELECT
	                        idLayoutBradesco_TrailerLote,
	                        idLayoutBradesco_HeaderLote,
	                        idBanco,
	                        lote,
	                        tipoRegistro,
	                        CNAB,
	                        qtdeLotes,
	                        somatorioValroes,
	                        somatorioQtdeMoedas,
	                        numAvisoDebito,
	                        CNAB_2,
	                        ocorrencias
                        FROM
	                        LayoutBradesco240_TrailerLote
                        WHERE idLayoutBradesco_HeaderLote = {IDHeaderLote};  ";

            return executaQuerySqlListObj(query);
        }

        /// <summary>
        /// Reads the file trailer for IDHeaderArquivo. gerarLayout writes it after all batches.
        /// </summary>
        private List<Dictionary<string, object>> buscarTrailerArquivo()
        {
            var query = $@"SELECT
	                        idLayoutBradesco_TrailerArq,
	                        idLayoutBradesco_HeaderArq,
	                        idBanco,
	                        lote,
	                        tipoRegistro,
	                        CNAB,
	                        qtdeLotes,
	                        qtdeRegistrosArquivo,
	                        qtdeContasConciliadas,
	                        CNAB_2
                        FROM
	                        LayoutBradesco240_TrailerArquivo
                        WHERE idLayoutBradesco_HeaderArq = {IDHeaderArquivo};  ";

            return executaQuerySqlListObj(query);
        }

        /// <summary>
        /// Returns the highest file header id as an object. In SQL, MAX over an empty table is
        /// NULL, so callers must handle a null or DBNull result before converting it.
        /// </summary>
        private object pegarUltimoArquivoSalvo()
        {
            var query = $@"select max(idLayoutBradesco_HeaderArq) ultimoArquivo from LayoutBradesco240_HeaderArquivo";
            return executaEscalar(query);
        }

        #region Funcoes Aux
        /// <summary>
        /// Doubles each single quote so the value stays inside the '...' literal it is placed in.
        /// For example, O'Neil becomes O''Neil. A null value returns null, which string
        /// interpolation renders as nothing.
        /// </summary>
        private string escaparValorSql(string valor)
        {
            return valor?.Replace("'", "''");
        }
        /// <summary>
        /// Turns a comma-separated string into a quoted SQL list. Each item is trimmed of spaces
        /// and of any quotes it already had, then escaped and wrapped. For example, "12, '34',56"
        /// becomes '12','34','56'. A null input is treated as an empty string and yields a single
        /// empty item, ''.
        /// </summary>
        private string montarListaSql(string valores)
        {
            return string.Join(",", (valores ?? "").Split(',')
                .Select(v => $"'{escaparValorSql(v.Trim().Trim('\''))}'"));
        }
        /// <summary>
        /// Pads on the left with zeros up to the width. PadLeft never shortens, so a longer value
        /// keeps its full length.
        /// </summary>
        private string formataNum_ZerosAEsquerda(string dado, int numeric_precision)
        {
            return dado.PadLeft(numeric_precision, '0');
        }
        /// <summary>
        /// Pads on the right with spaces up to the width. PadRight never shortens, so a longer
        /// value keeps its full length.
        /// </summary>
        private string formataAlfa_BrancosADireita(string dado, int maximum_lenght)
        {
            return dado.PadRight(maximum_lenght, ' ');
        }
        /// <summary>
        /// Prepares one fixed-width field. It first strips every character that is not a digit,
        /// letter, listed accented letter or whitespace, then pads according to the type. For
        /// example, numeric width 15 with "1.500,75" removes '.' and ',' to give "150075" and then
        /// "000000000150075". A minus sign is removed too, so "-20" becomes "20". Values already
        /// longer than the width pass through at full length. A null dado makes Regex.Replace
        /// throw.
        /// </summary>
        private string formataCampo(string tipoDado, int precisao, string dado)
        {
            var parametro = @"(?i)[^0-9a-záéíóúàèìòùâêîôûãõç\s]";
            var replace = "";
            Regex rgx = new Regex(parametro);
            string newValue = rgx.Replace(dado, replace);


            // Numeric fields are right-aligned with zeros, so a batch number "1" at width 4
            // becomes "0001".
            if (tipoDado == CAMPO_NUM)
            {
                dado = formataNum_ZerosAEsquerda(newValue, precisao);
            }
            // Text fields are left-aligned with spaces, so "SP" at width 3 becomes "SP ".
            if (tipoDado == CAMPO_ALFA)
            {
                dado = formataAlfa_BrancosADireita(newValue, precisao);
            }
            // Any type other than the two constants, including an empty string or "int", returns
            // the original dado with no filtering and no padding.
            return dado;
        }

        #endregion

        #region Leitura de arquivo
        /// <summary>
        /// Joins the return folder and NomeArquivo with a backslash. NomeArquivo "RET01.txt", for
        /// example, gives C:\cnab240_bradesco\retorno\RET01.txt.
        /// </summary>
        private string pegarCaminhoELocalArquivoRetorno()
        {
            return CAMINHO_RETORNO + "\\" + NomeArquivo;
        }
        /// <summary>
        /// Returns every line of the return file, split on line breaks. It checks for the file
        /// first so that a missing file gives the short message "Arquivo não existe." instead of
        /// the I/O exception.
        /// </summary>
        public string[] lerArquivoRetorno()
        {
            var arquivoRetorno = pegarCaminhoELocalArquivoRetorno();
            if (!File.Exists(arquivoRetorno))
            {
                throw new Exception("Arquivo não existe.");
            }
            return File.ReadAllLines(arquivoRetorno);
        }

        #endregion

        #region Criação do Arquivo

        /// <summary>
        /// Chooses the path of the remittance file to write. A non-empty NomeArquivo wins as a full
        /// path; otherwise the default is built under CAMINHO.
        /// </summary>
        public string pegarCaminhoELocalArquivo()
        {
            // In a verbatim string, \r is a backslash followed by the letter r, not a carriage
            // return. The default name is therefore a file starting with 'r' inside CAMINHO.
            var nomeArquivo = $@"{CAMINHO}\r{DataHoraGeracaoArquivo}.txt";

            if (!string.IsNullOrEmpty(NomeArquivo))
            {
                nomeArquivo = NomeArquivo;
            }
            return nomeArquivo;
        }
        /// <summary>
        /// Makes sure the base folder and an empty target file exist, then returns the path. The
        /// folder created is always CAMINHO, even when NomeArquivo points somewhere else.
        /// </summary>
        public string criarArquivo()
        {
            var nomeArquivo = pegarCaminhoELocalArquivo();
            if (!Directory.Exists(CAMINHO))
            {
                Directory.CreateDirectory(CAMINHO);
            }
            if (!File.Exists(nomeArquivo))
            {
                // Close releases the handle that File.Create opens, so that the StreamWriter in
                // gerarArquivoDoLayout can open the same file afterwards.
                File.Create(nomeArquivo).Close();
            }
            return nomeArquivo;
        }

        /// <summary>
        /// Writes the assembled text to the path from pegarCaminhoELocalArquivo and returns that
        /// path. Path.Combine with a single argument returns it unchanged.
        /// </summary>
        private string gerarArquivoDoLayout(string arquivo)
        {
            var nomeArquivo = pegarCaminhoELocalArquivo();
            // The second argument true opens the file in append mode. Writing to a path that
            // already has content adds the new text after it, and the file is created if it does
            // not exist.
            using (var sw = new StreamWriter(Path.Combine(nomeArquivo), true))
            {
                sw.Write(arquivo);
            }
            return nomeArquivo;
        }
        /// <summary>
        /// Reads the same return-file path as lerArquivoRetorno but without the existence check, so
        /// a missing file surfaces as the FileNotFoundException from File.ReadAllLines.
        /// </summary>
        public string[] lerArquivo()
        {
            return File.ReadAllLines(pegarCaminhoELocalArquivoRetorno());
        }

        /// <summary>
        /// Produces the remittance text for one stored file and returns the path written. The file
        /// header comes first, then for each batch its header, its detail lines and its trailer,
        /// then the file trailer. Every record's data is fetched from the layout tables as the loop
        /// reaches it.
        /// </summary>
        public string gerarLayout(int idHeaderArquivo = 0)
        {
            var arquivo = "";
            // Passing 0 keeps the IDHeaderArquivo already set on the object; a non-zero argument
            // replaces it for this and later calls.
            if (idHeaderArquivo != 0)
            {
                IDHeaderArquivo = idHeaderArquivo;
            }
            if (IDHeaderArquivo == 0)
            {
                throw new Exception("#ID Header inválido.");
            }

            // Both reads use IDHeaderArquivo, which is why it is checked just above. An empty
            // batch list skips the loop, and the output then holds only the file trailer.
            var _dadosHeaderArquivo = buscarHeaderArquivo();
            var _dadosHeaderLote = buscarHeaderLote();
            var gerouHeaderArquivo = false;
            _dadosHeaderLote.ForEach(lote =>
            {
                // The batch id is needed to fetch that batch's detail and trailer rows, which are
                // keyed by idLayoutBradesco_HeaderLote rather than by the file id.
                var idHeaderLote = Convert.ToInt32(lote["idLayoutBradesco_HeaderLote"].ToString());
                
                // The flag is reset for each batch before any writer runs. Pix mode is therefore
                // decided batch by batch, and the file header, written during the first batch,
                // takes the first batch's mode.
                LoteComModalidadePix = false;
                if(lote["formaLancamento"].ToString() == "45")
                {
                    LoteComModalidadePix = true;
                }

                // Runs only on the first batch. The assignment to arquivo, not +=, makes the file
                // header the first line of the output.
                if (!gerouHeaderArquivo)
                {
                    arquivo = preencherHeaderDoArquivo(_dadosHeaderArquivo);
                    gerouHeaderArquivo = true;
                }
                
                // A segment A batch writes its header with the non-J layout, then each A record
                // followed by its B records, then its trailer. Batches whose segmento is neither A
                // nor J write nothing.
                if(lote["segmento"].ToString() == "A")
                {
                    arquivo += preencherHeaderLote(lote,"A");
                    arquivo += preencherSegmentoA(buscarSegmentoA(idHeaderLote));
                    arquivo += preencherTrailerLote(buscarTrailerLote(idHeaderLote));
                }
                // A segment J batch uses the J header variant, then each J record followed by its
                // J52 records, then its trailer.
                if (lote["segmento"].ToString() == "J")
                {
                    arquivo += preencherHeaderLote(lote, "J");
                    arquivo += preencherSegmentoJ(buscarSegmentoJ(idHeaderLote));
                    arquivo += preencherTrailerLote(buscarTrailerLote(idHeaderLote));
                }
            });            

            // The file trailer closes the file after all batches. Its totals come from the stored
            // row and are not recounted from the lines written here.
            arquivo += preencherTrailerArquivo(buscarTrailerArquivo());

            return gerarArquivoDoLayout(arquivo);
        }

        /// <summary>
        /// Writes the file header line. It reads LoteComModalidadePix, so gerarLayout must set that
        /// flag before calling it.
        /// </summary>
        private string preencherHeaderDoArquivo(List<Dictionary<string, object>> objHeader)
        {
            string _dados = "";
            objHeader.ForEach(h =>
            {
                // The assignment, not +=, restarts the text for each row. If the query returned
                // several rows, only the last row's line would remain.
                _dados = formataCampo(CAMPO_NUM, 3, h["idBanco"].ToString());
                _dados += formataCampo(CAMPO_NUM, 4, h["lote"].ToString());
                _dados += formataCampo(CAMPO_NUM, 1, h["tipoRegistro"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 9, h["CNAB"].ToString());
                _dados += formataCampo(CAMPO_NUM, 1, h["tipoInscricaoEmpresa"].ToString());
                _dados += formataCampo(CAMPO_NUM, 14, h["numInscricaoEmpresa"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 20, h["codConvenioBanco"].ToString());
                _dados += formataCampo(CAMPO_NUM, 5, h["agenciaConta"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 1, h["agenciaDV"].ToString());
                _dados += formataCampo(CAMPO_NUM, 12, h["contaCorrenteNumero"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 1, h["contaCorrenteDV"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 1, h["agenciaContaCorrenteDV"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 30, h["nomeEmpresa"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 30, h["nomeBanco"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 10, h["CNAB_empresa"].ToString());
                _dados += formataCampo(CAMPO_NUM, 1, h["codRemessaRetorno"].ToString());
                _dados += formataCampo(CAMPO_NUM, 8, h["dataGeracaoArquivo"].ToString());
                _dados += formataCampo(CAMPO_NUM, 6, h["horaGeracaoArquivo"].ToString());
                _dados += formataCampo(CAMPO_NUM, 6, h["numSequencialArquivo"].ToString());
                _dados += formataCampo(CAMPO_NUM, 3, h["numVersaoLayoutArquivo"].ToString());
                _dados += formataCampo(CAMPO_NUM, 5, h["densidade"].ToString());
                // The Pix variant splits the 20-character bank-reserved area into 3 characters of
                // Pix identification plus 17 reserved, so the total stays 20 and the line still
                // ends at column 240.
                if (LoteComModalidadePix)
                {
                    _dados += formataCampo(CAMPO_ALFA, 3, h["identificacaoPix"].ToString());
                    _dados += formataCampo(CAMPO_ALFA, 17, h["campoReservadoBanco"].ToString());
                }
                else
                {
                    _dados += formataCampo(CAMPO_ALFA, 20, h["campoReservadoBanco"].ToString());
                }
                _dados += formataCampo(CAMPO_ALFA, 20, h["campoReservadoEmpresa"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 29, h["CNAB_arquivo"].ToString());
            });
            // One CRLF is added after the header; if no rows were returned, the result is just
            // that line break.
            return _dados + delimitadorLinha;
        }

        /// <summary>
        /// Writes one batch header line from a batch row. The segmento argument only changes the
        /// tail of the line: the J layout drops the payment-form indicator and widens the blank
        /// field.
        /// </summary>
        private string preencherHeaderLote(Dictionary<string, object> objHeaderLote,string segmento)
        {
            var _dados = "";            
            _dados += formataCampo(CAMPO_NUM, 3, objHeaderLote["idBanco"].ToString());
            _dados += formataCampo(CAMPO_NUM, 4, objHeaderLote["lote"].ToString());
            _dados += formataCampo(CAMPO_NUM, 1, objHeaderLote["tipoRegistro"].ToString());
            _dados += formataCampo(CAMPO_ALFA, 1, objHeaderLote["tipoOperacao"].ToString());
            _dados += formataCampo(CAMPO_NUM, 2, objHeaderLote["tipoServico"].ToString());
            _dados += formataCampo(CAMPO_NUM, 2, objHeaderLote["formaLancamento"].ToString());
            _dados += formataCampo(CAMPO_NUM, 3, objHeaderLote["numVersaoLayoutLote"].ToString());
            _dados += formataCampo(CAMPO_ALFA, 1, objHeaderLote["CNAB_1"].ToString());
            _dados += formataCampo(CAMPO_NUM, 1, objHeaderLote["tipoInscricaoEmpresa"].ToString());
            _dados += formataCampo(CAMPO_NUM, 14, objHeaderLote["numInscricaoEmpresa"].ToString());
            _dados += formataCampo(CAMPO_ALFA, 20, objHeaderLote["codConvenioBanco"].ToString());
            _dados += formataCampo(CAMPO_NUM, 5, objHeaderLote["agenciaConta"].ToString());
            _dados += formataCampo(CAMPO_ALFA, 1, objHeaderLote["agenciaDV"].ToString());
            _dados += formataCampo(CAMPO_NUM, 12, objHeaderLote["contaCorrenteNumero"].ToString());
            _dados += formataCampo(CAMPO_ALFA, 1, objHeaderLote["contaCorrenteDV"].ToString());
            _dados += formataCampo(CAMPO_ALFA, 1, objHeaderLote["agenciaContaDV"].ToString());
            _dados += formataCampo(CAMPO_ALFA, 30, objHeaderLote["nomeEmpresa"].ToString());
            _dados += formataCampo(CAMPO_ALFA, 40, objHeaderLote["mensagem"].ToString());
            _dados += formataCampo(CAMPO_ALFA, 30, objHeaderLote["logradouro"].ToString());
            _dados += formataCampo(CAMPO_NUM, 5, objHeaderLote["numero"].ToString());
            _dados += formataCampo(CAMPO_ALFA, 15, objHeaderLote["complemento"].ToString());
            _dados += formataCampo(CAMPO_ALFA, 20, objHeaderLote["cidade"].ToString());
            _dados += formataCampo(CAMPO_NUM, 5, objHeaderLote["cep"].ToString());
            _dados += formataCampo(CAMPO_ALFA, 3, objHeaderLote["cepComplemento"].ToString());
            _dados += formataCampo(CAMPO_ALFA, 2, objHeaderLote["estado"].ToString());
            // Outside segment J, the indicator (2) and blank (6) take 8 columns. Inside J, a
            // single 8-column blank replaces them. Both paths reach 230 columns, and the 10
            // occurrence columns below complete the 240.
            if (segmento != "J")
            {
                _dados += formataCampo(CAMPO_NUM, 2, objHeaderLote["indicativoFormaPagamento"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 6, objHeaderLote["CNAB_2"].ToString());
            }

            if (segmento == "J")
            {
                _dados += formataCampo(CAMPO_ALFA, 8, objHeaderLote["CNAB_2"].ToString());
            }
            
            
            // These occurrence columns close every batch header line, whichever segment branch ran
            // above.
            _dados += formataCampo(CAMPO_ALFA, 10, objHeaderLote["ocorrencias"].ToString());
            _dados += delimitadorLinha;
            return _dados;
        }

        /// <summary>
        /// Writes every segment A line of a batch, each followed at once by the segment B lines
        /// that belong to it. The A, B pairs therefore stay together in the file in the order
        /// buscarSegmentoA returned them.
        /// </summary>
        private string preencherSegmentoA(List<Dictionary<string, object>> objSegmentoA)
        {
            var _dados = "";
            objSegmentoA.ForEach(h =>
            { 
                _dados += formataCampo(CAMPO_NUM, 3, h["idBanco"].ToString());
                _dados += formataCampo(CAMPO_NUM, 4, h["lote"].ToString());
                _dados += formataCampo(CAMPO_NUM, 1, h["tipoRegistro"].ToString());
                _dados += formataCampo(CAMPO_NUM, 5, h["numSequencialRegLote"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 1, h["codSegmentoRegDetalhe"].ToString());
                _dados += formataCampo(CAMPO_NUM, 1, h["tipoMovimento"].ToString());
                _dados += formataCampo(CAMPO_NUM, 2, h["codInstrucaoMovimento"].ToString());
                _dados += formataCampo(CAMPO_NUM, 3, h["codCamaraCentralizadora"].ToString());
                _dados += formataCampo(CAMPO_NUM, 3, h["codBancoFav"].ToString());
                _dados += formataCampo(CAMPO_NUM, 5, h["agenciaFav"].ToString());
                // A stored agency check digit of "0" is written as a blank. For example, "0" gives
                // " " and "5" gives "5".
                _dados += formataCampo(CAMPO_ALFA, 1, h["agenciaDVFav"].ToString() == "0" ? "" : h["agenciaDVFav"].ToString());
                _dados += formataCampo(CAMPO_NUM, 12, h["numContaCorrenteFav"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 1, h["contaCorrenteDVFav"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 1, h["agenciaContaDVFav"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 30, h["nomeFavorecido"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 20, h["numDocEmpresa"].ToString());
                _dados += formataCampo(CAMPO_NUM, 8, h["dataPagamento"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 3, h["tipoMoeda"].ToString());
                _dados += formataCampo(CAMPO_NUM, 15, h["qtdeMoeda"].ToString());
                _dados += formataCampo(CAMPO_NUM, 15, h["valorPagamento"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 20, h["numDocBanco"].ToString());
                _dados += formataCampo(CAMPO_NUM, 8, h["dataRealEfetivacaoPagto"].ToString());
                _dados += formataCampo(CAMPO_NUM, 15, h["valorRealEfetivacaoPagto"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 40, h["informacoes"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 2, h["codFinalidadeDOC"].ToString());
                // The TED purpose code changes format with the batch's payment method. For method
                // "1", code "5" is written as text "5    "; for other methods it is written as the
                // number "00005".
                if (h["formaLancamento"].ToString() == "1")
                {
                    _dados += formataCampo(CAMPO_ALFA, 5, h["codFinalidadeTED"].ToString());
                }
                else
                {
                    _dados += formataCampo(CAMPO_NUM, 5, h["codFinalidadeTED"].ToString());
                }
                _dados += formataCampo(CAMPO_ALFA, 2, h["codFinalidadeCompl"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 3, h["CNAB"].ToString());
                _dados += formataCampo(CAMPO_NUM, 1, h["avisoFavorecido"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 10, h["ocorrencias"].ToString());
                _dados += delimitadorLinha;

                // The two ids from this A row select its B records. preencherSegmentoB reads
                // LoteComModalidadePix, which still holds the current batch's mode.
                _dados += preencherSegmentoB(buscarSegmentoB(h["idLayoutBradesco_HeaderLote"].ToString(), h["idLayoutBradesco240_RDsegA"].ToString()));
            });
            return _dados;
        }

        /// <summary>
        /// Writes the segment B lines for one A record. In Pix mode, fields change but the line
        /// stays 240 columns long.
        /// </summary>
        private string preencherSegmentoB(List<Dictionary<string, object>> objSegmentoB)
        {
            var _dados = "";
            objSegmentoB.ForEach(h =>
            {
                _dados += formataCampo(CAMPO_NUM, 3, h["idBanco"].ToString());
                _dados += formataCampo(CAMPO_NUM, 4, h["lote"].ToString());
                _dados += formataCampo(CAMPO_NUM, 1, h["tipoRegistro"].ToString());
                _dados += formataCampo(CAMPO_NUM, 5, h["numSequencialRegLote"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 1, h["codSegmentoRegDetalhe"].ToString());
                // In Pix mode, the 3-column slot holds the initiation form instead of the blank
                // filler.
                if (LoteComModalidadePix)
                {
                    _dados += formataCampo(CAMPO_ALFA, 3, h["formaIniciacao"].ToString());
                }
                else
                {
                    _dados += formataCampo(CAMPO_ALFA, 3, h["cnab"].ToString());
                }
                
                _dados += formataCampo(CAMPO_NUM, 1, h["tipoInscricaoFavorecido"].ToString());
                _dados += formataCampo(CAMPO_NUM, 14, h["numInscricaoFavorecido"].ToString());
                // The Pix fields 10, 11 and 12 (35+60+99 = 194 columns) cover the address block,
                // due date, amounts and payee document (193 columns) plus the 1-column notice
                // field that the non-Pix branch writes after them. Both branches therefore end at
                // the same column.
                if (LoteComModalidadePix)
                {
                    _dados += formataCampo(CAMPO_ALFA, 35, h["informacao10"].ToString());
                    _dados += formataCampo(CAMPO_ALFA, 60, h["informacao11"].ToString());
                    _dados += formataCampo(CAMPO_ALFA, 99, h["informacao12"].ToString());
                }
                else
                {
                    _dados += formataCampo(CAMPO_ALFA, 30, h["logradouro"].ToString());
                    _dados += formataCampo(CAMPO_NUM, 5, h["numero"].ToString());
                    _dados += formataCampo(CAMPO_ALFA, 15, h["complemento"].ToString());
                    _dados += formataCampo(CAMPO_ALFA, 15, h["bairro"].ToString());
                    _dados += formataCampo(CAMPO_ALFA, 20, h["cidade"].ToString());
                    _dados += formataCampo(CAMPO_NUM, 5, h["cep"].ToString());
                    _dados += formataCampo(CAMPO_ALFA, 3, h["cepComplemento"].ToString());
                    _dados += formataCampo(CAMPO_ALFA, 2, h["estado"].ToString());
                    _dados += formataCampo(CAMPO_NUM, 8, h["dataVencimento"].ToString());
                    _dados += formataCampo(CAMPO_NUM, 15, h["valorVencimento"].ToString());
                    _dados += formataCampo(CAMPO_NUM, 15, h["valorAbatimento"].ToString());
                    _dados += formataCampo(CAMPO_NUM, 15, h["valorDesconto"].ToString());
                    _dados += formataCampo(CAMPO_NUM, 15, h["valorMora"].ToString());
                    _dados += formataCampo(CAMPO_NUM, 15, h["valorMulta"].ToString());
                    _dados += formataCampo(CAMPO_ALFA, 15, h["docFavorecido"].ToString());                    
                }
                // Pix mode omits the notice column here because the informacao12 width above
                // already covered it.
                if (LoteComModalidadePix)
                {
                    _dados += formataCampo(CAMPO_ALFA, 6, h["codUGCentralizadora"].ToString());
                }
                else
                {
                    _dados += formataCampo(CAMPO_ALFA, 1, h["aviso"].ToString());
                    _dados += formataCampo(CAMPO_ALFA, 6, h["codUGCentralizadora"].ToString());
                }
                // The ISPB code takes the last 8 columns, ending the line at 240 in both modes.
                _dados += formataCampo(CAMPO_ALFA, 8, h["codISPB"].ToString());
                _dados += delimitadorLinha;
            });
            return _dados;
        }

        /// <summary>
        /// Writes segment C lines of tax and deduction amounts plus payee account data. Each
        /// numeric amount is zero-padded to 15 digits after formataCampo strips punctuation.
        /// </summary>
        private string preencherSegmentoC(List<Dictionary<string, object>> objSegmentoC)
        {
            var _dados = "";
            objSegmentoC.ForEach(h =>
            {
                _dados += formataCampo(CAMPO_NUM, 3, h["idBanco"].ToString());
                _dados += formataCampo(CAMPO_NUM, 4, h["lote"].ToString());
                _dados += formataCampo(CAMPO_NUM, 1, h["tipoRegistro"].ToString());
                _dados += formataCampo(CAMPO_NUM, 5, h["numSequencialRegLote"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 1, h["codSegmentoRegDetalhe"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 3, h["cnab_1"].ToString());
                _dados += formataCampo(CAMPO_NUM, 15, h["valorIR"].ToString());
                _dados += formataCampo(CAMPO_NUM, 15, h["valorISS"].ToString());
                _dados += formataCampo(CAMPO_NUM, 15, h["valorIOF"].ToString());
                _dados += formataCampo(CAMPO_NUM, 15, h["valorOutrasDeducoes"].ToString());
                _dados += formataCampo(CAMPO_NUM, 15, h["valorOutrosAcrescimos"].ToString());
                _dados += formataCampo(CAMPO_NUM, 5, h["agenciaFav"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 1, h["agenciaDVFav"].ToString());
                _dados += formataCampo(CAMPO_NUM, 12, h["contaCorrenteFav"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 1, h["contaCorrenteDVFav"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 1, h["agenciaCCDVFav"].ToString());
                _dados += formataCampo(CAMPO_NUM, 15, h["valorINSS"].ToString());
                _dados += formataCampo(CAMPO_NUM, 20, h["valorINSS"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 113, h["cnab_2"].ToString());
                _dados += delimitadorLinha;
            });
            return _dados;
        }

        /// <summary>
        /// Writes segment 5 lines for a batch. The keys numSeqRegLote and codSegRegDetalhe follow
        /// this table's own column names.
        /// </summary>
        private string preencherSegmento5(List<Dictionary<string, object>> objSegmento5)
        {
            var _dados = "";
            objSegmento5.ForEach(h =>
            {
                _dados += formataCampo(CAMPO_NUM, 3, h["idBanco"].ToString());
                _dados += formataCampo(CAMPO_NUM, 4, h["lote"].ToString());
                _dados += formataCampo(CAMPO_NUM, 1, h["tipoRegistro"].ToString());
                _dados += formataCampo(CAMPO_NUM, 5, h["numSeqRegLote"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 1, h["codSegRegDetalhe"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 3, h["cnab_1"].ToString());
                _dados += formataCampo(CAMPO_NUM, 9, h["numListaDebito"].ToString());
                _dados += formataCampo(CAMPO_NUM, 6, h["horarioDebito"].ToString());
                _dados += formataCampo(CAMPO_NUM, 5, h["msgPrimeiraLinhaExtrato"].ToString());
                _dados += formataCampo(CAMPO_NUM, 5, h["msgSegundaLinhaExtrato"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 50, h["usoEmpresa"].ToString());
                _dados += formataCampo(CAMPO_NUM, 3, h["tipoDocumento"].ToString());
                _dados += formataCampo(CAMPO_NUM, 15, h["numDocumento"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 2, h["serieDocumento"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 15, h["cnab_2"].ToString());
                _dados += formataCampo(CAMPO_NUM, 8, h["dataEmissao"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 30, h["nomeReclamanteTEDJudicial"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 25, h["numProcessoTEDJudicial"].ToString());
                _dados += formataCampo(CAMPO_NUM, 15, h["pis_pasepTEDJudicial"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 95, h["cnab_3"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 10, h["ocorrencias"].ToString());
                _dados += delimitadorLinha;
            });
            return _dados;
        }
        /// <summary>
        /// Writes segment Z lines with authentication and bank control data. The record-type
        /// position uses the regDetalheLote key.
        /// </summary>
        private string preencherSegmentoZ(List<Dictionary<string, object>> objSegmentoZ)
        {
            var _dados = "";
            objSegmentoZ.ForEach(h =>
            {
                _dados += formataCampo(CAMPO_NUM, 3, h["idBanco"].ToString());
                _dados += formataCampo(CAMPO_NUM, 4, h["lote"].ToString());
                _dados += formataCampo(CAMPO_NUM, 1, h["regDetalheLote"].ToString());
                _dados += formataCampo(CAMPO_NUM, 5, h["numSequencialRegLote"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 1, h["codSegmentoRegDetalhe"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 64, h["autenticacao"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 25, h["controleBancario"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 3, h["cnab"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 127, h["controleOBBPlus"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 10, h["ocorrencias"].ToString());
                _dados += delimitadorLinha;
            });
            return _dados;
        }

        /// <summary>
        /// Writes each segment J line and, right after it, that record's J52 lines.
        /// </summary>
        private string preencherSegmentoJ(List<Dictionary<string, object>> objSegmentoJ)
        {
            var _dados = "";
            objSegmentoJ.ForEach(h =>
            {
                _dados += formataCampo(CAMPO_NUM, 3, h["idBanco"].ToString());
                _dados += formataCampo(CAMPO_NUM, 4, h["lote"].ToString());
                _dados += formataCampo(CAMPO_NUM, 1, h["tipoRegistro"].ToString());
                _dados += formataCampo(CAMPO_NUM, 5, h["numSequencialRegLote"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 1, h["codSegmentoRegDetalhe"].ToString());
                _dados += formataCampo(CAMPO_NUM, 1, h["tipoMovimento"].ToString());
                _dados += formataCampo(CAMPO_NUM, 2, h["codInstrucaoMovimento"].ToString());
                // The barcode is appended exactly as stored, with no filtering or padding. The
                // other fields of this line total 196 columns, so only a 44-character barcode
                // gives a 240-column line.
                _dados += h["codigoBarras"].ToString();
                _dados += formataCampo(CAMPO_ALFA, 30, h["nomeCedente"].ToString());
                _dados += formataCampo(CAMPO_NUM, 8, h["dataVencimento"].ToString());
                _dados += formataCampo(CAMPO_NUM, 15, h["valorTitulo"].ToString());
                _dados += formataCampo(CAMPO_NUM, 15, h["valorDescontoMaisAbatimento"].ToString());
                _dados += formataCampo(CAMPO_NUM, 15, h["valorMoraMaisMulta"].ToString());
                _dados += formataCampo(CAMPO_NUM, 8, h["dataPagamento"].ToString());
                _dados += formataCampo(CAMPO_NUM, 15, h["valorPagamento"].ToString());
                _dados += formataCampo(CAMPO_NUM, 15, h["qtdeMoedas"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 20, h["numDoctoEmpresa"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 20, h["numDoctoBanco"].ToString());
                _dados += formataCampo(CAMPO_NUM, 2, h["codigoMoeda"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 6, h["CNAB"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 10, h["ocorrencias"].ToString());
                _dados += delimitadorLinha;
                // The batch and J ids from this row fetch the J52 records, keeping each J52
                // directly under its J line.
                _dados += preencherSegmentoJ52(buscarSegmentoJ52(h["idLayoutBradesco_HeaderLote"].ToString(), h["idLayoutBradesco240_RDsegJ"].ToString()));
            });
            return _dados;
        }

        /// <summary>
        /// Writes the J52 lines, which hold the payer, beneficiary and drawer identification of a J
        /// record. Their widths add up to 240.
        /// </summary>
        private string preencherSegmentoJ52(List<Dictionary<string, object>> objSegmentoJ52)
        {
            var _dados = "";
            objSegmentoJ52.ForEach(h =>
            {
                _dados += formataCampo(CAMPO_NUM, 3, h["idBanco"].ToString());
                _dados += formataCampo(CAMPO_NUM, 4, h["lote"].ToString());
                _dados += formataCampo(CAMPO_NUM, 1, h["tipoRegistro"].ToString());
                _dados += formataCampo(CAMPO_NUM, 5, h["numSequencialRegLote"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 1, h["codSegmentoRegDetalhe"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 1, h["CNAB"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 2, h["codMovimentoRemessa"].ToString());
                _dados += formataCampo(CAMPO_NUM, 2, h["identificacaoRegOpcional"].ToString());
                _dados += formataCampo(CAMPO_NUM, 1, h["tipoInscricaoSacado"].ToString());
                _dados += formataCampo(CAMPO_NUM, 15, h["numeroInscricaoSacado"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 40, h["nomeSacado"].ToString());
                _dados += formataCampo(CAMPO_NUM, 1, h["tipoInscricaoCedente"].ToString());
                _dados += formataCampo(CAMPO_NUM, 15, h["numeroInscricaoCedente"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 40, h["nomeCedente"].ToString());
                _dados += formataCampo(CAMPO_NUM, 1, h["tipoInscricaoSacador"].ToString());
                _dados += formataCampo(CAMPO_NUM, 15, h["numeroInscricaoSacador"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 40, h["nomeSacador"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 53, h["CNAB_2"].ToString());
                _dados += delimitadorLinha;
            });
            return _dados;
        }

        /// <summary>
        /// Writes segment O lines using widths and types from listaDeTabelasDoLayout instead of
        /// hard-coded numbers. The first pass collects a type and width per column; the second pass
        /// formats each row with them.
        /// </summary>
        private string preencherSegmentoO(List<Dictionary<string, object>> objSegmentoO)
        {
            var tabela = "LAYOUTBRADESCO240_REGDET_SEGMENTOO";
            // Only metadata rows of the segment O table are kept. The literal is upper case, so it
            // matches only upper-case TABLE_NAME values.
            var colunas = listaDeTabelasDoLayout.Where(w => w["TABLE_NAME"].ToString() == tabela).ToList();

            var _dados = "";

            var tipoDado_idBanco = "";
            var precisao_idBanco = "";

            var tipoDado_lote = "";
            var precisao_lote = "";

            var tipoDado_tipoRegistro = "";
            var precisao_tipoRegistro = "";

            var tipoDado_numSequencialRegLote = "";
            var precisao_numSequencialRegLote = "";

            var tipoDado_codSegmentoRegDetalhe = "";
            var precisao_codSegmentoRegDetalhe = "";

            var tipoDado_tipoMovimento = "";
            var precisao_tipoMovimento = "";

            var tipoDado_codInstrucaoMovimento = "";
            var precisao_codInstrucaoMovimento = "";

            var tipoDado_codigoBarras = "";
            var precisao_codigoBarras = "";

            var tipoDado_nomeConcessionaria = "";
            var precisao_nomeConcessionaria = "";

            var tipoDado_dataVencimentoNominal = "";
            var precisao_dataVencimentoNominal = "";

            var tipoDado_dataPagamento = "";
            var precisao_dataPagamento = "";

            var tipoDado_valorPagamento = "";
            var precisao_valorPagamento = "";

            var tipoDado_numDoctoEmpresa = "";
            var precisao_numDoctoEmpresa = "";

            var tipoDado_numDoctoBanco = "";
            var precisao_numDoctoBanco = "";

            var tipoDado_CNAB = "";
            var precisao_CNAB = "";

            var tipoDado_ocorrencias = "";
            var precisao_ocorrencias = "";


            // For each column, the width is NUMERIC_PRECISION when the type is numeric and
            // CHARACTER_MAXIMUM_LENGTH otherwise. A numeric(5,0) column, for example, gives
            // "numeric" and "5", and varchar(30) gives "varchar" and "30".
            colunas.ForEach(col => {
                var tipoDado = "";
                var precisao = "";
                // int columns have no usable length in metadata, so their type and width stay
                // empty. formataCampo would then return the value unpadded.
                if (col["DATA_TYPE"].ToString() != "int")
                {
                    tipoDado = col["DATA_TYPE"].ToString();
                    precisao = tipoDado == "numeric" ? col["NUMERIC_PRECISION"].ToString() : col["CHARACTER_MAXIMUM_LENGTH"].ToString();
                }
                
                // An int barcode column gets a fixed numeric type with 44 digits, so zero-padding
                // gives the full barcode length.
                if(col["DATA_TYPE"].ToString() == "int" && col["COLUMN_NAME"].ToString() == "CODIGOBARRAS")
                {
                    tipoDado = "numeric";
                    precisao = "44";
                }

                // Each if stores the type and width under one known column name. The names are
                // compared in upper case, and a column missing from the metadata leaves its pair
                // empty.
                if (col["COLUMN_NAME"].ToString() == "IDBANCO")
                {
                    tipoDado_idBanco = tipoDado;
                    precisao_idBanco = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "LOTE")
                {
                    tipoDado_lote = tipoDado;
                    precisao_lote = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "TIPOREGISTRO")
                {
                    tipoDado_tipoRegistro = tipoDado;
                    precisao_tipoRegistro = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "NUMSEQUENCIALREGLOTE")
                {
                    tipoDado_numSequencialRegLote = tipoDado;
                    precisao_numSequencialRegLote = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "CODSEGMENTOREGDETALHE")
                {
                    tipoDado_codSegmentoRegDetalhe = tipoDado;
                    precisao_codSegmentoRegDetalhe = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "TIPOMOVIMENTO")
                {
                    tipoDado_tipoMovimento = tipoDado;
                    precisao_tipoMovimento = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "CODINSTRUCAOMOVIMENTO")
                {
                    tipoDado_codInstrucaoMovimento= tipoDado;
                    precisao_codInstrucaoMovimento = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "NOMECONCESSIONARIA")
                {
                    tipoDado_nomeConcessionaria = tipoDado;
                    precisao_nomeConcessionaria = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "DATAVENCIMENTONOMINAL")
                {
                    tipoDado_dataVencimentoNominal = tipoDado;
                    precisao_dataVencimentoNominal = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "DATAPAGAMENTO")
                {
                    tipoDado_dataPagamento = tipoDado;
                    precisao_dataPagamento = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "VALORPAGAMENTO")
                {
                    tipoDado_valorPagamento = tipoDado;
                    precisao_valorPagamento = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "NUMDOCTOEMPRESA")
                {
                    tipoDado_numDoctoEmpresa = tipoDado;
                    precisao_numDoctoEmpresa = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "NUMDOCTOBANCO")
                {
                    tipoDado_numDoctoBanco = tipoDado;
                    precisao_numDoctoBanco = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "CNAB")
                {
                    tipoDado_CNAB = tipoDado;
                    precisao_CNAB = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "OCORRENCIAS")
                {
                    tipoDado_ocorrencias = tipoDado;
                    precisao_ocorrencias = precisao;
                }
                     
            });

            // Convert.ToInt32 on an empty width string throws FormatException. Every column
            // formatted here therefore needs a matching metadata entry that set its width.
            objSegmentoO.ForEach(h =>
            {
                _dados += formataCampo(tipoDado_idBanco, Convert.ToInt32(precisao_idBanco), h["idBanco"].ToString());
                _dados += formataCampo(tipoDado_lote, Convert.ToInt32(precisao_lote), h["lote"].ToString());
                _dados += formataCampo(tipoDado_tipoRegistro, Convert.ToInt32(precisao_tipoRegistro), h["tipoRegistro"].ToString());
                _dados += formataCampo(tipoDado_numSequencialRegLote, Convert.ToInt32(precisao_numSequencialRegLote), h["numSequencialRegLote"].ToString());
                _dados += formataCampo(tipoDado_codSegmentoRegDetalhe, Convert.ToInt32(precisao_codSegmentoRegDetalhe), h["codSegmentoRegDetalhe"].ToString());
                _dados += formataCampo(tipoDado_tipoMovimento, Convert.ToInt32(precisao_tipoMovimento), h["tipoMovimento"].ToString());
                _dados += formataCampo(tipoDado_codInstrucaoMovimento, Convert.ToInt32(precisao_codInstrucaoMovimento), h["codInstrucaoMovimento"].ToString());
                _dados += formataCampo(tipoDado_codigoBarras, Convert.ToInt32(precisao_codigoBarras), h["codigoBarras"].ToString());
                _dados += formataCampo(tipoDado_nomeConcessionaria, Convert.ToInt32(precisao_nomeConcessionaria), h["nomeConcessionaria"].ToString());
                _dados += formataCampo(tipoDado_dataVencimentoNominal, Convert.ToInt32(precisao_dataVencimentoNominal), h["dataVencimentoNominal"].ToString());
                _dados += formataCampo(tipoDado_dataPagamento, Convert.ToInt32(precisao_dataPagamento), h["dataPagamento"].ToString());
                _dados += formataCampo(tipoDado_valorPagamento, Convert.ToInt32(precisao_valorPagamento), h["valorPagamento"].ToString());
                _dados += formataCampo(tipoDado_numDoctoEmpresa, Convert.ToInt32(precisao_numDoctoEmpresa), h["numDoctoEmpresa"].ToString());
                _dados += formataCampo(tipoDado_numDoctoBanco, Convert.ToInt32(precisao_numDoctoBanco), h["numDoctoBanco"].ToString());
                _dados += formataCampo(tipoDado_CNAB, Convert.ToInt32(precisao_CNAB), h["CNAB"].ToString());
                _dados += formataCampo(tipoDado_ocorrencias, Convert.ToInt32(precisao_ocorrencias), h["ocorrencias"].ToString());
                _dados += delimitadorLinha;

              
            });            
            return _dados;
        }

        /// <summary>
        /// Writes segment N lines the same way as segment O, with types and widths read from the
        /// metadata list.
        /// </summary>
        private string preencherSegmentoN(List<Dictionary<string, object>> objSegmentoN)
        {
            var tabela = "LAYOUTBRADESCO240_REGDET_SEGMENTON";
            // int columns are filtered out before the loop. Every collected pair therefore has a
            // numeric or character width, and int fields end up with empty widths.
            var colunas = listaDeTabelasDoLayout.Where(w =>  w["TABLE_NAME"].ToString() == tabela && w["DATA_TYPE"].ToString() != "int").ToList();

            var _dados = "";

            var tipoDado_idBanco = "";
            var precisao_idBanco = "";

            var tipoDado_lote = "";
            var precisao_lote = "";

            var tipoDado_tipoRegistro = "";
            var precisao_tipoRegistro = "";

            var tipoDado_numSequencialRegLote = "";
            var precisao_numSequencialRegLote = "";

            var tipoDado_codSegmentoRegDetalhe = "";
            var precisao_codSegmentoRegDetalhe = "";

            var tipoDado_tipoMovimento = "";
            var precisao_tipoMovimento = "";

            var tipoDado_codInstrucaoMovimento = "";
            var precisao_codInstrucaoMovimento = "";

            var tipoDado_numDoctoEmpresa = "";
            var precisao_numDoctoEmpresa = "";

            var tipoDado_numDoctoBanco = "";
            var precisao_numDoctoBanco = "";

            var tipoDado_nomeContribuinte = "";
            var precisao_nomeContribuinte = "";

            var tipoDado_dataPagamento = "";
            var precisao_dataPagamento = "";

            var tipoDado_valorTotalPagamento = "";
            var precisao_valorTotalPagamento = "";

            var tipoDado_informacoesComplementares = "";
            var precisao_informacoesComplementares = "";

            var tipoDado_ocorrencias = "";
            var precisao_ocorrencias = "";


            // The width comes from NUMERIC_PRECISION for numeric columns and from
            // CHARACTER_MAXIMUM_LENGTH for the rest. For example, varchar(40) yields 40.
            colunas.ForEach(col => {

                var tipoDado = col["DATA_TYPE"].ToString();
                var precisao = tipoDado == "numeric" ? col["NUMERIC_PRECISION"].ToString() : col["CHARACTER_MAXIMUM_LENGTH"].ToString();
                if (col["COLUMN_NAME"].ToString() == "IDBANCO")
                {
                    tipoDado_idBanco = tipoDado;
                    precisao_idBanco = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "LOTE")
                {
                    tipoDado_lote = tipoDado;
                    precisao_lote = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "TIPOREGISTRO")
                {
                    tipoDado_tipoRegistro = tipoDado;
                    precisao_tipoRegistro = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "NUMSEQUENCIALREGLOTE")
                {
                    tipoDado_numSequencialRegLote = tipoDado;
                    precisao_numSequencialRegLote = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "CODSEGMENTOREGDETALHE")
                {
                    tipoDado_codSegmentoRegDetalhe = tipoDado;
                    precisao_codSegmentoRegDetalhe = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "TIPOMOVIMENTO")
                {
                    tipoDado_tipoMovimento = tipoDado;
                    precisao_tipoMovimento = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "CODINSTRUCAOMOVIMENTO")
                {
                    tipoDado_codInstrucaoMovimento = tipoDado;
                    precisao_codInstrucaoMovimento = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "NUMDOCTOEMPRESA")
                {
                    tipoDado_numDoctoEmpresa = tipoDado;
                    precisao_numDoctoEmpresa = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "NUMDOCTOBANCO")
                {
                    tipoDado_numDoctoBanco = tipoDado;
                    precisao_numDoctoBanco = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "NOMECONTRIBUINTE")
                {
                    tipoDado_nomeContribuinte = tipoDado;
                    precisao_nomeContribuinte = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "DATAPAGAMENTO")
                {
                    tipoDado_dataPagamento = tipoDado;
                    precisao_dataPagamento = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "VALORTOTALPAGAMENTO")
                {
                    tipoDado_valorTotalPagamento = tipoDado;
                    precisao_valorTotalPagamento = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "INFORMACOESCOMPLEMENTARES")
                {
                    tipoDado_informacoesComplementares = tipoDado;
                    precisao_informacoesComplementares = precisao;
                }
                if (col["COLUMN_NAME"].ToString() == "CNAB_2")
                {
                    tipoDado_ocorrencias = tipoDado;
                    precisao_ocorrencias = precisao;
                }

            });
            
            // Each row is formatted with the collected pairs. An empty width string makes
            // Convert.ToInt32 throw, so every field read here needs a metadata match.
            objSegmentoN.ForEach(h =>
            {
                _dados += formataCampo(tipoDado_idBanco, Convert.ToInt32(precisao_idBanco), h["idBanco"].ToString());
                _dados += formataCampo(tipoDado_lote, Convert.ToInt32(precisao_lote), h["lote"].ToString());
                _dados += formataCampo(tipoDado_tipoRegistro, Convert.ToInt32(precisao_tipoRegistro), h["tipoRegistro"].ToString());
                _dados += formataCampo(tipoDado_numSequencialRegLote, Convert.ToInt32(precisao_numSequencialRegLote), h["numSequencialRegLote"].ToString());
                _dados += formataCampo(tipoDado_codSegmentoRegDetalhe, Convert.ToInt32(precisao_codSegmentoRegDetalhe), h["codSegmentoRegDetalhe"].ToString());
                _dados += formataCampo(tipoDado_tipoMovimento, Convert.ToInt32(precisao_tipoMovimento), h["tipoMovimento"].ToString());
                _dados += formataCampo(tipoDado_codInstrucaoMovimento, Convert.ToInt32(precisao_codInstrucaoMovimento), h["codInstrucaoMovimento"].ToString());
                _dados += formataCampo(tipoDado_numDoctoEmpresa, Convert.ToInt32(precisao_numDoctoEmpresa), h["numDoctoEmpresa"].ToString());
                _dados += formataCampo(tipoDado_numDoctoBanco, Convert.ToInt32(precisao_numDoctoBanco), h["numDoctoBanco"].ToString());
                _dados += formataCampo(tipoDado_nomeContribuinte, Convert.ToInt32(precisao_nomeContribuinte), h["nomeContribuinte"].ToString());
                _dados += formataCampo(tipoDado_dataPagamento, Convert.ToInt32(precisao_dataPagamento), h["dataPagamento"].ToString());
                _dados += formataCampo(tipoDado_valorTotalPagamento, Convert.ToInt32(precisao_valorTotalPagamento), h["valorTotalPagamento"].ToString());
                _dados += formataCampo(tipoDado_informacoesComplementares, Convert.ToInt32(precisao_informacoesComplementares), h["informacoesComplementares"].ToString());
                _dados += formataCampo(tipoDado_ocorrencias, Convert.ToInt32(precisao_ocorrencias), h["ocorrencias"].ToString());
                _dados += delimitadorLinha;                                
            });
            return _dados;
        }        
        /// <summary>
        /// Writes the trailer line of one batch with its record count and totals. The widths add up
        /// to 240.
        /// </summary>
        private string preencherTrailerLote(List<Dictionary<string, object>> objTrailerLote)
        {
            var _dados = "";
            objTrailerLote.ForEach(h =>
            {
                _dados += formataCampo(CAMPO_NUM, 3, h["idBanco"].ToString());
                _dados += formataCampo(CAMPO_NUM, 4, h["lote"].ToString());
                _dados += formataCampo(CAMPO_NUM, 1, h["tipoRegistro"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 9, h["CNAB"].ToString());
                _dados += formataCampo(CAMPO_NUM, 6, h["qtdeLotes"].ToString());
                // The total is written as digits only. For example, "1500.75" loses its '.' and
                // becomes 150075, left-padded to 18 digits.
                _dados += formataCampo(CAMPO_NUM, 18, h["somatorioValroes"].ToString());
                _dados += formataCampo(CAMPO_NUM, 18, h["somatorioQtdeMoedas"].ToString());
                _dados += formataCampo(CAMPO_NUM, 6, h["numAvisoDebito"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 165, h["CNAB_2"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 10, h["ocorrencias"].ToString());
                _dados += delimitadorLinha;
            });
            return _dados;
        }

        /// <summary>
        /// Writes the closing line of the file from the stored trailer row. The widths
        /// 3+4+1+9+6+6+6+205 add up to 240.
        /// </summary>
        private string preencherTrailerArquivo(List<Dictionary<string, object>> objTrailer)
        {
            var _dados = "";
            objTrailer.ForEach(h => {
                // As in the file header, the assignment restarts the text for each row, so only
                // the last returned row's line is kept.
                _dados = formataCampo(CAMPO_NUM, 3, h["idBanco"].ToString());
                _dados += formataCampo(CAMPO_NUM, 4, h["lote"].ToString());
                _dados += formataCampo(CAMPO_NUM, 1, h["tipoRegistro"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 9, h["CNAB"].ToString());
                _dados += formataCampo(CAMPO_NUM, 6, h["qtdeLotes"].ToString());
                _dados += formataCampo(CAMPO_NUM, 6, h["qtdeRegistrosArquivo"].ToString());
                _dados += formataCampo(CAMPO_NUM, 6, h["qtdeContasConciliadas"].ToString());
                _dados += formataCampo(CAMPO_ALFA, 205, h["CNAB_2"].ToString());
                _dados += delimitadorLinha;
            });
            return _dados;
        }


        #endregion
    }
}
