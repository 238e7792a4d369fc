/*
 * Writes passenger rows (cVendaPax) for one item of an imported sale, all inside the
 * SqlTransaction the caller passes in. RegistrarPaxII works from a dictionary of pax-type keys
 * with quantities and fetches the matching cPaxReceptivo records. RegistrarPax works from an
 * ordered list of Pax entries and gives each passenger an ID taken from per-type lists of
 * cPaxReceptivo IDs. Both reuse one cVendaPax object for every row: they fill its fields, call
 * InsertObj with loja 1 and the transaction, then call AllClean before the next row. Failures are
 * reported with the sale and item sequence so the caller can roll back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Seguranca;

namespace API.Model
{
    public partial class ImportacaoReceptivo : cSessionControl
    {
        /// <summary>
        /// Inserts one cVendaPax row per fetched passenger record for every key whose quantity is
        /// positive, and rethrows any failure as a new Exception whose text carries the sale, the
        /// item sequence and the inner message.
        /// </summary>
        private static void RegistrarPaxII(SqlTransaction transacao, Dictionary<string, Paxs> itemPaxs, int venda,
            int item, int sequencia, string telefone)
        {
            var itemPax = new cPaxReceptivo(transacao);
            var Reserva = new cVendaPax(transacao);
            List<Dictionary<string, dynamic>> DicPax = new List<Dictionary<string, dynamic>>();
            var numeroPax = 0;
            try
            {
                foreach (var key in itemPaxs.Keys)
                {
                    // Keys with a quantity of zero or less produce no rows and no lookup.
                    if (itemPaxs[key].quantidade > 0)
                    {
                        // Recupera todos os pax associados
                        DicPax = itemPax.BuscarPaxReceptivoPorQuantidadeETipo(venda, key,
                            itemPaxs[key].quantidade);
                        // The counter is reset for each key, so idSeqPax restarts at 1 per key.
                        // For example, ADT with quantity 2 and CHD with quantity 1 give ADT rows 1
                        // and 2 and a CHD row with 1.
                        numeroPax = 0;
                        // The number of rows follows how many records the lookup returned, which
                        // may differ from the requested quantity.
                        for (int i = 0; i < DicPax.Count; i++)
                        {
                            Reserva.idVenda = venda;
                            Reserva.IDITEM = item;
                            Reserva.idSeqItens = sequencia;
                            Reserva.idSeqPax = ++numeroPax;

                            Reserva.dsNome = DicPax[i]["nmPax"];
                            Reserva.dsTipoPax = DicPax[i]["tpPax"];
                            Reserva.idPaxReceptivo = DicPax[i]["idPaxReceptivo"];
                            Reserva.EntradaEvento = itemPaxs[key].tipoTarifa;
                            Reserva.tipoPaxAnterior = itemPaxs[key].tipoTarifa;
                            // The justificativa list is read by the record's position i. When the
                            // list is non-empty and the type is not ADT, it must hold at least as
                            // many entries as DicPax, or the index error goes to the catch below.
                            Reserva.tipoMeiaEntrada = itemPaxs[key].justificativa.Count > 0 && Reserva.dsTipoPax != "ADT"
                                                        ? itemPaxs[key].justificativa[i]
                                                        : "";

                            Reserva.dsTelefone = telefone;

                            Reserva.InsertObj(loja: 1, usaTransacao: true);
                            Reserva.AllClean();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reserva.idVenda and idSeqItens hold whatever was last assigned, so a failure in
                // the first lookup reports their unset values.
                throw new Exception(string.Format("#Pax Nao Registrado, Reserva {0} - Sequencia Item: {1} - MSG{2}",
                    Reserva.idVenda, Reserva.idSeqItens, ex.Message));
            }
        }

        /// <summary>
        /// Resolves the item ID and loads the registered passenger IDs per type for the sale. It
        /// then walks the Pax entries in order and inserts one cVendaPax row per passenger,
        /// TotalPax rows in all. Each row's ID, EntradaEvento and tipoMeiaEntrada depend on the
        /// entry's tpPax.
        /// </summary>
        private static void RegistrarPax(SqlTransaction transacao, string nmPaxPrincipal, string tpPaxPrincipal,
            List<Pax> Pax, int idVenda, int idSeqItens, string idReserva, int TotalPax, int nADT, int nCHD,
            int nCOLO, int nSEN, int nRED, int nFREE)
        {
            var itemPax = new cPaxReceptivo(transacao);
            var Reserva = new cVendaPax(transacao);
            var itemDaReserva = new cVendaItensReceptivo(transacao);
            var IDItem = 0;

            try
            {
                // Set before the lookup so the error messages below can show the sale and
                // sequence.
                Reserva.idVenda = idVenda;
                Reserva.idSeqItens = idSeqItens;

                IDItem = itemDaReserva.BuscarIdItem(idVenda, idSeqItens);

                // A result of 0 is taken to mean that no item exists for this sale and sequence.
                if (IDItem == 0 || string.IsNullOrEmpty(IDItem.ToString()))
                {
                    Utils.OnException(string.Format("#IdItem não foi localizado, Reserva {0} - Sequencia Item: {1}",
                            Reserva.idVenda, Reserva.idSeqItens), System.Net.HttpStatusCode.BadRequest, true);
                }

                //Localiza ID dos Pax cadastrados
                itemPax = new cPaxReceptivo(transacao);
                // Lists are read by type code, and the mapping below is not one-to-one: INF uses
                // COLO IDs, SEN uses MI IDs, RED uses RED IDs, and any other tpPax uses FREE IDs.
                var ListaADT = itemPax.ListaIDSPorTipoPax(idVenda, "ADT");
                var ListaCHD = itemPax.ListaIDSPorTipoPax(idVenda, "CHD");
                var ListaMI = itemPax.ListaIDSPorTipoPax(idVenda, "MI");
                var ListaRED = itemPax.ListaIDSPorTipoPax(idVenda, "RED");
                var ListaCOLO = itemPax.ListaIDSPorTipoPax(idVenda, "COLO");
                var ListaFREE = itemPax.ListaIDSPorTipoPax(idVenda, "FREE");

                var ListaIDPaxADT = new List<int>();
                var ListaIDPaxCHD = new List<int>();
                var ListaIDPaxMI = new List<int>();
                var ListaIDPaxCOLO = new List<int>();
                var ListaIDPaxRED = new List<int>();
                var ListaIDPaxFREE = new List<int>();
                //Selecionando IDs para ADT
                for (int i = 0; i < ListaADT.Count; i++)
                    ListaIDPaxADT.Add(Convert.ToInt32(ListaADT[i]["idPaxReceptivo"]));
                //Selecionando IDs para CHD
                for (int i = 0; i < ListaCHD.Count; i++)
                    ListaIDPaxCHD.Add(Convert.ToInt32(ListaCHD[i]["idPaxReceptivo"]));
                //Selecionando IDs para MI
                for (int i = 0; i < ListaMI.Count; i++)
                    ListaIDPaxMI.Add(Convert.ToInt32(ListaMI[i]["idPaxReceptivo"]));
                //Selecionando IDs para RED
                for (int i = 0; i < ListaRED.Count; i++)
                    ListaIDPaxRED.Add(Convert.ToInt32(ListaRED[i]["idPaxReceptivo"]));
                //Selecionando IDs para COLO
                for (int i = 0; i < ListaCOLO.Count; i++)
                    ListaIDPaxCOLO.Add(Convert.ToInt32(ListaCOLO[i]["idPaxReceptivo"]));
                //Selecionando IDs para FREE
                for (int i = 0; i < ListaFREE.Count; i++)
                    ListaIDPaxFREE.Add(Convert.ToInt32(ListaFREE[i]["idPaxReceptivo"]));

                //Registrar PASSAGEIROS POR ITEM
                var contadorPax = 0;
                // Only the RED branches use this counter. It runs across all RED entries instead
                // of being derived from adicao.
                var contadorFREE = 0;

                // x counts passengers, not entries. TotalPax must equal the sum over Pax of
                // QtdePax, with 0 or 1 counted as 1. A larger TotalPax indexes past the end of
                // Pax, and a smaller one leaves the last entries unwritten.
                for (int x = 1; x <= TotalPax; x++)
                {
                    Reserva.AllClean();

                    // adicao is this entry's starting offset in its type's ID list. It adds up the
                    // passengers of earlier entries with the same tpPax. For example, with [ADT×2,
                    // CHD×1, ADT×1], the third entry starts at offset 2, so it takes
                    // ListaIDPaxADT[2].
                    var adicao = Pax.Take(contadorPax).Where(p => p.tpPax == Pax[contadorPax].tpPax).Sum(p => p.QtdePax > 1 ? p.QtdePax : 1);
                    // The sequence is fetched once per Pax entry. The multi-passenger branch then
                    // advances it locally for each row.
                    var NumSeqPax = Reserva.geraSeqPax(idVenda, idSeqItens); ;
                    // Entries with QtdePax of 0 or 1 go to the else branch and insert exactly one
                    // row, which matches how adicao counts them.
                    if (Pax[contadorPax].QtdePax > 1)
                    {
                        for (int i = 1; i <= Pax[contadorPax].QtdePax; i++)
                        {
                            Reserva.idVenda = idVenda;
                            Reserva.idSeqItens = idSeqItens;
                            Reserva.IDITEM = IDItem;

                            Reserva.dsTipoPax = Pax[contadorPax].tpPax;

                            if (Pax[contadorPax].tpPax == "ADT")
                            {
                                Reserva.dsNome = "Pax " + Pax[contadorPax].tpPax;
                                Reserva.idPaxReceptivo = ListaIDPaxADT[adicao];
                                adicao++; Reserva.EntradaEvento = "INTEIRA"; Reserva.tipoPaxAnterior = "INTEIRA";
                            }
                            else if (Pax[contadorPax].tpPax == "CHD")
                            {
                                Reserva.dsNome = "Pax " + Pax[contadorPax].tpPax;
                                Reserva.idPaxReceptivo = ListaIDPaxCHD[adicao];
                                adicao++; Reserva.EntradaEvento = "MEIA"; Reserva.tipoPaxAnterior = "MEIA";
                                Reserva.tipoMeiaEntrada = Pax[contadorPax].Tarifario;
                            }
                            else if (Pax[contadorPax].tpPax == "INF")
                            {
                                Reserva.dsNome = "Pax " + Pax[contadorPax].tpPax;
                                Reserva.idPaxReceptivo = ListaIDPaxCOLO[adicao];
                                adicao++; Reserva.EntradaEvento = "FREE"; Reserva.tipoPaxAnterior = "FREE";
                                Reserva.tipoMeiaEntrada = Pax[contadorPax].Tarifario;
                            }
                            else if (Pax[contadorPax].tpPax == "SEN")
                            {
                                Reserva.dsNome = "Pax " + Pax[contadorPax].tpPax;
                                Reserva.idPaxReceptivo = ListaIDPaxMI[adicao];
                                adicao++; Reserva.EntradaEvento = "MEIA"; Reserva.tipoPaxAnterior = "MEIA";
                                // In this branch SEN always records IDOSO, while the
                                // single-passenger branch copies Tarifario instead.
                                Reserva.tipoMeiaEntrada = "IDOSO";
                            }
                            else if (Pax[contadorPax].tpPax == "RED")
                            {
                                Reserva.dsNome = "Pax RED";
                                // RED takes IDs by its own running counter, so adicao is not
                                // advanced here.
                                Reserva.idPaxReceptivo = ListaIDPaxRED[contadorFREE];
                                contadorFREE++;
                                Reserva.tipoMeiaEntrada = Pax[contadorPax].Tarifario;
                                Reserva.EntradaEvento = "MEIA"; Reserva.tipoPaxAnterior = "MEIA";
                            }
                            else
                            {
                                Reserva.dsNome = "Pax " + Pax[contadorPax].tpPax;
                                Reserva.idPaxReceptivo = ListaIDPaxFREE[adicao];
                                adicao++; Reserva.EntradaEvento = "FREE"; Reserva.tipoPaxAnterior = "FREE";
                                Reserva.tipoMeiaEntrada = Pax[contadorPax].Tarifario;
                            }

                            // Post-increment: the first row gets the fetched value, and each later
                            // row of the same entry gets the next number.
                            Reserva.idSeqPax = NumSeqPax++;

                            Reserva.nimportadorvenda = idReserva;

                            // Reserva is reused for every row, and the ADT branch leaves
                            // tipoMeiaEntrada unset, so whatever AllClean leaves behind carries
                            // into the next row.
                            Reserva.InsertObj(loja: 1, usaTransacao: true);
                            itemPax.AllClean();
                            // Each inserted passenger advances x. The x-- after the loop offsets
                            // the outer loop's own x++. Example: with TotalPax 3 and [ADT×2,
                            // CHD×1], x goes 1→3→2, the outer step makes it 3, the CHD is written,
                            // and then x becomes 4 and the loop stops.
                            x++;
                            Reserva.AllClean();
                        }
                        x--;
                        // Moves to the next Pax entry only after all of this entry's passengers
                        // are written.
                        contadorPax++;
                    }
                    else
                    {
                        Reserva.idVenda = idVenda;
                        Reserva.idSeqItens = idSeqItens;
                        Reserva.IDITEM = IDItem;

                        Reserva.dsTipoPax = Pax[contadorPax].tpPax;

                        if (Pax[contadorPax].tpPax == "ADT")
                        {
                            Reserva.dsNome = "Pax " + Pax[contadorPax].tpPax;
                            Reserva.idPaxReceptivo = ListaIDPaxADT[adicao];
                            adicao++; Reserva.EntradaEvento = "INTEIRA"; Reserva.tipoPaxAnterior = "INTEIRA";
                        }
                        else if (Pax[contadorPax].tpPax == "CHD")
                        {
                            Reserva.dsNome = "Pax " + Pax[contadorPax].tpPax;
                            Reserva.idPaxReceptivo = ListaIDPaxCHD[adicao];
                            adicao++; Reserva.EntradaEvento = "MEIA"; Reserva.tipoPaxAnterior = "MEIA";
                            Reserva.tipoMeiaEntrada = Pax[contadorPax].Tarifario;
                        }
                        else if (Pax[contadorPax].tpPax == "INF")
                        {
                            Reserva.dsNome = "Pax " + Pax[contadorPax].tpPax;
                            Reserva.idPaxReceptivo = ListaIDPaxCOLO[adicao];
                            adicao++; Reserva.EntradaEvento = "FREE"; Reserva.tipoPaxAnterior = "FREE";
                            Reserva.tipoMeiaEntrada = Pax[contadorPax].Tarifario;
                        }
                        else if (Pax[contadorPax].tpPax == "SEN")
                        {
                            Reserva.dsNome = "Pax " + Pax[contadorPax].tpPax;
                            Reserva.idPaxReceptivo = ListaIDPaxMI[adicao];
                            adicao++; Reserva.EntradaEvento = "MEIA"; Reserva.tipoPaxAnterior = "MEIA";
                            // Unlike the multi-passenger branch, a single SEN passenger keeps the
                            // Tarifario value.
                            Reserva.tipoMeiaEntrada = Pax[contadorPax].Tarifario;
                        }
                        else if (Pax[contadorPax].tpPax == "RED")
                        {
                            Reserva.dsNome = "Pax RED";
                            Reserva.idPaxReceptivo = ListaIDPaxRED[contadorFREE];
                            contadorFREE++;
                            Reserva.tipoMeiaEntrada = Pax[contadorPax].Tarifario;
                            Reserva.EntradaEvento = "MEIA"; Reserva.tipoPaxAnterior = "MEIA";
                        }
                        else
                        {
                            Reserva.dsNome = "Pax " + Pax[contadorPax].tpPax;
                            Reserva.idPaxReceptivo = ListaIDPaxFREE[adicao];
                            adicao++; Reserva.EntradaEvento = "FREE"; Reserva.tipoPaxAnterior = "FREE";
                            Reserva.tipoMeiaEntrada = Pax[contadorPax].Tarifario;
                        }

                        // A single-passenger entry uses the fetched sequence unchanged.
                        Reserva.idSeqPax = NumSeqPax;

                        Reserva.nimportadorvenda = idReserva;
                        Reserva.InsertObj(loja: 1, usaTransacao: true);
                        itemPax.AllClean();
                        contadorPax++;
                        Reserva.AllClean();
                    }
                }
            }
            catch (Exception e)
            {
                // Mensagem records the inner error text before OnException reports the failure as
                // BadRequest.
                Mensagem = $"Erro no update da reserva : #Pax Nao Registrado, Reserva {Reserva.idVenda} - Sequencia Item: {Reserva.idSeqItens}" + e.Message;
                Utils.OnException(string.Format("#Pax Nao Registrado, Reserva {0} - Sequencia Item: {1}",
                    Reserva.idVenda, Reserva.idSeqItens), System.Net.HttpStatusCode.BadRequest, true);
            }
        }
    }
}
