/*
 * Data holder for one passenger row of a sale, with keys, dates, documents, exchange rates and
 * refund fields. idVendaPax is the only property flagged IsPk through Seguranca's Atributo, and
 * seven ids are flagged IsFk. dNascimento is the only nullable date, so every other date reads as
 * DateTime.MinValue when unset. The class has no logic, so any checks between fields must happen
 * in the calling code. VendasEmissivo holds a list of these as its Pax.
 */
using Seguranca;
using System;
using System.Web;
using System.Web.Http;
using System.Web.UI.WebControls;
using System.Runtime.Remoting.Contexts;

namespace API.Model
{
    public class VendaPax
    {
        [Atributo(IsPk = true)]
        public int idVendaPax { get; set; }
        /// <summary>
        /// The seven IsFk flags are attached inline, while the IsPk flag above sits on its own
        /// line; both forms apply the attribute to the property that follows.
        /// </summary>
        [Atributo(IsFk = true)] public int idFatAgrupada { get; set; }
        [Atributo(IsFk = true)] public int IdFatAgrupadaComissao { get; set; }
        [Atributo(IsFk = true)] public int IDITEM { get; set; }
        [Atributo(IsFk = true)] public int idPaxReceptivo { get; set; }
        [Atributo(IsFk = true)] public int idSeqItens { get; set; }
        [Atributo(IsFk = true)] public int idSeqPax { get; set; }
        [Atributo(IsFk = true)] public int idVenda { get; set; }
        public DateTime dDataCompraMoeda { get; set; }
        public DateTime dDataConferencia { get; set; }
        public DateTime dDatain { get; set; }
        public DateTime ddataout { get; set; }
        public DateTime dDataReembolsoFornec__emilimar { get; set; }
        public DateTime dDataSolReembolso { get; set; }
        public DateTime dDataVencimento { get; set; }
        /// <summary>
        /// Nullable, so a missing birth date stays distinct from DateTime.MinValue, unlike the
        /// other dates here.
        /// </summary>
        public DateTime? dNascimento { get; set; }
        public string dsAcompanhante { get; set; }
        public string dsBilheteLocFinal { get; set; }
        public string dsBilheteLocInicial { get; set; }
        public string dsDocumento { get; set; }
        public string dsEmail { get; set; }
        public string dsfaturaconferencia { get; set; }
        public string dsGerarFaturaReemFornec_eliminar { get; set; }
        public string dsLocalizador { get; set; }
        public string dsNome { get; set; }
        public string dsObsReembolsoFornec_eliminar { get; set; }
        public string dsObsSolReembolso { get; set; }
        public string dsSobrenome { get; set; }
        public string dsSolicitouReembolso { get; set; }
        public string dsTelefone { get; set; }
        public string dsTipoPassagem { get; set; }
        public string dsTipoPax { get; set; }
        public string dsTrechoReembolso { get; set; }
        public DateTime dVencimentoReembolsoCliente { get; set; }
        public int FATAGRUPADA342 { get; set; }
        /// <summary>
        /// nCambioBaixado and nCambioComprado are decimal, and this class has no code that links
        /// them to dDataCompraMoeda.
        /// </summary>
        public decimal nCambioBaixado { get; set; }
        public decimal nCambioComprado { get; set; }
        public int nControleQuarto { get; set; }
        public int NFaturaReembolsoCliente_eliminar { get; set; }
        public int nFaturaReembolsoFornec_eliminar { get; set; }
        /// <summary>
        /// Held as a string here, while VendasEmissivo keeps both a string nImportadorVenda and an
        /// int NIMPORTADORVENDA.
        /// </summary>
        public string nimportadorvenda { get; set; }
        public int nStatusFornecedor { get; set; }
        public int nStatusFornecedorComissao { get; set; }
        public decimal nValorReeembolsoCliente { get; set; }
        public decimal nvalorReembolsoFornec_emilimar { get; set; }
        public decimal nvalorReembolsoFornecMo_eliminar { get; set; }
        public int tpContaReembolso { get; set; }
        public string EntradaEvento { get; set; }
        /// <summary>
        /// Plain string with no link in this class to dsTipoPax.
        /// </summary>
        public string tipoPaxAnterior { get; set; }
        public int idCentroCustoPessoa { get; set; }      
    }
    
    
}
