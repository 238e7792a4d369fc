/*
 * Holds per-unit accounting settings from parametroscontabeis, mostly integer account ids and
 * numeric flags, and runs queries against that table. Only carregarParametros fills this object's
 * properties. It does so through the inherited where and load helpers. The other methods build
 * their own SQL and return tables, dictionaries or single values without touching the properties.
 * Several lookups return 0 when there is no row or no value. CarregarParametrosUnidade falls back
 * to unit 1. BuscaValoresAntecipacao works out which side an advance account belongs to and hands
 * the balance lookup to cContas.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    public class cParametrosContabeis : cGeradorSql
    {
        #region ATRIBUTOS
        /// <summary>
        /// The Atributo attribute marks the eight id columns in this block as IsFk. No property in
        /// this class is marked IsPk, unlike idParametro in cParametrosContabeisFinanceiro.
        /// </summary>
        [Seguranca.Atributo(IsFk = true)]
        public int IdEmpresa { get; set; }
        [Seguranca.Atributo(IsFk = true)]
        public int idfornecedortransfer { get; set; }
        [Seguranca.Atributo(IsFk = true)]
        public int IdParametro { get; set; }
        /// <summary>
        /// The two receptivo transfer ids are strings, while the other ids are int.
        /// getIdServicoEvento still returns 0 for them when they are NULL.
        /// </summary>
        [Seguranca.Atributo(IsFk = true)]
        public string idReceptivoTransferIn { get; set; }
        [Seguranca.Atributo(IsFk = true)]
        public string idReceptivoTransferOut { get; set; }
        [Seguranca.Atributo(IsFk = true)]
        public int idServicoEvento { get; set; }
        [Seguranca.Atributo(IsFk = true)]
        public int idServicoReceptivo { get; set; }
        [Seguranca.Atributo(IsFk = true)]
        public int IdUnidade { get; set; }
        public DateTime dPeriodo_Final { get; set; }
        public DateTime dPeriodo_Inicial { get; set; }
        public String ds1nivelDespesa { get; set; }
        public String dsBraAgenViag { get; set; }
        public String dsBraPostoViag { get; set; }
        public String dscabecalhocotizacao { get; set; }
        public String dsCaminhoAmadeus { get; set; }
        public String dscondicoescotizacao { get; set; }
        public Int32 dscontabilizapagocartaoloja { get; set; }
        public Int32 dscontabilizapagodireto { get; set; }
        public Int32 dscontabilizapagoprazo { get; set; }
        public Int32 dscontabilizapagovista { get; set; }
        public String dsContaResul { get; set; }
        public Int32 dsGerarContasPagoDinheiro { get; set; }
        public String dsGruDesVenda { get; set; }
        public String dsGruRecVenda { get; set; }
        public Int32 dsmisturarfornecedorbsp { get; set; }
        public String dspermissaousuario { get; set; }
        public Int32 flantecporvalor { get; set; }
        public Int32 flcomissaoemissor { get; set; }
        public Int32 nAdicDespesaEmissor { get; set; }
        public Int32 nAdicDespesaGeral { get; set; }
        public Int32 nAgruparPrestador { get; set; }
        public Int32 nAnoContabil { get; set; }
        public Decimal nAntecVendasFaturadas { get; set; }
        public Int32 nBonus { get; set; }
        public Int32 nbonusporvenda { get; set; }
        public Int32 nBrindes { get; set; }
        public Int32 nExtras { get; set; }
        public Int32 nCaixa { get; set; }
        public Int32 nCalcularComissaoUsuario { get; set; }
        public Int32 nCartaoCC { get; set; }
        public Int32 nCartaoTerc { get; set; }
        public Int32 nCheques { get; set; }
        public Int32 nCliente { get; set; }
        public Int32 nClienteAntec { get; set; }
        public Int32 nCodFornecGenerico { get; set; }
        public Int32 nComissaoBonus { get; set; }
        public Int32 nComissaoComercial { get; set; }
        public Int32 nComissaoPorLiberacao { get; set; }
        public Int32 nComPromotor { get; set; }
        public Int32 nComRepasse { get; set; }
        public Int32 nContaBolsas { get; set; }
        public Int32 nContaCreditoIRRF { get; set; }
        public Int32 nContaCreditoProvisao { get; set; }
        public Int32 nContaDebitoIRRF { get; set; }
        public Int32 nContaDebitoProvisao { get; set; }
        public Int32 nContaDebitoProvisaoCartao { get; set; }
        public Int32 nContaIss { get; set; }
        public Int32 nContaIva { get; set; }
        public Int32 nContaJurosProvisao { get; set; }
        public Int32 ncontaJurosProvisaoCredito { get; set; }
        public Int32 nContaOutrosAdic { get; set; }
        public Int32 nConverteTodosValores { get; set; }
        public Int32 nCreditoComissao { get; set; }
        public Int32 nDebitoComissao { get; set; }
        public Int32 nDescConce { get; set; }
        public Int32 nDescConceVendas { get; set; }
        public Int32 nDescRece { get; set; }
        public Int32 nDespBancaria { get; set; }
        public Int32 nDiasRepasse { get; set; }
        public Int32 nDifCambiodaVenda { get; set; }
        public Int32 nDifeCambio { get; set; }
        public Int32 nEstornoComi { get; set; }
        public Int32 nFinanceira { get; set; }
        public Int32 nForBonus { get; set; }
        public Int32 nForIRRF { get; set; }
        public Int32 nFornece { get; set; }
        public Int32 nForneceAntec { get; set; }
        public Int32 nForneceNaoDefinido { get; set; }
        public Int32 nGerarFaturadoLiquido { get; set; }
        public Int32 nImportaNetCF { get; set; }
        public Int32 nImpostos { get; set; }
        public Int32 nJurosPag { get; set; }
        public Int32 nJurosRec { get; set; }
        public Int32 nListarReembolsoFatura { get; set; }
        public Int32 nMoedaCartaoCredito { get; set; }
        public Int32 nMultaPacote { get; set; }
        public Int32 nProcessaPrejuizo { get; set; }
        public Int32 nPromotor { get; set; }
        public Int32 nReembolso { get; set; }
        public Int32 nResumoNotaFiscal { get; set; }
        public Int32 nSolicitaGruposClientes { get; set; }
        public Int32 nSolicitarTarifaNet { get; set; }
        public Int32 nSolTarifaNet { get; set; }
        public Int32 nTarifaNetMenor { get; set; }
        public Int32 nTaxasCC { get; set; }
        public Int32 nValidaInter { get; set; }
        public Int32 nVcto1Cliente { get; set; }
        public Int32 nVcto1Fornec { get; set; }
        public Int32 nVcto2Cliente { get; set; }
        public Int32 nVcto2Fornec { get; set; }
        public Int32 nVcto3Cliente { get; set; }
        public Int32 nVcto3Fornec { get; set; }
        public Int32 nVendaCC { get; set; }
        public Int32 nVendaPrazo { get; set; }
        public Int32 nVendaTar { get; set; }
        public Int32 nVendaTax { get; set; }
        public Int32 nVendaVista { get; set; }
        public Int32 solicitaragentes { get; set; }
        public Int32 verificadadosclientes { get; set; }
        public Int32 servicoresgate { get; set; }
        public Int32 servicoresgatefree { get; set; }
        public Int32 fldataemissaoitem { get; set; }
        public Int32 servicoNacional { get; set; }
        public Int32 servicoInternacional { get; set; }

        // novos campos 
        public Int32 nComEmissor { get; set; }
        public Int32 nEmissor { get; set; }
        public Int32 nContaProvisaoDebitoRecep { get; set; }
        public Int32 nContaProvisaoCreditoRecep { get; set; }
        public Decimal nTaxaProvisaoRecep { get; set; }
        public Decimal nTaxaProvisaoEmiss { get; set; } 
        public Int32 nContaCartaoCorporativo { get; set; }

        #endregion

        #region CONSTRUTORES
        public cParametrosContabeis()
            : base("parametroscontabeis", null, "")
        {
        }

        public cParametrosContabeis(SqlTransaction ttransacao)
            : base("parametroscontabeis")
        {
            // A non-null transaction and its connection go into the inherited trasacao and conexao
            // fields. Passing null leaves the base defaults in place.
            if (ttransacao != null) { trasacao = ttransacao; conexao = ttransacao.Connection; }
        }
        #endregion

        #region METODOS PUBLICOS

        public void carregarParametros(int idUnidade)
        {
            // The inherited where, value and field state is cleared first, so a reused instance
            // loads using only the IdUnidade filter added next and not conditions from an earlier
            // call.
            WhereClean();
            valoresClean();
            camposClean();

            addWhere("IdUnidade", idUnidade);

            CarregarObj();
        }

        /// <summary>
        /// Returns an empty DataTable when the client is not in a unit whose client or supplier
        /// advance account equals idconta. Otherwise it returns the table from
        /// cContas.Saldo_antecipados_porvalor.
        /// </summary>
        public DataTable BuscaValoresAntecipacao(int idconta,int idcliente)
        {
            DataTable retorno = new DataTable();
            cContas conta = new cContas();


            string sql = string.Format(@"
						SELECT  pc.flantecporvalor,p.idpessoa cliente,pc.nClienteAntec,pc.nForneceAntec 
						FROM	parametroscontabeis pc 
								JOIN pessoas p on p.idunidade = pc.IdUnidade
						WHERE	(pc.nClienteAntec =  {0} or pc.nForneceAntec = {1}) and p.idpessoa =  {2}
                        ", idconta, idconta,idcliente);

            DataTable dtParametro = executaQuerySql(sql, false);
            if(dtParametro.Rows.Count > 0 )
            {
                string td = "";
                // Only the first row is read. The WHERE clause ensures that one of its two advance
                // accounts equals idconta. The client check runs first, so an id set up as both
                // gets C. Example: with idconta 40, nClienteAntec 40 gives C, while nClienteAntec
                // 39 with nForneceAntec 40 gives D.
                if(idconta == Convert.ToInt32(dtParametro.Rows[0]["nClienteAntec"]))
                {
                    td = "C";
                }else if(idconta == Convert.ToInt32(dtParametro.Rows[0]["nForneceAntec"]))
                {
                    td = "D";
                }
                // The client id comes from the row, and the WHERE clause makes it equal to
                // idcliente. It is passed together with the account and the C or D side.
                retorno = conta.Saldo_antecipados_porvalor(Convert.ToInt32(dtParametro.Rows[0]["cliente"]),idconta,td);


            }

            return retorno;
        }

        /// <summary>
        /// Returns one dictionary per parameter row of the company. ISNULL makes any missing
        /// service or transfer id come back as 0 instead of NULL.
        /// </summary>
        public List<Dictionary<string, string>> getIdServicoEvento(int idEmpresa)
        {
            string sql = string.Format(@"SELECT  ISNULL(idServicoEvento, 0) idServicoEvento, 
				                    ISNULL(idReceptivoTransferIn, 0) idReceptivoTransferIn, 
				                    ISNULL(idReceptivoTransferOut, 0) idReceptivoTransferOut, 
				                    ISNULL(idfornecedortransfer, 0) idfornecedortransfer
                            FROM    parametroscontabeis
                            WHERE   idEmpresa = {0}", idEmpresa);
            return executaQuerySqlList(sql, false);
        }

        public void atualizaperiodovalido(string DataInicial, string DataFinal)
        {
            string sql = "";

            // The UPDATE has no WHERE clause, so the period is written to every row of
            // parametroscontabeis. The dates are sent as text exactly as given, with quotes
            // doubled, and SQL Server converts them. Null becomes an empty string.
            sql = " update parametroscontabeis set dPeriodo_Inicial='" + (DataInicial ?? "").Replace("'", "''") + "', dPeriodo_Final = '" + (DataFinal ?? "").Replace("'", "''") + "'  ";


            executaNaoQuery(sql, false);
        }

        /// <summary>
        /// Returns 0 in three cases: the column is NULL (through ISNULL), no row matches, or
        /// unidade is null. A null unit formats as idunidade = NULL, which matches no row. Example:
        /// unidade 3 produces idunidade = 3.
        /// </summary>
        public int BuscarAgruparPrestador(int? unidade)
        {
            string sql = string.Format(@"
                    SELECT  ISNULL(nAgruparPrestador, 0) nAgruparPrestador
                    FROM    parametroscontabeis
                    WHERE   idunidade = {0}
                ", unidade?.ToString() ?? "NULL");
            var result = executaEscalar(sql, false);
            return (result == null || result == DBNull.Value) ? 0 : Convert.ToInt32(result);
        }

        public Dictionary<string, string> CarregarParametrosUnidade(object unidade,bool fechaConexao = true)
        {
            // The unit object is interpolated through its string form, so a numeric value or a
            // numeric string gives the same SQL.
            string sql = $@"
				SELECT  nAntecVendasFaturadas
				FROM    parametroscontabeis
				WHERE	idunidade	= {unidade}
				";

            List<Dictionary<string,string>> Retorno = executaQuerySqlList(sql, false);

            // If the requested unit has no row, the same column is read from unit 1 instead.
            if (Retorno.Count == 0)
            {
                 sql = @"
				SELECT  nAntecVendasFaturadas
				FROM    parametroscontabeis
				WHERE	idunidade	= 1
				";
                 Retorno = executaQuerySqlList(sql, false);
            }
			
            // Both queries above ran with false as their second argument. The connection is closed
            // here only when the caller asks for it.
            if (fechaConexao) this.fechaConexao();

            // If unit 1 also has no row, the list is empty and indexing it throws
            // ArgumentOutOfRangeException.
            return Retorno[0];
        }

        public int PegaFornecedorPadrao(string unidade)
        {
            int idUnidade;
            // TryParse sets idUnidade to 0 for null or non-numeric text, so "12" queries unit 12
            // and "abc" queries unit 0.
            int.TryParse(unidade, out idUnidade);
            string sql = @"
                    SELECT  COALESCE(idfornecedortransfer, 0) fornecedor
                    FROM    parametroscontabeis
                    WHERE   idunidade = " + idUnidade + @"
                ";
            var result = executaEscalar(sql, false);
            // No matching row gives a null scalar. COALESCE already turns a NULL supplier into 0.
            // Both cases return 0.
            if (result == null || string.IsNullOrEmpty(result.ToString()))
            {
                return 0;
            }

            return Convert.ToInt32(result);
        }

        /// <summary>
        /// Returns the fixed account 1665 with its code, the guide and parking expense accounts,
        /// and the account of tipocategoria 8, for the unit named by the unidadereceptivo
        /// parameter. The inner joins drop the row when either expense account has no
        /// contascontabeis match. The left join keeps it with a null dsconta_rec. If the
        /// unidadereceptivo subquery yields more than one value, SQL Server raises an error.
        /// </summary>
        public List<Dictionary<string, dynamic>> ParametrosReceptivo(bool fechaConexao = true)
        {
            string sql = @"
                    SELECT  1665 as idconta_rec,
			                rec.dscodcontabil as dsconta_rec, 
			                nDespesaGuia as idconta_guia,
			                nDespesaEstac idconta_estacionamento, 
			                cguia.dscodcontabil as dsconta_guia,
			                cest.dscodcontabil as dsconta_estacionamento,
			                (select  idcontacontabil from tipocategoria where idtpcategoria = 8) as idconta_fornece,
                            (	SELECT	ct.dscodcontabil 
					            FROM	tipocategoria
							            	LEFT   JOIN contascontabeis ct on ct.idcontacontabil = tipocategoria.idcontacontabil
					            WHERE	idtpcategoria = 8) as dsconta_fornece	
                    FROM    parametroscontabeis pc
			                JOIN        contascontabeis cguia   ON cguia.idcontacontabil	= pc.nDespesaGuia
			                JOIN        contascontabeis cest    ON cest.idcontacontabil 	= pc.nDespesaEstac
			                LEFT JOIN   contascontabeis rec 	ON rec.idcontacontabil 		= 1665 
                    where 	pc.idunidade = (select vlparametro from parametro where nmparametro = 'unidadereceptivo')
            ";
            return base.executaQuerySqlListDynamic(sql, fechaConexao);
        }

        /// <summary>
        /// Follows the item through VendaItens and VendaMes to the sale's idEmpresa and matches
        /// that value against IdUnidade. It returns that unit's idfornecedortransfer from the first
        /// row, or 0 when the item matches nothing. Unlike the other methods here, fechaConexao
        /// defaults to false.
        /// </summary>
        public Int32 BuscarFornecedorPadrao(int item, bool fechaConexao = false)
        {
            string sql = string.Format(@"
                SELECT	pc.idfornecedortransfer fornecedorPadrao
                FROM	parametroscontabeis pc
				        JOIN	VendaMes 	vm ON   vm.idEmpresa    = pc.IdUnidade
				        JOIN	VendaItens  vi ON	vi.idvenda      = vm.idvenda
                WHERE	vi.IDITEM = {0}
            ", item);
            List<Dictionary<string, dynamic>> rs = executaQuerySqlListDynamic(sql, fechaConexao);

            Int32 fornecedorPadrao = 0;
            if (rs.Any()) fornecedorPadrao = Convert.ToInt32(rs[0]["fornecedorPadrao"]);
            return fornecedorPadrao;
        }
        #endregion
    }
}
