/*
 * Handles receptive-sale refunds: a refund header in reembolsosreceptivos, mapped by the
 * properties below, linked to sale items through reembolsosreceptivos_itens. The search methods
 * build SELECT text on top of a fixed base query and add AND filters only for arguments that were
 * supplied. They return rows as lists of column-to-value dictionaries through
 * executaQuerySqlListObj. One method updates the linked sale items' service status and cancel flag
 * through another instance's executaEscalar, so the update can run on that instance's transaction.
 * Another checks whether an item's status equals one of the refund statuses stored in the
 * parametro table.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    /// <summary>
    /// Represents one row of reembolsosreceptivos through its properties, and offers searches over
    /// refunds and the sale items that can be refunded.
    /// </summary>
    public class cReembolsoReceptivo : cGeradorSql
    {
        /// <summary>
        /// Passes the table name, a null and an empty string to the base and keeps the base's own
        /// connection settings.
        /// </summary>
        public cReembolsoReceptivo() : base("reembolsosreceptivos", null, "")
        {
        }
        /// <summary>
        /// Builds an instance bound to an open transaction. A null argument leaves the base
        /// defaults, as with the parameterless constructor.
        /// </summary>
        public cReembolsoReceptivo(SqlTransaction ttransacao) : base("reembolsosreceptivos")
        {
            if (ttransacao != null)
            {
                // Storing the Connection together with the transaction keeps later commands on the
                // caller's connection and inside its transaction.
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, so a'b becomes
        /// a''b. A null becomes an empty string.
        /// </summary>
        private static string Escapar(Object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// The key column, flagged with IsPk for the base class's attribute handling.
        /// </summary>
        [Atributo(IsPk = true)]
        public Int32 idreembolsosreceptivos { get; set; }
        /// <summary>
        /// Dates and money amounts are kept as strings here. buscarReembolsosReceptivos returns the
        /// dates already formatted as dd/mm/yyyy by CONVERT style 103.
        /// </summary>
        public String dtDataReemboso { get; set; }
        public Int32 idusuariosolicitou { get; set; }
        public String valortaxas { get; set; }
        public String valorreembolsado { get; set; }
        /// <summary>
        /// Refund method code. The queries below label 1 Caixa, 2 Crédito, 3 Cancelar Cartão, 4
        /// Depósito and 5 Pix, and any other value gets a NULL label.
        /// </summary>
        public Int32 formadevolucao { get; set; }
        public String contapix { get; set; }
        public String contaidbanco { get; set; }
        public String contaidagencia { get; set; }
        public String contaidcontacorrente { get; set; }
        public String contapoupanca { get; set; }
        public String documento { get; set; }
        public String titularconta { get; set; }
        public String motivocancelamento { get; set; }
        public String tipovenda { get; set; }
        public Int32 idvenda { get; set; }
        /// <summary>
        /// buscarVendaItensTodosStatus labels 1 as AGUARDANDO APROVAÇÃO and 2 as REEMBOLSADO, and 0
        /// or NULL as blank. buscarReembolsosReceptivos never returns rows with status 0 or below.
        /// </summary>
        public Int32 status { get; set; }
        public Int32 idusuarioautorizou { get; set; }
        public String dthoradataautorizacao { get; set; }
        public Int32 idusuariodesautorizou { get; set; }
        public String dthoradatadesautorizacao { get; set; }

        /// <summary>
        /// Lists refunds whose status is above zero, newest refund date first. Optional filters
        /// narrow the list by sale, exact status and date range. The result is one dictionary per
        /// row, keyed by column alias.
        /// </summary>
        public List<Dictionary<String, Object>> buscarReembolsosReceptivos(String idvenda, Int32 status = 0, String dtInicio = "", String dtFim = "")
        {
            // The inner joins to usuarios, VendaMes and pessoas drop refunds whose requester, sale
            // or client row is missing. nmpax takes one paxReceptivo name of the sale with no
            // ordering, and nrParcela is always 0.
            string script = @"SELECT rr.idreembolsosreceptivos
                            ,rr.idvenda  
	                        ,convert(varchar, dtDataReemboso, 103) as dtDataReemboso
                            ,idusuariosolicitou
                            ,u.nmusuario as quemSolicitou
                            ,valortaxas
                            ,valorreembolsado
                            ,formadevolucao as formadevolucao
                            ,case when formadevolucao = 1 then 'Caixa'
		                        when formadevolucao = 2 then 'Crédito'
		                        when formadevolucao = 3 then 'Cancelar Cartão'
		                        when formadevolucao = 4 then 'Depósito'
		                        when formadevolucao = 5 then 'Pix'
	                        end as nomeFormaDevolucao
                            ,contapix
                            ,contaidbanco
                            ,contaidagencia
                            ,contaidcontacorrente
                            ,contapoupanca
                            ,documento
                            ,titularconta
                            ,motivocancelamento
                            ,status                         
                            ,idusuarioautorizou
	                        ,convert(varchar, dthoradataautorizacao, 103) as dthoradataautorizacao 
                            ,idusuariodesautorizou
	                        ,convert(varchar, dthoradatadesautorizacao, 103) as dthoradatadesautorizacao,
                            vm.idcliente, cli.dsrazao as cliente,
                            (select top(1) nmPax from paxReceptivo where idvenda = rr.idvenda )  nmpax,
                            --vi.idPacoteItem idPacote,
                            --(select max(idparcela) from contas where idvenda = vm.idVenda) as nrParcela,
                            0 as nrParcela,
                            rr.tipovenda,
                            vm.idEmpresa,
                            uni.nmunidade,  
                            isnull(rr.idconta, 0) idconta		                      
                        FROM reembolsosreceptivos rr 
                        JOIN usuarios u ON u.idusuario = rr.idusuariosolicitou  
                        JOIN VendaMes vm on vm.idVenda = rr.idvenda                       
                        JOIN pessoas cli on cli.idpessoa = vm.idCliente                       
                        left outer join unidades uni on uni.idunidade = vm.idempresa
                        WHERE rr.status > 0 ";
            // The date range applies only when both ends are given and neither equals 0001-01-01.
            // If only one end is supplied, no date filter is added at all.
            if (!string.IsNullOrEmpty(dtInicio) && (dtInicio != "0001-01-01") && !string.IsNullOrEmpty(dtFim) && (dtFim != "0001-01-01"))
            {
                script += " AND rr.dtDataReemboso >= '" + Escapar(dtInicio) + "' and rr.dtDataReemboso <= '" + Escapar(dtFim) + "' ";
            }            
            // idvenda is a string, so an empty or null value means "all sales". Any other value is
            // escaped and compared as a quoted literal.
            if(!string.IsNullOrEmpty(idvenda))
            {
                script += " AND rr.idvenda = '" + Escapar(idvenda) + "' ";
            }

            // The default status 0 adds no filter, so every status above zero is returned. A
            // positive value keeps only refunds with exactly that status.
            if(status > 0)
            {
                script += string.Format(" AND rr.status = {0} ", status);
            }
            script += " order by rr.dtDataReemboso desc ";
            return executaQuerySqlListObj(script, false);
        }

        /// <summary>
        /// Returns the sale items that can still be refunded: items with no service status (NULL or
        /// 0), not linked to a refund that has a status, from sales whose nSituacao is not 3, and
        /// not assigned to an escala. Each row carries pricing, supplier, seller and the person
        /// being charged.
        /// </summary>
        public List<Dictionary<String, Object>> buscarVendaItens(int idvenda, bool tpExtras, bool tpFaturados)
        {
            // substring(x,0,4) in SQL Server yields the first three characters, so FATURADO
            // becomes FAT. FAT rows take the client as the person and EXT rows take the main
            // paxReceptivo. The inner join on flPrincipal = 'SIM' drops items of sales with no
            // main passenger.
            string script = @"     SELECT       vi.idItem,
                                            vi.IDSEQITENS,
                                            vi.IDVENDA,
                                            vi.IDESCALA,
                                            CONVERT(varchar(10), vi.DATAAPRESENTACAO, 103) DATAAPRESENTACAO,
                                            vi.HORAAPRESENTACAO,
                                            vi.idEmissorItem,
                                            substring(p.dsRazao,0,20) AS nmFornecedor,
                                            substring(ven.dsRazao,0,15) as nmVendedor,
                                            substring(vi.TIPOVENDA,0,4) TIPOVENDA,
                                            vi.NPAX,                
                                             REPLACE(dbo.TotalItemPorMoedas(vi.iditem, vi.idmoeda, vi.NTOTALITEM, vi.NTOTALITEMMO), '.', ',') TOTALITEM,
                                            vi.NTARIFA,
                                            vi.NTAXADU,
                                            vi.NTARIFAMO,
                                            vi.NTARIFANETMO,               
                                            vi.NTOTALITEMMO,
                                            vi.NCAMBIOCLIENTE,
                                            vi.NCOMISSAOREPASSEMO,
                                            vi.NPAGOOUTROSMO,
                                            vm.nPagoCartaoCccf,
                                            vi.NTOTALITEM,
                                            vi.NADT,
                                            vi.NCHD,
                                            vi.NCOLO,
                                            vi.NMIDADE,
                                            vi.FREE,
                                            vi.NTARIFAMIDADE,
                                            vi.NTARIFACOLO,
                                            vi.NTARIFACHD,
                                            vi.NTARIFAADT,
                                            vi.NTARIFANETADTMO,
                                            vi.NTARIFAADTMO,
                                            vi.IDMOEDA,
                                            vi.NNRQUARTOS,
                                            vi.DSREGIME,
                                            vi.DSTIPOAPARTAMENTO,
                                            vi.DSLOCALIZADORHOTEL,
                                            vi.DSRESERVA,
                                            vi.DSFILECLIENTE,                              
                                            vi.ORIGEM,
                                            vi.NPAGOCCCREDITOMO + vi.NPAGODIRETOMO NPAGOCCCREDITOMO,
                                            vi.NPAGOCCCREDITO + vi.NPAGODIRETO NPAGOCCCREDITO,             
                                            st.dsstatusservico,
                                            st.idstatusservico,
                                            DSAUTORIZACAO, 
                                            vi.nimportadorvenda LocPortal,
                                            vi.PROCESSADA,               
			                                vi.idPacoteItem idPacote,
             	                            CASE WHEN substring(vi.TIPOVENDA,0,4) = 'FAT' THEN vm.idCliente 
					                             WHEN substring(vi.TIPOVENDA,0,4) = 'EXT' THEN pr.idPaxReceptivo
				                            END AS idPessoa,
				                            CASE WHEN substring(vi.TIPOVENDA,0,4) = 'FAT' THEN cli.dsRazao 
					                             WHEN substring(vi.TIPOVENDA,0,4) = 'EXT' THEN pr.nmPax
				                            END AS dsPessoa,   
                                            rrp.status,
                                            rrp.formadevolucao,
			                                CASE
				                                WHEN rrp.formadevolucao = 1 THEN 'Caixa'
				                                WHEN rrp.formadevolucao = 2 THEN 'Crédito'
				                                WHEN rrp.formadevolucao = 3 THEN 'Cancelar Cartão'
				                                WHEN rrp.formadevolucao = 4 THEN 'Depósito'
				                                WHEN rrp.formadevolucao = 5 THEN 'Pix'
			                                END AS nomeFormaDevolucao 
                            FROM VendaMes AS vm 
                            INNER JOIN VendaItens AS vi ON vm.idVenda = vi.IDVENDA      
                            INNER JOIN paxReceptivo pr on pr.idVenda = vi.IDVenda and pr.flPrincipal ='SIM'                            
                            LEFT JOIN reembolsosreceptivos_itens rr on  rr.iditem = vi.IDITEM
                            LEFT JOIN reembolsosreceptivos rrp on rrp.idreembolsosreceptivos = rr.idreembolsosreceptivos
                            left outer join pessoas AS p ON p.idPessoa = vi.IDFORNECEDOR
                            LEFT OUTER JOIN pessoas ven on ven.idpessoa = vi.idemissoritem      
                            LEFT OUTER JOIN pessoas cli on cli.idpessoa = vm.idCliente 
                            LEFT JOIN statusservicos st on st.idstatusservico = vi.IDSTATUSSERVICO
                            WHERE isnull(vi.idstatusservico,0) = 0 and isnull(vi.idstatusservico,0) <> 4 
                            AND isnull(rrp.status,0) = 0 
                            AND vm.nSituacao <> 3 
                            AND (vi.IDESCALA is null or vi.IDESCALA = '') ";

            // An idvenda of zero or less means every sale. The integer goes into the text
            // unquoted.
            if (idvenda > 0)
            {
                script += string.Format(" AND vi.IDVENDA ={0}", idvenda);
            }

            // tpExtras and tpFaturados each add their own equality test on the same three
            // characters. When both are true, no row can satisfy both, so the result is empty.
            if (tpExtras)
            {
                script += " AND substring(vi.TIPOVENDA,0,4) = 'EXT'";
            }

            if (tpFaturados)
            {
                script += " AND substring(vi.TIPOVENDA,0,4) = 'FAT'";
            }

            // Sorts by the stored presentation date, not by the dd/mm/yyyy text returned in the
            // column.
            script += " order by vi.DATAAPRESENTACAO desc ";

            return executaQuerySqlListObj(script, false);
        }

        /// <summary>
        /// Same item listing as buscarVendaItens, but without the filters on service status and
        /// refund status. It adds the service name and an nStatus label, so items already requested
        /// or refunded appear too.
        /// </summary>
        public List<Dictionary<String, Object>> buscarVendaItensTodosStatus(int idvenda, bool tpExtras, bool tpFaturados)
        {
            // WHERE 0=0 only exists so that every fixed or optional condition can begin with AND.
            // The left join to reembolsosreceptivos_itens gives one row per refund link, so an
            // item linked to several refunds appears more than once.
            string script = @"     SELECT       vi.idItem,
                                            vi.IDSEQITENS,
                                            vi.IDVENDA,
                                            vi.IDESCALA,
                                            CONVERT(varchar(10), vi.DATAAPRESENTACAO, 103) DATAAPRESENTACAO,
                                            vi.HORAAPRESENTACAO,
                                            vi.idEmissorItem,
                                            substring(p.dsRazao,0,20) AS nmFornecedor,
                                            substring(ven.dsRazao,0,15) as nmVendedor,
                                            substring(vi.TIPOVENDA,0,4) TIPOVENDA,
                                            vi.NPAX,                
                                             REPLACE(dbo.TotalItemPorMoedas(vi.iditem, vi.idmoeda, vi.NTOTALITEM, vi.NTOTALITEMMO), '.', ',') TOTALITEM,
                                            vi.NTARIFA,
                                            vi.NTAXADU,
                                            vi.NTARIFAMO,
                                            vi.NTARIFANETMO,               
                                            vi.NTOTALITEMMO,
                                            vi.NCAMBIOCLIENTE,
                                            vi.NCOMISSAOREPASSEMO,
                                            vi.NPAGOOUTROSMO,
                                            vm.nPagoCartaoCccf,
                                            vi.NTOTALITEM,
                                            vi.NADT,
                                            vi.NCHD,
                                            vi.NCOLO,
                                            vi.NMIDADE,
                                            vi.FREE,
                                            vi.NTARIFAMIDADE,
                                            vi.NTARIFACOLO,
                                            vi.NTARIFACHD,
                                            vi.NTARIFAADT,
                                            vi.NTARIFANETADTMO,
                                            vi.NTARIFAADTMO,
                                            vi.IDMOEDA,
                                            vi.NNRQUARTOS,
                                            vi.DSREGIME,
                                            vi.DSTIPOAPARTAMENTO,
                                            vi.DSLOCALIZADORHOTEL,
                                            vi.DSRESERVA,
                                            vi.DSFILECLIENTE,                              
                                            vi.ORIGEM,
                                            vi.NPAGOCCCREDITOMO + vi.NPAGODIRETOMO NPAGOCCCREDITOMO,
                                            vi.NPAGOCCCREDITO + vi.NPAGODIRETO NPAGOCCCREDITO,             
                                            st.dsstatusservico,
                                            st.idstatusservico,
                                            DSAUTORIZACAO, 
                                            vi.nimportadorvenda LocPortal,
                                            vi.PROCESSADA,               
			                                vi.idPacoteItem idPacote,
                                            vi.idservico,
                                            s.dsNome as Servico,
             	                            CASE WHEN substring(vi.TIPOVENDA,0,4) = 'FAT' THEN vm.idCliente 
					                             WHEN substring(vi.TIPOVENDA,0,4) = 'EXT' THEN pr.idPaxReceptivo
				                            END AS idPessoa,
				                            CASE WHEN substring(vi.TIPOVENDA,0,4) = 'FAT' THEN cli.dsRazao 
					                             WHEN substring(vi.TIPOVENDA,0,4) = 'EXT' THEN pr.nmPax
				                            END AS dsPessoa,   
                                            case when isnull(status, 0) = 0 then ''
					                            when status = 1 then 'AGUARDANDO APROVAÇÃO'
					                            when status = 2 then 'REEMBOLSADO' 
				                            end nStatus,
                                            isnull(rrp.status, 0) as status,
                                            rrp.formadevolucao,
			                                CASE
				                                WHEN rrp.formadevolucao = 1 THEN 'Caixa'
				                                WHEN rrp.formadevolucao = 2 THEN 'Crédito'
				                                WHEN rrp.formadevolucao = 3 THEN 'Cancelar Cartão'
				                                WHEN rrp.formadevolucao = 4 THEN 'Depósito'
				                                WHEN rrp.formadevolucao = 5 THEN 'Pix'
			                                END AS nomeFormaDevolucao 
                            FROM VendaMes AS vm 
                            INNER JOIN VendaItens AS vi ON vm.idVenda = vi.IDVENDA      
                            INNER JOIN paxReceptivo pr on pr.idVenda = vi.IDVenda and pr.flPrincipal ='SIM'                            
                            LEFT JOIN reembolsosreceptivos_itens rr on  rr.iditem = vi.IDITEM
                            LEFT JOIN reembolsosreceptivos rrp on rrp.idreembolsosreceptivos = rr.idreembolsosreceptivos
                            left outer join pessoas AS p ON p.idPessoa = vi.IDFORNECEDOR
                            LEFT OUTER JOIN pessoas ven on ven.idpessoa = vi.idemissoritem      
                            LEFT OUTER JOIN pessoas cli on cli.idpessoa = vm.idCliente 
                            LEFT JOIN statusservicos st on st.idstatusservico = vi.IDSTATUSSERVICO
                            LEFT JOIN Servicos s on s.IDServico = vi.IDServico
                            WHERE 0=0

                            AND vm.nSituacao <> 3
                            AND (vi.IDESCALA is null or vi.IDESCALA = '') ";

            // Same optional filters as buscarVendaItens. An idvenda of zero or less means all
            // sales, and setting both type flags gives an empty result.
            if (idvenda > 0)
            {
                script += string.Format(" AND vi.IDVENDA ={0}", idvenda);
            }

            if (tpExtras)
            {
                script += " AND substring(vi.TIPOVENDA,0,4) = 'EXT'";
            }

            if (tpFaturados)
            {
                script += " AND substring(vi.TIPOVENDA,0,4) = 'FAT'";
            }

            script += " order by vi.DATAAPRESENTACAO DESC ";

            return executaQuerySqlListObj(script, false);
        }

        /// <summary>
        /// Returns IDITEM and IDSEQITENS for the items of one sale that are linked to the given
        /// refund. Both integers go into the text unquoted.
        /// </summary>
        public List<Dictionary<String, Object>> buscarItensVendaPorIDReembolsoIDVenda(int idvenda, int idreembolsoReceptivo)
        {
            string script = string.Format(@" select vi.IDITEM, vi.IDSEQITENS
                            from VendaItens vi
                            join reembolsosreceptivos_itens rri on rri.iditem = vi.IDITEM
                            where vi.IDVENDA = {0} and idreembolsosreceptivos = {1}", idvenda, idreembolsoReceptivo);
            return executaQuerySqlListObj(script, false);
        }

        /// <summary>
        /// Sets IDSTATUSSERVICO and flcancelado on every vendaitens row of the sale that is linked
        /// to the given refund. The command runs through the instance passed in, not this one, so
        /// the update uses that instance's connection and any transaction it holds.
        /// </summary>
        public void atualizaItensDoReembolsoReceptivo(cReembolsoReceptivo _cReembolsoReceptivo, int idStatusServReemb, int flCancelado, int idReembolsoRecemptivo, int idVenda)
        {
            // UPDATE ... FROM joins vendaitens to reembolsosreceptivos_itens through the last
            // condition, so only items with a link row for this refund change. All four values are
            // integers placed unquoted.
            var comando = string.Format(
                        @"UPDATE vendaitens SET IDSTATUSSERVICO = {0}, flcancelado = {1}
                            FROM reembolsosreceptivos_itens r
                            WHERE r.idreembolsosreceptivos = {2} 
                            AND idvenda= {3}
                            AND r.iditem = vendaitens.iditem", idStatusServReemb, flCancelado, idReembolsoRecemptivo, idVenda);
            // executaEscalar is used to run a statement that returns no rows.
            _cReembolsoReceptivo.executaEscalar(comando, false);
        }

        /// <summary>
        /// Gives at most one row holding vlparametro when the item's IDSTATUSSERVICO equals the
        /// value stored under idStatusReembolsoAprovacao or idStatusReembolsoSolicitado. An empty
        /// list means the item is in neither of those refund statuses.
        /// </summary>
        public List<Dictionary<String, Object>> validarStatus(int idvenda, int idseqitem)
        {
            // The join compares the item's status with the parameter value. top(1) keeps a single
            // row even when both parameters hold the same value.
            string script = string.Format(@"  select top(1) vlparametro
                            from parametro p
                            join VendaItens vi on vi.IDSTATUSSERVICO = p.vlparametro
                            where nmparametro in ('idStatusReembolsoAprovacao','idStatusReembolsoSolicitado')
                            and vi.IDVENDA = {0} and vi.IDSEQITENS = {1}", idvenda, idseqitem);
            return executaQuerySqlListObj(script, false);
        }
    }
}
