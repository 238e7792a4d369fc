/*
 * Turns a booking fetched from a portal by locator into a sale with payments, passengers and
 * items, and reports a locator that an earlier sale already used. ImportarFenvaVex holds one lock
 * for the whole run and resets static working state. It then loads and validates the booking and
 * reads system parameters, and may attach the booking to an existing sale. Next it builds the sale
 * and its payments, followed by category item lists. Each loader advances one shared item sequence
 * and adds to shared profitability and net totals before a single save call.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Net;
using System.Security.Policy;

namespace API.Model
{
    public static partial class IntegracaoFenvaVex
    {
        private static List<string> BilheteAereo;
        private static Juros JurosTaxas;
        private static int idEmissorItem;
        private static int idCategoriaComissao;
        /// <summary>
        /// Shared by every ImportarFenvaVex call so that only one import at a time reads and writes
        /// the static working fields.
        /// </summary>
        private static readonly object importacaoLock = new object();
        public static HttpStatusCode StatusCode { get; set; }
        public static string Menssagem { get; set; }
        public static int Venda { get; set; }
        /// <summary>
        /// Looks up the locator with the second argument set to true; any row found means a sale
        /// already holds it, and the first row's IDVENDA goes into the message.
        /// </summary>
        public static void ValidarLocalizador(string localizador)
        {
            Seguranca.cVendaItensEmissivo vie = new Seguranca.cVendaItensEmissivo();
            // The duplicate-locator exception is caught here together with any failure of the
            // lookup itself, and both reach Utils.OnException with BadRequest.
            try
            {
                List<Dictionary<string, string>> dadosLoc = vie.ValidarLocazador(localizador, true);
                if (dadosLoc.Any())
                    throw new Exception("#Localizador <b>" + localizador + "</b> não importado </p> O localizador foi importado na venda <b>" + dadosLoc[0]["IDVENDA"] + "</b>");
            }
            catch(Exception ex)
            {
                Utils.OnException("#" + ex.Message, HttpStatusCode.BadRequest, true);
            }
        }

        public static void ImportarFenvaVex(int localizador, Token token, ParametrosManuais param, ref string vendas)
        {
            lock (importacaoLock)
            {
            // The static fields reset here keep their values between calls, so without these
            // resets one import would inherit flags or the phone number of the previous one.
            vendas = "";
            telefonePax = "";
            TaxaAdicionada = false;
            valorTaxaUasa = false;
            int status = 0;
            int sequancia = 1;

            ReservaFenvaVex reserva = new ReservaFenvaVex();
            // The status is passed by reference, so the fetch can set it; it is not read again in
            // this method.
            reserva = BuscarReservaCompraFacil(localizador, token, ref status, param);
            ValidarItensDaReserva(reserva);
            // Every item category is tested, and a booking is reported as BadRequest only when all
            // nine lists are empty.
            if (!reserva.Hoteis.Any() && !reserva.Aereos.Any() && !reserva.Servicos.Any() && !reserva.PacoteReservas.Any() && !reserva.OfflineProdutos.Any() && !reserva.Seguros.Any() && !reserva.Carros.Any() && !reserva.Circuitos.Any() && !reserva.BetoCarreroIngressos.Any())
                Utils.OnException(reserva, "#Não é possível importar reserva sem itens", System.Net.HttpStatusCode.BadRequest);
            // Decided once here and passed to every builder below, so all items of one import
            // share the same operator mode.
            int ImportarPorOperadora = VerificarImportacaoPorOperadora(param);

            // A booking with no payment entries is reported with PaymentRequired, since
            // GerarPagamento below builds the sale's payments from this list.
            if (reserva.Pagamentos.Count == 0)
                Utils.OnException(reserva, string.Format("#Portal não está retornando o tipos de pagamento. Reserva{0}", reserva.Id), System.Net.HttpStatusCode.PaymentRequired);
            #region Venda, Pagamento, Programado Pagamento   
            decimal rentabilidade = 0.00M;
            decimal totalLiquidoMCO = 0.00M;

            using (var parametros = new Seguranca.cParametros())
            {
                parametros.addWhere("nmparametro", "tipovalores");
                parametros.CarregarObj();
                // Currency conversion is switched on only when the tipovalores parameter is
                // missing or empty.
                converterMoeda = string.IsNullOrEmpty(parametros.vlparametro) ? true : false;

                parametros.AllClean();
                parametros.addWhere("nmparametro", "Servidor");
                parametros.CarregarObj();
                Servidor = parametros.vlparametro;

                parametros.AllClean();
                parametros.addWhere("nmparametro", "FornecedorAereoCiaValidadora");
                parametros.Carregar();
                // False when the parameter is empty; otherwise its text must parse as a boolean,
                // and Convert.ToBoolean throws on any other value.
                FornecedorAereoCiaValidadora = (!string.IsNullOrEmpty(parametros.getValorAsString("vlparametro")) 
                    && Convert.ToBoolean(parametros.getValorAsString("vlparametro")));
            }
            nomePaxPrincipal = "";
            temPaxPrincipal = false;
            isComboReceptivo = false;
            idComboReceptivo = 0;


            // Only on the MMC server is the booking matched to an existing sale by the paying
            // passenger's name.
            if(Servidor == "MMC")
            {
                // The name is overwritten on each pass, so with several payments the last payer's
                // name is the one that is used.
                foreach (var pax in reserva.Pagamentos)
                {
                    nomePaxPrincipal = pax.PaxPagante.Nome.ToUpper() + " " + pax.PaxPagante.Sobrenome.ToUpper();
                }

                // A sale number given by the caller takes priority, and the name search runs only
                // when none was given.
                if(param.Venda == 0)
                {
                    Seguranca.cVendasMes vm = new Seguranca.cVendasMes();
                    var lstPaxPrincipal = vm.buscaVendaPorNomePaxMMCPortal(nomePaxPrincipal);
                    if(lstPaxPrincipal.Count > 0)
                    {
                        // When several sales match the name, the first row returned is used.
                        param.Venda = Convert.ToInt32(lstPaxPrincipal[0]["idVenda"]);
                        temPaxPrincipal = true;
                    }
                    vm.fechaTransacao();                    
                }
            }

            // When adding to an existing sale, numbering continues after its items; for example, a
            // highest sequence of 3 makes the first new item 4.
            if (param.Venda > 0)
            {
                Seguranca.cVendaItensEmissivo seqvie = new Seguranca.cVendaItensEmissivo();
                try
                {
                    sequancia = seqvie.BuscarSequenciaDeItens(param.Venda) + 1;
                }
                catch (Exception)
                {
                    seqvie.fechaConexao();
                }
            }

            // Discounts and the promoter commission are worked out before the sale is generated,
            // because GerarVendaEmissivo builds from the booking they act on.
            CalcularDescontoPromocional(reserva);

            rentabilidade = 0.00M;
            totalLiquidoMCO = 0.00M;
            Dictionary<string, object> dataInicioEmissao = new Dictionary<string, object>();
            decimal pgCreditoLoja = 0.00M;
            
            BuscarPercentualComissaoPromotor(reserva);

            VendasEmissivo venda = GerarVendaEmissivo(reserva, param, ref rentabilidade, ImportarPorOperadora, ref dataInicioEmissao, ref totalLiquidoMCO);
            
            List<Pagamentos> listaPagamento = GerarPagamento(reserva, venda, ref pgCreditoLoja, param, ImportarPorOperadora);

            // The store-credit amount is filled in by GerarPagamento, so the repasse due date can
            // only be computed after the payments exist.
            venda.nPagoCreditoLoja = pgCreditoLoja;
            venda.dVencimentoRepasse = Seguranca.cVendasEmissivo.calculaVencimentoRepasse(venda.idEmpresa, Convert.ToDateTime(reserva.DataPagamento), venda.dVencimentoUnico, pgCreditoLoja);
            #endregion

            List<VendaPax> listVendaPaxHotel = new List<VendaPax>();            
            List<VendaPax> listVendaPaxAereo = new List<VendaPax>();
            List<VendaPax> listVendaPaxServico = new List<VendaPax>();

            // Package hotel and service data is prepared before the hotel and service loaders run.
            CarregarDadosPacoteReservaHotelSevicos(reserva);
            // Each loader takes the item sequence by reference and continues numbering where the
            // previous one stopped, so changing the order renumbers the items.
            var listVendaItensHotel = CarregarDadosHoteis(reserva, venda, ref sequancia, ref listVendaPaxHotel, ref rentabilidade, ImportarPorOperadora, dataInicioEmissao, ref totalLiquidoMCO);
            var listVendaItensAereo = CarregarDadosAereos(reserva, venda, ref sequancia, ref listVendaPaxAereo, ref rentabilidade, ImportarPorOperadora, ref totalLiquidoMCO);
            var listVendaItensServico = CarregarDadosServicos(reserva, venda, ref sequancia, ref listVendaPaxServico, ref rentabilidade, ImportarPorOperadora, dataInicioEmissao, ref totalLiquidoMCO, param);
            
            // Package flights, offline products, insurance, cars and circuits append to the same
            // air, hotel and service lists built above.
            CarregarDadosPacotesRervaAereo(reserva,venda, ref listVendaItensAereo,ref listVendaPaxAereo,ref sequancia, ImportarPorOperadora, ref rentabilidade);
            CarregarDadosOffline(reserva, venda, ref listVendaItensAereo, ref listVendaItensHotel,
                ref listVendaItensServico, ref sequancia, ImportarPorOperadora,
                ref rentabilidade, dataInicioEmissao, ref listVendaPaxHotel, ref listVendaPaxServico, ref listVendaPaxAereo, ref totalLiquidoMCO);
            CarregarDadosSeguros(reserva, venda, ref listVendaItensServico, ref sequancia, ref listVendaPaxServico, ImportarPorOperadora, ref rentabilidade, dataInicioEmissao, ref totalLiquidoMCO);
            CarregarDadosCarros(reserva, venda, ref listVendaItensServico, ref sequancia, ref listVendaPaxServico, ImportarPorOperadora, ref rentabilidade, dataInicioEmissao, ref totalLiquidoMCO);
            CarregarDadosCircuito(reserva, venda, ref listVendaItensServico, ref sequancia, ref listVendaPaxServico, ImportarPorOperadora, ref rentabilidade, dataInicioEmissao, ref totalLiquidoMCO);
            // The Beto Carrero loader runs only when the booking has tickets.
            if (reserva.BetoCarreroIngressos.Count() > 0)
            {
                CarregarDadosBetoCarrero(reserva, venda, ref listVendaItensServico, ref sequancia, ref listVendaPaxServico, ImportarPorOperadora, ref rentabilidade, dataInicioEmissao, ref totalLiquidoMCO);
            }


            // Bookings with flreceptivo at zero are saved through salvarVenda, and all others
            // through salvarVendaReceptivo, both with the same lists.
            if (flreceptivo == 0)
                salvarVenda(reserva, venda, listaPagamento, listVendaItensHotel, listVendaPaxHotel, listVendaItensAereo, listVendaPaxAereo,
                    listVendaItensServico, listVendaPaxServico, param, ref vendas, ImportarPorOperadora);
            else
                salvarVendaReceptivo(reserva, venda, listaPagamento, listVendaItensHotel, listVendaPaxHotel, listVendaItensAereo, 
                    listVendaPaxAereo, listVendaItensServico, listVendaPaxServico, param, ref vendas, ImportarPorOperadora);
            }
        }
        /// <summary>
        /// Makes sure the agency maps to a registered person, first by CodigoERP and then by CNPJ,
        /// and rewrites CodigoERP with the id that was found.
        /// </summary>
        private static void ValidarItensDaReserva(ReservaFenvaVex reserva)
        {
            using (Seguranca.cPessoas pessoa = new Seguranca.cPessoas())
            {
                if (string.IsNullOrEmpty(reserva.Agencia.CodigoERP.ToString()))
                    Utils.OnException(reserva, "#Agência: " + reserva.Agencia.NomeFantasia + " não tem o CodigoERP cadastrado.", System.Net.HttpStatusCode.BadRequest);

                pessoa.addWhere("idpessoa", reserva.Agencia.CodigoERP);
                pessoa.Carregar();
                if (!pessoa.temregistro)
                {
                    if (string.IsNullOrEmpty(reserva.Agencia.CNPJ))
                        Utils.OnException(reserva, "#Agência: " + reserva.Agencia.NomeFantasia + " Não tem documento cadastrado", System.Net.HttpStatusCode.BadRequest);

                    pessoa.AllClean();
                    // Special characters are stripped from the CNPJ before the search.
                    pessoa.addWhere("dscnpjcpf", Seguranca.funcoes.RemoveCaracterEspeciais(reserva.Agencia.CNPJ));
                    pessoa.CarregarObj();
                    if (!pessoa.temregistro)
                        Utils.OnException(reserva, string.Format("#Agência: {0} está com o CodigoERP invalido: {1} E CNPJ {2} não foi cadastrado no Briverix.",
                            reserva.Agencia.NomeFantasia, reserva.Agencia.CodigoERP, reserva.Agencia.CNPJ), System.Net.HttpStatusCode.BadRequest);

                    // Later steps then see the id of the person matched by CNPJ in place of the
                    // CodigoERP that did not match.
                    reserva.Agencia.CodigoERP = pessoa.idPessoa;
                }
            }            

            if (reserva.Hoteis.Count == 0 && reserva.Aereos.Count == 0 && reserva.Servicos.Count == 0 && reserva.PacoteReservas.Count == 0 && reserva.OfflineProdutos.Count == 0 && reserva.Seguros.Count == 0 && reserva.Carros.Count == 0 && reserva.Circuitos.Count == 0 && reserva.BetoCarreroIngressos.Count == 0)
                Utils.OnException(reserva, "#Não é possível importar reserva sem serviços.", System.Net.HttpStatusCode.BadRequest);
        }
        /// <summary>
        /// Reads the accounting parameters of the caller's unit; for example, unit 0 returns 1
        /// while unit 5 returns that unit's nImportaNetCF value.
        /// </summary>
        private static int VerificarImportacaoPorOperadora(ParametrosManuais param)
        {
            Seguranca.cParametrosContabeis params1 = new Seguranca.cParametrosContabeis();
            params1.addWhere("idunidade", param.Unidade);
            params1.CarregarObj();
            // The query runs and the connection is closed even when the unit is 0 and the loaded
            // value is ignored.
            params1.fechaConexao();

            if (param.Unidade != 0)
                return params1.nImportaNetCF;
            return 1;
        }
    }
}
