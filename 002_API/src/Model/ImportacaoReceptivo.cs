/*
 * Turns the passenger lists of imported receptive-sale products into pax data.
 * MontarDadosDosPaxsDoItem groups one product's pax entries by a normalized type into a dictionary
 * the caller supplies, and reports whether the item is private. CadastrarPaxREceptivo inserts the
 * sale's main passenger when the sale has no OS; otherwise it reads the counts already stored per
 * type. It then inserts numbered placeholder passengers until each type reaches the largest
 * quantity any product asks for.
 */
using Seguranca;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Policy;
using System.Web;

namespace API.Model
{
    public partial class ImportacaoReceptivo : cSessionControl
    {

        /// <summary>
        /// Fills itemPaxs by normalized type. It returns 2 when the last pax entry's Tarifario
        /// mentions PRIVATIVO or PRIVATIVA and 1 otherwise, because flQtdItem is overwritten on
        /// each pass. A product with no pax returns 0.
        /// </summary>
        private static int MontarDadosDosPaxsDoItem(Produtos _produto, Dictionary<string, Paxs> itemPaxs)
        {
            int flQtdItem = 0;
            string tp = "";

            foreach (Pax _paxsDoItem in _produto.Pax)
            {
                Paxs itemPax = new Paxs();
                // Normalizes the type: SEN becomes MI, PRV becomes ADT, INF becomes COLO and null
                // becomes ADT. Any other code is kept as it is.
                tp = _paxsDoItem.tpPax == "SEN" ? "MI" : _paxsDoItem.tpPax == "PRV" ? "ADT" : _paxsDoItem.tpPax == "INF" ? "COLO" : _paxsDoItem.tpPax == null ? "ADT" : _paxsDoItem.tpPax;
                if (itemPaxs.ContainsKey(tp)) // SE JA  EXISTIR VAI ADICIONANDO AS PAXS E JUSTIFICATIVAS
                {
                    // A merged entry keeps the first entry's valor and tipoTarifa, and only
                    // quantity and justifications grow. For example, 2 then 3 ADT give quantidade
                    // 5 and five justifications.
                    itemPaxs[tp].quantidade = itemPaxs[tp].quantidade + _paxsDoItem.QtdePax;
                    for (int i = 0; i < _paxsDoItem.QtdePax; i++)
                    {
                        itemPaxs[tp].justificativa.Add(_paxsDoItem.Tarifario);
                    }
                }
                else
                {
                    // tpPax keeps the raw code, not the normalized key used for the dictionary.
                    itemPax.tpPax = _paxsDoItem.tpPax;
                    itemPax.quantidade = _paxsDoItem.QtdePax;
                    itemPax.valor = _paxsDoItem.Tarifa;
                    // A zero fare wins over type, so an ADT with Tarifa 0 is FREE. Any nonzero
                    // type other than ADT or FREE is MEIA.
                    itemPax.tipoTarifa = _paxsDoItem.Tarifa == 0 ? "FREE" : _paxsDoItem.tpPax == "ADT" ? "INTEIRA" : _paxsDoItem.tpPax == "FREE" ? "FREE" : "MEIA";
                    itemPax.justificativa = new List<string>();
                    for (int i = 0; i < _paxsDoItem.QtdePax; i++)
                    {
                        itemPax.justificativa.Add(_paxsDoItem.Tarifario);
                    }
                    itemPaxs.Add(tp, itemPax);


                }

                flQtdItem = _paxsDoItem.Tarifario.ToUpper().Contains("PRIVATIVO") || _paxsDoItem.Tarifario.ToUpper().Contains("PRIVATIVA") ? 2 : 1; // VERIFICA SE E PRIVATIVO 

            }

            return flQtdItem;
        }

        private static string CadastrarPaxREceptivo(SqlTransaction transacao, VendaAfiliados venda, List<Produtos> Produtos, int idVenda, cPaxReceptivo paxs, string tpPaxPrincipal, cVendasEmissivo vendas, ref string nmPaxPrincipal)
        {
            Dictionary<string, int> quantidades = new Dictionary<string, int>(){
                { "ADT", 0 },
                { "CHD", 0 },
                { "COLO", 0 },
                { "MI", 0 },
                { "RED", 0 },
                { "FREE", 0 }
            };

            List<Dictionary<string, dynamic>> PaxsDaVenda = new List<Dictionary<string, dynamic>>();


            // With no OS, the titular is inserted as the principal adult. With an OS, the stored
            // per-type counts are read instead and no principal is inserted.
            if (Convert.ToInt32(venda.OS) == 0)
            {
                paxs.idVenda = idVenda;
                paxs.nmPax = venda.NomeTitular;
                paxs.tpPax = "ADT";
                paxs.flPrincipal = "SIM";
                paxs.dsDocumento = venda.DocTitular;
                paxs.dsTelefone = venda.Telefone;
                tpPaxPrincipal = paxs.tpPax;
                nmPaxPrincipal = paxs.nmPax;

                paxs.InsertObj(1, true);
            }
            else
            {
                tpPaxPrincipal = "ADT";
                nmPaxPrincipal = venda.NomeTitular;
                PaxsDaVenda = paxs.BuscarQuantidadePorTipoPax(idVenda, false);

                if (PaxsDaVenda.Count > 0)
                {
                    quantidades["ADT"] = PaxsDaVenda[0]["ADT"];
                    quantidades["CHD"] = PaxsDaVenda[0]["CHD"];
                    quantidades["COLO"] = PaxsDaVenda[0]["COLO"];
                    quantidades["MI"] = PaxsDaVenda[0]["MI"];
                    quantidades["RED"] = PaxsDaVenda[0]["RED"];
                    quantidades["FREE"] = PaxsDaVenda[0]["FREE"];
                }
            }

            List<Pax> paxsAPI = Produtos.SelectMany(produto => produto.Pax, (produto, pax) => pax).ToList();

            List<string> tiposPax = paxsAPI.Select(pax => pax.tpPax).Distinct().ToList();
            //ADT, CHD, COLO, MI, RED, FREE
            Dictionary<string, string> tpGWD = new Dictionary<string, string>(){

                { "ADT", "ADT" },
                      { "CHD", "CHD" },
                      { "INF", "COLO" },
                         { "SEN", "MI" },
                            { "RED", "RED" },
                               { "FREE", "FREE" }

                       };

            int maxQuantity = 0;
            Dictionary<string, int> diferencas = new Dictionary<string, int>();


            foreach (string tipoPax in tiposPax)
            {
                // Products may repeat a type, so the need is the largest single QtdePax, not a
                // sum: entries of 3 and 2 ADT need 3.
                maxQuantity = paxsAPI.Where(_pax => _pax.tpPax == tipoPax).Max(pax => pax.QtdePax);

                // tpPax must be null, PRV or a key of tpGWD, or the lookup throws
                // KeyNotFoundException. PRV and ADT share the ADT key, so the larger shortfall of
                // the two is kept.
                string tpChave = tipoPax == null || tipoPax == "PRV" ? "ADT" : tpGWD[tipoPax];
                // Only shortfalls count, so stored counts above the need never remove passengers.
                int diferenca = quantidades[tpChave] < maxQuantity ? maxQuantity - quantidades[tpChave] : 0;
                if (!diferencas.ContainsKey(tpChave) || diferencas[tpChave] < diferenca)
                {
                    diferencas[tpChave] = diferenca;
                }

            }

            // A positive chave is taken as the principal already filling one adult place.
            if (paxs.chave > 0)
            {
                if (diferencas.ContainsKey("ADT") && diferencas["ADT"] > 0)
                {
                    diferencas["ADT"] -= 1;
                }
            }

            int TotalPaxs = 0;
            foreach (var item in diferencas)
            {

                // Numbering continues after the stored count: with 1 ADT stored and a shortfall of
                // 2, the names are PAX ADT 2 and PAX ADT 3. With no OS, 3 ADT requested and a
                // positive chave, the shortfall drops to 2, named PAX ADT 1 and PAX ADT 2.
                TotalPaxs = PaxsDaVenda.Count > 0 ? PaxsDaVenda[0][item.Key] + 1 : 1;

                for (int i = 0; i < item.Value; i++)
                {

                    // paxs is reused for every insert, so it is cleared and refilled each time.
                    paxs.AllClean();
                    paxs.idVenda = idVenda;
                    paxs.nmPax = $"PAX {item.Key} {TotalPaxs}";
                    paxs.tpPax = item.Key;
                    paxs.flPrincipal = "NAO";
                    paxs.InsertObj(1, true);
                    TotalPaxs++;

                }


            }

            // Both branches set this to ADT, so the incoming tpPaxPrincipal argument is never
            // returned.
            return tpPaxPrincipal;
        }

    }
}
