/*
 * Builds payable entries in contas for a sale's items (bonus, IRRF, promoter commission and
 * prepayment), with the same pattern in each method. Each method skips REEMBOLSO rows and asks a
 * payment lookup whether the item's entry already has payments. Paid entries are left as they are;
 * unpaid ones are removed and, when the amount is non-zero, a new one is inserted. Every helper
 * object is built on the shared trasacao, and each method returns the next free installment number
 * so callers can pass it into the next call.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Management;
using System.Net.Http;
using RestSharp;
using Newtonsoft.Json;
using System.Web.Http;
using System.ServiceModel;
using System.Web;
using System.Diagnostics.Eventing.Reader;
using System.CodeDom.Compiler;
using System.Security.Cryptography;
using System.Runtime.Serialization.Json;
using System.Data.Odbc;

namespace Seguranca
{
    public partial class cContas : cGeradorSql
    {
        // contas.tpconta
        public enum TIPO_PAGAR_RECEBER
        {
            /// <summary>
            /// Only the payable side is declared, and every method here writes this value into
            /// tpconta.
            /// </summary>
            PAGAR = 2
        }

        // contas.idtptitulo (tabela tipotitulo): BONUS e PREPAGO como nas consultas de contas; IRRF e COMISSAO a conferir no cadastro
        public enum TIPO_CONTA
        {
            /// <summary>
            /// Values written into idtptitulo; each of the four generator methods below uses
            /// exactly one of them.
            /// </summary>
            BONUS = 3,
            COMISSAO = 4,
            IRRF = 5,
            PREPAGO = 7
        }

        /// <summary>
        /// Creates bonus payables for the sale and returns the next free installment number. When
        /// faturadotabelacv is "1" there is one entry per item; any other value, null included,
        /// produces one summed entry. gerarcontasnamoeda "1" keeps the item's currency and
        /// NADICBONUSMO only in the per-item path.
        /// </summary>
        public int gerarContasBonusVenda(cVendasEmissivo venda, int nrParcela, DataTable listaItens, cParametrosContabeis param, int idUsuarioSession, string gerarcontasnamoeda, string faturadotabelacv)
        {
            decimal valorPagoBonus = 0;
            decimal valorBonus = 0;
            decimal valorBonusmo = 0;

            cPessoas cli = new cPessoas(trasacao);
            cli.addWhere("idPessoa", venda.idCliente);
            cli.Carregar();

            cDependentePessoa fornBonus = new cDependentePessoa(trasacao);
            fornBonus.addWhere("iddependente", venda.idAgente);
            fornBonus.Carregar();


            // Category 6 supplies the ledger account written to idPartida. If it is missing, the
            // method throws before any entry is removed or inserted.
            cTipoCategoria categBonus = new cTipoCategoria(trasacao);
            categBonus.addWhere("idtpcategoria", 6);
            categBonus.Carregar();

            if (!categBonus.temregistro)
            {
                throw new Exception("Não foi possível encontrar a conta contabil para a categoria 6 ");
            }

            // One instance is reused for every insert; the AllClean at the start of each insert
            // drops the fields set for the previous item.
            cContas contaBonus = new cContas(trasacao);



            int vidSeq = 0;
            string observacao;
            cContas ct;

            if (faturadotabelacv == "1")
            {
                foreach (DataRow dr in listaItens.Rows)
                {
                    if (dr["TIPOVENDA"].ToString() == "REEMBOLSO")
                    {
                        continue;
                    }
                    // The unboxing cast needs idSeqItens to hold an Int32; a DBNull or another
                    // numeric type throws InvalidCastException.
                    vidSeq = (int)dr["idSeqItens"];
                    valorBonus = Convert.ToDecimal(dr["NADICBONUS"]);
                    valorBonusmo = Convert.ToDecimal(dr["NADICBONUSMO"]);

                    // The order matters. The paid check comes first, so a bonus with payments is
                    // neither removed nor duplicated. Unpaid entries for the item are removed
                    // next, and only then is a zero bonus skipped, so a bonus that dropped to zero
                    // loses its old unpaid entry and gets no new one.
                    valorPagoBonus = getPagamentosBonus(venda.idVenda, vidSeq);

                    if (valorPagoBonus > 0)
                    {
                        continue;
                    }

                    removeContasBonus(venda.idVenda, vidSeq);

                    if (valorBonus == 0)
                    {
                        continue;
                    }

                    #region Insert novo
                    contaBonus.AllClean();
                    contaBonus.addCampo("idtitulo", venda.idVenda);
                    contaBonus.addCampo("idvenda", venda.idVenda);
                    //TITULO
                    contaBonus.addCampo("dsoperacao", "FATPAGARBONUS");


                    // vidSeq is always read from the row here, so this guard only leaves out items
                    // numbered zero or below.
                    if (vidSeq > 0) contaBonus.addCampo("idseqitens", vidSeq);

                    //USAR O SOLICITANTE PARA GUARDAR O Num do voucher caso esteja preenchido
                    contaBonus.addCampo("dsnfautorizacao", ((String.IsNullOrEmpty(venda.dsSolicitante)) ? null : ((venda.dsSolicitante.Length <= 50) ? venda.dsSolicitante : venda.dsSolicitante.Substring(0, 50))));
                    // Emission and due date are both the item's emission date, written as
                    // yyyy-MM-dd text.
                    contaBonus.addCampo("dtemissao", Convert.ToDateTime(dr["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"));
                    contaBonus.addCampo("dtvencimento", Convert.ToDateTime(dr["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"));

                    // Example: with NADICBONUS 120.00 and NADICBONUSMO 24.00, option "1" writes
                    // 120.00 to vltitulo and vlfatura and 24.00 to both mo fields under the row's
                    // idmoeda. Any other option writes 120.00 to all four fields under currency 1.
                    if (gerarcontasnamoeda == "1")
                    {
                        contaBonus.addCampo("idmoeda", dr["idmoeda"].ToString());
                        contaBonus.addCampo("vltitulo", valorBonus);
                        contaBonus.addCampo("vlfatura", valorBonus);
                        contaBonus.addCampo("vltitulomo", valorBonusmo);
                        contaBonus.addCampo("vlfaturamo", valorBonusmo);
                    }
                    else
                    {
                        contaBonus.addCampo("idmoeda", 1);
                        contaBonus.addCampo("vltitulo", valorBonus);
                        contaBonus.addCampo("vlfatura", valorBonus);
                        contaBonus.addCampo("vltitulomo", valorBonus);
                        contaBonus.addCampo("vlfaturamo", valorBonus);
                    }

                    int idcdCliente = venda.idCliente;
                    // Produces text like "(1234) name,requester". The ?. keeps a null dsRazao from
                    // throwing and leaves the name empty, and a null dsSolicitante leaves nothing
                    // after the comma.
                    observacao = $"({idcdCliente}) {cli.getValor("dsRazao")?.ToString()}";
                    observacao = observacao += "," + venda.dsSolicitante;

                    contaBonus.addCampo("dsobservacao", observacao);
                    contaBonus.addCampo("idbanco", venda.idbanco);
                    // The creditor comes from param.nForBonus for every bonus entry, whichever
                    // path builds it.
                    contaBonus.addCampo("idcreddev", param.nForBonus);
                    contaBonus.addCampo("idservico", venda.IdPacote);
                    contaBonus.addCampo("idunidade", venda.idEmpresa);
                    contaBonus.addCampo("idempresa", venda.idEmpresa);
                    contaBonus.addCampo("naberfech", 0);
                    contaBonus.addCampo("tpconta", (int)TIPO_PAGAR_RECEBER.PAGAR);
                    contaBonus.addCampo("idtptitulo", (int)TIPO_CONTA.BONUS);
                    contaBonus.addCampo("idcategoria", 6);
                    contaBonus.addCampo("idPartida", categBonus.getValor("idcontacontabil"));
                    contaBonus.addCampo("idcentrocusto", venda.idCentroCusto);


                    // Probes for the first installment number the sale does not yet use. Example:
                    // with nrParcela 3 and rows already at 3 and 4, the loop stops at 5, the entry
                    // is inserted as installment 5, and nrParcela then becomes 6. A new cContas is
                    // made per item here, while the other methods reuse one instance.
                    ct = new cContas(trasacao);
                    ct.addWhere("idtitulo", venda.idVenda);
                    ct.addWhere("nrparcelas", nrParcela);
                    ct.Carregar();
                    while (ct.temregistro)
                    {
                        ct.WhereClean();
                        ct.addWhere("idtitulo", venda.idVenda);
                        ct.addWhere("nrparcelas", ++nrParcela);
                        ct.Carregar();
                    }

                    contaBonus.addCampo("idparcela", nrParcela);
                    contaBonus.addCampo("nrparcelas", nrParcela);
                    contaBonus.Insert(idUsuarioSession);

                    // Advancing after the insert keeps the next item's probe from starting on the
                    // number just used.
                    nrParcela++;

                    #endregion
                }
            }
            else
            {
                // Summed path: totals NADICBONUS over every non-REEMBOLSO row into one entry, e.g.
                // 10.00 + 5.50 = 15.50. NADICBONUSMO and the per-item dates are not read here.
                foreach (DataRow dr in listaItens.Rows)
                {
                    if (dr["TIPOVENDA"].ToString() == "REEMBOLSO")
                    {
                        continue;
                    }

                    valorBonus = valorBonus + Convert.ToDecimal(dr["NADICBONUS"]);

                }
                // The lookup is called with item number 0, and so is the removal, because vidSeq
                // never changes in this branch. A non-zero paid amount blocks both the removal and
                // the new insert, so existing entries stay as they are.
                valorPagoBonus = getPagamentosBonus(venda.idVenda, 0);
                if (valorPagoBonus == 0)
                {
                    removeContasBonus(venda.idVenda, vidSeq);

                }
                if (valorBonus > 0 && valorPagoBonus == 0)
                {
                    #region Insert novo
                    contaBonus.AllClean();
                    contaBonus.addCampo("idtitulo", venda.idVenda);
                    contaBonus.addCampo("idvenda", venda.idVenda);
                    //TITULO
                    contaBonus.addCampo("dsoperacao", "FATPAGARBONUS");

                    // In this path the requester is cut to 30 characters; the per-item path allows
                    // 50.
                    contaBonus.addCampo("dsnfautorizacao", ((String.IsNullOrEmpty(venda.dsSolicitante)) ? null : ((venda.dsSolicitante.Length <= 30) ? venda.dsSolicitante : venda.dsSolicitante.Substring(0, 30))));
                    // Dates come from the sale's emission date, not from the item rows.
                    contaBonus.addCampo("dtemissao", venda.dDataEmissao);
                    contaBonus.addCampo("dtvencimento", venda.dDataEmissao);


                    // The currency is fixed to 1 whatever gerarcontasnamoeda says, and all four
                    // value fields below carry the same sum.
                    contaBonus.addCampo("idmoeda", 1);


                    int idcdCliente2 = venda.idCliente;
                    observacao = $"({idcdCliente2}) {cli.getValor("dsRazao")?.ToString()}";
                    observacao = observacao += "," + venda.dsSolicitante;
                    contaBonus.addCampo("dsobservacao", observacao);

                    contaBonus.addCampo("idbanco", venda.idbanco);
                    contaBonus.addCampo("idcreddev", param.nForBonus);
                    contaBonus.addCampo("idservico", venda.IdPacote);
                    contaBonus.addCampo("idunidade", venda.idEmpresa);
                    contaBonus.addCampo("idempresa", venda.idEmpresa);
                    contaBonus.addCampo("naberfech", 0);
                    contaBonus.addCampo("tpconta", (int)TIPO_PAGAR_RECEBER.PAGAR);
                    contaBonus.addCampo("idtptitulo", (int)TIPO_CONTA.BONUS);


                    contaBonus.addCampo("vltitulo", valorBonus);
                    contaBonus.addCampo("vltitulomo", valorBonus);
                    contaBonus.addCampo("vlfatura", valorBonus);
                    contaBonus.addCampo("vlfaturamo", valorBonus);

                    contaBonus.addCampo("idcategoria", 6);
                    contaBonus.addCampo("idPartida", categBonus.getValor("idcontacontabil"));
                    contaBonus.addCampo("idcentrocusto", venda.idCentroCusto);

                    ct = new cContas(trasacao);
                    ct.addWhere("idtitulo", venda.idVenda);
                    ct.addWhere("nrparcelas", nrParcela);
                    ct.Carregar();
                    while (ct.temregistro)
                    {
                        ct.WhereClean();
                        ct.addWhere("idtitulo", venda.idVenda);
                        ct.addWhere("nrparcelas", ++nrParcela);
                        ct.Carregar();
                    }

                    contaBonus.addCampo("idparcela", nrParcela);
                    contaBonus.addCampo("nrparcelas", nrParcela);
                    contaBonus.Insert(idUsuarioSession);

                    nrParcela++;

                    #endregion
                }

            }



            // Returns one past the last inserted installment, or the input unchanged when nothing
            // was inserted.
            return nrParcela;
        }

        /// <summary>
        /// Creates one IRRF payable for each non-REEMBOLSO item with a non-zero NVALORIRRF, owed to
        /// the creditor in param.nForIRRF. When nForIRRF is zero or negative, nothing is looked up,
        /// removed or inserted, and nrParcela comes back unchanged.
        /// </summary>
        public int gerarContasIRRFVenda(cVendasEmissivo venda, int nrParcela, DataTable listaItens, cParametrosContabeis param, int idUsuarioSession, string gerarcontasnamoeda)
        {
            int vidcdgovernoIRRF = param.nForIRRF;
            int vidSeq = 0;
            decimal vvalorirrf = 0;
            string observacao = "";

            if (vidcdgovernoIRRF > 0)
            {
                cContas contaIRRF = new cContas(trasacao);
                cTipoCategoria categGoverno = new cTipoCategoria(trasacao);
                cContas ct = new cContas(trasacao);
                // Uses the same category 6 ledger account as the bonus entries, looked up once
                // before the loop.
                categGoverno.addWhere("idtpcategoria", 6);
                categGoverno.Carregar();
                if (!categGoverno.temregistro)
                {
                    throw new Exception("Não foi possível encontrar a conta contabil para a categoria 6");
                }
                string idcontacontabilGoverno = categGoverno.getValorAsString("idcontacontabil");

                foreach (DataRow dr in listaItens.Rows)
                {
                    if (dr["TIPOVENDA"].ToString() == "REEMBOLSO")
                    {
                        continue;
                    }
                    // Column names are written in upper case here. DataRow name lookup falls back
                    // to case-insensitive matching, so IDSEQITENS reaches the same column as
                    // idSeqItens.
                    vidSeq = (int)dr["IDSEQITENS"];
                    // The direct unboxing needs NVALORIRRF to be stored as decimal; a DBNull or
                    // another numeric type throws InvalidCastException.
                    vvalorirrf = (decimal)dr["NVALORIRRF"];

                    // Any non-zero paid amount, positive or negative, leaves the item's IRRF entry
                    // untouched. Otherwise the item's entries for this creditor are removed before
                    // the zero check, so an IRRF that fell to zero is cleared and not replaced.
                    if (getPagamentosImposto(venda.idVenda, vidSeq) != 0)
                    {
                        continue;
                    }

                    removeContasPagamentoImposto(venda.idVenda, vidcdgovernoIRRF, vidSeq);

                    if (vvalorirrf == 0)
                    {
                        continue;
                    }

                    #region Insert novo
                    contaIRRF.addCampo("idtitulo", venda.idVenda);
                    contaIRRF.addCampo("idvenda", venda.idVenda);

                    // TITULO
                    contaIRRF.addCampo("dsnfautorizacao", venda.nNotaFiscal);
                    contaIRRF.addCampo("dtemissao", Convert.ToDateTime(dr["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"));
                    contaIRRF.addCampo("dtvencimento", Convert.ToDateTime(dr["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"));

                    // With option "1" the mo fields take NVALORIRRFMO and the currency comes from
                    // the row. Otherwise all four fields repeat NVALORIRRF under currency 1.
                    if (gerarcontasnamoeda == "1")
                    {
                        contaIRRF.addCampo("idmoeda", dr["idMoeda"]);
                        contaIRRF.addCampo("vltitulo", vvalorirrf);
                        contaIRRF.addCampo("vlfatura", vvalorirrf);
                        contaIRRF.addCampo("vlfaturamo", (decimal)dr["NVALORIRRFMO"]);
                        contaIRRF.addCampo("vltitulomo", (decimal)dr["NVALORIRRFMO"]);
                    }
                    else
                    {
                        contaIRRF.addCampo("vltitulo", vvalorirrf);
                        contaIRRF.addCampo("vlfatura", vvalorirrf);
                        contaIRRF.addCampo("vlfaturamo", vvalorirrf);
                        contaIRRF.addCampo("vltitulomo", vvalorirrf);
                        contaIRRF.addCampo("idmoeda", 1);
                    }

                    // The observation names the sale and the item, e.g. "Venda: 500, Item: 2".
                    observacao = "Venda: " + venda.idVenda.ToString() + ", Item: " + vidSeq.ToString();
                    contaIRRF.addCampo("dsobservacao", observacao);
                    contaIRRF.addCampo("idbanco", venda.idbanco);

                    //TITULO
                    contaIRRF.addCampo("dsoperacao", "FATPAGARIRRF");

                    if (vidcdgovernoIRRF != 0)
                    {
                        contaIRRF.addCampo("idcreddev", vidcdgovernoIRRF);
                    }
                    contaIRRF.addCampo("idservico", venda.IdPacote);
                    contaIRRF.addCampo("idunidade", venda.idEmpresa);
                    contaIRRF.addCampo("idempresa", venda.idEmpresa);
                    contaIRRF.addCampo("naberfech", 0);
                    contaIRRF.addCampo("tpconta", (int)TIPO_PAGAR_RECEBER.PAGAR);
                    contaIRRF.addCampo("idtptitulo", (int)TIPO_CONTA.IRRF);
                    contaIRRF.addCampo("idcategoria", 6);
                    contaIRRF.addCampo("idPartida", idcontacontabilGoverno);
                    contaIRRF.addCampo("idcentrocusto", venda.idCentroCusto);

                    // Same free-installment probe as the bonus path, but on one ct reused across
                    // items. The AllClean at the end of each iteration drops its where-clauses
                    // before the next probe.
                    ct.addWhere("idtitulo", venda.idVenda);
                    ct.addWhere("nrparcelas", nrParcela);
                    ct.Carregar();
                    while (ct.temregistro)
                    {
                        ct.WhereClean();
                        ct.addWhere("idtitulo", venda.idVenda);
                        ct.addWhere("nrparcelas", ++nrParcela);
                        ct.Carregar();
                    }

                    contaIRRF.addCampo("idparcela", nrParcela);
                    contaIRRF.addCampo("nrparcelas", nrParcela);
                    contaIRRF.addCampo("idSeqItens", vidSeq);
                    contaIRRF.Insert(idUsuarioSession);

                    // contaIRRF is cleared only after an insert. The first item relies on the
                    // instance being new, and skipped items add no fields, so nothing leaks
                    // between entries.
                    nrParcela++;
                    contaIRRF.AllClean();
                    categGoverno.AllClean();
                    ct.AllClean();
                    #endregion
                }
            }
            return nrParcela;
        }

        /// <summary>
        /// Creates one commission payable per non-REEMBOLSO item: NQUANTIDADE times
        /// NCOMISSAOPROMOTOR, e.g. 2 × 15.50 = 31.00. When vpromotorfixo is not "0" it replaces
        /// venda.idPromotor as idcreddev, but the payment lookup and removal still use
        /// venda.idPromotor.
        /// </summary>
        public int gerarContasComissaoPromotor(cVendasEmissivo venda, int nrParcela, DataTable listaItens, cParametrosContabeis parametrosContabeis, int idUsuarioSession, string gerarcontasnamoeda, string vpromotorfixo= "0")
        {
            int vidSeq = 0;
            decimal vvalorcomissao = 0;
            decimal valorPagoComissao = 0;
            string observacao = "";

            cContas contaComissao = new cContas(trasacao);
            cTipoCategoria categComissao = new cTipoCategoria(trasacao);
            cContas ct = new cContas(trasacao);
            // Category 11 provides the ledger account for commissions; if it is missing, the
            // method throws before any row is processed.
            categComissao.addWhere("idtpcategoria", 11);
            categComissao.Carregar();
            if (!categComissao.temregistro)
            {
                throw new Exception("Não foi possível encontrar a conta contabil para a categoria 11");
            }
            string idcontacontabilPromotor = categComissao.getValorAsString("idcontacontabil");

            foreach (DataRow dr in listaItens.Rows)
            {
                if (dr["TIPOVENDA"].ToString() == "REEMBOLSO")
                {
                    continue;
                }

                vidSeq = (int)dr["IDSEQITENS"];
                // Convert.ToDecimal accepts any numeric column type, but a DBNull in either column
                // throws InvalidCastException.
                vvalorcomissao = (Convert.ToDecimal(dr["NQUANTIDADE"]) * Convert.ToDecimal(dr["NCOMISSAOPROMOTOR"]));

                valorPagoComissao = getPagamentosPromotor(venda.idVenda, vidSeq,venda.idPromotor);

                // Removal runs before the amount check, so an unpaid commission that became zero
                // or negative is deleted and not replaced. A commission with any payment is kept
                // and skipped.
                if (valorPagoComissao == 0){
                    removeContasComissaoPromotor(venda.idVenda, vidSeq,venda.idPromotor);
                }

                if (vvalorcomissao == 0 || vvalorcomissao < 0 || valorPagoComissao != 0)
                {
                    continue;
                }

                #region Insert novo
                observacao = "Venda: " + venda.idVenda.ToString() + ", Item: " + vidSeq.ToString();

                contaComissao.addCampo("idtitulo", venda.idVenda);
                contaComissao.addCampo("idvenda", venda.idVenda);
                // TITULO
                contaComissao.addCampo("dsnfautorizacao", venda.nNotaFiscal);
                contaComissao.addCampo("dtemissao", Convert.ToDateTime(dr["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"));
                // The due date is DVENCIMENTOPROMOTOR when its text is non-empty
                // (DBNull.ToString() gives an empty string); otherwise it is the item's emission
                // date.
                contaComissao.addCampo("dtvencimento", (!string.IsNullOrEmpty(dr["DVENCIMENTOPROMOTOR"].ToString())) ? Convert.ToDateTime(dr["DVENCIMENTOPROMOTOR"]).ToString("yyyy-MM-dd") : Convert.ToDateTime(dr["DDATAEMISSAOITEM"]).ToString("yyyy-MM-dd"));

                //TITULO
                contaComissao.addCampo("dsoperacao", "FATPROMOTOR");

                // In the item-currency case the mo amounts are recomputed from NCOMISSAOPROMOTORMO
                // with the same quantity, e.g. 2 × 3.10 = 6.20, while vltitulo and vlfatura keep
                // the base value.
                if (gerarcontasnamoeda == "1")
                {
                    contaComissao.addCampo("idmoeda", dr["idMoeda"]);
                    contaComissao.addCampo("vltitulo", vvalorcomissao);
                    contaComissao.addCampo("vlfatura", vvalorcomissao);
                    contaComissao.addCampo("vlfaturamo", Convert.ToDecimal(dr["NQUANTIDADE"]) * Convert.ToDecimal(dr["NCOMISSAOPROMOTORMO"]));
                    contaComissao.addCampo("vltitulomo", Convert.ToDecimal(dr["NQUANTIDADE"]) * Convert.ToDecimal(dr["NCOMISSAOPROMOTORMO"]));
                }
                else
                {
                    contaComissao.addCampo("idmoeda", 1);
                    contaComissao.addCampo("vltitulo", vvalorcomissao);
                    contaComissao.addCampo("vltitulomo", vvalorcomissao);
                    contaComissao.addCampo("vlfatura", vvalorcomissao);
                    contaComissao.addCampo("vlfaturamo", vvalorcomissao);

                }

                contaComissao.addCampo("dsobservacao", observacao);
                // The bank is fixed to 1 here; the other methods take venda.idbanco.
                contaComissao.addCampo("idbanco", 1);

                if (vpromotorfixo != "0")
                {
                    contaComissao.addCampo("idcreddev", vpromotorfixo);
                }
                else
                {
                    contaComissao.addCampo("idcreddev", venda.idPromotor);
                }
                contaComissao.addCampo("idservico", venda.IdPacote);
                contaComissao.addCampo("idunidade", venda.idEmpresa);
                contaComissao.addCampo("idempresa", venda.idEmpresa);
                contaComissao.addCampo("naberfech", 0);
                contaComissao.addCampo("tpconta", (int)TIPO_PAGAR_RECEBER.PAGAR);
                contaComissao.addCampo("idtptitulo", (int)TIPO_CONTA.COMISSAO);
                contaComissao.addCampo("idcategoria", 11);
                contaComissao.addCampo("idPartida", idcontacontabilPromotor.ToString());
                contaComissao.addCampo("idcentrocusto", venda.idCentroCusto);


                // Same installment probe; ct is cleaned at the end of the iteration so the next
                // item starts without old conditions.
                ct.addWhere("idtitulo", venda.idVenda);
                ct.addWhere("nrparcelas", nrParcela);
                ct.Carregar();
                while (ct.temregistro)
                {
                    ct.WhereClean();
                    ct.addWhere("idtitulo", venda.idVenda);
                    ct.addWhere("nrparcelas", ++nrParcela);
                    ct.Carregar();
                }

                contaComissao.addCampo("idparcela", nrParcela);
                contaComissao.addCampo("nrparcelas", nrParcela);
                contaComissao.addCampo("idSeqItens", vidSeq);
                contaComissao.addCampo("dsoperacao", "FATPAGARPROMOTOR");
                
                contaComissao.Insert(idUsuarioSession);

                nrParcela++;
                contaComissao.AllClean();
                categComissao.AllClean();
                ct.AllClean();
            #endregion
            }
            // Returns one past the last inserted commission installment, or the input when no item
            // qualified.
            return nrParcela;
        }

        /// <summary>
        /// Creates one prepayment payable per non-REEMBOLSO item whose NVALORPREPAGTO is non-null
        /// and non-zero. It is owed to the item's IDFORNECEDOR and converted using the row's
        /// supplier exchange rate. Category 5 supplies idPartida, and the currency comes from the
        /// row's IDMOEDAPREPAGTO.
        /// </summary>
        public int gerarContasPrePagamento(cVendasEmissivo venda, int nrParcela, DataTable listaItens, cParametrosContabeis parametrosContabeis, int idUsuarioSession, string gerarcontasnamoeda)
        {
            int vidSeq = 0;
            decimal vvalorcomissao = 0;
            decimal valorPagoComissao = 0;
            cContas contaComissao = new cContas(trasacao);
            cTipoCategoria categComissao = new cTipoCategoria(trasacao);
            cContas ct = new cContas(trasacao);
            categComissao.addWhere("idtpcategoria", 5);
            categComissao.Carregar();

            if (!categComissao.temregistro)
            {
                throw new Exception("Não foi possível encontrar a conta contabil para a categoria 5");
            }

            string idcontacontabilPromotor = categComissao.getValorAsString("idcontacontabil");

            foreach (DataRow dr in listaItens.Rows)
            {
                if (dr["TIPOVENDA"].ToString() == "REEMBOLSO")
                {
                    continue;
                }

                vidSeq = (int)dr["IDSEQITENS"];

                // A non-zero paid amount keeps the item's prepayment entries as they are.
                // Otherwise they are removed before the null and zero checks, so an item whose
                // prepayment was cleared loses its unpaid entry.
                valorPagoComissao = getPagamentoPrePagamento(venda.idVenda, vidSeq);

                if (valorPagoComissao != 0)
                {
                    continue;
                }

                removeContasPrePagamento(venda.idVenda, vidSeq);

                // NVALORPREPAGTO may be DBNull, so it is checked here before the decimal unboxing
                // below, which would throw on it.
                if (dr["NVALORPREPAGTO"] == System.DBNull.Value)
                {
                    continue;
                }

                vvalorcomissao = (decimal)dr["NVALORPREPAGTO"];

                if (vvalorcomissao == 0)
                {
                    continue;
                }

                // The currency row is loaded for each item to read dsFatorConversao. That factor
                // goes to funcoes.calculacambio together with the prepayment value,
                // NCAMBIOFORNECEDOR and 2, and the result is the converted amount.
                cMoeda cMoeda = new cMoeda(trasacao);
                cMoeda.addWhere("IdMoeda", dr["IDMOEDAPREPAGTO"]);
                cMoeda.Carregar();

                string valorConvertido = cMoeda.getValorAsString("dsFatorConversao", "*");
                // The direct unboxing needs NCAMBIOFORNECEDOR to be a non-null decimal for every
                // prepaid item, or it throws.
                decimal cambio = (decimal)dr["NCAMBIOFORNECEDOR"];
                decimal vcomissao = vvalorcomissao;

                decimal valorpagarBase = funcoes.calculacambio(valorConvertido, vcomissao, cambio, 2);
                decimal valorpagar = valorpagarBase;

                #region Insert novo
                contaComissao.addCampo("idtitulo", venda.idVenda);
                contaComissao.addCampo("idvenda", venda.idVenda);
                contaComissao.addCampo("idseqitens", vidSeq);

                // TITULO
                contaComissao.addCampo("dsnfautorizacao", venda.nNotaFiscal);
                // DDATAPREPAGTO, when present, sets both the emission and the due date; a DBNull
                // falls back to the sale's emission date.
                contaComissao.addCampo("dtemissao", dr["DDATAPREPAGTO"].Equals(System.DBNull.Value) ? venda.dDataEmissao : dr["DDATAPREPAGTO"]);
                contaComissao.addCampo("dtvencimento", dr["DDATAPREPAGTO"].Equals(System.DBNull.Value) ? venda.dDataEmissao : dr["DDATAPREPAGTO"]);
                contaComissao.addCampo("idmoeda", dr["IDMOEDAPREPAGTO"]);
                // Currency id "1" puts the converted amount in all four fields. Any other currency
                // keeps the original NVALORPREPAGTO in the mo fields and the converted amount in
                // vltitulo and vlfatura.
                if (dr["IDMOEDAPREPAGTO"].ToString() == "1")
                {
                    contaComissao.addCampo("vlfaturamo", valorpagar);
                    contaComissao.addCampo("vltitulomo", valorpagar);
                    contaComissao.addCampo("vlfatura", valorpagar);
                    contaComissao.addCampo("vltitulo", valorpagar);
                }
                else
                {
                    contaComissao.addCampo("vlfaturamo", vvalorcomissao);
                    contaComissao.addCampo("vltitulomo", vvalorcomissao);
                    contaComissao.addCampo("vlfatura", valorpagar);
                    contaComissao.addCampo("vltitulo", valorpagar);
                }

                contaComissao.addCampo("dsobservacao", "Prépagamento");
                contaComissao.addCampo("idbanco", venda.idbanco);
                // The creditor is the item's supplier rather than a parameter or the sale, and the
                // row's provider name goes to PrestadorServico.
                contaComissao.addCampo("idcreddev", dr["IDFORNECEDOR"]);
                contaComissao.addCampo("idservico", venda.IdPacote);
                contaComissao.addCampo("idunidade", venda.idEmpresa);
                contaComissao.addCampo("idempresa", venda.idEmpresa);
                contaComissao.addCampo("naberfech", 0);
                contaComissao.addCampo("tpconta", (int)TIPO_PAGAR_RECEBER.PAGAR);
                contaComissao.addCampo("idtptitulo", (int)TIPO_CONTA.PREPAGO);
                contaComissao.addCampo("idcategoria", 5);
                contaComissao.addCampo("dsoperacao", "PREPAGAMENTO");
                contaComissao.addCampo("PrestadorServico", dr["DSNOMEPRESTADOR"]);

                contaComissao.addCampo("idPartida", idcontacontabilPromotor.ToString());
                contaComissao.addCampo("idcentrocusto", venda.idCentroCusto);

                // Same free-installment probe as the other methods, run on the shared ct.
                ct.addWhere("idtitulo", venda.idVenda);
                ct.addWhere("nrparcelas", nrParcela);
                ct.Carregar();
                while (ct.temregistro)
                {
                    ct.WhereClean();
                    ct.addWhere("idtitulo", venda.idVenda);
                    ct.addWhere("nrparcelas", ++nrParcela);
                    ct.Carregar();
                }

                contaComissao.addCampo("idparcela", nrParcela);
                contaComissao.addCampo("nrparcelas", nrParcela);
                contaComissao.Insert(idUsuarioSession);

                // The cleanup at the end leaves contaComissao and ct empty for the next qualifying
                // item.
                nrParcela++;
                contaComissao.AllClean();
                categComissao.AllClean();
                ct.AllClean();
                #endregion
            }
            // Returns one past the last prepayment installment inserted, or the input unchanged
            // when none was.
            return nrParcela;
        }

    }

}
