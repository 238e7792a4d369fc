/*
 * Builds and runs SQL queries over sale items (VendaItens) and their related tables. They cover
 * schedule listings, debit-note lines, item values, reservation import checks and the grids of the
 * payment-distribution modal. Each query is assembled as text: integer arguments are interpolated
 * directly, and string arguments go through EscaparTexto or ListaIdsSegura first. The text is
 * handed to the inherited executaQuerySqlList, executaQuerySqlListDynamic, executaNaoQuery or
 * executaEscalar helpers, which return rows as dictionaries keyed by column alias.
 * AtualizarValorDoItem is the only writer: it loads an item, sets fields for one charge type,
 * updates it, recalculates its totals, reloads it and returns the remaining margin.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{

    /**************************************************************************/
    // Classe VendaItensReceptivo para objeto de negocio
    // 
    //
    //                  
    /**************************************************************************/
    public partial class cVendaItensReceptivo : cGeradorSql
    {

        /// <summary>
        /// Expects a comma-separated list of item ids, filtered by ListaIdsSegura. The id list
        /// appears in two places in the query: the totalPax subquery and the main filter. Rows come
        /// back as string dictionaries, ordered by schedule id descending.
        /// </summary>
        public List<Dictionary<string, string>> ListaItensEscala(string itens)
        {
            // totalPax sums npax over distinct (npax, idvenda) pairs of TO, TI and R items only,
            // and repeats the same total on every row. For example, two items of sale 10 with 3
            // pax each plus one item of sale 11 with 2 pax give 3 + 2 = 5, not 8. The main listing
            // also admits category S, and its GROUP BY collapses rows that are identical in every
            // listed column.
            string sqlEscala = @"
                    SELECT	(
                                SELECT	COALESCE(SUM(npax), 0)
                                FROM    (
                                            SELECT 	npax, idvenda
                                            FROM	VendaItens  vi
                                                    JOIN	Servicos s	ON	s.IdServico = vi.IDSERVICO
                                            WHERE	vi.iditem in (" + ListaIdsSegura(itens) + @") AND
                                                    s.dsCateg in ('TO', 'TI', 'R')
                                            GROUP BY npax, idvenda
                                        ) paxs

                            ) totalPax,  
                            vi.iditem item, 
                            vi.IDVENDA venda,
                            vi.IDSEQITENS sequencia,
                            vi.idescala,
                            vi.idfornecedor,
                            vi.IDSERVICO idServico, 
                            s.dsnome servico, 
                            s.dsCateg categoria, 
                            vi.idTipoTransfer tipoTransfer, 
                            t.dsnome transfer,
                            vi.idMotorista motorista, 
                            vi.IDGUIA guia, 
                            vi.IDVEICULO idVeiculo,  
                            v.dsveiculo veiculo,                          
                            vm.idEmpresa unidade,
                            COALESCE(v.passageiros, 0) passageiros
                    FROM    VendaItens vi	
                            JOIN VendaMes vm on vm.idVenda = vi.IDVENDA 
                            JOIN   Servicos	    s	ON	s.IDSERVICO         = vi.IDSERVICO
                            LEFT JOIN   Veiculos	    v	ON	v.IDVEICULO         = vi.idveiculo
                            LEFT JOIN   TipoTransfer    t	ON	t.idTipoTransfer    = vi.idtipotransfer
                    WHERE	vi.iditem	IN (" + ListaIdsSegura(itens) + @")	AND
                            s.dsCateg	IN ('TO', 'TI','R', 'S')
                    GROUP BY    vi.iditem, vi.IDVENDA, vi.idescala, vi.IDSERVICO, s.dsnome, s.dsCateg, vi.idTipoTransfer, 
                                t.dsnome, vi.idMotorista, vi.IDGUIA, vi.IDVEICULO, v.dsveiculo, v.passageiros,
                                vi.IDSEQITENS, vi.idfornecedor, vm.idEmpresa 
                    ORDER BY	vi.idescala desc
                ";

            return executaQuerySqlList(sqlEscala);
        }


        /// <summary>
        /// VALOR divides the item total by the sale's exchange rate, and the CASE turns a zero rate
        /// into 1. So NTOTALITEM 500 with NCAMBIO 5 gives 100.00, while NCAMBIO 0 gives 500.00.
        /// Because every join is LEFT, an item with no matching currency, service or sale row is
        /// still listed, with nulls in those columns.
        /// </summary>
        public List<Dictionary<string, string>> listaItensNotaDebitoMoeda(int idVenda)
        {

            string sqlNotaDebito =
               $@"
                  SELECT i.IDSEQITENS, mo.dssigla as MOEDA, 	I.DDATAIN AS DATASERVICO,S.DSNOME AS SERVICO,
    CAST(NTOTALITEM / CASE M.NCAMBIO WHEN 0 THEN 1 ELSE NCAMBIO END AS NUMERIC(15,2)) AS VALOR , i.NTOTALITEMMO VALORMO, i.idmoeda,   i.NTOTALREPASSE VALORREPASSE, i.NTOTALREPASSEMO VALORREPASSEMO
    FROM VendaItens I
    LEFT OUTER JOIN Moedas MO ON MO.IdMoeda = I.IDMOEDA
    LEFT OUTER JOIN Servicos S ON S.IdServico = I.IDSERVICO	
    left outer join vendames m on m.idvenda = i.idvenda
    WHERE i.IDVENDA = {idVenda}
    ORDER BY I.IDSEQITENS
                ";

            return executaQuerySqlList(sqlNotaDebito);
        }


        /// <summary>
        /// ISNULL(MAX(...), 0) makes the query return 0 when no item has this sale and sequence, so
        /// callers must read 0 as "not found". If several items share the pair, the largest IDITEM
        /// is returned.
        /// </summary>
        public int BuscarIdItem(int idVenda, int idSequeItem)
        {
            string sql = $@"
                SELECT  ISNULL(MAX(IDITEM), 0) idItem
                FROM    VendaItens 
                WHERE   idvenda 	= {idVenda}	AND
                        IDSEQITENS  = {idSequeItem}
                ";

            return Convert.ToInt32(executaEscalar(sql));
        }

        /// <summary>
        /// Has two modes chosen by the exact text of tipoImportacao. In the automatic mode,
        /// reservaIds is a SQL statement, not a code. In the other mode, reservaIds is a single
        /// reservation code.
        /// </summary>
        public List<Dictionary<string, string>> SelecionaReservasNaoImportadas(string reservaIds, string tipoImportacao)
        {

            string sqlreservas = "";

            if (tipoImportacao == "Importação Automática")
            {
                // A local temporary table lives only for its database session. Creating it,
                // running the caller's statement and reading it back therefore has to happen on
                // one connection, in this order.
                string sqltemporeservas = $@"
                    CREATE TABLE #temp_reservas (reserva varchar(50) not null);
                    CREATE INDEX reser on #temp_reservas (reserva);
                ";

                executaNaoQuery(sqltemporeservas);

                // The caller's statement runs verbatim after the table exists. Whatever rows it
                // places in #temp_reservas are the reservations checked below.
                executaNaoQuery(reservaIds);

                // Keeps reservations that no VendaItens row carries in nimportadorvenda, which
                // makes them not yet imported. GROUP BY removes duplicate codes, and situacao is
                // always null here.
                sqlreservas = $@"               
                    SELECT  temps.reserva reserva, null situacao
                    FROM    #temp_reservas temps
                            LEFT JOIN	VendaItens	vi ON	 vi.nimportadorvenda  = temps.reserva		        
                    WHERE	vi.nimportadorvenda  is null
                    GROUP BY    temps.reserva
                    ORDER BY    temps.reserva desc;

                ";

                return executaQuerySqlList(sqlreservas, true);
            }
            else
            {

                // Looks for items whose nimportadorvenda matches 'AF' followed by the escaped
                // code, on sales whose nSituacao is not '3'. LIKE has no wildcard here, so this
                // acts as equality unless the code itself contains % or _.
                sqlreservas = $@"
                    SELECT 	vi.nimportadorvenda reserva, vm.idvenda venda, vm.nSituacao situacao
                    FROM 	vendaitens vi
                            join vendames vm ON vm.idvenda = vi.idvenda 
                    WHERE 	vm.nSituacao <> '3' and 
                            vi.nimportadorvenda like 'AF{EscaparTexto(reservaIds)}'
                    GROUP BY vi.nimportadorvenda,  vm.idvenda , vm.nSituacao

                ";

                var retorno = executaQuerySqlList(sqlreservas, true);

                // With no match, the method returns a single synthetic row holding the code and a
                // null situacao. Any match throws instead, with a message starting with '#' and
                // naming the first matching sale. This branch therefore never returns real query
                // rows.
                if (retorno.Count == 0)
                {
                    var reservalista = new Dictionary<string, string>();

                    reservalista.Add("reserva", reservaIds);
                    reservalista.Add("situacao", null);

                    retorno.Add(reservalista);
                }
                else
                {
                    throw new Exception("#Reserva Importada para venda " + retorno[0]["venda"]);
                }



                return retorno;

            }

        }

        /// <summary>
        /// TotalItem is the item total minus the amount paid directly. TotalDistribuido comes from
        /// a correlated subquery, so the LEFT JOINs to PagamentosDistribuidos and CartoesDaVenda do
        /// not multiply it. The GROUP BY folds the rows those joins produce back into one row per
        /// item.
        /// </summary>
        public List<Dictionary<string, object>> BuscarValoresDoItem(int item, bool fechaconexao = false)
        {

            string sql = $@"

                SELECT  vi.IDSEQITENS, 
                        vi.IDITEM Voucher, 
                        vi.ntotalitem - vi.NPAGODIRETO TotalItem,
				        (SELECT	COALESCE(SUM(valor), 0 ) FROM	PagamentosDistribuidos WHERE	item = vi.iditem) TotalDistribuido
                FROM	VendaItens vi				
				        JOIN	servicos s ON	s.idservico = vi.idservico
				        LEFT JOIN	PagamentosDistribuidos pd ON	 pd.Item = vi.IDITEM
				        LEFT JOIN	CartoesDaVenda cd ON	cd.IdLancamento = pd.Pagamento
                WHERE	Vi.iditem = {item}
                GROUP BY vi.IDSEQITENS, vi.IDITEM, vi.ntotalitem, vi.NPAGODIRETO
                ORDER BY vi.IDITEM ";


            return executaQuerySqlListDynamic(sql, fechaconexao);

        }


        /// <summary>
        /// The same id is matched against both the guide and the driver columns, so one person id
        /// finds items where they serve in either role. The date is compared as a quoted literal,
        /// so its text must be in a format the database converts to the column's type. Only items
        /// with idescala &gt; 0 are returned, and a sale with several such items appears once per
        /// item.
        /// </summary>
        public List<Dictionary<string, object>> BuscarVendasDisponibilizadas(int idGuia, string dataApresentacao, bool fechaconexao = false)
        {

            string sqlVendasdisponibilizadas =
                $@"

            select vi.idvenda idVenda, vm.dsnomepax PaxPrincipal,  vi.DATAAPRESENTACAO DataApresentacao
            from vendames vm
            left outer join vendaitens vi on vi.idvenda = vm.idvenda
            where (vi.idguia = {idGuia} or vi.idMotorista = {idGuia})
            and DATAAPRESENTACAO = '{EscaparTexto(dataApresentacao)}' and idescala > 0 ";

            return executaQuerySqlListDynamic(sqlVendasdisponibilizadas, fechaconexao);
        }


        /// <summary>
        /// Returns one row per item of the sale, with the lead passenger's name, the service name
        /// and the item's pax count.
        /// </summary>
        public List<Dictionary<string, object>> BuscaDadosVendaDisponibilizadas(int idVenda, bool fechaconexao = false)
        {

            string sqlVendasdispResumopax =
                $@"

            select	vm.dsNomePax PaxPrincipal, ser.dsNome Servico, vi.NPAX  TotalPax
from vendaitens vi
left outer join vendames vm on vm.idvenda = vi.idvenda
left outer join servicos ser on ser.IdServico = vi.IDSERVICO
where vi.idvenda = {idVenda}";

            return executaQuerySqlListDynamic(sqlVendasdispResumopax, fechaconexao);
        }

        /// <summary>
        /// Returns one row per item of the sale, ordered by sequence. It holds the count and the MO
        /// tariff for each pax type. NCOLO is exposed as nINF and NMIDADE as nSEN, so callers read
        /// those aliases, not the column names.
        /// </summary>
        public List<Dictionary<string, object>> BuscaDadosItens(int idVenda, bool fechaconexao = false)
        {

            string sqlItens =
                $@"
                                select    vi.idVenda,
                                vi.idSeqItens,
                                ser.dsNome Servico,
                                hot.dsrazao hotel,
                                ttf.dsnome tipoTransfer,
								vi.npax TotalPax,
                                vi.NADT nADT,
								vi.NTARIFAADTMO valorADT, 
                                vi.NCHD nCHD,
								vi.NTARIFACHDMO valorCHD,
                                vi.NCOLO nINF,
								vi.NTARIFACOLOMO valorINF,
                                vi.NMIDADE nSEN,
								vi.NTARIFAMIDADEMO valorSEN,
								vi.RED nRED,
								vi.NTARIFAREDMO valorRED,
                                vi.FREE nFREE,
								vi.NTOTALITEMMO totalitem
								
								
								FROM	VendaItens	vi
                                LEFT JOIN Servicos		ser	ON	ser.IdServico		=   vi.IDSERVICO
                                LEFT JOIN pessoas		frn	ON	frn.idpessoa		=	vi.IDFORNECEDOR
                                LEFT JOIN pessoas		hot	ON	hot.idpessoa		=	vi.IDHOTELITEM
                                LEFT JOIN pessoas		gui	ON	gui.idpessoa		=	vi.IDGUIA
                                LEFT JOIN pessoas		mot	ON	mot.idpessoa		=	vi.idMotorista
                                LEFT JOIN Veiculos      vei	ON	vei.IDVEICULO		=	vi.IDVEICULO
                                LEFT JOIN TipoTransfer	ttf	ON	ttf.idTipoTransfer  =   vi.idTipoTransfer
                                WHERE	IDVENDA = {idVenda}
                                order by idseqitens asc


            ";


            return executaQuerySqlListDynamic(sqlItens, fechaconexao);
        }


        /// <summary>
        /// Returns, for one item, the entry type and the justification text for each of the six pax
        /// types (ADT, CHD, INF, SNR, RED, FREE).
        /// </summary>
        public List<Dictionary<string, object>> BuscarJustificativaItem(int item, bool fechaConexao = false)
        {
            string sql = $@"
                    SELECT	tipoEntradaADT,
					            tipoEntradaCHD,
					            tipoEntradaINF,
					            tipoEntradaSNR,
					            tipoEntradaRED,
					            tipoEntradaFREE,
					            justificativaADT,
					            justificativaCHD,
					            justificativaINF,
					            justificativaSNR,
					            justificativaRED,
					            justificativaFREE
                    FROM	VendaItens 
                    WHERE	iditem = {item}
            ";

            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// Computes a layout where the adults counted in QTDADTDESCONTO become RED pax. NOVOADT =
        /// NADT - QTDADTDESCONTO, and each NOVO tariff is the base tariff minus its discount.
        /// NOVOTOTALNET adds (net - discount) x count for CHD, COLO and MIDADE to the adult net x
        /// NOVOADT. For example, NADT 4, discount quantity 1 and adult net 100 give 300; adding
        /// NCHD 2 at net 50 minus discount 10 gives 80, for a total of 380.
        /// </summary>
        public List<Dictionary<string, object>> CopiaVendaNovoLayout(int idVenda, bool fechaConexao = false)
        {

            string copiavenda =
                $@"
SELECT VM.FLRECEPTIVO, VI.IDVENDA,IDSEQITENS,IDSERVICO,VI.FREE,VI.NADT,VI.NCHD,VI.NCOLO,VI.NMIDADE,
QTDADTDESCONTO,QTDCHDDESCONTO,QTDMIDESCONTO,QTDCOLODESCONTO,
NTOTALITEM,
NTOTALNET,
NTARIFANETADT, 
NTARIFANETCHD,
NTARIFANETMIDADE,
NTARIFANETCOLO,
NTARIFANETREDBASE,
VLREDVENDABASEMO,
VLNETCHDDESCONTO,
VLNETCOLODESCONTO,
VLNETMIDESCONTO,

NOVOTOTALNET = ((
((NTARIFANETCHD-VLNETCHDDESCONTO)* VI.NCHD)+
((NTARIFANETCOLO-VLNETCOLODESCONTO)* VI.NCOLO)+
((NTARIFANETMIDADE-VLNETMIDESCONTO)* VI.NMIDADE)))
+
CASE WHEN VI.NADT = 0 THEN 0 ELSE 
(NTARIFANETADT*(VI.NADT-QTDADTDESCONTO)) END,

NRED=QTDADTDESCONTO,
NOVOADT= CASE WHEN VI.NADT = 0 THEN 0 ELSE (VI.NADT-QTDADTDESCONTO) END,
NOVONTARIFANETRED = (NTARIFANETADT-VLNETADTDESCONTO), 
NOVONTARIFANETCHD=NTARIFANETCHD-VLNETCHDDESCONTO,
NOVONTARIFANETMIDADE=NTARIFANETMIDADE-VLNETMIDESCONTO,
NOVONTARIFANETCOLO=NTARIFANETCOLO-VLNETCOLODESCONTO,

NOVONTARIFAVENDARED = (NTARIFAADT-VLADTDESCONTO),
NOVONTARIFAVENDACHD=NTARIFACHD-VLCHDDESCONTO,
NOVONTARIFAVENDAMIDADE=NTARIFAMIDADE-VLMIDESCONTO,
NOVONTARIFAVENDACOLO=NTARIFACOLO-VLCOLODESCONTO


FROM VENDAITENS VI
JOIN VENDAMES VM ON VM.IDVENDA = VI.IDVENDA
WHERE  VI.IDVENDA = {idVenda}
ORDER BY IDVENDA DESC, IDSEQITENS ";


            return executaQuerySqlListDynamic(copiavenda, false);
        }

        /// <summary>
        /// Returns true when at least one item linked to this receptive passenger through VendaPax
        /// has a schedule. COUNT over idescala counts only non-null values, which matches the IS
        /// NOT NULL filter.
        /// </summary>
        public bool ValidarPaxTemEscala(int idpaxreceptivo)
        {
            string sql = $@"
                    SELECT	COUNT(vi.idescala) escala 
                    FROM 	VendaItens vi
				            JOIN VendaPax vp ON vp.iditem = vi.iditem
                    WHERE 	vp.idPaxReceptivo = {idpaxreceptivo}	AND
				            vi.IDESCALA IS NOT NULL
                ";

            var retorno = Convert.ToInt32(executaEscalar(sql)) > 0;
            return retorno;
        }

        //Para ações que precisam da conexão viva, o parametro fechaConexao deve ser false

        //Serviço da Modal Distribuição de Pagamento - GRID TOP
        public List<Dictionary<string, object>> CarregarTabelaItensDistribuidos(int escala, bool fechaConexao = true)
        {
            // Five UNION branches, one per dsoperacao. Each branch puts vlfatura into its own
            // column and '0,00' into the other four, so every row shows a single charge type.
            // REPLACE turns the numbers into text with a comma decimal, which means all values
            // return as strings and ORDER BY compares them as text. For example, '90,00' sorts
            // above '100,00' in descending order. UNION also drops rows that are identical across
            // all columns.
            string sql = $@"
                SELECT  cs.idvenda Venda, 
				        vi.iditem Voucher, 				  
				        se.dsNome Servico, 
				        pe.dsrazao Fornecedor,				        
				        REPLACE(cs.vlfatura, '.', ',')   ValorTransporte,
				        '0,00' ValorEstacionamento,				
				        '0,00' ValorGuia,
                        '0,00' ValorParada,
				        '0,00' ValorResgate,
                        cs.nrfatura Fatura,
				        cs.dsoperacao,
						REPLACE(vi.NTOTALITEM , '.', ',') valorItem

                FROM	contas cs
				        JOIN    Servicos 	se 	ON	se.IdServico    = cs.idservico
				        JOIN    vendaitens  vi	ON 	vi.idvenda 	    = cs.idvenda        AND vi.idseqitens   = cs.idseqitens
				        JOIN    pessoas		pe	ON	pe.idpessoa	    = cs.idcreddev	
                WHERE	cs.IDESCALA		    = {escala}	AND
				        cs.dsoperacao       = 'FATPAGARITEM'
				                
                UNION

                SELECT	cs.idvenda Venda, 
				        vi.iditem Voucher, 				  
				        se.dsNome Servico, 
				        pe.dsrazao Fornecedor,
				        '0,00'  ValorTransporte,
				        REPLACE(cs.vlfatura, '.', ',')  ValorEstacionamento,
				        '0,00'	ValorGuia,
                        '0,00' ValorParada,
				        '0,00' ValorResgate,
				        cs.nrfatura Fatura,
				        cs.dsoperacao,
						REPLACE(vi.NTOTALITEM , '.', ',') valorItem

                FROM	contas cs
				        JOIN	Servicos 	se 	ON	se.IdServico 	= cs.idservico
				        JOIN    vendaitens  vi	ON 	vi.idvenda 		= cs.idvenda        AND vi.idseqitens   = cs.idseqitens
				        JOIN	pessoas		pe	ON	pe.idpessoa		= cs.idcreddev	
                WHERE	cs.IDESCALA		= {escala}	AND
				        cs.dsoperacao   = 'FATPAGARESTACIONAMENTO'
				                
                UNION

                SELECT	cs.idvenda Venda, 
				        vi.iditem Voucher, 				  
				        se.dsNome Servico, 
				        pe.dsrazao Fornecedor,
				        '0,00'  ValorTransporte,
				        '0,00' ValorEstacionamento,		
				        REPLACE(cs.vlfatura, '.', ',') ValorGuia,
                        '0,00' ValorParada,
				        '0,00' ValorResgate,
				        cs.nrfatura Fatura,
				        cs.dsoperacao,
						REPLACE(vi.NTOTALITEM , '.', ',') valorItem

                FROM	contas cs
				        JOIN	Servicos 	se 	ON	se.IdServico 	= cs.idservico
				        JOIN    vendaitens  vi	ON 	vi.idvenda 		= cs.idvenda    AND vi.idseqitens   = cs.idseqitens
				        JOIN	pessoas		pe	ON	pe.idpessoa		= cs.idcreddev	
                WHERE   cs.IDESCALA		= {escala}	AND
				        cs.dsoperacao   = 'FATPAGARGUIA'

                UNION

                SELECT	cs.idvenda Venda, 
                        vi.iditem Voucher, 				  
                        se.dsNome Servico, 
                        pe.dsrazao Fornecedor,
                        '0,00' ValorTransporte,
                        '0,00' ValorEstacionamento,
                        '0,00' ValorGuia,        
                        REPLACE(cs.vlfatura, '.', ',') ValorParada,
                        '0,00' ValorResgate,
                        cs.nrfatura Fatura,
                        cs.dsoperacao,
						REPLACE(vi.NTOTALITEM , '.', ',') valorItem

                FROM	contas cs
                        JOIN	Servicos 	se 	ON	se.IdServico 	= cs.idservico
                        JOIN    vendaitens  vi	ON 	vi.idvenda 		= cs.idvenda    AND vi.idseqitens   = cs.idseqitens
                        JOIN	pessoas		pe	ON	pe.idpessoa		= cs.idcreddev	
                WHERE   cs.IDESCALA		= {escala}	AND
                        cs.dsoperacao   = 'FATPAGARPARADA'

                UNION

                SELECT	cs.idvenda Venda, 
                        vi.iditem Voucher, 				  
                        se.dsNome Servico, 
                        pe.dsrazao Fornecedor,
                        '0,00' ValorTransporte,
                        '0,00' ValorEstacionamento,
                        '0,00' ValorGuia,        
                        '0,00' ValorParada,
                        REPLACE(cs.vlfatura, '.', ',') ValorResgate,
                        cs.nrfatura Fatura,
                        cs.dsoperacao,
						REPLACE(vi.NTOTALITEM , '.', ',') valorItem

                FROM	contas cs
                        JOIN	Servicos 	se 	ON	se.IdServico 	= cs.idservico
                        JOIN    vendaitens  vi	ON 	vi.idvenda 		= cs.idvenda    AND vi.idseqitens   = cs.idseqitens
                        JOIN	pessoas		pe	ON	pe.idpessoa		= cs.idcreddev	
                WHERE   cs.IDESCALA		= {escala}	AND
                        cs.dsoperacao   = 'FATPAGARRESGATE'
				                
                ORDER BY ValorTransporte desc, ValorEstacionamento desc, ValorGuia desc, cs.dsoperacao desc, cs.idvenda asc, vi.iditem asc;
            ";

            return executaQuerySqlListDynamic(sql, fechaConexao);
        }


        //Serviço da Modal Distribuição de Pagamento - GRID
        public List<Dictionary<string, object>> CarregarItensDaEscala(int escala, int distribuicao, bool fechaConexao = true)
        {
            // The itens column holds the same value on every row: the Itens text of the
            // distribuicao row with this id, or '' when there is none. The guide join is LEFT, so
            // items without a guide stay listed. The supplier join is inner, so an item whose
            // IDFORNECEDOR has no pessoas row is left out.
            string sql = $@"
                SELECT	vi.iditem Item,
				        vi.idvenda Venda,
				        se.dsnome Servico,
                        vi.idMotorista IdFornecedor,
				        fn.dsRazao Fornecedor,
                        vi.idguia IdGuia,
				        gu.dsRazao Guia,
                        se.corservico Cor,
                        COALESCE((SELECT Itens FROM	distribuicao WHERE	id = {distribuicao}), '') itens
                FROM	VendaItens	vi
				        JOIN	servicos        se ON	se.idservico    = vi.IDSERVICO
				        LEFT    JOIN    pessoas gu ON	gu.idPessoa	    = vi.IDGUIA
				        JOIN	pessoas         fn ON	fn.idPessoa	    = vi.IDFORNECEDOR
                WHERE	vi.idescala = {escala} 
            ";

            return executaQuerySqlListDynamic(sql, fechaConexao);
        }

        //Serviço da Modal Distribuição de Pagamento - GRID
        public List<Dictionary<string, object>> ListaItensSelecionados(string itens, bool fechaConexao = true)
        {
            // TotalPax sums npax over all selected items and repeats that sum on every row. It is
            // null when none of the ids exist. The inner join to Moedas drops any item whose
            // currency has no Moedas row.
            string sql = $@"
                    SELECT  vi.idvenda Venda,
				            vi.iditem Item,
				            vi.IDSEQITENS Sequencia,
				            vi.npax QtdPax,
				            vi.DDATARESERVA DataReserva,
				            vi.DATAAPRESENTACAO DataApresentacao,
				            vi.idescala Escala,
				            vi.NCAMBIOFORNECEDOR Cambio,
				            vi.idmoedanet Moeda,
				            vi.idguia Guia,
				            vi.idMotorista Motorista,
				            vi.IDSERVICO Servico,
				            vi.IDUNIDADE Unidade,
				            vi.DSLOCALIZADORHOTEL Localizador,
				            vm.idCentroCusto CentroCusto,
				            mo.dsFatorConversao FatorConversao,
				            mo.dsfatorconversaoinverso FatorConversaoInverso,
				            (SELECT SUM(npax) FROM vendaitens WHERE	iditem IN (" + ListaIdsSegura(itens) + @")) TotalPax
                    FROM	vendaitens	vi 	
				            JOIN  vendames    vm ON vm.idvenda    = vi.idvenda  
				            JOIN	Moedas      mo ON mo.idmoeda	= vi.idmoeda
                    WHERE	vi.iditem in (" + ListaIdsSegura(itens) + @")
            ";

            return executaQuerySqlListDynamic(sql, fechaConexao);
        }


        //Utilizado pelo processo de distribuição manual / automatico para preencher valores de venda
        //e valor net
        public decimal AtualizarValorDoItem(cDistribuicao distribuicao, string operacao, int item, decimal TotaPorServico, decimal valorPorPax, decimal valorPorItem, int usuario, int fornecedor)
        {
            // valorSubtrair serves twice. First it holds the per-pax net converted for the MO
            // columns. Later it is overwritten with the item's remaining margin, which is the
            // return value.
            decimal valorSubtrair = 0;
           
            bool update = false;

            // The item is loaded through the distribution's transaction, so the update and the
            // recalculation below join that transaction.
            cVendaItensReceptivo vendaItem = new cVendaItensReceptivo(distribuicao.trasacao);
            vendaItem.addWhere("iditem", item);
            vendaItem.CarregarObj();

            // operacao picks the cost field. The four fixed charge types write TotaPorServico +
            // valorPorItem to both the plain and the MO column. For example, 200 + 50 sets VLGUIA
            // and VLGUIAMO to 250. An unknown operation changes nothing, but the totals are still
            // recalculated.
            switch (operacao)
            {
                case "FATPAGARGUIA":

                    vendaItem.addCampo("VLGUIA", TotaPorServico + valorPorItem, true);
                    vendaItem.addCampo("VLGUIAMO", TotaPorServico + valorPorItem, true);
                    update = true;
                    break;

                case "FATPAGARPARADA":
                    vendaItem.addCampo("VLPARADA", TotaPorServico + valorPorItem, true);
                    vendaItem.addCampo("VLPARADAMO", TotaPorServico + valorPorItem, true);
                    update = true;
                    break;

                case "FATPAGARRESGATE":
                    vendaItem.addCampo("VLRESGATE", TotaPorServico + valorPorItem, true);
                    vendaItem.addCampo("VLRESGATEMO", TotaPorServico + valorPorItem, true);
                    update = true;
                    break;

                case "FATPAGARESTACIONAMENTO":
                    vendaItem.addCampo("VLESTACIONAMENTO", TotaPorServico + valorPorItem, true);
                    vendaItem.addCampo("VLESTACIONAMENTOMO", TotaPorServico + valorPorItem, true);
                    update = true;
                    break;

                case "FATPAGARITEM":
                    // The item charge applies only when the distribution comes from a schedule, or
                    // when the item already belongs to the given supplier. Otherwise the item is
                    // not updated, yet the margin is still recomputed and returned.
                    if (distribuicao.Origem == "ESCALA" || vendaItem.IDFORNECEDOR == fornecedor)
                    {
                        cMoeda m = new cMoeda(distribuicao.trasacao);
                        m.addWhere("idmoeda", vendaItem.IDMOEDA);
                        m.CarregarObj();

                        // For schedule-origin distributions, the item's supplier and driver are
                        // both reassigned to the given supplier.
                        if (distribuicao.Origem == "ESCALA")
                        {
                            vendaItem.addCampo("idfornecedor", fornecedor, true);
                            vendaItem.addCampo("idmotorista", fornecedor, true);
                        }

                        // +++ Atualizando valor de VALOR
                        valorSubtrair = vendaItem.IDMOEDANET == 1 ? valorPorPax : funcoes.calculacambio(m.dsFatorConversao, valorPorPax, vendaItem.NCAMBIOFORNECEDOR, 2);

                        // Every pax type gets the same net tariff valorPorPax. The MO columns get
                        // valorPorPax unchanged when IDMOEDANET is 1. Otherwise they get the value
                        // converted by funcoes.calculacambio, using the item currency's conversion
                        // factor and the supplier exchange rate, rounded to 2 places.
                        vendaItem.addCampo("NTARIFANETADT", valorPorPax, true);
                        vendaItem.addCampo("NTARIFANETCHD", valorPorPax, true);
                        vendaItem.addCampo("NTARIFANETCOLO", valorPorPax, true);
                        vendaItem.addCampo("NTARIFANETMIDADE", valorPorPax, true);
                        vendaItem.addCampo("NTARIFANETRED", valorPorPax, true);
                        vendaItem.addCampo("NTARIFANETFREE", valorPorPax, true);


                        vendaItem.addCampo("NTARIFANETADTMO", valorSubtrair, true);
                        vendaItem.addCampo("NTARIFANETCHDMO", valorSubtrair, true);
                        vendaItem.addCampo("NTARIFANETCOLOMO", valorSubtrair, true);
                        vendaItem.addCampo("NTARIFANETMIDADEMO", valorSubtrair, true);
                        vendaItem.addCampo("NTARIFANETREDMO", valorSubtrair, true);
                        vendaItem.addCampo("NTARIFANETFREEMO", valorSubtrair, true);
                        // --- Atualizando valor de VALOR
                        update = true;
                    }

                    break;

                default:
                    break;
            }


            // Update runs only when a case set fields, so an item that was skipped is not written.
            if (update)
            {
                vendaItem.Update(usuario);
            }


            // Atualizando os valores 
            CalcularTotaisItem(distribuicao.trasacao, item, usuario, 0, decimal.Zero);

            // The object is cleared and reloaded so the totals read next are the ones
            // CalcularTotaisItem just recomputed, not the values held in memory.
            vendaItem.AllClean();
            vendaItem.addWhere("iditem", item);
            vendaItem.CarregarObj();

            // Margin = total - net - guide - stop - rescue - parking, rounded to 2 places. For
            // example, 1000 - 600 - 100 - 50 - 0 - 30 = 220.
            valorSubtrair = Math.Round(vendaItem.NTOTALITEM - vendaItem.NTOTALNET - vendaItem.VLGUIA - vendaItem.VLPARADA - vendaItem.VLRESGATE - vendaItem.VLESTACIONAMENTO, 2);

            // The fields are cleared before returning, and the object is not used afterwards.
            vendaItem.AllClean();

            return valorSubtrair;

        }


        /// <summary>
        /// Sums vlfatura from contas rows linked to the item by sale and sequence, for this
        /// schedule and operation code. COALESCE makes the result 0 when there are no rows. servico
        /// is matched against dsoperacao, so it takes values such as FATPAGARGUIA.
        /// </summary>
        public decimal TotalDistribuidoPorServico(int item, int escala, string servico, bool fechaConexao = true)
        {

            string sql = $@"
                SELECT	COALESCE(SUM(vlfatura), 0) totaServico
                FROM    contas c
                        JOIN vendaitens	vi	ON	vi.idvenda = c.idvenda and vi.idseqitens	= c.idseqitens
                WHERE	vi.iditem       = 	({item})       AND
                        c.idescala 		=   {escala}        AND
                        c.dsoperacao 	=   '{EscaparTexto(servico)}';
            ";

            return Convert.ToDecimal(executaEscalar(sql, fechaConexao));
        }


        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal; for example,
        /// O'Brien becomes O''Brien. Null comes back null and interpolates as empty text.
        /// </summary>
        private static string EscaparTexto(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Splits on commas, trims each piece and keeps only pieces that parse as long, then
        /// rejoins them with commas. For example, "12, 7,abc, 9" becomes "12,7,9". Null or empty
        /// input is returned unchanged, and a list with no numeric piece becomes an empty string.
        /// </summary>
        private static string ListaIdsSegura(string itens)
        {
            if (string.IsNullOrEmpty(itens))
                return itens;

            return string.Join(",", itens.Split(',').Select(i => i.Trim()).Where(i => long.TryParse(i, out long _)));
        }


    }






}
