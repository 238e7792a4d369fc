/*
 * Reads and checks tariff schedules stored in the Tarifario table, with their per-passenger-type
 * price rows in TarifarioItem. Each method builds SQL text by concatenation or String.Format and
 * runs it through query helpers inherited from cGeradorSql, getting rows back as lists of
 * column-name dictionaries. The listing and detail queries join the service, the supplier
 * (pessoas) and the tariff type, and format dates for display. BuscarTarifa and BuscarTarifario
 * UNION one SELECT per passenger type, and MontarTarifa folds rows shaped like BuscarTarifario's
 * output into one TarifaItem. ValidarTarifa reads the instance's own properties, so they must be
 * set before it is called.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    /// <summary>
    /// Entity bound to the "Tarifario" table through the base constructor. Its properties mirror
    /// the table's columns, including the spelling idForncedor, which the SQL below also uses.
    /// </summary>
    public class cTarifarios : cGeradorSql
    {
        /// <summary>
        /// Marks idTarifario as the primary key through Atributo; the other properties carry no
        /// attribute.
        /// </summary>
        [Atributo(IsPk=true)]
        public int idTarifario { get; set; } 
        /// <summary>
        /// Matched against Tipotarifario.id in the joins; a value with no match is shown as
        /// 'NORMAL' by ListarTarifario and MostrarTarifario.
        /// </summary>
        public int TipoTarifario { get; set; } 
        public int idServico { get; set; }
        public int idForncedor { get; set; }
        /// <summary>
        /// dtDatainicial and dtDataFinal bound the service dates that the price lookups and the
        /// overlap check in ValidarTarifa test against.
        /// </summary>
        public DateTime dtDatainicial { get; set; }
        public DateTime dtDataFinal { get; set; }
        /// <summary>
        /// dtVendaInicial and dtVendaFinal bound the sales window; BuscarTarifario requires today's
        /// date to fall inside it.
        /// </summary>
        public DateTime dtVendaInicial { get; set; }
        public DateTime dtVendaFinal { get; set; }
        public string observacao { get; set; }
        /// <summary>
        /// The listing shows 1 as 'SIM' and any other value as 'NÃO'; the price queries return it
        /// with ISNULL(...,0) or as stored.
        /// </summary>
        public int capacidadeTotal { get; set; }

        /// <summary>
        /// Price set for one tariff, with one Tarifas slot per passenger type (ADT, CHD, INF, SNR,
        /// RED, FREE, UNICO). MontarTarifa fills every slot except IdServico, using an all-zero
        /// Tarifas when no row exists for a type.
        /// </summary>
        public class TarifaItem
        {
            public int Id { get; set; }
            public int CapacidadeTotal { get; set; }
            public int Fornecedor { get; set; }
            public int IdServico { get; set; }
            public string Servico { get; set; }
            public Tarifas ADT { get; set; }
            public Tarifas CHD { get; set; }
            public Tarifas INF { get; set; }
            public Tarifas SNR { get; set; }
            public Tarifas RED { get; set; }
            public Tarifas FREE { get; set; }
            public Tarifas UNICO { get; set; }            
        }

        /// <summary>
        /// The three amounts read for one passenger type: ValorNet as Net, ValorNetBase as NetBase
        /// and ValorVenda as Tarifa.
        /// </summary>
        public class Tarifas
        {
            public decimal Net { get; set; }
            public decimal NetBase { get; set; }
            public decimal Tarifa { get; set; }
        }

        public cTarifarios() : base("Tarifario")   {  }

        /// <summary>
        /// Stores the caller's transaction and its connection in the inherited fields trasacao and
        /// conexao. A null transaction leaves both as the base constructor set them.
        /// </summary>
        public cTarifarios(SqlTransaction ttransacao) : base("Tarifario")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Lists tariffs with display-ready columns, filtered by validity relative to today,
        /// optionally by id, and optionally by the service's city. tipoTarifa 1 keeps tariffs whose
        /// period covers today, 2 keeps those starting after today, 0 keeps those whose period does
        /// not cover today, and any other value adds no date clause. BETWEEN is inclusive, so a
        /// tariff ending today still counts as current under 1.
        /// </summary>
        public List<Dictionary<string, object>> ListarTarifario(int tipoTarifa, int ID = 0, string idcidades ="")
        {
            string where = tipoTarifa == 1 ? " WHERE CAST(GETDATE() AS DATE) BETWEEN t.dtDatainicial and t.dtDataFinal " :
                tipoTarifa == 2 ? " WHERE t.dtDatainicial > CAST(GETDATE() AS DATE) " :
                tipoTarifa == 0 ? " WHERE NOT CAST(GETDATE() AS DATE) BETWEEN t.dtDatainicial and t.dtDataFinal " : "";

            where += ID > 0 && tipoTarifa == 3 ? String.Format("WHERE  t.idTarifario = {0} ", ID) :
                     ID > 0 ? String.Format("AND t.idTarifario = {0}", ID) : "";

            // idcidades is a comma-separated list of city ids. It is joined with WHERE or AND
            // depending on whether an earlier clause already exists.
            if (!string.IsNullOrEmpty(idcidades))
            {
               // Trims each entry and keeps only non-empty, all-digit entries. For example, " 12,
               // 7,abc," becomes "12,7", giving s.idcidade IN (12,7).
               idcidades = string.Join(",", idcidades.Split(',').Select(c => c.Trim()).Where(c => c.Length > 0 && c.All(char.IsDigit)));
               where =  where+(where == ""? " WHERE " :" AND " ) + " s.idcidade IN ("+ idcidades + ")";
            }

            // Each date column is a hidden span holding the date as yyyymmdd (style 112), followed
            // by the visible dd/mm/yyyy (style 103). As text, the hidden prefix sorts in date
            // order. The LEFT JOIN keeps tariffs with no matching tariff type, and these show as
            // 'NORMAL'.
            string sql = @"
                    SELECT  t.idTarifario, 
                            t.idServico, 
                            s.dsNome as Servico, 
                            t.idForncedor, 
                            p.dsRazao as Fornecedor, 
                            CASE 
                                WHEN TT.Id IS NULL  THEN 'NORMAL' ELSE tt.TipoTarifario 
                            END TipoTarifario,
                            concat('<span class=''hideData''>',convert(varchar(8), t.dtDatainicial, 112), '</span>', convert(varchar(10), t.dtDatainicial, 103)) DataInicial,
                            concat('<span class=''hideData''>',convert(varchar(8), t.dtDataFinal, 112), '</span>', convert(varchar(10), t.dtDataFinal, 103)) DataFinal,
                            concat('<span class=''hideData''>',convert(varchar(8), t.dtVendaInicial, 112), '</span>', convert(varchar(10), t.dtVendaInicial, 103)) DataVendaInicial,
                            concat('<span class=''hideData''>',convert(varchar(8), t.dtVendaFinal, 112), '</span>', convert(varchar(10), t.dtVendaFinal, 103)) DataVendaFinal,                            
                            CASE 
                                WHEN CapacidadeTotal = 1  THEN 'SIM' ELSE 'NÃO'
                            END CapacidadeTotal, 
                            t.observacao
                    FROM    Tarifario t
                            join Servicos s on s.idServico = t.idServico 
                            join pessoas p on p.idPessoa = t.idForncedor
                            LEFT join Tipotarifario tt on tt.id= t.tipotarifario
                    " + where;

            // Passes false for both of the helper's flags.
            return executaQuerySqlListDynamic(sql, false, false);
        }

        /// <summary>
        /// Feeds a search-as-you-type list: tariffs whose service name contains the text and whose
        /// dtDataFinal is still after now. Each row has a label such as "Name - De 01/02/2024 Até
        /// 28/02/2024" plus the supplier. A null argument becomes "", so LIKE '%%' matches every
        /// name.
        /// </summary>
        public List<Dictionary<string, object>> sugestTarifarioServico(string servico)
        {
            // Doubles single quotes so that a name such as O'Brien stays inside the SQL string
            // literal.
            servico = (servico ?? "").Replace("'", "''");
            string sql = @"SELECT t.idTarifario tarifa, t.idServico, CONCAT(s.DsNome, ' - De ', convert(varchar(10),t.dtDatainicial,103), ' Até ', convert(varchar(10),t.dtDataFinal,103)) label,
                        p.dsRazao Fornecedor, p.idPessoa idFornecedor
                        FROM Tarifario t
                        join Servicos s on s.idServico = t.idServico 
                        join pessoas p on p.idPessoa = t.idForncedor
				    WHERE	s.DsNome	like '%" + servico + @"%' AND t.dtDataFinal > GETDATE() 
                ";

            // Uses the other helper, executaQuerySqlListObj, not the Dynamic variant used
            // elsewhere.
            return executaQuerySqlListObj(sql, false);
        }

        /// <summary>
        /// Fetches per-passenger-type price rows for one service, currency and date. ADT, CHD, INF,
        /// SNR, RED and FREE are the head counts of each type. Each count selects the item rows
        /// whose QuantideMinima..QuantidadeMax range contains it, so ADT = 2 keeps an item for 1–4
        /// and drops one for 3–6. UNICO rows ignore counts.
        /// </summary>
        public List<Dictionary<string, object>> BuscarTarifa(int ADT, int CHD, int INF, int SNR, int RED, int FREE, string data, int tipoTransfer, int moeda, int servico, string categoria, bool fechaConexao = true)
        {
            // data is inserted into quoted SQL literals, so single quotes are doubled first. It
            // must be a date string SQL Server can compare against dtDatainicial.
            data = (data ?? "").Replace("'", "''");
            string[] categorias = { "TI", "TO", "R" };
            // For categories TI, TO and R, each block also filters on tri.idTipoTransfer. The
            // fragment ends with AND because it is placed before the date test inside each WHERE.
            // For any other category it is empty and the WHERE goes straight to the date test.
            string where = Array.IndexOf(categorias, categoria) > -1 ? String.Format("tri.idTipoTransfer  = {0}    AND", tipoTransfer) : "";
            string q = "";
            // For the same categories, a leading row is UNIONed in: the newest tariff for the
            // service (TOP 1 by idTarifario descending), with blank TipoPax, zero prices and the
            // supplier. This gives a supplier and tariff id even when no item row matches.
            if (Array.IndexOf(categorias, categoria) > -1)
            {
                q = String.Format(@"
					SELECT  *
				    FROM    (
							    SELECT  TOP(1) 
                                        tr.idTarifario, 
										'' TipoPax,
										0 Net,
										0 Tarifa,
										tr.IdForncedor IdFornecedor,
										pe.dsrazao Fornecedor,
										'' transfer,
	                                    tr.CapacidadeTotal, 
                                        0 NetBase ,
		                                tr.observacao ObservacaoTarifario, 
		                                 ' ' observacaoTarifaItem	
							    FROM	Tarifario           tr        
										JOIN	pessoas     pe	ON	pe.idpessoa         = tr.idForncedor        
							    WHERE	IDSERVICO   = {0} 
										--	AND '{1}'  BETWEEN tr.dtDatainicial 	AND	dtDataFinal	
										ORDER BY tr.idTarifario desc
						    ) forn	
                    UNION
                ", servico, data);
            }

            // The template has seven SELECT blocks joined by UNION, one per TipoPax. The arguments
            // repeat in the order servico, moeda, where, data, count, so each block uses five
            // placeholders: {1}–{5} for ADT, {6}–{10} for CHD, and so on. The last block, UNICO,
            // takes only four, ending at {34}. q fills {0}. UNION also drops duplicate rows. LEFT
            // OUTER JOIN on tipotransfer keeps items that have no transfer type.
            string sql = String.Format(@"
                
                {0}

                SELECT 
                        tr.idTarifario, 
                        tri.TipoPax,
				        CAST(tri.ValorNet as varchar) Net,
				        CAST(tri.ValorVenda as varchar) Tarifa,
					    tr.IdForncedor IdFornecedor,
					    pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
						ISNULL(tr.CapacidadeTotal,0) CapacidadeTotal,
						ISNULL(tri.ValorNetBase,0) NetBase		,
						tr.observacao ObservacaoTarifario, 
						tri.observacaoTarifaItem	
                FROM	Tarifario               tr
				        JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
						JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        LEFT OUTER JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	IDSERVICO 			= {1} AND
				        tri.idmoeda			= {2}   AND
				        tri.TipoPax		    = 'ADT'	    AND
				        {3}
				        '{4}'  BETWEEN tr.dtDatainicial 	AND	dtDataFinal	    AND
				        {5}   BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                
                UNION
               
                SELECT 
                        tr.idTarifario, 
                        tri.TipoPax,
				        tri.ValorNet Net,
				        tri.ValorVenda Tarifa,
					    tr.IdForncedor IdFornecedor,
					    pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
						ISNULL(tr.CapacidadeTotal,0) CapacidadeTotal,
						ISNULL(tri.ValorNetBase,0) NetBase		,
						tr.observacao ObservacaoTarifario, 
						tri.observacaoTarifaItem	
                FROM	Tarifario               tr
				        JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
						JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        LEFT OUTER JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	IDSERVICO 			= {6} AND
				        tri.idmoeda			= {7}   AND
				        tri.TipoPax		    = 'CHD'	    AND
				        {8}
				        '{9}'    BETWEEN tr.dtDatainicial 	AND	dtDataFinal	AND
				        {10}       BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                
                UNION

                SELECT 
                        tr.idTarifario, 
                        tri.TipoPax,
				        tri.ValorNet Net,
				        tri.ValorVenda Tarifa,
					    tr.IdForncedor IdFornecedor,
					    pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
						ISNULL(tr.CapacidadeTotal,0) CapacidadeTotal,
						ISNULL(tri.ValorNetBase,0) NetBase		,
						tr.observacao ObservacaoTarifario, 
						tri.observacaoTarifaItem	
                FROM	Tarifario               tr
				        JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
						JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        LEFT OUTER JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	IDSERVICO 			= {11} AND
				        tri.idmoeda			= {12}   AND
				        tri.TipoPax		    = 'INF'	    AND
				        {13}
				        '{14}'    BETWEEN tr.dtDatainicial 	AND	dtDataFinal	AND
				        {15}       BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                
                UNION

                SELECT 
                        tr.idTarifario, 
                        tri.TipoPax,
				        tri.ValorNet Net,
				        tri.ValorVenda Tarifa,
					    tr.IdForncedor IdFornecedor,
					    pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
						ISNULL(tr.CapacidadeTotal,0) CapacidadeTotal,
						ISNULL(tri.ValorNetBase,0) NetBase		,
						tr.observacao ObservacaoTarifario, 
						tri.observacaoTarifaItem	
                FROM	Tarifario               tr
				        JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
						JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        LEFT OUTER JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	IDSERVICO 			= {16} AND
				        tri.idmoeda			= {17}   AND
				        tri.TipoPax		    = 'SNR'	    AND
				        {18}
				        '{19}'    BETWEEN tr.dtDatainicial 	AND	dtDataFinal	AND
				        {20}       BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                
                UNION

                SELECT 
                        tr.idTarifario, 
                        tri.TipoPax,
				        tri.ValorNet Net,
				        tri.ValorVenda Tarifa,
					    tr.IdForncedor IdFornecedor,
					    pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
						ISNULL(tr.CapacidadeTotal,0) CapacidadeTotal,
						ISNULL(tri.ValorNetBase,0) NetBase		,
						tr.observacao ObservacaoTarifario, 
						tri.observacaoTarifaItem	
                FROM	Tarifario               tr
				        JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
						JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        LEFT OUTER JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	IDSERVICO 			= {21} AND
				        tri.idmoeda			= {22}   AND
				        tri.TipoPax		    = 'RED'	    AND
				        {23}
				        '{24}'  BETWEEN tr.dtDatainicial 	AND	dtDataFinal	AND
				        {25}       BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                
                UNION

                SELECT 
                        tr.idTarifario, 
                        tri.TipoPax,
				        tri.ValorNet Net,
				        tri.ValorVenda Tarifa,
					    tr.IdForncedor IdFornecedor,
					    pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
						ISNULL(tr.CapacidadeTotal,0) CapacidadeTotal,
						ISNULL(tri.ValorNetBase,0) NetBase		,
						tr.observacao ObservacaoTarifario, 
						tri.observacaoTarifaItem	
                FROM	Tarifario               tr
				        JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
						JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        LEFT OUTER JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	IDSERVICO 			= {26} AND
				        tri.idmoeda			= {27}   AND
                        tri.TipoPax		    = 'FREE'	AND
                        {28}
				        '{29}'    BETWEEN tr.dtDatainicial 	AND	dtDataFinal	AND
				        {30}      BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax

                UNION

                SELECT 
                        tr.idTarifario,
                        tri.TipoPax,
                        tri.ValorNet Net,
                        tri.ValorVenda Tarifa,
				        tr.IdForncedor IdFornecedor,
				        pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
						ISNULL(tr.CapacidadeTotal,0) CapacidadeTotal,
						ISNULL(tri.ValorNetBase,0) NetBase		,
						tr.observacao ObservacaoTarifario, 
						tri.observacaoTarifaItem	
                FROM	Tarifario               tr
				        JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
						JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        LEFT OUTER JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	IDSERVICO 			= {31} AND
				        tri.idmoeda			= {32}   AND
                        tri.TipoPax		    = 'UNICO'	AND
                        {33}
				        '{34}'    BETWEEN tr.dtDatainicial 	AND	dtDataFinal	

            ", q, servico, moeda, where, data, ADT, servico, moeda, where, data, CHD, servico, moeda, where, data, INF, servico, moeda, where, data, SNR, servico, moeda, where, data, RED, servico, moeda, where, data, FREE, servico, moeda, where, data);

            // Passes fechaConexao and true to the helper.
            return executaQuerySqlListDynamic(sql, fechaConexao, true);
        }        

        /// <summary>
        /// Same shape as BuscarTarifa, but the tariff must also be on sale today: DateTime.Now as
        /// yyyy-MM-dd must lie between dtVendaInicial and dtVendaFinal. dataServico must lie within
        /// the service period. Rows carry NetBase and the service name, and an inner JOIN to
        /// tipotransfer drops items without a transfer type.
        /// </summary>
        public List<Dictionary<string, object>> BuscarTarifario(int ADT, int CHD, int INF, int SNR, int RED, int FREE, string dataServico, int tipoTarifa, int tipoTransfer, int moeda, int servico, string categoria, bool fechaConexao = true)
        {
            dataServico = (dataServico ?? "").Replace("'", "''");
            string[] categorias = { "TI", "TO", "R" };
            // Unlike BuscarTarifa, this fragment starts with AND, because it follows the TipoPax
            // test in each block.
            string where = Array.IndexOf(categorias, categoria) > -1 ? String.Format(" AND tri.idTipoTransfer  = {0}  ", tipoTransfer) : "";
            string q = "";
            // The leading row for categories TI, TO and R uses the same sales-window and
            // service-date tests as the item blocks. It returns the newest matching tariff with
            // zero prices and the service name.
            if (Array.IndexOf(categorias, categoria) > -1)
            {
                q = String.Format(@"
					SELECT  *
				    FROM    (
							    SELECT  TOP(1) 
                                        idTarifario,
										'' TipoPax,
										0 Net,
										0 NetBase,
										0 Tarifa,
										tr.IdForncedor IdFornecedor,
										pe.dsrazao Fornecedor,
										'' transfer,
                                        tr.CapacidadeTotal,
                                        se.dsnome Servico
							    FROM	Tarifario           tr        
										JOIN	pessoas     pe	ON	pe.idpessoa         = tr.idForncedor
                                        JOIN    Servicos        se  ON  se.idservico        = tr.idservico
							    WHERE	tr.IDSERVICO   = {0} 
										 AND '{1}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal
										AND '{2}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal
										ORDER BY tr.idTarifario desc
						    ) forn	
                    UNION
                ", servico, DateTime.Now.ToString("yyyy-MM-dd"), dataServico);
            }


            // There are 42 arguments after the template: q fills {0}, then each of the seven
            // blocks takes servico, moeda, where, today, dataServico and the head count, six each.
            // UNICO takes only five, ending at {41}. Adding or removing a column or block means
            // keeping this argument order in step with the placeholders.
            string sql = String.Format(@"
                
                {0}

                SELECT  tr.idTarifario,
                        tri.TipoPax,
				        CAST(tri.ValorNet as varchar) Net,
				        CAST(tri.ValorNetBase as varchar) NetBase,
				        CAST(tri.ValorVenda as varchar) Tarifa,
					    tr.IdForncedor IdFornecedor,
					    pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
                        tr.CapacidadeTotal,
                        se.dsnome Servico
                FROM	Tarifario               tr
				        JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                        JOIN    Servicos        se  ON  se.idservico        = tr.idservico
						JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	tr.IDSERVICO 		= {1} AND
				        tri.idmoeda			= {2}   AND
				        tri.TipoPax		    = 'ADT'
				        {3}
                        AND '{4}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal	
                        AND '{5}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal
				        AND {6}           BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                
                UNION

                SELECT  tr.idTarifario,
                        tri.TipoPax,
				        tri.ValorNet Net,
				        tri.ValorNetBase NetBase,
				        tri.ValorVenda Tarifa,
					    tr.IdForncedor IdFornecedor,
					    pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
                        tr.CapacidadeTotal,
                        se.dsnome Servico
                FROM	Tarifario               tr
				        JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                        JOIN    Servicos        se  ON  se.idservico        = tr.idservico
						JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	tr.IDSERVICO 		= {7} AND
				        tri.idmoeda			= {8}   AND
				        tri.TipoPax		    = 'CHD'
				        {9}				        
                         AND '{10}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal
                        AND '{11}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal
				        AND {12}       BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                
                UNION

                SELECT  tr.idTarifario,
                        tri.TipoPax,
				        tri.ValorNet Net,
				        tri.ValorNetBase NetBase,
				        tri.ValorVenda Tarifa,
					    tr.IdForncedor IdFornecedor,
					    pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
                        tr.CapacidadeTotal,
                        se.dsnome Servico
                FROM	Tarifario               tr
				        JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                        JOIN    Servicos        se  ON  se.idservico        = tr.idservico
						JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	tr.IDSERVICO		= {13} AND
				        tri.idmoeda			= {14}   AND
				        tri.TipoPax		    = 'INF'
				        {15}
                         AND '{16}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal
                        AND '{17}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal
                        AND {18}       BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                
                UNION

                SELECT  tr.idTarifario,
                        tri.TipoPax,
				        tri.ValorNet Net,
				        tri.ValorNetBase NetBase,
				        tri.ValorVenda Tarifa,
					    tr.IdForncedor IdFornecedor,
					    pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
                        tr.CapacidadeTotal,
                        se.dsnome Servico
                FROM	Tarifario               tr
				        JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                        JOIN    Servicos        se  ON  se.idservico        = tr.idservico
						JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	tr.IDSERVICO		= {19} AND
				        tri.idmoeda			= {20}   AND
				        tri.TipoPax		    = 'SNR'
				        {21}
                         AND '{22}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal
                        AND '{23}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal
                        AND {24}       BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                
                UNION

                SELECT  tr.idTarifario,
                        tri.TipoPax,
				        tri.ValorNet Net,
				        tri.ValorNetBase NetBase,
				        tri.ValorVenda Tarifa,
					    tr.IdForncedor IdFornecedor,
					    pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
                        tr.CapacidadeTotal,
                        se.dsnome Servico
                FROM	Tarifario               tr
				        JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                        JOIN    Servicos        se  ON  se.idservico        = tr.idservico
						JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	tr.IDSERVICO		= {25} AND
				        tri.idmoeda			= {26}   AND
				        tri.TipoPax		    = 'RED'
				        {27}
                         AND '{28}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal
                        AND '{29}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal
                        AND {30}       BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax
				                
                UNION

                SELECT  tr.idTarifario,
                        tri.TipoPax,
				        tri.ValorNet Net,
				        tri.ValorNetBase NetBase,
				        tri.ValorVenda Tarifa,
					    tr.IdForncedor IdFornecedor,
					    pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
                        tr.CapacidadeTotal,
                        se.dsnome Servico
                FROM	Tarifario               tr
				        JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                        JOIN    Servicos        se  ON  se.idservico        = tr.idservico
						JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	tr.IDSERVICO		= {31} AND
				        tri.idmoeda			= {32}   AND
                        tri.TipoPax		    = 'FREE'
                        {33}
                         AND '{34}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal
                        AND '{35}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal
                        AND {36}      BETWEEN	tri.QuantideMinima  AND	tri.QuantidadeMax

                UNION

                SELECT  tr.idTarifario,
                        tri.TipoPax,
                        tri.ValorNet Net,
				        tri.ValorNetBase NetBase,
                        tri.ValorVenda Tarifa,
				        tr.IdForncedor IdFornecedor,
				        pe.dsrazao Fornecedor,
                        tt.dsnome transfer,
                        tr.CapacidadeTotal,
                        se.dsnome Servico
                FROM	Tarifario               tr
				        JOIN	TarifarioItem	tri	ON	tri.idTarifario     = tr.idTarifario
                        JOIN    Servicos        se  ON  se.idservico        = tr.idservico
						JOIN	pessoas			pe	ON	pe.idpessoa         = tr.idForncedor
                        JOIN    tipotransfer    tt  ON  tt.idtipotransfer   = tri.idtipotransfer
                WHERE	tr.IDSERVICO		= {37} AND
				        tri.idmoeda			= {38}   AND
                        tri.TipoPax		    = 'UNICO'
                        {39}
                         AND '{40}'  BETWEEN tr.dtVendaInicial AND tr.dtVendaFinal
                        AND '{41}'  BETWEEN tr.dtDataInicial	AND tr.dtDataFinal
            ", q, servico, moeda, where, DateTime.Now.ToString("yyyy-MM-dd"), dataServico, ADT, servico, moeda, where, DateTime.Now.ToString("yyyy-MM-dd"), dataServico, CHD, servico, moeda, where, DateTime.Now.ToString("yyyy-MM-dd"), dataServico, INF, servico, moeda, where, DateTime.Now.ToString("yyyy-MM-dd"), dataServico, SNR, servico, moeda, where, DateTime.Now.ToString("yyyy-MM-dd"), dataServico, RED, servico, moeda, where, DateTime.Now.ToString("yyyy-MM-dd"), dataServico, FREE, servico, moeda, where, DateTime.Now.ToString("yyyy-MM-dd"), dataServico);

            // Passes fechaConexao and true, as BuscarTarifa does.
            return executaQuerySqlListDynamic(sql, fechaConexao, true);
        }

        /// <summary>
        /// Folds price rows into one TarifaItem. The rows must carry idTarifario, CapacidadeTotal,
        /// IdFornecedor, Servico, TipoPax, transfer, Net, NetBase and Tarifa, as BuscarTarifario
        /// returns. An empty list throws at tarifas[0], because the header fields are read from the
        /// first row.
        /// </summary>
        public TarifaItem MontarTarifa(List<Dictionary<string, dynamic>> tarifas)
        {
            TarifaItem TarifaRetorno = new TarifaItem();
            using (var param = new cParametros())
            {
                param.addWhere("nmparametro", "Servidor");
                param.CarregarObj();
            }

            // Id, CapacidadeTotal, Fornecedor and Servico come from whichever row is first in the
            // list. Every row of one query repeats the same tariff header only if a single tariff
            // matched.
            TarifaRetorno.Id = tarifas[0]["idTarifario"];
            TarifaRetorno.CapacidadeTotal = tarifas[0]["CapacidadeTotal"];
            TarifaRetorno.Fornecedor = tarifas[0]["IdFornecedor"];
            TarifaRetorno.Servico = tarifas[0]["Servico"];

            // A UNICO price is used only when its transfer name is "PRIVATIVO"; any other transfer
            // leaves UNICO at zeros. The (Boolean) cast is needed because comparing dynamic values
            // yields dynamic and Where needs a bool.
            Tarifas unico = tarifas.Where(x => (Boolean)(x["TipoPax"] == "UNICO" && x["transfer"] == "PRIVATIVO")).Select(x => new Tarifas { Net = x["Net"], NetBase = x["NetBase"], Tarifa = x["Tarifa"] }).FirstOrDefault();
            TarifaRetorno.UNICO = unico != null ? unico : new Tarifas();

            // ADT amounts go through Convert.ToDecimal, which accepts both string and numeric
            // column values. The other types assign the dynamic value straight to decimal, which
            // succeeds only when it converts implicitly at runtime.
            Tarifas adt = tarifas.Where(x => (Boolean)(x["TipoPax"] == "ADT")).Select(x => new Tarifas { Net = Convert.ToDecimal(x["Net"]), NetBase = Convert.ToDecimal(x["NetBase"]), Tarifa = Convert.ToDecimal(x["Tarifa"]) }).FirstOrDefault();
            TarifaRetorno.ADT = adt != null ? adt :new Tarifas();

            // For each remaining type, the first matching row wins. When no row matches,
            // FirstOrDefault gives null, which is replaced by a new Tarifas with Net, NetBase and
            // Tarifa at 0.
            Tarifas chd = tarifas.Where(x => (Boolean)(x["TipoPax"] == "CHD")).Select(x => new Tarifas { Net = x["Net"], NetBase = x["NetBase"], Tarifa = x["Tarifa"] }).FirstOrDefault();
            TarifaRetorno.CHD = chd != null ? chd : new Tarifas();

            Tarifas inf = tarifas.Where(x => (Boolean)(x["TipoPax"] == "INF")).Select(x => new Tarifas { Net = x["Net"], NetBase = x["NetBase"], Tarifa = x["Tarifa"] }).FirstOrDefault();
            TarifaRetorno.INF = inf != null ? inf :new Tarifas();

            Tarifas snr = tarifas.Where(x => (Boolean)(x["TipoPax"] == "SNR")).Select(x => new Tarifas { Net = x["Net"], NetBase = x["NetBase"], Tarifa = x["Tarifa"] }).FirstOrDefault();
            TarifaRetorno.SNR = snr != null ? snr :new Tarifas();

            Tarifas red = tarifas.Where(x => (Boolean)(x["TipoPax"] == "RED")).Select(x => new Tarifas { Net = x["Net"], NetBase = x["NetBase"], Tarifa = x["Tarifa"] }).FirstOrDefault();
            TarifaRetorno.RED = red != null ? red : new Tarifas();

            Tarifas free = tarifas.Where(x => (Boolean)(x["TipoPax"] == "FREE")).Select(x => new Tarifas { Net = x["Net"], NetBase = x["NetBase"], Tarifa = x["Tarifa"] }).FirstOrDefault();
            TarifaRetorno.FREE = free != null ? free :new Tarifas();
            
            return TarifaRetorno;
        }

        /// <summary>
        /// Lists the tariffs whose TipoTarifario equals Id as one HTML string, one "&lt;br /&gt;ID:
        /// n - Tarifa: service" segment per row. Aggregate starts from "", so no match returns an
        /// empty string. A caller can test for non-empty to know whether the type is in use.
        /// </summary>
        public string VerfiicarTipoTarifario(int Id, bool fechaConexao = true)
        {
            string strSql = String.Format(@"
                SELECT  ta.IdTarifario,
                        se.dsnome Servico
                FROM    tarifario ta
                        JOIN servicos se ON se.idservico = ta.idservico
                        
                WHERE   tipotarifario   = {0}
            ", Id);

            return executaQuerySqlListDynamic(strSql, fechaConexao, false)
                    .Aggregate("", (string current, Dictionary<string, object> tarifa) => current + string.Format("<br />ID: {0} - Tarifa: {1}",tarifa["IdTarifario"], tarifa["Servico"]));
        }

        /// <summary>
        /// Throws when another tariff for the same service and tariff type has an overlapping
        /// service period. It uses this instance's idServico, TipoTarifario, dtDatainicial and
        /// dtDataFinal, so these must be assigned first. Returning normally means no conflict was
        /// found.
        /// </summary>
        public void ValidarTarifa(int idTarifario, bool fechaConexao = true)
        {
            string filtro = "";

            // A positive id excludes the tariff's own row, so that re-saving an existing tariff
            // does not clash with itself. With 0, every row for the service and type is checked.
            if (idTarifario > 0)
            {
                filtro = String.Format(" tr.idtarifario != {0} AND ", idTarifario);
            }

            // The three OR tests cover every overlap. The new start lies in an existing period,
            // the new end lies in one, or an existing period starts inside the new range. With an
            // existing 10–20 and a new 05–25, only the third test is true. With an existing 05–25
            // and a new 10–20, the first is true.
            string strSql = String.Format(@"

                SELECT  tr.*, se.dsnome servico
                FROM    tarifario tr
                        JOIN servicos se ON se.idservico = tr.idservico
                WHERE   {0}
                        tr.idservico   	    = {1}       AND
				        tr.TipoTarifario    = {2}   AND
                        (
					        '{3}'    BETWEEN tr.dtDatainicial   AND tr.dtDataFinal     OR
					        '{4}'      BETWEEN tr.dtDatainicial   AND tr.dtDataFinal     OR
					        tr.dtDatainicial   BETWEEN '{3}'      AND '{4}'
				        )           
            ",
            filtro, this.idServico, this.TipoTarifario, this.dtDatainicial.ToString("yyyy-MM-dd"), this.dtDataFinal.ToString("yyyy-MM-dd"));

            List<Dictionary<string, object>> listTarifas = executaQuerySqlListDynamic(strSql, fechaConexao, false);

            // Only the first conflicting row is named in the message. The dates are formatted with
            // DateTime's default ToString, not as dd/mm/yyyy.
            if (listTarifas.Count > 0)
            {
                throw new Exception(String.Format(@"Erro ao cadastrar Tarifa. </br>
                                              Serviço {0} (ID Tarifario: {1}) já está cadastrado para os períodos {2} - {3}.
                                            ", listTarifas[0]["servico"], listTarifas[0]["idTarifario"], this.dtDatainicial, this.dtDataFinal));
            }
        }

        /// <summary>
        /// Detail view of one tariff by id. Dates are plain dd/mm/yyyy strings, CapacidadeTotal is
        /// the raw stored value rather than SIM/NÃO, and the service category (dscateg) is added.
        /// An unknown id returns an empty list.
        /// </summary>
        public List<Dictionary<string, object>> MostrarTarifario(int Id, bool fechaConexao = true)
        {
            string strSql = String.Format(@"
                    SELECT  t.idTarifario, 
                            t.idServico, 
                            s.dsNome as Servico, 
                            t.idForncedor, 
                            p.dsRazao as Fornecedor, 
                            CASE 
                                WHEN TT.Id IS NULL  THEN 'NORMAL' ELSE tt.TipoTarifario 
                            END TipoTarifario,    
                            CONVERT(VARCHAR(10),t.dtDatainicial,103) as DataInicial, 
                            CONVERT(VARCHAR(10),t.dtDataFinal,103) as DataFinal, 
                            CONVERT(VARCHAR(10),t.dtVendaInicial,103) as DataVendaInicial,
                            CONVERT(VARCHAR(10),t.dtVendaFinal,103) as DataVendaFinal,
                            t.CapacidadeTotal,
                            t.observacao,
                            s.dscateg CategoriaServico
                    FROM    Tarifario t
                            join Servicos s on s.idServico = t.idServico 
                            join pessoas p on p.idPessoa = t.idForncedor
                            LEFT join Tipotarifario tt on tt.id= t.tipotarifario
                    WHERE   t.idtarifario = {0}
            ", Id);

            return executaQuerySqlListDynamic(strSql, fechaConexao, false);
        }
    }
}
