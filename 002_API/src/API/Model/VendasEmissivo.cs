/*
 * Data holder for one sale together with its items, passengers and payments, plus one static check
 * on whether a reservation code already exists. codVenda is the only property flagged IsPk through
 * Seguranca's Atributo; idVenda is a separate id with no flag, and most other ids are flagged
 * IsFk. Some dates are nullable and the rest read as DateTime.MinValue when unset. The three child
 * lists stay null until assigned. The static method passes the lookup itself to the Seguranca item
 * object it receives and only reads the size of the result.
 */
using Seguranca;
using System;
using System.Collections.Generic;
using System.Web;

namespace API.Model
{
    public class VendasEmissivo
    {
        /// <summary>
        /// codVenda, not idVenda, carries the IsPk flag, so code that relies on that flag keys this
        /// class by codVenda.
        /// </summary>
        [Atributo(IsPk = true)]
        public int codVenda { get; set; }
        public int idVenda { get; set; }
        [Atributo(IsFk = true)] public int idAgente { get; set; }
        [Atributo(IsFk = true)] public int idbanco { get; set; }
        [Atributo(IsFk = true)] public int idCartaoTerceiro { get; set; }
        [Atributo(IsFk = true)] public int idCentroCusto { get; set; }
        [Atributo(IsFk = true)] public int idchegadaitem { get; set; }
        [Atributo(IsFk = true)] public int idCliente { get; set; }
        [Atributo(IsFk = true)] public int idComercial { get; set; }
        [Atributo(IsFk = true)] public int idEmissor { get; set; }
        [Atributo(IsFk = true)] public int idEmpresa { get; set; }
        [Atributo(IsFk = true)] public int idfinanceira { get; set; }
        [Atributo(IsFk = true)] public int idHotel { get; set; }
        [Atributo(IsFk = true)] public int idIdioma { get; set; }
        [Atributo(IsFk = true)] public int idLancamentoItem { get; set; }
        [Atributo(IsFk = true)] public int idLocalChegada { get; set; }
        [Atributo(IsFk = true)] public int idLocalSaida { get; set; }
        [Atributo(IsFk = true)] public int idMoeda { get; set; }
        [Atributo(IsFk = true)] public int IdPacote { get; set; }
        [Atributo(IsFk = true)] public int idPromotor { get; set; }
        [Atributo(IsFk = true)] public int idsaidaitem { get; set; }
        [Atributo(IsFk = true)] public int idTipoQuarto { get; set; }
        [Atributo(IsFk = true)] public int idTipoReserva { get; set; }
        [Atributo(IsFk = true)] public int idTipoTurismo { get; set; }
        [Atributo(IsFk = true)] public int idTransporteChegada { get; set; }
        [Atributo(IsFk = true)] public int idTransporteSaida { get; set; }
        public string aeroportoChegadaVenda { get; set; }
        public string aeroportoSaidaVenda { get; set; }
        /// <summary>
        /// These dates are nullable, while dDataEmissao, dDataPagamentoEmissor and both vencimento
        /// dates are not and default to DateTime.MinValue.
        /// </summary>
        public DateTime? dDataChegada { get; set; }
        public DateTime? dDataConferenciaFP { get; set; }
        public DateTime? dDataContabil { get; set; }
        public DateTime dDataEmissao { get; set; }
        public DateTime dDataPagamentoEmissor { get; set; }
        public DateTime? dDataSaida { get; set; }
        public string dsAlterou { get; set; }
        public string dsAutorizouPrejuizo { get; set; }
        public string dsCobrarTaxaCliente { get; set; }
        public string dsGerouRecibo { get; set; }
        /// <summary>
        /// Arrival and departure times are strings apart from their nullable DateTime dates, so the
        /// code never combines them into one value.
        /// </summary>
        public string dsHoraChegada { get; set; }
        public string dsHoraSaida { get; set; }
        public string dsIncluiu { get; set; }
        public string dsliberadaalteracao { get; set; }
        public string dsLiberouCredito { get; set; }        
        public string dsNomePax { get; set; }
        public string dsObsCredito { get; set; }
        public string dsObservacoes1 { get; set; }
        public string dsObservacoes2 { get; set; }
        public string dsObservacoes3 { get; set; }
        public string dsSolicitante { get; set; }
        public string dsEmailSolicitante { get; set; }
        public string dsTransporteChegada { get; set; }
        public string dsTransporteSaida { get; set; }
        public string dsUsuarioConferioFP { get; set; }
        public DateTime dVencimentoRepasse { get; set; }
        public DateTime dVencimentoUnico { get; set; }
        public int flImportado { get; set; }
        /// <summary>
        /// The passenger counts nAdt, nChd, nColo, nMidade and FREE are stored independently, and
        /// nothing here sums them.
        /// </summary>
        public int nAdt { get; set; }
        public decimal nCambio { get; set; }
        public decimal nCambioCartao { get; set; }
        public decimal nCambioDinheiro { get; set; }
        public int nChd { get; set; }
        public int nColo { get; set; }        
        public int nContaRecDinheiro { get; set; }
        public decimal nCreditoAutorizado { get; set; }
        public decimal nDescontoAutorizado { get; set; }
        public string nFileCliente { get; set; }
        public string nImportadorVenda { get; set; }
        public int nMidade { get; set; }
        public int nNotaFiscal { get; set; }
        public int nNumeroNF { get; set; }
        public decimal nPagoCartaoCccf { get; set; }
        public decimal nPagoCartaoLoja { get; set; }
        public decimal nPagoCartaoLojaMo { get; set; }
        public decimal nPagoChequesPre { get; set; }
        public decimal nPagoCreditoLoja { get; set; }
        public decimal nPagoDinheiro { get; set; }
        public decimal nPagoDinheiroMoeda { get; set; }
        public decimal nPagoFinanceira { get; set; }
        public int nParcelasCartaoTerceiro { get; set; }
        public int nparcelasCredLoja { get; set; }
        public decimal nPerAntecVenda { get; set; }
        public int nProcessaPrejuizo { get; set; }
        public int nrfatura { get; set; }
        public int nrfaturabonus { get; set; }
        public int nSistema { get; set; }
        public int nsituaca_bkp { get; set; }
        public int nSituacao { get; set; }
        public int nSituacaoProcessada { get; set; }
        public decimal nTotalAntecCCEmpresa { get; set; }
        /// <summary>
        /// nTotaldaVenda is stored, not computed, so it can disagree with the item and payment
        /// lists unless the caller keeps them in step.
        /// </summary>
        public decimal nTotaldaVenda { get; set; }
        public decimal nTotalTaxasCCEmpresa { get; set; }
        public decimal nValorImposto { get; set; }
        public decimal nValorIRRF { get; set; }
        public decimal nValorNetQuarto { get; set; }
        public decimal nValorQuarto { get; set; }
        public decimal nValorRepasse { get; set; }
        public string vPortalImportador { get; set; }
        public decimal TOTALEXTRA { get; set; }
        public int nDiaVencimento { get; set; }
        public int idUsuario { get; set; }
        public DateTime dtHora { get; set; }
        public int FREE { get; set; }
        public decimal nPerImposto { get; set; }
        public decimal nPerDesconto { get; set; }
        public decimal nPerMarkup { get; set; }
        public decimal nPerRepasse { get; set; }
        public decimal vlValorPacote { get; set; }
        public int idOcupacaoPacote { get; set; }
        public int idTipoQuartoPacote { get; set; }
        public int idMoedaPacote { get; set; }
        public string dsOpcaoPacote { get; set; }
        public int flprospectar { get; set; }
        public int idLeadsPdvGeral { get; set; }
        /// <summary>
        /// C# is case-sensitive, so NIMPORTADORVENDA (int) and nImportadorVenda (string) are two
        /// distinct properties.
        /// </summary>
        public int NIMPORTADORVENDA { get; set; }
        /// <summary>
        /// ItensVenda, Pax and Pagamentos stay null until assigned, so readers must check them
        /// before iterating.
        /// </summary>
        public List<VendaItensEmissivo> ItensVenda { get; set; }
        public List<VendaPax> Pax { get; set; }
        public List<cCartoesDaVenda> Pagamentos { get; set; }
        /// <summary>
        /// Carries an error message as plain text next to the data; the class itself never sets it.
        /// </summary>
        public string erro { get; set; }



        /// <summary>
        /// Builds the code "IT" plus the number (localizador 4521 gives "IT4521") and passes it
        /// with false to itens.ValidarLocazador. It returns true only when the result has zero
        /// entries and false when there is at least one. A null itens throws NullReferenceException
        /// before any lookup.
        /// </summary>
        public static bool VerificarSeReservaFoiImportada(Seguranca.cVendaItensEmissivo itens, int localizador)
        {
            return itens.ValidarLocazador($"IT{localizador}", false).Count > 0 ? false : true;
        }


    }
}
