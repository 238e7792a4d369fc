/*
 * Provides an authorized HTTP API under the "Vendas" prefix for two jobs: recording
 * receptive-tourism sale items, and reading sales, passengers, users and fares back out. The write
 * path goes from the POST CadastrarVendasReceptivo into SalvarItens. There, every data-access
 * object is built on the transaction held by one cVendasEmissivo, which is then committed or
 * rolled back as a whole. The import path validates the request, loads item rows for a sale id and
 * date range, and attaches passengers per sale. It then flags the returned sales as imported in a
 * separate update. Several steps parse User.Identity.Name as an integer id, so the authenticated
 * name must be numeric.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using API.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seguranca;

namespace API.Controller
{   
    [RoutePrefix("Vendas")]
    public partial class VendasController : ApiController {

        /// <summary>
        /// Accepts a sale id in the route and returns no content. The POST overload with the same
        /// route name is the one that saves items.
        /// </summary>
        [Authorize]
        [HttpGet]
        [RouteAttribute("CadastrarVendasReceptivo/{id}")]
        public void CadastrarVendasReceptivo(string id)
        {
        }

        [Authorize]
        [RouteAttribute("BuscaVendasporUsuario")]
        [HttpPost]
        public List<Dictionary<string, string>> BuscaVendasporUsuario()
        {
            cVendasMes usuario = new cVendasMes();
            // The authenticated identity name is the caller's numeric id. Convert.ToInt32 throws a
            // FormatException if the name is not a number.
            int idusuario = Convert.ToInt32(User.Identity.Name);

            var t = usuario.buscaVendasMotorista(idusuario);

            return t;
        }

        /// <summary>
        /// This action carries no [Authorize] attribute, unlike the other data actions in this
        /// controller.
        /// </summary>
        [RouteAttribute("StatusServicos")]
        [HttpGet]
        public List<Dictionary<string, string>> StatusServicos(){
            cStatusServicos st = new cStatusServicos();
            var t = st.ListaStatusServico();
            return t;
        }

        [Authorize]
        [RouteAttribute("CadastrarVendasReceptivo/")]
        [HttpPost]
        public JObject CadastrarVendasReceptivo([FromBody] Vendas request)
        {            
            var venda = request;

            // This object owns the database transaction. SalvarItens passes its trasacao to every
            // helper it builds, so all item writes commit or roll back together.
            cVendasEmissivo res = new cVendasEmissivo();

            try
            {   
               
                SalvarItens(res, venda);
                
                // The commit runs only after every item in the request has been saved. An
                // exception from any item jumps to the catch, which rolls the whole batch back.
                res.fechaTransacao();                

                return JObject.Parse("{\"codigoretorno\" : \"0\", \"msg\" : \"\"}");
            }
            catch (Exception err) 
            {
                res.cancelaTransacao();
                // Failure is reported in the response body with codigoretorno "1" and the
                // exception message. Success uses "0" with an empty msg.
                return JObject.Parse("{\"codigoretorno\" : \"1\", \"msg\" : \"" + err.Message + "\"}");
            }

        }
               

        /// <summary>
        /// Copies numparcelas from each payment onto the sale. With payments of 2 and then 4
        /// installments, nparcelasCredLoja ends at 4, because the last payment wins.
        /// </summary>
        private void SalvarPagamento(cVendasEmissivo venda, VendasReceptivo vendas)
        {
            var pagamento = new cParcelasDaVenda(venda.trasacao);
           
            foreach (var pg in vendas.pagamentos)
            {
                venda.nparcelasCredLoja = pg.numparcelas;
            }

        }

        private void SalvarItens(cVendasEmissivo venda, Vendas vendas)
        {

            // item holds the row being written and is replaced after each insert. itens is used
            // only to run the sequence query.
            var item = new cVendaItensReceptivo(venda.trasacao);
            var itens = new cVendaItensReceptivo(venda.trasacao);
            var pessoa = new cPessoas(venda.trasacao);
            var status = new cStatusServicos(venda.trasacao);
          
            // The next item sequence is the sale's highest idseqitens plus one, or 1 when the sale
            // has no items, since isnull maps the empty max to 0. For existing items 1, 2 and 3
            // the result is 4. The query runs again for each new item, inside the same
            // transaction, so consecutive inserts get 4, 5 and so on.
            string sql = string.Format("select isnull(max(idseqitens),0)+1 as Seq from vendaitens where idvenda = {0} ", vendas.Venda);
            
            foreach (var itensSalvar in vendas.Itens)
            {
                int idStatusServico = itensSalvar.idStatusServico;
               
                // status is reused across iterations, so it is cleared before the new where clause
                // is added and the row is loaded.
                status.AllClean();
                status.addWhere("idstatusservico", idStatusServico);
                status.CarregarObj();

                item.IDSTATUSSERVICO = status.idstatusservico;
                // A REMARCACAO status does not insert a row. It reloads the existing item matched
                // by IDITEM and IDVENDA and changes only its status, presentation and service date
                // and time. No tariff, counts or totals are touched.
                if (status.flinterno == "REMARCACAO"){

                     item.AllClean();
                            item.addWhere("IDITEM", itensSalvar.Item);
                            item.addWhere("IDVENDA", vendas.Venda);
                            item.Carregar();
                            item.addCampo("IDSTATUSSERVICO", idStatusServico, true);
                            item.addCampo("DATAAPRESENTACAO", Convert.ToDateTime(itensSalvar.DataApresentacao), true);
                            item.addCampo("HORAAPRESENTACAO", itensSalvar.HoraApresentacao.ToString(), true);
                            item.addCampo("DDATAIN", Convert.ToDateTime(itensSalvar.DataServico), true);
                            item.addCampo("DSHORAIN", itensSalvar.HoraServico.ToString(), true);
                            // Writes the fields added with addCampo to the row selected by the
                            // where clauses above, recording the caller's id.
                            item.Update(Convert.ToInt32(User.Identity.Name));

                }else{

                // The max aggregate always yields one row, so reading Rows[0][0] gets the computed
                // sequence number.
                item.IDSEQITENS = Convert.ToInt32(itens.executaQuerySql(sql, true).Rows[0][0]);
                item.IDVENDA = vendas.Venda;
                // The tariff row chosen by idTarifario supplies the service and supplier ids for
                // the new item.
                var tarifa = new cTarifaServicos(venda.trasacao);

                tarifa.AllClean();
                tarifa.addWhere("idtarifaservicos", itensSalvar.idTarifario);
                tarifa.Carregar();

                item.IDSERVICO = tarifa.getValorAsInt("idservico");
                item.IDFORNECEDOR = tarifa.getValorAsInt("idfornecedor");
                // Fixed markers for items created through this API: TIPOVENDA "EXTRA",
                // flaplicativo 1, IDLEADSPDV 1 and ORIGEM "ITENS".
                item.TIPOVENDA = "EXTRA";
                item.flaplicativo = 1;
                item.DDATARESERVA = itensSalvar.DataReserva;
                item.DATAAPRESENTACAO = Convert.ToDateTime(itensSalvar.DataApresentacao);
                item.HORAAPRESENTACAO = itensSalvar.HoraApresentacao.ToString();
                item.DDATAIN = Convert.ToDateTime(itensSalvar.DataServico);
                item.DSHORAIN = itensSalvar.HoraServico.ToString();
                item.IDLEADSPDV = 1;
                item.ORIGEM = "ITENS";

                int idUsuario  = Convert.ToInt32(User.Identity.Name);
                pessoa.AllClean();
                pessoa.addWhere("idPessoa",idUsuario);
                // Loads the caller's person record. The unit is copied only when a record exists;
                // otherwise IDUNIDADE keeps the value of the freshly created item object.
                pessoa.CarregarObj();

                if (pessoa.temregistro){
                    item.IDUNIDADE = pessoa.idunidade;
                } 

                // The caller is recorded at once as issuer, guide and driver of the item.
                item.idEmissorItem = idUsuario; 
                item.IDGUIA = idUsuario;
                item.idMotorista = idUsuario;
                item.idTipoTransfer =1;
                item.IDCATEGORIACOMISSAO = 2;
                item.IDMOEDA = 1;
                item.IDMOEDANET = 1;
                // Both exchange rates are fixed at 1.00, so each MO value equals its base value.
                // For example, an ADTVenda of 150.00 divided by 1.00 gives an NTARIFAADTMO of
                // 150.00.
                item.NCAMBIOCLIENTE = 1.00M;
                item.NCAMBIOFORNECEDOR = 1.00M;


                item.NADT = itensSalvar.Adulto;
                item.NCHD = itensSalvar.CHD;
                item.NMIDADE = itensSalvar.MelhorIdade;
                item.NCOLO = itensSalvar.Reduzida;
                item.FREE = itensSalvar.FREE;
                // The passenger count is the sum of all five categories. For 2 adults, 1 child, 0
                // reduced, 1 senior and 0 free, NPAX is 4, and NQUANTIDADE is set to the same 4.
                item.NPAX = item.NADT + item.NCHD + item.NCOLO + item.NMIDADE +item.FREE;
                item.NQUANTIDADE =  item.NPAX;
                item.NTARIFAADT = itensSalvar.ADTVenda;
                item.NTARIFACHD = itensSalvar.CHDVenda;
                item.NTARIFACOLO = itensSalvar.ReduzidaVenda;
                item.NTARIFAMIDADE = itensSalvar.MelhorIdadeVenda;
                item.NTARIFAADTMO = itensSalvar.ADTVenda / item.NCAMBIOCLIENTE;
                item.NTARIFACHDMO = itensSalvar.CHDVenda / item.NCAMBIOCLIENTE;
                item.NTARIFACOLOMO = itensSalvar.ReduzidaVenda / item.NCAMBIOCLIENTE;
                item.NTARIFAMIDADEMO = itensSalvar.MelhorIdadeVenda / item.NCAMBIOCLIENTE;
                
                // Every discount field is zeroed first, so items whose status is not CONFIRMADO
                // are stored with no discount.
                item.VLADTDESCONTO = 0.00M;
                item.VLCHDDESCONTO = 0.00M;
                item.VLCOLODESCONTO = 0.00M;
                item.VLMIDESCONTO = 0.00M;                
                item.NVALORDESCONTO = 0.00M;
                item.NTOTALDESCONTO = 0.00M;

                item.VLADTDESCONTOMO = 0.00M;
                item.VLCHDDESCONTOMO = 0.00M;
                item.VLCOLODESCONTOMO = 0.00M;
                item.VLMIDESCONTOMO = 0.00M;                
                item.NVALORDESCONTOMO = 0.00M;
                item.NTOTALDESCONTOMO = 0.00M;

                // Only a CONFIRMADO status copies the per-category discounts from the request, in
                // both the base and the MO fields.
                if (status.flinterno == "CONFIRMADO") {

                    item.VLADTDESCONTO = itensSalvar.ADTDesconto;
                    item.VLCHDDESCONTO = itensSalvar.CHDDesconto;
                    item.VLCOLODESCONTO = itensSalvar.ReduzidaDesconto;
                    item.VLMIDESCONTO = itensSalvar.MelhorIdadeDesconto;

                    item.VLADTDESCONTOMO = itensSalvar.ADTDesconto / item.NCAMBIOCLIENTE;
                    item.VLCHDDESCONTOMO = itensSalvar.CHDDesconto / item.NCAMBIOCLIENTE;
                    item.VLCOLODESCONTOMO = itensSalvar.ReduzidaDesconto / item.NCAMBIOCLIENTE;
                    item.VLMIDESCONTOMO = itensSalvar.MelhorIdadeDesconto / item.NCAMBIOCLIENTE;
                }
               
                var sumTotal = itensSalvar.ADTVenda - (itensSalvar.ADTDesconto * itensSalvar.Adulto) ;
                    
                // The item total adds the four category tariffs as sent. Tariffs of 100, 50, 0 and
                // 80 give 230.
                item.NTOTALITEM = item.NTARIFAADT + item.NTARIFACHD + item.NTARIFACOLO + item.NTARIFAMIDADE;
                // The row must be inserted before CalcularTotaisItem, because that call uses
                // item.chave from the saved row.
                item.InsertObj(Convert.ToInt32(User.Identity.Name),true);

                item.CalcularTotaisItem(venda.trasacao, item.chave,1,0, 0.00M);
                // A fresh object for each iteration keeps fields set for one item from carrying
                // into the next insert.
                item = new cVendaItensReceptivo(venda.trasacao);
                }
            }

                
        }

        /// <summary>
        /// Marks the sale as a processed draft of the receptive system. A sale id and an insert
        /// happen only when the incoming idvenda is 0; otherwise nothing is written.
        /// </summary>
        private void SalvarVenda(cVendasEmissivo venda, VendasReceptivo vendas)
        {
            var usuario = new cUsuario(venda.trasacao);
            
            venda.nSituacao = cVendasMes.RASCUNHO;
            venda.nSituacaoProcessada = 1;
            venda.nSistema = cVendasMes.RECEPTIVO;

            if (vendas.idvenda == 0)
            {
                venda.idVenda = cSequenciaControle.gerarSeqVenda(venda.trasacao, Convert.ToInt32(User.Identity.Name));
                // The inclusion stamp is the current time as two-digit day/month/year and
                // hour:minute:second, followed by the user's name in upper case.
                venda.dsIncluiu = DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + " " + usuario.getValorAsString("nmusuario").ToUpper();
                venda.dDataEmissao = Convert.ToDateTime(vendas.dataEmissao);
                venda.idEmpresa = 1;
                venda.InsertObj(Convert.ToInt32(User.Identity.Name), true);
            }

        }

        [Authorize]
        [RouteAttribute("DadosDoUsuario")]
        [HttpGet]
        public List<Dictionary<string, string>> DadosDoUsuario()
        {
            var cUsuario = new cUsuario();
            // Passes the raw identity name string, with no conversion to int here.
            var t = cUsuario.ListaDadosDoUsuario(User.Identity.Name);

            return t;
        }

        [Authorize]
        [HttpGet]
        [RouteAttribute("GetTarifario")]
        public List<Dictionary<string, string>> GetTarifario() {
            var forma = new cFormadePagamento();
            
            var t = forma.GetTarifario();
            
            return t;
        }

        [Authorize]
        [RouteAttribute("ImportarVendas")]
        [HttpPost]
        public List<VendasReceptivoTodos> ImportarVendasPorPerodo([FromBody] JObject venda)
        {
            // The body is re-serialized and read into importador. Validation runs before any rows
            // are loaded.
            var importaVenda = JsonConvert.DeserializeObject<importador>(venda.ToString());

            ValidarEntradaDoImportador(importaVenda);
            return CarregarVendasReceptivo(importaVenda);
        }

        [Authorize]
        [RouteAttribute("BuscaListaPax")]
        [HttpPost]
        public List<Dictionary<string, string>> BuscaListaPax(JObject data)
        {
            var paxBusca = new cVendaPax();
            // The service date is normalized to a yyyy-MM-dd string before the lookup.
            var dataServico = Convert.ToDateTime(data["dataServico"]).ToString("yyyy-MM-dd");
            var idguia = Convert.ToInt32(data["idguia"]);

            var t = paxBusca.BuscaListaPax(dataServico, idguia);

            return t;

        }

        /// <summary>
        /// Produces one entry per item row, so a sale with three items appears three times. Its
        /// passengers are loaded again for each of those rows. Every returned sale is then flagged
        /// as imported.
        /// </summary>
        private List<VendasReceptivoTodos> CarregarVendasReceptivo(importador venda)
        {
            var vendas = new cVendaItensReceptivo();
            var t = vendas.CarregarVendasReceptivo(venda.idVenda, venda.dataInicial, venda.dataFinal);
            var listIdVenda = new List<int>();
            var vendasReceptivo = new List<VendasReceptivoTodos>();
            foreach (var itens in t)
            {
                var venda2 = new VendasReceptivoTodos();
                venda2.idvenda = Convert.ToInt32(itens["idVenda"]);
                // Keeps only the text before the first space, dropping the time part of the
                // inclusion value.
                venda2.dataInclusao = itens["dataInclusao"].Split(' ')[0];
                venda2.dataEmissao = itens["dataEmissao"];
                venda2.dataContabil = itens["dataContabil"];
                venda2.unidade = itens["unidade"];
                venda2.emissor = itens["emissor"];                
                venda2.tipoTurismo = itens["tipoTurismo"];
                venda2.cliente = itens["cliente"];
                venda2.pacote = itens["pacote"];
                venda2.observacoes = itens["observacoes"];                
                venda2.Item = Convert.ToInt32(itens["idItem"]);
                // DataReserva comes from the emission date. DataServico and HoraServico reuse the
                // presentation columns, under the key spelled dataApreserntacao as the data layer
                // returns it.
                venda2.DataReserva = Convert.ToDateTime(itens["dataEmissao"]);
                venda2.DataApresentacao = Convert.ToDateTime(itens["dataApreserntacao"]);
                venda2.HoraApresentacao = itens["horaApresentacao"];
                venda2.DataServico = Convert.ToDateTime(itens["dataApreserntacao"]);
                venda2.HoraServico = itens["horaApresentacao"];
                venda2.Adulto = Convert.ToInt32(itens["nADT"]);
                venda2.CHD = Convert.ToInt32(itens["nCHD"]);
                venda2.COLO = Convert.ToInt32(itens["nINF"]);
                venda2.MelhorIdade = Convert.ToInt32(itens["nMI"]);
                venda2.FREE = Convert.ToInt32(itens["nFREE"]);
                venda2.Servico = itens["servico"];
                venda2.Fornecedor = itens["fornecedor"];
                venda2.Hotel = itens["hotel"];
                venda2.pax = CarregarDadosDoPaxReceptivo(itens["idVenda"]);

               
                vendasReceptivo.Add(venda2);
                listIdVenda.Add(venda2.idvenda);
            }

            // Builds the id list for the IN clause, such as "12, 15, 15" when sale 15 has two
            // items. With no rows it is empty and no update runs.
            var idVendas = string.Join(", ", listIdVenda);

            if (!string.IsNullOrEmpty(idVendas))
            {
                MarcarVendaComoImportada(idVendas);
            }

            return vendasReceptivo;
        }

        /// <summary>
        /// Returns one entry per sale row, with passengers and items nested. Like the item-level
        /// import, it flags the returned sales as imported.
        /// </summary>
        private List<VendasReceptivo> CarregarDadosGeraisDaVenda(importador venda)
        {
            var vendas = new cVendaItensReceptivo();
            var t = vendas.CarregarDadosGeraisDaVenda(venda.idVenda, venda.dataInicial, venda.dataFinal);
            var listIdVenda = new List<int>();
            var vendasReceptivo = new List<VendasReceptivo>();
            foreach (var itens in t)
            {
                var venda2 = new VendasReceptivo();
                venda2.idvenda = Convert.ToInt32(itens["idVenda"]);
                venda2.dataInclusao = itens["dataInclusao"].Split(' ')[0];
                venda2.dataEmissao = itens["dataEmissao"];
                venda2.dataContabil = itens["dataContabil"];
                venda2.unidade = itens["unidade"];
                venda2.emissor = itens["emissor"];
                venda2.tipoTurismo = itens["tipoTurismo"];
                venda2.cliente = itens["cliente"];
                venda2.pacote = itens["pacote"];
                venda2.observacoes = itens["observacoes"];
                venda2.pax = CarregarDadosDoPaxReceptivo(itens["idVenda"]);
                venda2.itens = CarregarDadosDosItens(itens["idVenda"]);

                vendasReceptivo.Add(venda2);
                listIdVenda.Add(venda2.idvenda);
            }


            var idVendas = string.Join(", ", listIdVenda);

            if (!string.IsNullOrEmpty(idVendas))
            {
                MarcarVendaComoImportada(idVendas);
            }
            

            return vendasReceptivo;
        }

        /// <summary>
        /// Uses its own cVendasEmissivo, so the flag update commits or rolls back apart from the
        /// loading done before it. On failure it rolls back and throws a generic message in place
        /// of the original exception.
        /// </summary>
        private void MarcarVendaComoImportada(string idvendas)
        {
            var venda = new cVendasEmissivo();
            try
            {
                venda.addCampo("flImportado", 1, true);
                // The comma-separated id string is matched with an IN operator, so one update
                // flags every listed sale.
                venda.addWhere("idvenda", idvendas, "IN");
                venda.Update(Convert.ToInt32(User.Identity.Name));

                venda.fechaTransacao();
            }
            catch (Exception)
            {
                venda.cancelaTransacao();
                throw new Exception("Erro ao atualizar Vendas");
            }
        }

        /// <summary>
        /// Maps each item row of the sale into a VendaItensReceptivo. The descricao field takes the
        /// "guia" column, and the five passenger counts are converted to int.
        /// </summary>
        public List<VendaItensReceptivo> CarregarDadosDosItens(object idvenda)
        {
            var retorno = new List<VendaItensReceptivo>();
            var vendas = new cVendaItensReceptivo();
            var t = vendas.CarregarDadosItensReceptivo(idvenda);


            foreach (var itens in t)
            {
                var venda2 = new VendaItensReceptivo();
                venda2.idVenda = Convert.ToInt32(itens["idVenda"]);
                venda2.idItem = Convert.ToInt32(itens["idItem"]);
                venda2.idSeqItens = Convert.ToInt32(itens["idSeqItens"]);
                venda2.servico = itens["servico"];
                venda2.fornecedor = itens["fornecedor"];
                venda2.hotel = itens["hotel"];
                venda2.dataIn = itens["dataIn"];
                venda2.vooIn = itens["vooIN"];
                venda2.horaIn = itens["horaIn"];
                venda2.dataOut = itens["dataOut"];
                venda2.vooOut = itens["vooOut"];
                venda2.horaOut = itens["horaOut"];
                venda2.dataApresentacao = itens["dataApreserntacao"];
                venda2.horaApresentacao = itens["horaApresentacao"];
                venda2.descricao = itens["guia"];
                venda2.motorista = itens["motorista"];
                venda2.veiculo = itens["dsveiculo"];
                venda2.tipoTransfer = itens["tipoTransfer"];
                venda2.nADT = Convert.ToInt32(itens["nADT"]);
                venda2.nCHD = Convert.ToInt32(itens["nCHD"]);
                venda2.nINF = Convert.ToInt32(itens["nINF"]);
                venda2.nMI = Convert.ToInt32(itens["nMI"]);
                venda2.nFREE = Convert.ToInt32(itens["nFREE"]);
                retorno.Add(venda2);

            }

            return retorno;
        }

        /// <summary>
        /// Maps each passenger row of the sale into a VendaPaxReceptivo, keeping document, birth
        /// date, phone and flag values as strings.
        /// </summary>
        private List<VendaPaxReceptivo> CarregarDadosDoPaxReceptivo(object idvenda)
        {
            var retorno = new List<VendaPaxReceptivo>();
            var vendas = new cVendaPax();
            var t = vendas.CarregarDadosDoPaxReceptivo(idvenda);


            foreach (var itens in t)
            {
                var pax = new VendaPaxReceptivo();
                pax.idVenda = Convert.ToInt32(itens["idVenda"]);
                pax.idItem = Convert.ToInt32(itens["idItem"]);
                pax.idSeqItem = Convert.ToInt32(itens["idSeqItens"]);
                pax.idSeqPax = Convert.ToInt32(itens["idSeqPax"]);
                pax.pax = itens["nmPax"];
                pax.documento = itens["dsDocumento"];
                pax.nascimento = itens["dNascimento"];
                pax.telefone = itens["dsTelefone"];
                pax.tipoPax = itens["tpPax"];
                pax.principal = itens["flPrincipal"];
                pax.necessidadeEspecial = itens["flNecessidadeEspecial"];
                pax.observacoes = itens["dsNecessidadeEspecial"];
                pax.ingresso = itens["EntradaEvento"];

                retorno.Add(pax);

            }

            return retorno;
        }




        /// <summary>
        /// Rejects a negative sale id, while 0 passes. It also rejects a start date later than the
        /// end date, while equal dates pass. Because of the else-if, only the first failing check
        /// is reported, and the messages contain bold markup for display.
        /// </summary>
        private void ValidarEntradaDoImportador(importador venda)
        {
            
            if (venda.idVenda < 0)
            {
                throw new Exception(string.Format("Número de venda inválida: <b>{0}</b>", venda.idVenda));
            }else if (venda.dataInicial > venda.dataFinal)
            {
              throw new Exception(string.Format("A data Incial <b>{0} </b> é Maior que data Final <b>{1} </b>", venda.dataInicial, venda.dataFinal));
            }
        }


    }
}
