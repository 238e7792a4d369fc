/*
 * Serves an authorized GET endpoint that assembles the receptive voucher for one sale. It reads a
 * header row set and an item row set for the sale id through cVendasMes, copies the header columns
 * into a DadosVendaReceptivo, and turns each item row into a VoucherReceptivoItens with its own
 * passenger breakdown. Services are attached only when the header query returns at least one row.
 */
using API.Model;
using Seguranca;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace API.Controller
{
    public partial class VendasController : ApiController
    {
         
        [Authorize]
        [HttpGet]
        [Route("consultaOS/{idvenda}")]
        public DadosVendaReceptivo ConsultaVoucherReceptivo(int idvenda)
        {
            cVendasMes metodos = new cVendasMes();
            // Both queries run before the try block, so anything they throw reaches the caller
            // unchanged rather than through the catch below.
            List<Dictionary<string, dynamic>> rows = metodos.voucherReceptivoCabeca(idvenda, false);
            List<Dictionary<string, dynamic>> rowsItens = metodos.voucherReceptivoItens(idvenda, true);

            DadosVendaReceptivo itens = new DadosVendaReceptivo();
            List<VoucherReceptivoItens> vouchersReceptivo = new List<VoucherReceptivoItens>();
            PaxItem paxs = new PaxItem();

            try
            {
                if (rows.Count > 0)
                {
                    // Every header row writes to the same object, so with two rows the values of
                    // the second one are the ones returned.
                    foreach (var row in rows)
                    {
                        // Only the id is converted; the other columns are assigned as dynamic
                        // values, so a column whose type does not fit its property fails at
                        // runtime here.
                        itens.Venda = Convert.ToInt32(row["idvenda"]);
                        itens.Hotel = row["NomeHotel"];
                        itens.Titular = row["HospedePrincipal"];
                        itens.Cliente = row["NomeCliente"];
                        itens.nADT = row["nAdt"];
                        itens.nCHD = row["nChd"];
                        itens.nCOLO = row["nColo"];
                        itens.nMIdade = row["nMidade"];
                        itens.FREE = row["FREE"];
                        itens.Idioma = row["Idioma"];
                        itens.ObservacaoVenda = row["Observacao"];
                        itens.TipoTurismo = row["TipoTurismo"];
                    }

                    // This loop sits inside the header check, so item rows for a sale with no
                    // header row are never read.
                    foreach (var row in rowsItens)
                    {
                        VoucherReceptivoItens voucherReceptivo = new VoucherReceptivoItens();

                        voucherReceptivo.Voucher = row["Voucher"];
                        voucherReceptivo.idServico = row["IdServico"];
                        voucherReceptivo.NomeServico = row["NomeServico"];
                        voucherReceptivo.idFornecedor = row["IDFORNECEDOR"];
                        voucherReceptivo.NomeFornecedor = row["NomeFornecedor"];
                        voucherReceptivo.ObservacaoServico = row["descricaoservico"];
                        voucherReceptivo.TipoTransfer = row["TipoTransfer"];
                        voucherReceptivo.Cia = row["Cia"];
                        voucherReceptivo.LocFornecedor = row["LocFornecedor"];
                        voucherReceptivo.Reserva = row["Reserva"];
                        voucherReceptivo.DataApresentacao = row["dataapresentacao"];
                        voucherReceptivo.QtdePax = row["NPAX"];
                        voucherReceptivo.HoraApresentacao = row["horaapresentacao"];

                        // A new PaxItem is built for each row, so no two vouchers share one
                        // instance.
                        paxs = new PaxItem()
                        {
                            Adulto = row["ADT"],
                            CHD = row["CHD"],
                            Reduzida = row["RED"],
                            MelhorIdade = row["MI"],
                            FREE = row["FREE"],
                        };

                        voucherReceptivo.PaxItens = paxs;

                        voucherReceptivo.ObservacaoPax = row["obsPax"];
                        voucherReceptivo.StatusServico = row["StatusServico"];

                        vouchersReceptivo.Add(voucherReceptivo);
                        
                    }

                    itens.Servicos = vouchersReceptivo;

                }

            }
            catch (Exception ex)
            {
                // The new exception carries only the message; the original exception type and
                // stack trace are not passed on.
                throw new Exception(ex.Message);
            }
             
            // An unknown sale id yields a default object, not an error.
            return itens;
        }
        
    }
}
