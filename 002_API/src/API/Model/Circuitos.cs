/*
 * Holds one tour circuit booking as plain auto-properties: route cities and countries, check-in
 * and check-out dates, and room occupancy counts. It also covers flexible start and end options,
 * transfer flags, pricing in net, listing and closing currencies, and soft-delete fields. Unlike
 * BetoCarrero and Carros, WebService is typed as the WebService class and TaxaId is an int. Id is
 * int?, so a record without an id reads null rather than 0. Descriptive members such as Refeicoes,
 * Categorias and Detalhes are Object, so this class does not constrain their content.
 */
using System;
using System.Collections.Generic;

namespace API.Model
{
    public class Circuitos
    {
        public string Titulo { get; set; }
        public string Fornecedor { get; set; }
        public WebService WebService { get; set; }
        public int WebServiceId { get; set; }
        public Object Cidade { get; set; }
        public Object CidadeId { get; set; }
        public Object Pais { get; set; }
        public Object PaisId { get; set; }
        public string Localizador { get; set; }
        public string ImagemPrincipal { get; set; }
        /// <summary>
        /// ValorInicialNet and ValorInicialListagem stand apart from ValorNet and ValorListagem. No
        /// relation between the starting prices and the final prices is enforced here.
        /// </summary>
        public Double ValorInicialNet { get; set; }
        public Double ValorInicialListagem { get; set; }
        public MoedaNet MoedaNet { get; set; }
        public Double ValorNet { get; set; }
        public Double ValorVenda { get; set; }
        public MoedaListagem MoedaListagem { get; set; }
        public Double ValorListagem { get; set; }
        public MoedaFechamento MoedaFechamento { get; set; }
        public Double ValorFechamento { get; set; }
        public Double Taxa { get; set; }
        public Boolean Multiplica { get; set; }
        public Double ValorIRRF { get; set; }
        public Double ValorIRRFListagem { get; set; }
        public Double ValorIRRFFechamento { get; set; }
        public Object Markup { get; set; }
        public Object Markdown { get; set; }
        public DateTime? DataReserva { get; set; }
        public DateTime? DataPreReserva { get; set; }
        public Object DataCancelamento { get; set; }
        public Object DataPagamento { get; set; }
        public string PoliticaCancelamento { get; set; }
        public int MoedaNetId { get; set; }
        public int TaxaId { get; set; }
        public int MoedaFechamentoId { get; set; }
        public int MoedaListagemId { get; set; }
        public int MarkupId { get; set; }
        public Object MarkdownId { get; set; }
        public string VoucherKey { get; set; }
        public string VoucherValidacao { get; set; }
        public Object Reserva { get; set; }
        public int ReservaId { get; set; }
        public Object VoucherLogo { get; set; }
        public string CodigoCliente { get; set; }
        public int Status { get; set; }
        public string StatusDesc { get; set; }
        public Boolean Deletado { get; set; }
        public Object DeletadoPor { get; set; }
        public Object DeletadoEm { get; set; }
        public Alteracoes Alteracoes { get; set; }
        public object JustificativaAlteracao { get; set; }
        public string Duracao { get; set; }
        public string CidadeInicio { get; set; }
        public string CidadeFim { get; set; }
        /// <summary>
        /// CheckIn and CheckOut are non-nullable DateTime, so unset values read DateTime.MinValue.
        /// Duracao is a separate string and is not computed from these dates.
        /// </summary>
        public DateTime CheckIn { get; set; }
        public DateTime CheckOut { get; set; }
        public string CidadesPercorridas { get; set; }
        public string PaisesPercorridos { get; set; }
        public string CategoriaCodigo { get; set; }
        public string CategoriaNome { get; set; }
        /// <summary>
        /// Single, Double, Triple, Quadruple and Shared are int?, so null means the count was not
        /// given, which is distinct from 0.
        /// </summary>
        public int? Single { get; set; }
        public string Temporada { get; set; }
        public string Tipo { get; set; }
        /// <summary>
        /// This Double is a property of type int?. In type positions such as the declaration of
        /// ValorNet, Double still names System.Double, because property names are not looked up as
        /// types.
        /// </summary>
        public int? Double { get; set; }
        public int? Triple { get; set; }
        public int? Quadruple { get; set; }
        public int? Shared { get; set; }
        public bool ExigePrePagamento { get; set; }
        public DateTime? DataLimiteReserva { get; set; }
        public string LocalizadorIntegrador { get; set; }
        /// <summary>
        /// NoitesAdcInicio and NoitesAdcFim are nullable counts, and nothing here adds them to the
        /// span between CheckIn and CheckOut.
        /// </summary>
        public int? NoitesAdcInicio { get; set; }
        public int? NoitesAdcFim { get; set; }
        public string CodigoCircuito { get; set; }
        /// <summary>
        /// CircuitoFlexivel is a bool beside CidadeInicioFlexivel and CidadeFimFlexivel. Nothing
        /// here requires those strings to be set when the flag is true.
        /// </summary>
        public Boolean CircuitoFlexivel { get; set; }
        public string CidadeInicioFlexivel { get; set; }
        public string CidadeFimFlexivel { get; set; }
        public Boolean TemTrasladoChegada { get; set; }
        public Boolean TemTrasladoPartida { get; set; }
        public string ExtraTrasladoIN { get; set; }
        public string ExtraTrasladoOUT { get; set; }
        public string ExtraCircuito { get; set; }
        public Object Extra { get; set; }
        public Object Refeicoes { get; set; }
        public Object Categorias { get; set; }
        public string LinkPDF { get; set; }
        public string LinkWord { get; set; }
        public int? RioId { get; set; }
        public Object RioNome { get; set; }
        public int? BarcoId { get; set; }
        public Object BarcoNome { get; set; }
        public Object CircuitoQuartos { get; set; }
        public Object Detalhes { get; set; }
        public Object SelecaoQuartos { get; set; }

        public int? Id { get; set; }
        public List<object> Erros { get; set; }
         }
}
