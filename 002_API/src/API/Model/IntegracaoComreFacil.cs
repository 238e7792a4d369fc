/*
 * Turns the receptive combo services of an imported reservation into sale item records. For each
 * service from supplier "OS", it reads flight, date, airport and pickup answers from the service's
 * questions. It then resolves the combo id from the ERP service code and loads the combo's tariff
 * rows for the start date. For each tariff row it builds one VendaItensEmissivo carrying dates,
 * currency, commission, discount, IRRF, extras and direct-payment splits. Results reach the caller
 * through ref lists, several static members of the class are written as shared state, and
 * passengers are added only after every service has been processed.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace API.Model
{
    public static partial class IntegracaoFenvaVex
    {
        /// <summary>
        /// Appends one item to ListaDeServicos for every tariff row of every OS service and
        /// advances sequenciaItens once per item, so the caller's counter keeps running across
        /// calls. comissao and perextralucro are only read here. A combo without tariffs throws and
        /// stops processing, and items already appended stay in the list.
        /// </summary>
        private static void carregaItensComboReceptivo(ReservaFenvaVex reserva, ref List<VendaItensEmissivo> ListaDeServicos, VendasEmissivo venda, ref int sequenciaItens, ref List<VendaPax> ListaDePaxs, ref decimal comissao, Dictionary<string, dynamic> consultor, ref decimal perextralucro, ParametrosManuais param)
        {
            //inicializando variaveis
            int tipoVenda = 0;
            // Starts at 1 and changes only in the conversion branch, so its value carries over
            // from one tariff row to the next and across services. It drives the exchange-rate and
            // COB fields below.
            int idMoedaServico = 1;
            decimal CimpraVivaVendaMO = 0.00m;
            // Holds the last due date that was computed successfully. If the calculation fails for
            // a row, that row gets the previous row's date, or the current time on the first row.
            DateTime dataPagamentoFornecedoras = DateTime.Now;
            List<Dictionary<string, dynamic>> Servicos = new List<Dictionary<string, dynamic>>();
            decimal taxa = 0.00m;
            decimal cvMO = 0.00m;
            int pax = 0;
            List<Dictionary<string, string>> Moedas = new List<Dictionary<string, string>>();
            Seguranca.cMoeda moeda = new Seguranca.cMoeda();
            string ciaIn = "";
            string nVooIn = "";
            string ciaOut = "";
            string nVooOut = "";
            string dataChegada = "";
            string dataSaida = "";
            string av_dt_in = "";
            string av_dt_out = "";
            try
            {

                // Currency id 1 is loaded once, and its sigla is compared with each service's
                // currency to set NFORMALANCAMENTO. If the lookup throws, the connection is closed
                // and Moedas stays an empty list.
                Moedas = moeda.BuscarMoedaPorId(1);

            }
            catch (Exception)
            {
                moeda.fechaConexao();
            }
            Seguranca.cVendaItensEmissivo vf = new Seguranca.cVendaItensEmissivo();


            //Itera sobre os itens de combos receptivos que vieram na reserva
            foreach (Servico servico in reserva.Servicos)
            {
                // Only services whose supplier code is exactly "OS" produce items; any other
                // service is skipped.
                if (servico.Fornecedor == "OS")
                {
                    ExtraIntegracao extraIntegracao = new ExtraIntegracao();
                    // The deserialized integration data carries IdERPServico, which identifies the
                    // combo further down.
                    extraIntegracao = JsonConvert.DeserializeObject<ExtraIntegracao>(servico.ExtraIntegracao);
                    foreach (Perguntas pergunta in servico.Perguntas)
                    {

                        // Questions are matched by substring, and both "da" and "de" phrasings are
                        // accepted. A later matching question overwrites the answer taken from an
                        // earlier one.
                        if (pergunta.Pergunta.Contains("Telefone"))
                        {
                            // telefonePax, NomeHotelTransfer and the airport fields are static
                            // members of the class, so they hold the answers of the last service
                            // processed.
                            telefonePax = pergunta.Resposta;
                        }
                        if (pergunta.Pergunta.Contains("Localização para pegar"))
                        {
                            NomeHotelTransfer = pergunta.Resposta;
                        }

                        if (pergunta.Pergunta.Contains("Voo de chegada") || pergunta.Pergunta.Contains("Voo da chegada"))
                        {
                            nVooIn = pergunta.Resposta;
                        }
                        if (pergunta.Pergunta.Contains("Voo da saída") || pergunta.Pergunta.Contains("Voo de saída"))
                        {
                            nVooOut = pergunta.Resposta;
                        }
                        if (pergunta.Pergunta.Contains("Cia da chegada") || pergunta.Pergunta.Contains("Cia de chegada"))
                        {
                            ciaIn = pergunta.Resposta;
                        }
                        if (pergunta.Pergunta.Contains("Cia da saída") || pergunta.Pergunta.Contains("Cia de saída"))
                        {
                            ciaOut = pergunta.Resposta;
                        }
                        if (pergunta.Pergunta.Contains("Horário da chegada") || pergunta.Pergunta.Contains("Horário de chegada"))
                        {
                            av_dt_in = pergunta.Resposta;
                        }
                        if (pergunta.Pergunta.Contains("Horário de saída") || pergunta.Pergunta.Contains("Horário da saída"))
                        {
                            av_dt_out = pergunta.Resposta;
                        }
                        if (pergunta.Pergunta.Contains("Data da chegada") || pergunta.Pergunta.Contains("Data de chegada"))
                        {
                            dataChegada = pergunta.Resposta;
                            // A date without a slash is reformatted only when it has exactly eight
                            // characters, read as day, month, year: DDMMYYYY becomes DD/MM/YYYY.
                            // Any other value is kept as given and is used later only if it
                            // contains '/' or '-'.
                            if (!dataChegada.Contains("/"))
                            {
                                if (dataChegada.Length == 8)
                                {
                                    string dia = pergunta.Resposta.Substring(0, 2);
                                    string mes = pergunta.Resposta.Substring(2, 2);
                                    string ano = pergunta.Resposta.Substring(4);
                                    dataChegada = dia + "/" + mes + "/" + ano;
                                }

                            }
                        }
                        // The departure date follows the same eight-character DDMMYYYY to
                        // DD/MM/YYYY rule as the arrival date.
                        if (pergunta.Pergunta.Contains("Data da saída") || pergunta.Pergunta.Contains("Data de saída"))
                        {
                            dataSaida = pergunta.Resposta;
                            if (!dataSaida.Contains("/"))
                            {
                                if (dataSaida.Length == 8)
                                {
                                    string dia = pergunta.Resposta.Substring(0, 2);
                                    string mes = pergunta.Resposta.Substring(2, 2);
                                    string ano = pergunta.Resposta.Substring(4);
                                    dataSaida = dia + "/" + mes + "/" + ano;
                                }


                            }
                        }

                        if (pergunta.Pergunta.Contains("Aeroporto de chegada (IATA)"))
                        {
                            AeroportoChegadaReceptivo = pergunta.Resposta;
                        }
                        if (pergunta.Pergunta.Contains("Aeroporto de saída (IATA)"))
                        {
                            AeroportoSaidaReceptivo = pergunta.Resposta;
                        }
                    }
                    // Airline and flight number are joined with a space, e.g. "AB" and "100" give
                    // "AB 100". With both empty, the result is a single space.
                    nVooIn = ciaIn + " " + nVooIn;
                    nVooOut = ciaOut + " " + nVooOut;
                    // When the ERP code contains C in any case, its first character is dropped and
                    // the rest is parsed, e.g. "C12" gives combo 12. Otherwise the
                    // idComboReceptivo already stored in the class is used.
                    if (extraIntegracao.IdERPServico.ToUpper().Contains("C"))
                    {
                        idComboReceptivo = Convert.ToInt32(extraIntegracao.IdERPServico.Substring(1));
                    }
                    // Tariff rows of the combo are fetched for the service start date formatted as
                    // yyyy-MM-dd.
                    Servicos = new Seguranca.cTarifaServicosPacotes().BuscarTarifaItensCombo(idComboReceptivo, servico.De.ToString("yyyy-MM-dd"), false);
                    // With no rows, the message is appended to ImportacaoReceptivo.Mensagem and
                    // the same text is thrown.
                    if (Servicos.Count == 0)
                    {
                        ImportacaoReceptivo.Mensagem += $"Tarifa Não Encontrada idCombo {idComboReceptivo} , idReserva {reserva.Id}";
                        throw new Exception(ImportacaoReceptivo.Mensagem);
                    }

                    //Itera sobre todas as tarifas de serviços dentro do combo
                    for (int i = 0; i < Servicos.Count; i++)
                    {
                        VendaItensEmissivo venda1 = new VendaItensEmissivo();
                        // Every combo row must carry a tariff id; a row without one throws and
                        // names the service, combo and reservation.
                        if (string.IsNullOrEmpty(Servicos[i]["idtarifaservicos"].ToString()))
                        {
                            throw new Exception($"Serviço <b>{Servicos[i]["NomeServico"]}</b> do combo  <b>{Servicos[i]["idCombo"]}</b>  não foi encontrada, Reserva: {reserva.Id}");
                        }
                        // Country is empty when either the state or its country is missing.
                        string pais = servico.Cidade.Estado != null ? servico.Cidade.Estado.Pais != null ? servico.Cidade.Estado.Pais.Nome : "" : "";
                        // Description and title are cut to their first 100 characters.
                        venda1.DSDESCRICAO1 = !string.IsNullOrEmpty(servico.Descricao) ? servico.Descricao.Length > 100 ? servico.Descricao.Substring(0, 100) : servico.Descricao : "";
                        venda1.DSDESCRICAO2 = !string.IsNullOrEmpty(servico.Titulo) ? servico.Titulo.Length > 100 ? servico.Titulo.Substring(0, 100) : servico.Titulo : "";
                        Seguranca.cIntegrador integrador = new Seguranca.cIntegrador();
                        try
                        {
                            // The supplier due date comes from the company, the sale emission date
                            // and this row's supplier. The connection is closed in finally whether
                            // or not the call succeeds.
                            dataPagamentoFornecedoras = integrador.calculaDataVencimento(typeof(Seguranca.cVendasEmissivo), integrador.trasacao, venda.idEmpresa, venda.dDataEmissao, Servicos[i]["idfornecedor"], 0);
                        }
                        catch (Exception)
                        {
                            Utils.OnException(reserva, "#Erro ao calcular data de vencimento do serviço", HttpStatusCode.BadRequest);
                        }
                        finally
                        {
                            integrador.fechaConexao();
                        }
                        venda1.IDSERVICO = Servicos[i]["idservico"];
                        venda1.IDFORNECEDOR = Servicos[i]["idfornecedor"];
                        venda1.IDPRESTADOR = venda1.IDFORNECEDOR;
                        venda1.DSNOMEPRESTADOR = Servicos[i]["dsfornecedor"];
                        venda1.DVENCIMENTOFORNECEDOR = dataPagamentoFornecedoras;
                        // Post-increment: the item takes the current sequence value and the shared
                        // counter then moves on by one.
                        venda1.IDSEQITENS = sequenciaItens++;
                        venda1.DDATAEMISSAOITEM = Convert.ToDateTime(reserva.DataPagamento);
                        venda1.NFORMAPAGAMENTO = 1;
                        venda1.DSSERVICO = servico.Descricao;
                        venda1.DSDESTINOHOTEL = servico.Cidade.Nome;
                        venda1.DSCIDADEPRESTADOR = servico.Cidade.Nome;
                        venda1.ESTADO = servico.Cidade.Estado != null ? servico.Cidade.Estado.Nome : ""; ;
                        venda1.PAIS = pais;
                        // Transfer-in rows (dsCateg TI) take the arrival date, and transfer-out
                        // rows (TO) take the departure date, when those answers contain '/' or
                        // '-'. Every other row is dated i days after the service start, so the
                        // third row (i = 2) falls two days after De.
                        venda1.DDATAIN = Servicos[i]["dsCateg"] == "TI" && (dataChegada.Contains("/") || dataChegada.Contains("-")) ? Convert.ToDateTime(dataChegada) : Servicos[i]["dsCateg"] == "TO" && (dataSaida.Contains("/") || dataSaida.Contains("-")) ? Convert.ToDateTime(dataSaida) : servico.De.AddDays(i);
                        // Only TO rows use the departure date as the end date. Every other row
                        // ends on the same offset date it starts on.
                        venda1.DDATAOUT = Servicos[i]["dsCateg"] == "TO" && (dataSaida.Contains("/") || dataSaida.Contains("-")) ? Convert.ToDateTime(dataSaida) : servico.De.AddDays(i);
                        // Start time is the departure time for TO rows and the arrival time for TI
                        // rows. Other rows use the hour stored on the tariff row.
                        venda1.DSHORAIN = Servicos[i]["dsCateg"] == "TO" ? av_dt_out : Servicos[i]["dsCateg"] == "TI" ? av_dt_in : Servicos[i]["horaservico"];
                        venda1.DSHORAOUT = av_dt_out;
                        venda1.DSCIAIN = nVooIn;
                        venda1.DSCIAOUT = nVooOut;
                        venda1.NADT = servico.Adt;
                        venda1.NCHD = servico.Chd;
                        venda1.DSTAXABRL = "S";
                        // Pax is adults plus children, and the same count is used as the item
                        // quantity.
                        venda1.NPAX = venda1.NADT + venda1.NCHD;
                        venda1.NQUANTIDADE = venda1.NPAX;
                        venda1.DSDESCRICAO1 = servico.Titulo;
                        // For companies listed in Empresas, the locator is prefixed with the
                        // supplier code. For ARK the Agrupador is used instead of the Localizador.
                        venda1.DSLOCALIZADORHOTEL = Empresas.Contains(param.Empresa) ? servico.Fornecedor + (servico.Fornecedor == "ARK" ? servico.Agrupador : servico.Localizador) : servico.Localizador;

                        List<Dictionary<string, string>> Moedas2 = new List<Dictionary<string, string>>();
                        moeda = new Seguranca.cMoeda();
                        // The service currency is looked up by its name with special characters
                        // removed plus its sigla. The operador and operadorInverso of that
                        // currency steer the conversions below.
                        Moedas2 = moeda.BuscarMoeda(Seguranca.funcoes.RemoveCaracterEspeciais(servico.MoedaNet.Nome, true, true, true, false, false, false), servico.MoedaNet.Sigla, true);
                        // Only a rate above 1 is used; anything else becomes 1.0.
                        taxa = servico.Taxa > 1 ? Convert.ToDecimal(servico.Taxa) : 1.0m;
                        if (Moedas2.Count == 0)
                        {
                            Utils.OnException(reserva, "#Moeda não casdastrada Moeda: " + servico.MoedaNet.Nome + " - Sigla: " + servico.MoedaNet.Sigla, HttpStatusCode.BadRequest);

                        }
                        decimal Percentual = 0.00m;
                        decimal NetDireto = 0.00m;
                        decimal outros = 0.00m;
                        // These are the per-adult sale and net tariffs of the current combo row.
                        var tarifa = Servicos[i]["vladultovenda"];
                        decimal tarifa2 = 0.00m;
                        var custoNet = Servicos[i]["vladultonet"];
                        decimal custoNet2 = 0.00m;
                        if (tarifa == 0 || custoNet == 0)
                        {
                            Utils.OnException(reserva, $"# Serviço Sem valor de Tarifa: Tarifa = {tarifa} - Tarifa Net: {custoNet2}", HttpStatusCode.BadRequest);
                        }
                        string operador = Moedas2[0]["operador"];
                        string operadorInvero = Moedas2[0]["operadorInverso"];

                        #region Converter valores para real
                        // Conversion happens only for non-BRL services when converterMoeda is set.
                        // NTARIFAMO is the row tariff times pax, and with tipoVenda 0 the net is
                        // that amount minus the commission percent, e.g. 200 with comissao 10
                        // gives 180. The converted values come from calculacambio using the
                        // service rate.
                        if (servico.MoedaNet.Sigla != "BRL" && converterMoeda)
                        {
                            tarifa2 = Math.Round(Seguranca.funcoes.calculacambio(operador, tarifa, taxa), 2);
                            custoNet2 = Math.Round(Seguranca.funcoes.calculacambio(operador, custoNet, taxa), 2);

                            cvMO = Convert.ToDecimal(servico.ValorVenda);
                            CimpraVivaVendaMO = Math.Round(Seguranca.funcoes.calculacambio(operador, cvMO, taxa, 2), 2);
                            venda1.NTARIFAMO = tarifa * venda1.NPAX;
                            venda1.NTARIFA = Math.Round(Seguranca.funcoes.calculacambio(operador, venda1.NTARIFAMO, taxa, 2), 2);
                            venda1.NTARIFANETMO = tipoVenda == 1 ? custoNet : Math.Round(venda1.NTARIFAMO - ((venda1.NTARIFAMO * comissao) / 100), 2);
                            venda1.NTARIFANET = Math.Round(Seguranca.funcoes.calculacambio(operador, venda1.NTARIFANETMO, taxa, 2), 2);

                            // With tipoVenda 0 the net total is the service's whole ValorVenda
                            // less the commission percent, not the row tariff. NTOTALNET then
                            // takes the same figure.
                            venda1.NTOTALNETMO = tipoVenda == 1 ? Seguranca.funcoes.CalcularValorItem(operador, custoNet2, venda1.NPAX, 0, 2) : Math.Round(Convert.ToDecimal(servico.ValorVenda) - ((Convert.ToDecimal(servico.ValorVenda) * comissao) / 100), 2);
                            venda1.NTOTALNET = venda1.NTOTALNETMO;

                            // Records the service currency id, which then stays in effect for
                            // later rows and services.
                            idMoedaServico = Convert.ToInt32(Moedas2[0]["id"]);
                        }
                        #endregion
                        #region Moeda integrações
                        else
                        {
                            // Without conversion the row values are used as they are. NTARIFA is
                            // the per-adult tariff, while cvMO, and through it the item total, is
                            // the tariff times pax.
                            tarifa2 = tarifa;
                            custoNet2 = custoNet;
                            cvMO = Servicos[i]["vladultovenda"] * venda1.NPAX;
                            CimpraVivaVendaMO = cvMO;
                            venda1.NTARIFA = tarifa;
                            venda1.NTARIFAMO = venda1.NTARIFA;
                            venda1.NTARIFANETMO = custoNet;
                            venda1.NTARIFANET = venda1.NTARIFANETMO;
                            // The net total comes from CalcularValorItem applied to the net tariff
                            // and pax.
                            venda1.NTOTALNET = Seguranca.funcoes.CalcularValorItem(operador, custoNet2, venda1.NPAX, 0, 2);
                            venda1.NTOTALNETMO = venda1.NTOTALNET;
                        }
                        #endregion
                        // Promoter percent and due date come from static members shared by every
                        // item.
                        venda1.NPERPROMOTOR = PercentualPromotor;
                        venda1.DVENCIMENTOPROMOTOR = DataVencimentoPromotor;
                        venda1.IDMOEDA = Convert.ToInt32(Moedas2[0]["id"]);
                        venda1.NBASECOMISSAOMO = venda1.NTARIFAMO;
                        venda1.NBASECOMISSAO = venda1.NTARIFA;
                        venda1.NCOMISSAOOVERMO = 0.00m;
                        venda1.NCOMISSAOOVER = 0.00m;
                        // Normal commission is the per-adult difference between sale and net
                        // tariff, using converted values when the conversion branch ran.
                        venda1.NCOMISSAONORMALMO = tarifa2 - custoNet2;
                        venda1.NCOMISSAONORMAL = venda1.NCOMISSAONORMALMO;
                        venda1.NCOMISSAOEMPRESAMO = venda1.NCOMISSAONORMALMO;
                        venda1.NCOMISSAOEMPRESA = venda1.NCOMISSAONORMAL;
                        // E.g. commission 20 on a tariff of 100 gives 20.0000. A zero tariff
                        // yields 0 instead of dividing by zero.
                        venda1.NPERCOMISSAO = venda1.NTARIFA > 0.00m ? Math.Round((venda1.NCOMISSAONORMAL * 100) / venda1.NTARIFA, 4) : 0.00m;
                        venda1.NBASEREPASSEMO = venda1.NTARIFAMO;
                        venda1.NBASEREPASSE = venda1.NTARIFA;
                        // A repasse percent is recorded only when tipoVenda is 1.
                        venda1.NPERCOMISSAOREPASSE = tipoVenda == 1 ? comissao : 0.00m;
                        venda1.NFORMAPAGAMENTO = 1;
                        // Set to 1 when the service currency sigla equals the sigla of currency id
                        // 1, else 0.
                        venda1.NFORMALANCAMENTO = servico.MoedaNet.Sigla == Moedas[0]["sigla"] ? 1 : 0;
                        // An exchange rate is recorded only when idMoedaServico is above 1.
                        venda1.NCAMBIOCLIENTE = idMoedaServico > 1 ? taxa : 0.00m;
                        venda1.NCAMBIOFORNECEDOR = idMoedaServico > 1 ? taxa : 0.00m;

                        // Discount is computed on both the original and the converted sale value,
                        // each with a zero second argument. The stored percent is the one from the
                        // original value.
                        decimal descontoMO = CalcularDescontoPorItem(cvMO, 0.00m, out decimal pDescontoMO);
                        decimal descontoRV = CalcularDescontoPorItem(CimpraVivaVendaMO, 0.00m, out decimal pDescontoRV);

                        venda1.NCOMISSAOPROMOTORMO = Math.Round((venda1.NTARIFAMO * venda1.NPERPROMOTOR) / 100, 2);
                        venda1.NCOMISSAOPROMOTOR = Math.Round((venda1.NTARIFA * venda1.NPERPROMOTOR) / 100, 2);
                        // IRRF is converted only when the rate is above 1, and its percent is
                        // taken relative to NTOTALNET.
                        decimal valorIRRFmo = taxa > 1 ? Math.Round(Seguranca.funcoes.calculacambio(operador, Convert.ToDecimal(servico.ValorIRRF), taxa, 2), 2) : Convert.ToDecimal(servico.ValorIRRF);
                        venda1.NPERIRRF = CalcularPercentualIRRF(valorIRRFmo, venda1.NTOTALNET);
                        venda1.NVALORIRRFMO = valorIRRFmo;
                        venda1.NVALORIRRF = valorIRRFmo;
                        venda1.NVALORDESCONTOMO = descontoMO;
                        venda1.NVALORDESCONTO = descontoMO;
                        venda1.NPERDESCONTO = pDescontoMO;
                        // Extras are computed through CalcularValorTermometro only when tipoVenda
                        // is 1; otherwise they are zero.
                        venda1.NADICEXTRASMO = tipoVenda == 1 ? CalcularValorTermometro(reserva, CimpraVivaVendaMO) : 0.00m;
                        venda1.NADICEXTRAS = venda1.NADICEXTRASMO;
                        // The extras profit is perextralucro percent of the extras, e.g. extras 50
                        // at 10 percent give 5. NRAV then spreads the remainder over pax: (50 - 5)
                        // / NPAX.
                        venda1.NADICEXTRASLUCROMO = Math.Round((((venda1.NADICEXTRASMO) * (perextralucro)) / 100), 2);
                        venda1.NADICEXTRASLUCRO = Math.Round((((venda1.NADICEXTRAS) * (perextralucro)) / 100), 2);
                        venda1.NRAVMO = Math.Round(venda1.NADICEXTRAS > 0.00m ? (venda1.NADICEXTRAS - venda1.NADICEXTRASLUCRO) / venda1.NPAX : 0.00m, 2);
                        venda1.NRAV = Math.Round(venda1.NADICEXTRAS > 0.00m ? (venda1.NADICEXTRAS - venda1.NADICEXTRASLUCRO) / venda1.NPAX : 0.00m, 2);
                        // With tipoVenda 1 the repasse commission is the commission percent of
                        // NTARIFA, and NRAV is added to it. Otherwise both are zero.
                        decimal Comissao = tipoVenda == 1 ? Math.Round((venda1.NTARIFA * comissao) / 100, 2) : 0.00m;
                        venda1.NCOMISSAOREPASSEMO = tipoVenda == 1 ? Comissao + venda1.NRAV : 0.00m;
                        venda1.NCOMISSAOREPASSE = venda1.NCOMISSAOREPASSEMO;
                        venda1.NCOMISSAONORMALREPASSEMO = venda1.NCOMISSAOREPASSEMO;
                        venda1.NCOMISSAONORMALREPASSE = venda1.NCOMISSAOREPASSE;
                        venda1.NCOMISSAOREMARCREPASSEMO = 0.00m;
                        venda1.NCOMISSAOREMARCREPASSE = 0.00m;
                        // Profit is the normal commission minus the repasse commission and the
                        // promoter commission, plus the extras profit per pax.
                        venda1.NLUCROVENDAMO = venda1.NCOMISSAONORMAL - Comissao - venda1.NCOMISSAOPROMOTOR + Math.Round((venda1.NADICEXTRASLUCRO / venda1.NPAX), 2);

                        venda1.NLUCROVENDA = venda1.NLUCROVENDAMO;
                        // The item total is the sale value minus discount, plus IRRF and extras.
                        // The MO total converts it back with the inverse operator.
                        venda1.NTOTALITEM = CimpraVivaVendaMO - descontoRV + venda1.NVALORIRRF + venda1.NADICEXTRAS;
                        venda1.NTOTALITEMMO = Math.Round(Seguranca.funcoes.calculacambio(operadorInvero, venda1.NTOTALITEM, taxa, 2), 2);
                        // With tipoVenda 0 and a direct supplier payment, the payment is split by
                        // each item's share of the reservation total. An item of 300 in a total of
                        // 1000 is 30 percent, so of a direct payment of 200 it takes 60, which is
                        // taken off its net, and outros becomes 1000 - 60 = 940.
                        if (tipoVenda == 0 && pagamentoDiretoFornecedor > 0.00m)
                        {

                            Percentual = Math.Round((venda1.NTOTALITEM * 100) / Convert.ToDecimal(reserva.ValorTotal), 2);
                            NetDireto = Math.Round((pagamentoDiretoFornecedor * Percentual) / 100, 2);
                            outros = Math.Round(Convert.ToDecimal(reserva.ValorTotal) - NetDireto, 2);
                            venda1.NTOTALNET = venda1.NTOTALNET - NetDireto;
                            venda1.NTOTALNETMO = venda1.NTOTALNET;
                        }
                        // With tipoVenda 0 these take the split above, or zero when there is no
                        // direct payment.
                        venda1.NPAGODIRETO = tipoVenda == 1 ? venda1.NTOTALITEM : NetDireto;
                        venda1.NPAGODIRETOMO = tipoVenda == 1 ? venda1.NTOTALITEM : NetDireto;
                        venda1.NPAGOOUTROSMO = tipoVenda == 1 ? venda1.NTOTALITEM : outros;
                        venda1.NPAGOOUTROS = tipoVenda == 1 ? venda1.NTOTALITEM : outros;
                        // Client net is the sale value plus extras, IRRF and the direct share,
                        // minus the repasse commission times pax.
                        venda1.NETCLIENTEMO = CimpraVivaVendaMO + venda1.NADICEXTRAS - venda1.NCOMISSAOREPASSE * venda1.NPAX + venda1.NVALORIRRF + NetDireto;
                        venda1.NETCLIENTE = CimpraVivaVendaMO + venda1.NADICEXTRAS - venda1.NCOMISSAOREPASSE * venda1.NPAX + venda1.NVALORIRRF + NetDireto;
                        venda1.NTAXADUCOB = 0.00m;
                        venda1.NSEGUROSCOB = 0.00m;
                        venda1.NOUTRASTAXASCOB = 0.00m;;
                        venda1.NCOMISSAOOVERCOB = 0.00m;
                        venda1.NTAXACCCFCOB = 0.00m;
                        venda1.NPAGODIRETOCOB = 0.00m;
                        // COB values use the local-currency fields when idMoedaServico is 1 and
                        // the MO fields otherwise.
                        venda1.IDMOEDACOB = idMoedaServico;
                        venda1.NTARIFACOB = idMoedaServico == 1 ? venda1.NTARIFA : venda1.NTARIFAMO;
                        venda1.NTARIFANETCOB = idMoedaServico == 1 ? venda1.NTARIFANET : venda1.NTARIFANETMO;
                        venda1.NTAXAEMBARQUECOB = 0.00m;
                        venda1.NCOMISSAONORMALCOB = idMoedaServico == 1 ? venda1.NCOMISSAONORMAL : venda1.NCOMISSAONORMALMO;
                        venda1.NCOMISSAOEMPRESACOB = idMoedaServico == 1 ? venda1.NCOMISSAOEMPRESA : venda1.NCOMISSAOEMPRESAMO;
                        venda1.NTOTALNETCOB = idMoedaServico == 1 ? venda1.NTOTALNET : venda1.NTOTALNETMO;
                        // The reservation id is stored as the importer reference of the item.
                        venda1.NIMPORTADORVENDA = reserva.Id.ToString();
                        ListaDeServicos.Add(venda1);
                    }

                }
            }
            // Passengers are added once, after all services, and the pax count returned by
            // reference is kept in TotalPaxReceptivo.
            AdicionarPaxComboReceptivo(reserva, ref ListaDePaxs, ref pax);
            TotalPaxReceptivo = pax;
        }
    }
}
