/*
 * Holds one product item as a flat set of auto-properties with no behaviour. It covers pricing in
 * net, listing and closing currencies, passport and validity data, reservation status and
 * soft-delete fields. Several related records appear twice: once as an object (MoedaNet,
 * MoedaListagem, MoedaFechamento) and once as an int id. Nothing in the class keeps each pair in
 * step. Properties typed Object accept any value, so their shape is decided wherever instances are
 * filled. Alteracoes is held only as an object, with no id beside it.
 */
using System;
using System.Collections.Generic;

namespace API.Model
{
    public class BetoCarrero
    {
        public string Titulo { get; set; }
        public int CodItemIntegrador { get; set; }
        public string DescricaoCliente { get; set; }
        public string EspecificacaoHtml { get; set; }
        public Object Imagem { get; set; }
        /// <summary>
        /// DataValidade is a non-nullable DateTime, so when unset it reads DateTime.MinValue rather
        /// than null. DataReserva and PrazoCancelamento below are nullable, so null there means no
        /// value was given.
        /// </summary>
        public DateTime DataValidade { get; set; }
        public int QuantidadeValidadeDias { get; set; }
        public int CodigoTipoProduto { get; set; }
        public string DescricaoTipoProduto { get; set; }
        public int CodigoFamilia { get; set; }
        public Object DescricaoFamilia { get; set; }
        public Object VendaRestritaUF { get; set; }
        public bool Ingresso { get; set; }
        public bool ProdutoCombo { get; set; }
        public int QtdPassaportes { get; set; }
        public int QtdReplay { get; set; }
        /// <summary>
        /// Localizador is an int here, while Circuitos holds Localizador and Carros holds
        /// LocalizadorIntegrador as strings, so values copied between these types need conversion.
        /// </summary>
        public int Localizador { get; set; }
        public DateTime DataEscolhida { get; set; }
        /// <summary>
        /// ValorTotalIntegrador and ValorVenda are independent doubles; the class computes no total
        /// from quantities such as QuantidadeMovimento or QtdPassaportes.
        /// </summary>
        public Double ValorTotalIntegrador { get; set; }
        public string UrlImpressaoPDF { get; set; }
        public int NumeroItemVenda { get; set; }
        public int QuantidadeMovimento { get; set; }
        public int NumeroPassaporte { get; set; }
        public int DigitoPassaporte { get; set; }
        public DateTime DataValidadeInicial { get; set; }
        public DateTime DataValidadeFinal { get; set; }
        public Object DescricaoMsgIngresso1 { get; set; }
        public Object DescricaoMsgIngresso2 { get; set; }
        public Object DescricaoMsgFamilia { get; set; }
        public Object DescricaoCor { get; set; }
        public Object DescricaoCorTexto { get; set; }
        public int WebServiceId { get; set; }
        public Object WebService { get; set; }
        public Boolean Deletado { get; set; }
        public Object DeletadoPor { get; set; }
        public Object DeletadoEm { get; set; }
        public Alteracoes Alteracoes { get; set; }
        public object JustificativaAlteracao { get; set; }
        public Double ValorVenda { get; set; }
        public bool Multiplica { get; set; }
        public Object CodigoCliente { get; set; }
        public object Mensagem { get; set; }
        public Object Reserva { get; set; }
        public int ReservaId { get; set; }
        public int Status { get; set; }
        public string StatusDesc { get; set; }
        public MoedaNet MoedaNet { get; set; }
        public Double ValorNet { get; set; }
        public Object Markup { get; set; }
        public Object Markdown { get; set; }
        public DateTime? DataReserva { get; set; }
        public Object DataCancelamento { get; set; }
        public Object DataPagamento { get; set; }
        public DateTime? PrazoCancelamento { get; set; }
        public Object PrazoCancelamentoWs { get; set; }
        public int MoedaNetId { get; set; }
        public int MarkupId { get; set; }
        public Object MarkdownId { get; set; }
        public Object VoucherValidacao { get; set; }
        public Object VoucherKey { get; set; }
        public Object VoucherLogo { get; set; }
        public Double ValorIRRF { get; set; }
        public Double ValorIRRFListagem { get; set; }
        public Double ValorIRRFFechamento { get; set; }
        public string PoliticaCancelamento { get; set; }
        public double Taxa { get; set; }
        public Object TaxaId { get; set; }
        public MoedaListagem MoedaListagem { get; set; }
        public Double ValorListagem { get; set; }
        public int MoedaListagemId { get; set; }
        public MoedaFechamento MoedaFechamento { get; set; }
        public Double ValorFechamento { get; set; }
        public int MoedaFechamentoId { get; set; }
        /// <summary>
        /// TaxaExtraNet is a plain double that defaults to 0, and nothing here adds it to ValorNet
        /// or to any other amount.
        /// </summary>
        public double TaxaExtraNet { get; set; }

        public int Id { get; set; }
        /// <summary>
        /// Erros is null until assigned, so a caller must create the list before adding to it.
        /// </summary>
        public List<object> Erros { get; set; }
    }
}
