/*
 * Builds SQL command text that assigns, moves or clears invoice numbers (nrfatura) on the contas
 * rows, and reads advance balances and per-passenger supplier amounts. Each public method fills a
 * text template and runs it through helpers inherited from cGeradorSql. Every text value passes
 * first through EscaparValorSql, ValorLiteralSql or ListaValoresSql. State is shared only through
 * the database, so order matters where a later statement finds its rows by a value an earlier one
 * just wrote or is about to erase.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Seguranca {
    public partial class cContas :cGeradorSql{



        /// <summary>
        /// Stamps invoice number and due date on open (naberfech = 0) titles of type 3 for creditor
        /// forbonus that have no invoice yet (null or 0). Only titles of sales in situation 0
        /// qualify, issued within the date range for the given company, client and requester, whose
        /// items' nadicbonus sums above 0. Each of these filters is compared by equality with the
        /// single value passed.
        /// </summary>
        public DataTable updateContasBonus(string dtinicial, string dtfinal, string nrfatura, string forbonus, string unidadesselecionados, string clientesselecionados, string agentesselecionados, string dtDataVencimento)
        {

            string sComando = @"UPDATE contas 
                           SET nrfatura = '{2}',
	                           dtvencimento = '{7}' 
                           WHERE (nrfatura is null or nrfatura = 0) 
                           AND naberfech = 0 
                           AND idcreddev = '{3}' 
                           AND idtptitulo = 3 
                           AND idvenda in (SELECT vendames.idvenda 
                                           FROM vendaitens i 
                                            LEFT OUTER JOIN vendames ON vendames.idvenda = i.idvenda
                                            WHERE vendames.ddataemissao >= '{0}'  
                                            AND vendames.ddataemissao <= '{1}' 
                                            AND vendames.idempresa = '{4}' 
                                            AND vendames.idcliente = '{5}' 
                                            AND vendames.dssolicitante = '{6}' 
                                            AND vendames.nsituacao = 0 
                                            AND ((SELECT sum(nadicbonus) 
                                                  FROM vendaitens 
                                                  WHERE vendaitens.idvenda = vendames.idvenda) > 0)) ";

            // The argument order must match the positional placeholders ({2} is the invoice, {7}
            // the due date); each value has quotes doubled, e.g. O'Brien becomes O''Brien, so it
            // stays inside its quoted literal.
            sComando = string.Format(sComando, EscaparValorSql(dtinicial), EscaparValorSql(dtfinal), EscaparValorSql(nrfatura), EscaparValorSql(forbonus), EscaparValorSql(unidadesselecionados), EscaparValorSql(clientesselecionados), EscaparValorSql(agentesselecionados), EscaparValorSql(dtDataVencimento));

            return executaQuerySql(sComando, false);
        }


        /// <summary>
        /// One batch with two statements that share {0}: it drops the bonus invoice from the sales,
        /// then the same invoice number from contas.
        /// </summary>
        public DataTable cancelarFatura(string nrfatura)
        {
            string sComando = @"update vendames set nrfaturabonus = null where nrfaturabonus = '{0}'
                            update contas set nrfatura  = null where nrfatura = '{0}'";
            sComando = string.Format(sComando, EscaparValorSql(nrfatura));            
            return executaQuerySql(sComando, false);
        }
        
        /// <summary>
        /// Gives titles of type other than 6 the invoice Chave, bank 2 and the due date, where they
        /// are uninvoiced, their idpartida equals ncliente from parametroscontabeis and their
        /// idcreddev is the client; the sale must belong to that client and its faturatemporaria
        /// must match Selecao with LIKE, so % and _ in Selecao act as wildcards.
        /// </summary>
        public void UpdateFaturaContas(object Chave, object idCliente, string Selecao, string dtvencimento)
        {
            string sComando = @"UPDATE contas SET idbanco = 2, nrfatura = '{0}', dtvencimento = '{3}' 
                           WHERE idtptitulo <> 6 and nrfatura is null  and  idpartida = (select top(1) ncliente from parametroscontabeis) AND idcreddev = '{1}'  
                           AND idvenda IN ( SELECT idvenda FROM vendames WHERE idcliente = '{1}' AND faturatemporaria LIKE '{2}')";

             sComando = string.Format(sComando, EscaparValorSql(Chave), EscaparValorSql(idCliente), EscaparValorSql(Selecao), EscaparValorSql(dtvencimento));

            executaQuerySql(sComando, false);
        }

        /// <summary>
        /// Same assignment without a title-type filter; faturatemporaria is matched on contas
        /// itself rather than on the sale, and titles are also restricted to currency idmoeda
        /// ({4}).
        /// </summary>
        public void UpdateFaturaContasPorParcelamento(object Chave, object idCliente, string Selecao, string dtvencimento, object idmoeda)
        {
            string sComando = @" UPDATE contas SET idbanco = 2, nrfatura = '{0}', dtvencimento = '{3}' 
                           WHERE nrfatura is null and  idpartida = (select top(1) ncliente from parametroscontabeis) AND idcreddev = '{1}'
                           AND faturatemporaria LIKE '{2}' and idmoeda = '{4}' ";

            sComando = string.Format(sComando, EscaparValorSql(Chave), EscaparValorSql(idCliente), EscaparValorSql(Selecao), EscaparValorSql(dtvencimento), EscaparValorSql(idmoeda));

            executaQuerySql(sComando, false);
        }

        /// <summary>
        /// Invoices type 6 titles, then marks the cards and sales behind them as conferred.
        /// </summary>
        public void UpdateFaturaContasAVista(object Chave, object idCliente, string Selecao, string dtvencimento)
        {
            string sComando = @"UPDATE contas SET idbanco = 2, nrfatura = '{0}', dtvencimento = '{3}' 
                           WHERE idtptitulo = 6 and nrfatura is null and  idpartida = (select top(1) ncliente from parametroscontabeis) AND idcreddev = '{1}'
                           AND faturatemporaria LIKE '{2}'";

             sComando = string.Format(sComando, EscaparValorSql(Chave), EscaparValorSql(idCliente), EscaparValorSql(Selecao), EscaparValorSql(dtvencimento));

            executaQuerySql(sComando, false);

            // Taken once so the cards and the sales receive the same conference time.
            String DataConferencia = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            
            // Must run after the first update, because cards are found through contas.nrfatura =
            // Chave, which that update has just set; cards that already have a conference date are
            // left as they are.
            sComando = @"update cartoesdavenda set dDataConferencia = '{3}',  dsUsuarioConferiu = 'BRIVERIX' 
                        where idlancamento in (select idcartoesdavenda from contas where nrfatura = '{0}') and dDataConferencia is null ";

            sComando = string.Format(sComando, EscaparValorSql(Chave), EscaparValorSql(idCliente), EscaparValorSql(Selecao), DataConferencia);

            executaQuerySql(sComando, false);

            // A sale is stamped only when none of its cards lacks a conference date, so it must
            // follow the card update; e.g. a sale with one card on this invoice and another still
            // unconferred is not stamped.
            sComando = @"update vendames set dsUsuarioConferioFP = 'BRIVERIX', dDataConferenciaFP = '{3}' where
            dDataConferenciaFP is null and idvenda in (select c.idvenda from contas c join
            cartoesdavenda cv on cv.idlancamento = c.idCartoesDaVenda where c.nrfatura = '{0}' and not exists(
             select idvenda from cartoesdavenda where cartoesdavenda.idvenda = c.idvenda 
             and cartoesdavenda.dDataConferencia is null))  ";

            sComando = string.Format(sComando, EscaparValorSql(Chave), EscaparValorSql(idCliente), EscaparValorSql(Selecao), DataConferencia);
            
            executaQuerySql(sComando, false);
            
        }
        
        /// <summary>
        /// Undoes an invoice: first clears conference data, then detaches the titles with bank 1.
        /// The first two statements find their rows through contas.nrfatura, so they must run
        /// before that column is nulled.
        /// </summary>
        public void RemoveFaturaClienteContas(object nrFatura)
        {
            string sComando = "";

            // Clears the sale's conference date for sales with card-linked titles on this invoice,
            // skipping any sale that has an item with idfatcomissao set.
            sComando = @"update vendames set dDataConferenciaFP = null where idvenda in( 
            (select idvenda from contas where contas.nrfatura = '{0}' and idCartoesDaVenda is not null 
            and idvenda not in (select contas.idvenda  from contas 
            join vendaitens on vendaitens.idvenda = contas.idvenda where contas.nrfatura = '{0}' and 
            vendaitens.idfatcomissao is not null group by contas.idvenda))) ";

            sComando = string.Format(sComando, EscaparValorSql(nrFatura));

            executaQuerySql(sComando, false);

            // Clears date and user on every card linked to a title of this invoice.
            sComando = @" update cartoesdavenda set dDataConferencia=null, dsUsuarioConferiu =null where idlancamento in (select idcartoesdavenda from contas where nrfatura='{0}')";
            sComando = string.Format(sComando, EscaparValorSql(nrFatura));
            executaQuerySql(sComando, false);



            // Detaches the card-linked titles first.
            sComando = @"UPDATE contas SET idbanco=1, nrfatura = NULL
            FROM contas join cartoesdavenda cv on cv.idlancamento = contas.idcartoesdavenda
            WHERE contas.idCartoesDaVenda = cv.idlancamento
            and contas.nrfatura = '{0}'";

            sComando = string.Format(sComando, EscaparValorSql(nrFatura));
            
            executaQuerySql(sComando, false);
            
            // Detaches the remaining titles; after both statements no contas row keeps this
            // invoice number.
            sComando = @"UPDATE contas SET idbanco=1, nrfatura = NULL WHERE nrfatura = '{0}'";

            sComando = string.Format(sComando, EscaparValorSql(nrFatura));
            
            executaQuerySql(sComando, false);
        }
        
        /// <summary>
        /// Returns installment 1 for the account in idcontafatura and installment 2 for
        /// idcontafaturacomissao, the second only when the two accounts differ. Apagar is
        /// (ntotalnetCOB − NVALORPREPAGTOCOB − partial payments of that item) / npax, with 0 on
        /// null. Partial payments are summed from nvalor when idmoedacob is 1, else from nvalorMO.
        /// ApagarOriginal multiplies the non-1 currency case by NCAMBIOFORNECEDOR. E.g. 1000 − 200
        /// − 100 over 2 pax gives 350, or 1750 at rate 5. The inner join on contas drops passengers
        /// whose account row is absent.
        /// </summary>
        public DataTable RefazValorFaturaFornecedor(string dsfaturaconferencia)
        {

            string sSql = "";
            sSql = @" 
      select 1 as idparcela, pax.dsfaturaconferencia,pax.idcontafatura as idConta,
	  case i.idmoedacob when 1 then
       isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalor) from PagamentosPax pp where pp.idvenda
       = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not null),0)) / npax) ,0) 
      else
       isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalorMO) from PagamentosPax pp where pp.idvenda
       = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not null),0)) / npax) ,0) 
      end
      Apagar,
      case i.idmoedacob when 1 then
       isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalor) from PagamentosPax pp where pp.idvenda
       = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not null),0)) / npax) ,0) 
      else
       (isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalorMO) from PagamentosPax pp where pp.idvenda
       = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not  null),0)) / npax) ,0)  * i.NCAMBIOFORNECEDOR )
      end
	  as ApagarOriginal
	  from vendapax Pax
      left outer join VendaItens I on I.IDVENDA = Pax.idVenda and I.IDSEQITENS = Pax.idSeqItens
	  join contas con on con.idconta = pax.idContaFatura
      where  dsfaturaconferencia = " + ValorLiteralSql(dsfaturaconferencia) + @"
	  union all
	  select 2 as idparcela, pax.dsfaturaconferencia,pax.idcontafaturacomissao idConta,
	  case i.idmoedacob when 1 then
       isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalor) from PagamentosPax pp where pp.idvenda
       = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not null),0)) / npax) ,0) 
      else
       isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalorMO) from PagamentosPax pp where pp.idvenda
       = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not null),0)) / npax) ,0) 
      end
      Apagar,
      case i.idmoedacob when 1 then
       isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalor) from PagamentosPax pp where pp.idvenda
       = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not null),0)) / npax) ,0) 
      else
       (isnull(((ntotalnetCOB-NVALORPREPAGTOCOB-isnull((select sum(nvalorMO) from PagamentosPax pp where pp.idvenda
       = i.idvenda and pp.idseqitens = i.Idseqitens and pp.nBaixaParcial is not  null),0)) / npax) ,0)  * i.NCAMBIOFORNECEDOR )
      end
	  as ApagarOriginal
	  from vendapax Pax
      left outer join VendaItens I on I.IDVENDA = Pax.idVenda and I.IDSEQITENS = Pax.idSeqItens
	  join contas con on con.idconta = pax.idContaFaturaComissao
      where pax.idcontafaturacomissao <> idContaFatura and dsfaturaconferencia = " + ValorLiteralSql(dsfaturaconferencia) + " ";

            // dsfaturaconferencia went through ValorLiteralSql, so it may arrive either bare or
            // already quoted.
            return executaQuerySql(sSql, false);


        }



        /// <summary>
        /// Lists advance entries for one ledger account (idreduzido), person (idexterno) and
        /// operation, with ValorComprometido as the sum of linked RecebimentoAntecipado rows and
        /// SaldoAntecipado as vlvalor minus that. HAVING drops fully used advances: 500 with 300
        /// committed shows 200, while 500 with 500 is omitted. Dates use style 103 (dd/mm/yyyy).
        /// </summary>
        public DataTable Saldo_antecipados_porvalor(int idPessoa, int idContaContabil, string dsoperacao)
        {

            string sSql = @"select	idlancamento as Lancamento, vlvalor as valorantecipado, lancamentos.idexterno, idreduzido,
				convert(varchar(10),dtmovimento,103) as DataPagamento, dscomplemento as Historico,
				(
				  select 	isnull(sum(nvalor),0) 
				  from 		RecebimentoAntecipado 
				  where 	RecebimentoAntecipado.idLancamentoAntecipado = lancamentos.idlancamento
				) as ValorComprometido,
				vlvalor - (	select 	isnull(sum(nvalor),0) 
							from 		RecebimentoAntecipado 
			   		   		   where 	RecebimentoAntecipado.idLancamentoAntecipado = lancamentos.idlancamento
				  ) as SaldoAntecipado
from lancamentos where (idreduzido = {0}) and (lancamentos.idexterno = {1}) and  (dsoperacao = '{2}')
              group by idlancamento,vlvalor,dtmovimento,dscomplemento, lancamentos.idexterno, idreduzido
having (vlvalor - (	select 	isnull(sum(nvalor),0) 
					from 		RecebimentoAntecipado 
     		   		   where 	RecebimentoAntecipado.idLancamentoAntecipado = lancamentos.idlancamento))  <> 0
order by lancamentos.idexterno, dtmovimento";


            // {0} takes idContaContabil and {1} idPessoa, the reverse of the parameter order; the
            // integers need no escaping.
            sSql = String.Format(sSql, idContaContabil, idPessoa, EscaparValorSql(dsoperacao));
            return executaQuerySql(sSql, false);
        }

        /// <summary>
        /// Returns titles of the given items and operations that have at least one row in
        /// Pagamentos, newest scale first; the inner join yields one row per payment. Both
        /// arguments are comma lists.
        /// </summary>
        public List<Dictionary<string, string>> ValidarPagamentoDeEscala(string idItens, string operacoes)
        {
            string sComando = @"
                SELECT	c.idtitulo, c.dsoperacao, vi.iditem item, vi.idvenda venda
                FROM	contas c 
				        JOIN	VendaItens	vi	ON	vi.idvenda	= c.idvenda and vi.IDSEQITENS	= c.idseqitens 
				        JOIN Pagamentos     p   ON  p.idconta   = c.idconta				
                WHERE	vi.iditem       IN (" + ListaValoresSql(idItens) + @") AND                
				        c.dsoperacao    IN (" + ListaValoresSql(operacoes) + @")		
                ORDER BY vi.idescala desc
            ";

            return executaQuerySqlList(sComando, false);
        }

        /// <summary>
        /// Like the payment check, but selects titles that already carry an invoice number; there
        /// is no payment join and no ordering.
        /// </summary>
        public List<Dictionary<string, string>> ValidarFaturaDeEscala(string idItens, string operacoes)
        {
            string sComando = @"

                SELECT	c.idtitulo, c.dsoperacao, c.nrfatura, vi.idvenda venda, vi.iditem item
                FROM	contas c
				        JOIN    VendaItens	vi	ON	vi.idvenda = c.idvenda and vi.idseqitens = c.idseqitens
                WHERE	NOT c.nrfatura  IS NULL         AND
				        vi.iditem		IN (" + ListaValoresSql(idItens) + @")	AND
				        c.dsoperacao    IN (" + ListaValoresSql(operacoes) + @")
            ";
            return executaQuerySqlList(sComando, true);
        }

        /// <summary>
        /// Next installment number for a sale is its highest idparcela plus one, e.g. 3 gives 4,
        /// and 1 for a sale with no titles.
        /// </summary>
        public int GerarNumeroDeParcela(int idVenda)
        {
            var sComando = string.Format("select isnull(max(idparcela), 0) + 1 parcela from contas where idvenda = {0}", idVenda);
            return Convert.ToInt32(executaEscalar(sComando, false));
        }

        public void DeletarContasMapa(string Itens, int fornecedor, bool criarEscala, bool fechaConexao = true)
        {

            // With criarEscala, item titles (FATPAGARITEM) are deleted as well; otherwise they are
            // kept and reassigned below.
            var operacoes = criarEscala ? "'FATPAGARGUIA', 'FATPAGARESTACIONAMENTO', 'FATPAGARITEM'" : "'FATPAGARGUIA', 'FATPAGARESTACIONAMENTO'";
            var itens = ListaValoresSql(Itens);
            // Any UPDATE text is appended so both statements go to executaNaoQuery as one batch.
            var comando = @"
                DELETE  co
                FROM	contas 	            co
				        JOIN    vendaitens	vi	ON	vi.idvenda = co.idvenda and vi.idseqitens = co.idseqitens
                WHERE	vi.iditem 		IN (" + itens + @") AND	
				        co.dsoperacao   IN (" + operacoes + @");

            ";
            if (!criarEscala)
            {
                // Detaches the kept item titles from their scale and moves them to the supplier
                // fornecedor.
                comando += string.Format(@"

                    UPDATE co set   co.idescala     = null,
                                    co.idcreddev    = {0}
                    FROM	contas 	            co
				            JOIN    vendaitens	vi	ON	vi.idvenda = co.idvenda and vi.idseqitens = co.idseqitens
                    WHERE	vi.iditem 		IN ({1}) AND	
				            co.dsoperacao   = 'FATPAGARITEM';

                ", fornecedor, itens);
            }
            executaNaoQuery(comando, fechaConexao);
        }

        /// <summary>
        /// Detaches FATPAGARITEM titles from scale idEscala and moves them to the transfer
        /// supplier. Only titles whose service category is R, S, TI or TO change; titles with no
        /// matching service are excluded by the WHERE. The matching lancamentos rows follow without
        /// a category filter.
        /// </summary>
        public void ZeraPgamentosTransporteComEscala(int idEscala, int idfornecedortransfer, bool eliminaEscala = true)
        {
            var comando = string.Format(@"
                 UPDATE  contas set idescala    = null,
                                    idcreddev  = {0}
                FROM    contas	c
				                LEFT JOIN	Servicos	s ON	s.IDSERVICO	= c.IDSERVICO
                where   c.idescala    = {1}    AND
				        c.dsoperacao  = 'FATPAGARITEM'		AND
				        s.dsCateg in ('R', 'S', 'TI', 'TO')                
            ", idfornecedortransfer, idEscala);

            executaNaoQuery(comando, false);

            comando = string.Format(@"
                 UPDATE  lancamentos set idescala    = null,
                                    idexterno  = {0}
                
                where   lancamentos.idescala    = {1}    AND
				        lancamentos.dsoperacaoContas  = 'FATPAGARITEM'	      
            ", idfornecedortransfer, idEscala);

            executaNaoQuery(comando, false);

            // When eliminaEscala is set, every other lancamentos row of the scale also loses it,
            // whatever its operation, keeping its idexterno.
            if (eliminaEscala)
            {
                comando = string.Format(@"
                     UPDATE  lancamentos set idescala    = null                
                    where   lancamentos.idescala    = {0}     
                ", idEscala);
                executaNaoQuery(comando, false);
            }        
        }

        /// <summary>
        /// Only doubles quotes and adds none, so callers must place the result inside '...'; a null
        /// object converts to an empty string.
        /// </summary>
        private static string EscaparValorSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// Trims and removes one outer pair of quotes, undoing their doubling, then escapes and
        /// wraps again, so abc and 'abc' both yield 'abc' and 'O''Brien' stays 'O''Brien'. A lone
        /// quote has length 1, is not stripped, and becomes ''''.
        /// </summary>
        private static string ValorLiteralSql(string valor)
        {
            var texto = Convert.ToString(valor).Trim();
            if (texto.Length >= 2 && texto[0] == '\'' && texto[texto.Length - 1] == '\'')
            {
                texto = texto.Substring(1, texto.Length - 2).Replace("''", "'");
            }
            return "'" + EscaparValorSql(texto) + "'";
        }

        /// <summary>
        /// Splits on commas and quotes each piece, so 1, 2 becomes '1', '2'; an empty string yields
        /// a single ''.
        /// </summary>
        private static string ListaValoresSql(string valores)
        {
            var itens = new List<string>();
            foreach (var item in Convert.ToString(valores).Split(','))
            {
                itens.Add(ValorLiteralSql(item));
            }
            return string.Join(", ", itens);
        }
    }
}
