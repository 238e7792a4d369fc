/*
 * Maps one sale record onto the base SQL generator and adds sale-level queries and a due-date
 * rule. The properties mirror columns, with Atributo marking one key and the foreign keys. The
 * constructors hand vendames to cGeradorSql and can bind an existing SqlTransaction. The query
 * methods build SQL text with String.Format, pass caller numbers through valorNumericoSql or plain
 * int formatting, and hand the text to the inherited executaQuerySql, executaQuerySqlList or
 * executaEscalar. The static calculaDataVencimento reads a person's payment terms and accounting
 * parameters, then picks a due date from a diaVencimento code: fixed days, weekly slots,
 * fortnights, month end, an offset from a date, or a weekday.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel;
using System.Xml.Serialization;
using System.Linq;

namespace Seguranca
{
    public partial class cVendasEmissivo : cGeradorSql
    {
        /// <summary>
        /// codVenda is the only property flagged IsPk. idVenda, which BuscadDataConferenciaGravada
        /// filters on, carries no flag, and nothing in this class ties the two together.
        /// </summary>
        [Atributo(IsPk = true)]
        public int codVenda
        {
            get;
            set;
        }
        public int idVenda
        {
            get;
            set;
        }
        /// <summary>
        /// The id properties from here through idTransporteSaida carry IsFk. The later id
        /// properties, such as idUsuario, idMoedaPacote and idLeadsPdvGeral, do not.
        /// </summary>
        [Atributo(IsFk = true)]
        public int idAgente
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idbanco
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idCartaoTerceiro
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idCentroCusto
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idchegadaitem
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idCliente
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idComercial
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idEmissor
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idEmpresa
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idfinanceira
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idHotel
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idIdioma
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idLancamentoItem
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idLocalChegada
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idLocalSaida
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idMoeda
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int IdPacote
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idPromotor
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idsaidaitem
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idTipoQuarto
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idTipoReserva
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idTipoTurismo
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idTransporteChegada
        {
            get;
            set;
        }
        [Atributo(IsFk = true)]
        public int idTransporteSaida
        {
            get;
            set;
        }
        public string aeroportoChegadaVenda
        {
            get;
            set;
        }
        public string aeroportoSaidaVenda
        {
            get;
            set;
        }
        /// <summary>
        /// dDataChegada and the other DateTime? properties can be left without a value.
        /// dDataEmissao, dVencimentoRepasse, dVencimentoUnico and dtHora always hold a date, which
        /// is DateTime.MinValue until it is set.
        /// </summary>
        public DateTime? dDataChegada
        {
            get;
            set;
        }
        public DateTime? dDataConferenciaFP
        {
            get;
            set;
        }
        public DateTime? dPrimeiroProcessamento
        {
            get;
            set;
        }
        public DateTime? dDataContabil
        {
            get;
            set;
        }
        public DateTime dDataEmissao
        {
            get;
            set;
        }
        public DateTime? dDataPagamentoEmissor
        {
            get;
            set;
        }
        public DateTime? dDataSaida
        {
            get;
            set;
        }
        public string dsAlterou
        {
            get;
            set;
        }
        public string dsAutorizouPrejuizo
        {
            get;
            set;
        }
        public string dsCobrarTaxaCliente
        {
            get;
            set;
        }
        public string dsGerouRecibo
        {
            get;
            set;
        }
        public string dsHoraChegada
        {
            get;
            set;
        }
        public string dsHoraSaida
        {
            get;
            set;
        }
        public string dsIncluiu
        {
            get;
            set;
        }
        public string dsliberadaalteracao
        {
            get;
            set;
        }
        public string dsLiberouCredito
        {
            get;
            set;
        }
        public string dsNomePax
        {
            get;
            set;
        }
        public string dsObsCredito
        {
            get;
            set;
        }
        public string dsObservacoes1
        {
            get;
            set;
        }
        public string dsObservacoes2
        {
            get;
            set;
        }
        public string dsObservacoes3
        {
            get;
            set;
        }
        public string dsSolicitante
        {
            get;
            set;
        }
        public string dsEmailSolicitante
        {
            get;
            set;
        }
        public string dsTransporteChegada
        {
            get;
            set;
        }
        public string dsTransporteSaida
        {
            get;
            set;
        }
        public string dsUsuarioConferioFP
        {
            get;
            set;
        }
        public DateTime dVencimentoRepasse
        {
            get;
            set;
        }
        public DateTime dVencimentoUnico
        {
            get;
            set;
        }
        public int flImportado
        {
            get;
            set;
        }
        public int nAdt
        {
            get;
            set;
        }
        public decimal nCambio
        {
            get;
            set;
        }
        public decimal nCambioCartao
        {
            get;
            set;
        }
        public decimal nCambioDinheiro
        {
            get;
            set;
        }
        public int nChd
        {
            get;
            set;
        }
        public int nColo
        {
            get;
            set;
        }
        public int RED
        {
            get;
            set;
        }
        public int nContaRecDinheiro
        {
            get;
            set;
        }
        public decimal nCreditoAutorizado
        {
            get;
            set;
        }
        public decimal nDescontoAutorizado
        {
            get;
            set;
        }
        public string nFileCliente
        {
            get;
            set;
        }
        public int NIMPORTADORVENDA
        {
            get;
            set;
        }
        public int nMidade
        {
            get;
            set;
        }
        public int nNotaFiscal
        {
            get;
            set;
        }
        public int nNumeroNF
        {
            get;
            set;
        }
        public decimal nPagoCartaoCccf
        {
            get;
            set;
        }
        public decimal nPagoCartaoLoja
        {
            get;
            set;
        }
        public decimal nPagoCartaoLojaMo
        {
            get;
            set;
        }
        public decimal nPagoChequesPre
        {
            get;
            set;
        }
        public decimal nPagoCreditoLoja
        {
            get;
            set;
        }
        public decimal nPagoDinheiro
        {
            get;
            set;
        }
        public decimal nPagoDinheiroMoeda
        {
            get;
            set;
        }
        public decimal nPagoFinanceira
        {
            get;
            set;
        }
        public int nParcelasCartaoTerceiro
        {
            get;
            set;
        }
        public int nparcelasCredLoja
        {
            get;
            set;
        }
        public decimal nPerAntecVenda
        {
            get;
            set;
        }
        public int nProcessaPrejuizo
        {
            get;
            set;
        }
        public int nrfatura
        {
            get;
            set;
        }
        public int nrfaturabonus
        {
            get;
            set;
        }
        public int nSistema
        {
            get;
            set;
        }
        public int nsituaca_bkp
        {
            get;
            set;
        }
        public int nSituacao
        {
            get;
            set;
        }
        /// <summary>
        /// This is the only nullable integer property, so unlike nSituacao it can stay without a
        /// value.
        /// </summary>
        public int? nSituacaoProcessada
        {
            get;
            set;
        }
        public decimal nTotalAntecCCEmpresa
        {
            get;
            set;
        }
        public decimal nTotaldaVenda
        {
            get;
            set;
        }
        public decimal nTotalTaxasCCEmpresa
        {
            get;
            set;
        }
        public decimal nValorImposto
        {
            get;
            set;
        }
        public decimal nValorIRRF
        {
            get;
            set;
        }
        public decimal nValorNetQuarto
        {
            get;
            set;
        }
        public decimal nValorQuarto
        {
            get;
            set;
        }
        public int nQtdeQuartos
        {
            get;
            set;
        }
        public decimal nValorRepasse
        {
            get;
            set;
        }
        public string vPortalImportador
        {
            get;
            set;
        }
        public decimal TOTALEXTRA
        {
            get;
            set;
        }
        public int nDiaVencimento
        {
            get;
            set;
        }
        public int idUsuario
        {
            get;
            set;
        }
        public DateTime dtHora
        {
            get;
            set;
        }
        public int FREE
        {
            get;
            set;
        }
        public decimal nPerImposto
        {
            get;
            set;
        }
        public decimal nPerDesconto
        {
            get;
            set;
        }
        public decimal nPerMarkup
        {
            get;
            set;
        }
        public decimal nPerRepasse
        {
            get;
            set;
        }
        public decimal vlValorPacote
        {
            get;
            set;
        }
        public int idOcupacaoPacote
        {
            get;
            set;
        }
        public int idOcupacaoQuartos
        {
            get;
            set;
        }
        public int idTipoQuartoPacote
        {
            get;
            set;
        }
        public int idMoedaPacote
        {
            get;
            set;
        }
        public string dsOpcaoPacote
        {
            get;
            set;
        }
        public int flprospectar
        {
            get;
            set;
        }
        public int idLeadsPdvGeral
        {
            get;
            set;
        }
        public string dsemail
        {
            get;
            set;
        }
        public int contrato
        {
            get;
            set;
        }
        public int pagamentoId
        {
            get;
            set;
        }
        public string statusContrato
        {
            get;
            set;
        }
        public int FLRECEPTIVO
        {
            get;
            set;
        }
        public int flLiberarComissao
        {
            get;
            set;
        }
        public string referenciaContato
        {
            get;
            set;
        }
        public int FLREPASSERETICO
        {
            get;
            set;
        }
        /// <summary>
        /// TotalPortal and DiferencaVenda share names with columns that calcularRentabilidadeVenda
        /// returns, where DiferencaVenda is totalvenda minus TotalPortal. Nothing in this class
        /// copies those results into these properties.
        /// </summary>
        public decimal TotalPortal
        {
            get;
            set;
        }
        public decimal DiferencaVenda
        {
            get;
            set;
        }
        public int flTipoVendaPacote
        {
            get;
            set;
        }


        /// <summary>
        /// All three constructors pass vendames to cGeradorSql. This one and the next differ only
        /// in the connection string argument, which is empty here and caller-supplied in the next.
        /// </summary>
        public cVendasEmissivo()
            : base("vendames", null, "")
        {
        }
        public cVendasEmissivo(string conexaoBancodedados) : base("vendames", null, conexaoBancodedados) { }

        /// <summary>
        /// Lets this object work inside an existing SqlTransaction. When one is given, it and its
        /// Connection are stored in the inherited trasacao and conexao fields. A null transaction
        /// leaves both as the base constructor set them.
        /// </summary>
        public cVendasEmissivo(SqlTransaction ttransacao)
            : base("vendames")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                // The connection is taken from the transaction itself, so the stored pair always
                // belongs together.
                conexao = ttransacao.Connection;
            }
        }


        /// <summary>
        /// Turns a caller value into a numeric SQL literal or the word NULL, so only text that
        /// parses as a decimal reaches the query string. The value is printed with the invariant
        /// culture, parsed, and printed again, so 12.5m gives 12.5 and the string 3 gives 3,
        /// whatever the machine culture is.
        /// </summary>
        private static string valorNumericoSql(object valor)
        {
            if (valor == null)
            {
                return "NULL";
            }
            decimal numero;
            // NumberStyles.Number accepts a sign, surrounding spaces, a decimal point and
            // thousands separators, but no exponent. So 1,000 gives 1000, while 1E+20, abc and
            // DBNull (which Convert.ToString turns into an empty string) all end as NULL.
            if (decimal.TryParse(Convert.ToString(valor, CultureInfo.InvariantCulture), NumberStyles.Number, CultureInfo.InvariantCulture, out numero))
            {
                return numero.ToString(CultureInfo.InvariantCulture);
            }
            return "NULL";
        }

        /// <summary>
        /// Runs vendas_nao_contabilizadas with no arguments. The SQL text is just that name, and
        /// String.Format with no arguments returns it unchanged. The true passed on is the same
        /// flag the rentabilidade methods expose as fechatransacao.
        /// </summary>
        public System.Data.DataTable executaProcedure0()
        {
            string sqlPesquisa;
            sqlPesquisa = "vendas_nao_contabilizadas";
            sqlPesquisa = String.Format(sqlPesquisa);

            return this.executaQuerySql(sqlPesquisa, true);
        }

        /// <summary>
        /// Same pattern as executaProcedure0, with the name vendas_entradas_naobaixadas.
        /// </summary>
        public System.Data.DataTable  vendas_entradas_naobaixadas()
        {
            string sqlPesquisa;
            sqlPesquisa = "vendas_entradas_naobaixadas";
            sqlPesquisa = String.Format(sqlPesquisa);

            return this.executaQuerySql(sqlPesquisa, true);
        }

        /// <summary>
        /// Same pattern again, running vendas_FormaPagto_NaoConferido without arguments.
        /// </summary>
        public System.Data.DataTable executaProcedure1()
        {
            string sqlPesquisa;
            sqlPesquisa = "vendas_FormaPagto_NaoConferido";
            sqlPesquisa = String.Format(sqlPesquisa);

            return this.executaQuerySql(sqlPesquisa, true);
        }

        /// <summary>
        /// Calls vendas_cartoes_naoconferidos with four positional arguments: the filter and the
        /// branch as numeric literals, and the two dates as quoted yyyy-MM-dd strings, which drops
        /// any time of day. With filtro 3 and filial null, the text reads
        /// vendas_cartoes_naoconferidos 3, then the two quoted dates, then NULL.
        /// </summary>
        public System.Data.DataTable executaProcedure2(Object filtro, DateTime dtInicio, DateTime dtFim, Object filial)
        {

            // A null filter is replaced by 0 before formatting, so it never reaches the call as
            // NULL the way a null filial does.
            if (filtro == null)
            {
                filtro = 0;
            }
            string sqlPesquisa;
            sqlPesquisa = "vendas_cartoes_naoconferidos {0}, '{1}', '{2}', {3}";
            sqlPesquisa = String.Format(sqlPesquisa, valorNumericoSql(filtro), dtInicio.ToString("yyyy-MM-dd"), dtFim.ToString("yyyy-MM-dd"), valorNumericoSql(filial));

            return this.executaQuerySql(sqlPesquisa, true);
        }

       
        /// <summary>
        /// Works out a due date from an item's emission date. Payment terms come from the customer
        /// or supplier person record when that id is non-zero; the supplier is read second, so it
        /// overrides the customer when both are given. The optional arguments survive only when no
        /// lookup replaces them. idUnidade must have a value, because .Value is read. diaVencimento
        /// then picks the rule: 8 uses fortnight days or weekly slots, 9 fortnights, 10 monthly, 11
        /// to 13 a date plus diasPrazo, and 0 to 6 a weekday.
        /// </summary>
        static public DateTime calculaDataVencimento(SqlTransaction transacao, int? idUnidade, DateTime dtEmissaoItem , int idFornecedor, int idCliente, string datainItem = "", string dataoutItem = "", int diasPrazo = 0, int diaVencimento = 0, int vct1 = 0, int vct2 = 0, int vct3 = 0, int VectoSemana1 = 0, int VectoSemana2 = 0, int VectoSemana3 = 0, int VectoSemana4 = 0)
        {
            // AddDays(0) gives the same DateTime value. This working copy is moved by each rule,
            // while dataDeEntrada and dataDeSaida start from it.
            DateTime dataDeEmissao = dtEmissaoItem.AddDays(0);                    // Data de emissão
            DateTime dataDeEntrada = dataDeEmissao;
            DateTime dataDeSaida = dataDeEmissao;
            // Entry and exit dates are parsed with Convert.ToDateTime under the current culture.
            // When only one is given it is used for both, and when neither is given both stay at
            // the emission date.
            if (datainItem != "")
            {                  // Data de entrada do item informada na chegada
                dataDeEntrada = Convert.ToDateTime(datainItem);
            };
            if (dataoutItem != "")
            {                 // Data de saída do item informada na saída
                dataDeSaida = Convert.ToDateTime(dataoutItem);
            };
            if ((dataoutItem == "") && (datainItem != ""))
            {      // A data de entrada foi informada, e a de saída não
                dataDeSaida = Convert.ToDateTime(datainItem);
            };
            if ((datainItem == "") && (dataoutItem != ""))
            {      // A data de saída foi informada, e a de entrada não
                dataDeEntrada = Convert.ToDateTime(dataoutItem);
            };

            // objeto is built up front but is only queried in the supplier branch, where it
            // supplies the weekly slot days.
            cVencimentosIatas objeto = new cVencimentosIatas();

            cParametrosContabeis objParametro = new cParametrosContabeis();
            // The parameters are loaded once for the unit. They supply vct1 to vct3: the customer
            // set or the supplier set, depending on which branch runs.
            objParametro.carregarParametros(idUnidade.Value);
            if (!idCliente.Equals(0))
            {
                {

                    // The customer lookup is built on the caller's transaction. ndiasPrazo
                    // replaces diasPrazo, and an empty nDiaVencimento falls back to 8.
                    cPessoas objPessoa = new cPessoas(transacao);
                    objPessoa.addWhere("idpessoa", idCliente);
                    objPessoa.Carregar();
                    diasPrazo = objPessoa.getValorAsInt("ndiasPrazo");
                    diaVencimento = ((objPessoa.getValorAsString("nDiaVencimento") != "") ? objPessoa.getValorAsInt("nDiaVencimento") : 8);         // Default é sempre 8

                    vct1 = objParametro.nVcto1Cliente;
                    vct2 = objParametro.nVcto2Cliente;
                    vct3 = objParametro.nVcto3Cliente;
                };
            }

            if (!idFornecedor.Equals(0))
            {
                {

                    // Unlike the customer lookup, the supplier lookup is built without the
                    // transaction. It overwrites diasPrazo, diaVencimento and vct1 to vct3 even
                    // when the customer branch has already set them.
                    cPessoas objPessoa = new cPessoas();
                    objPessoa.addWhere("idpessoa", idFornecedor);
                    objPessoa.Carregar();
                    diasPrazo = objPessoa.getValorAsInt("ndiasPrazo");

                    diaVencimento = ((objPessoa.getValorAsString("nDiaVencimento") != "") ? objPessoa.getValorAsInt("nDiaVencimento") : 8);         // Default é sempre 8

                    vct1 = objParametro.nVcto1Fornec;
                    vct2 = objParametro.nVcto2Fornec;
                    vct3 = objParametro.nVcto3Fornec;



                    // cVencimentosIatas is first searched for this unit and the emission year and
                    // month. If nothing is found, a row with unit 0, the same year and month 0 is
                    // tried instead.
                    objeto.AllClean();
                    objeto.addWhere("idunidade", idUnidade);
                    objeto.addWhere("Ano", dataDeEmissao.Year);
                    objeto.addWhere("Mes", dataDeEmissao.Month);
                    objeto.Carregar();

                    if (objeto.temregistro == false)
                    {
                        objeto.AllClean();
                        objeto.addWhere("idunidade", 0);
                        objeto.addWhere("Ano", dataDeEmissao.Year);
                        objeto.addWhere("Mes", 0);
                        objeto.Carregar();

                    }


                    // Only a found row replaces the VectoSemana arguments. Otherwise the caller's
                    // values stay, which are 0 by default and so send code 8 to the fixed-day rule
                    // below.
                    if (objeto.temregistro)
                    {
                        VectoSemana1 = objeto.getValorAsInt("VectoSemana1");
                        VectoSemana2 = objeto.getValorAsInt("VectoSemana2");
                        VectoSemana3 = objeto.getValorAsInt("VectoSemana3");
                        VectoSemana4 = objeto.getValorAsInt("VectoSemana4");
                    }

                }
            };

            // Code 8 with VectoSemana1 at 0 uses the fixed days vct1 to vct3 and ignores
            // diasPrazo. AddDays(-Day + n) moves to day n of the same month, so an emission on day
            // 5 with vct1 20 gives day 20. Later emissions first move a month ahead; AddMonths
            // keeps the day, clamped to the month's length. Days 11 to 20 then take vct2 and days
            // 21 on take vct3: day 15 with vct2 8 gives day 8 of the next month.
            if ((diaVencimento == 8) && (VectoSemana1 == 0))
            {  // Quinzenal 8 - 23
                if (dataDeEmissao.Day <= 10)
                {
                    dataDeEmissao = dataDeEmissao.AddDays(-dataDeEmissao.Day + vct1);
                }
                else
                {
                    dataDeEmissao = dataDeEmissao.AddMonths(1);
                    if (dataDeEmissao.Day < 21)
                    {
                        dataDeEmissao = dataDeEmissao.AddDays(-dataDeEmissao.Day + vct2);
                    }
                    else
                    {
                        dataDeEmissao = dataDeEmissao.AddDays(-dataDeEmissao.Day + vct3);
                    }
                };
                return dataDeEmissao;
            };


            // Weekly slots: the emission day picks one of four configured days. Days 1 to 8 take
            // VectoSemana1, 9 to 15 the second, 16 to 23 the third, and 24 on the fourth. With
            // slots 10, 17, 25 and 3, an emission on day 26 picks 3, which is below 10, so the
            // result is day 3 of the next month. Day 5 picks 10 in the same month.
            if (diaVencimento == 8)
            {                                // Semanal

                int diaRef = 0;
                if (dataDeEmissao.Day <= 8)
                {
                    diaRef = VectoSemana1;
                }
                else if ((dataDeEmissao.Day >= 9) && (dataDeEmissao.Day <= 15))
                {
                    diaRef = VectoSemana2;
                }
                else if ((dataDeEmissao.Day >= 16) && (dataDeEmissao.Day <= 23))
                {
                    diaRef = VectoSemana3;
                }
                else if (dataDeEmissao.Day >= 24)
                {
                    diaRef = VectoSemana4;
                };


                // The day is set before AddMonths, so the month step keeps that day unless the
                // next month is shorter.
                if (diaRef < VectoSemana1)
                {
                    dataDeEmissao = dataDeEmissao.AddDays(-dataDeEmissao.Day + diaRef);
                    dataDeEmissao = dataDeEmissao.AddMonths(1);
                }
                else
                {
                    dataDeEmissao = dataDeEmissao.AddDays(-dataDeEmissao.Day + diaRef);
                };
                return dataDeEmissao;
            };


            // Code 9: emissions up to the 15th get the 15th plus diasPrazo. Later ones start from
            // the 1st of the next month and add diasPrazo minus one. So day 20 with diasPrazo 0
            // gives the last day of the emission month, and with 5 it gives the 5th of the next
            // month.
            if (diaVencimento == 9)
            {                                // Quinzenal 15-30
                if (dataDeEmissao.Day <= 15)
                {
                    dataDeEmissao = dataDeEmissao.AddDays(-dataDeEmissao.Day + 15);
                    return dataDeEmissao.AddDays(diasPrazo);
                }
                else
                {
                    dataDeEmissao = dataDeEmissao.AddDays(-dataDeEmissao.Day + 1);
                    return dataDeEmissao.AddMonths(1).AddDays(diasPrazo - 1);
                };
            };

            // Code 10 applies that month-based rule to every emission day, with no split at the
            // 15th. Day 3 with diasPrazo 0 still gives the last day of that month.
            if (diaVencimento == 10)
            {                                // Mensais
                dataDeEmissao = dataDeEmissao.AddDays(-dataDeEmissao.Day + 1);
                return dataDeEmissao.AddMonths(1).AddDays(diasPrazo - 1);
            };

            // Codes 11 to 13 add diasPrazo to the emission, entry or exit date resolved at the top
            // of the method.
            if (diaVencimento == 11)
            {                                // Dia semana de emissão + n dias
                return dataDeEmissao.AddDays(diasPrazo);
            };

            if (diaVencimento == 12)
            {                                // Dia semana de data de entrada + n dias
                return dataDeEntrada.AddDays(diasPrazo);
            };

            if (diaVencimento == 13)
            {                                // Dia semana de data de saída + n dias
                return dataDeSaida.AddDays(diasPrazo);
            };

            // Dia de pagamento especifico + n dias
            for (; dataDeEmissao.DayOfWeek == (DayOfWeek)diaVencimento; dataDeEmissao = dataDeEmissao.AddDays(1))
                ;
            // Any other code is cast to DayOfWeek, so 0 is Sunday through 6 Saturday. The loop
            // above steps past the emission day when it already is that weekday, and this loop
            // walks forward to the next match. For codes 0 to 6 the date lands one to seven days
            // after emission before diasPrazo is added: a Monday emission with code 1 moves to the
            // following Monday.
            for (; dataDeEmissao.DayOfWeek != (DayOfWeek)diaVencimento; dataDeEmissao = dataDeEmissao.AddDays(1))
                ;

            return dataDeEmissao.AddDays(diasPrazo);
        }


        /// <summary>
        /// Reads the latest ddataconferencia recorded in CartoesDaVenda for idVenda, not codVenda.
        /// SQL MAX yields NULL when the sale has no card rows, and callers get whatever
        /// executaEscalar returns for that. Any exception is caught, and null is returned instead.
        /// </summary>
        internal object BuscadDataConferenciaGravada()
        {
            object dataretorna = null;

            try
            {
                // idVenda is an int, so its text here is only digits with an optional minus sign.
                string sqlString = " select  max(ddataconferencia) from CartoesDaVenda where idvenda = " + idVenda.ToString();
                dataretorna = this.executaEscalar(sqlString, false);

                return dataretorna;


            }
            catch (Exception)
            {

                return dataretorna;
            }
        }

        /// <summary>
        /// Builds a one-sale profitability summary in the base money columns, leaving out items
        /// whose TIPOVENDA is REEMBOLSO (a NULL type counts as not a refund). The inner query sums
        /// the items joined to their VendaMes row, grouped by TotalPortal. The outer query derives
        /// the customer total, result, net result and margin from those sums. With no qualifying
        /// items, or a null IDVENDA that becomes NULL, the grouped query returns no rows and the
        /// table is empty.
        /// </summary>
        public System.Data.DataTable calcularRentabilidadeVenda(Object IDVENDA, bool fechatransacao = true)
        {


            // Margin example: totalvenda 1000, repasse 100, fornecedor 600, pago direto 0, despesa
            // 50 and emissor 50 give resultado 250, resultadoliquido 200 and perrentabilidade
            // 20.0000; a totalvenda of 0 returns 0 instead of dividing. Repasse, emissor
            // commission and the card, advance, promoter and credit fees are multiplied by
            // NQUANTIDADE. Item total, net, IRRF, bonus, gifts, expense and provision are summed
            // as stored.
            String sqlSelect = @"SELECT
                        (totalvenda-TotalPortal) as DiferencaVenda,
                        TotalPortal, 
						TemVendaManual,
                        itens,
                        totalvenda,
                        totalpagodireto,
                        totalrepasse,
                        totalfornecedor,
                        totaldespesa,
                        totalemissor,
                        totalvenda - totalrepasse AS totalcliente,
                        totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa AS resultado,
                        totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor AS resultadoliquido,
                        totalpagodiretoloja,
                        totalpagodireto - totalpagodiretoloja AS diretoFornecedor,               
                        CASE
                            WHEN totalvenda = 0 THEN 0 
                            ELSE CAST(((totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor) * 100) / totalvenda AS NUMERIC(15,4))
                        END AS perrentabilidade
                    FROM
                        (SELECT 
                            isnull(vm.TotalPortal,0) TotalPortal, 
						    isnull((select count(iditem) from VendaItens vii where vii.idvenda= {0} and isnull(vii.TIPOVENDA,'') != 'REEMBOLSO' and vii.nimportadorvenda is null group by vii.idvenda),0) as TemVendaManual,                          
                            count(ven.idvenda) itens,
                            ISNULL(SUM(ISNULL(NTOTALITEM, 0)), 0) AS totalvenda,		
                            ISNULL(SUM(ISNULL(NCOMISSAOREPASSE, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalrepasse,
                            ISNULL(SUM(ISNULL(NTOTALNET, 0)), 0) AS totalfornecedor,
                            ISNULL(SUM(ISNULL(ven.NVALORIRRF, 0)) + SUM((ISNULL(NADICBONUS, 0) + ISNULL(NADICBRINDES, 0) + ISNULL(NADICDESPESA, 0) +  ISNULL(NTAXAPROVISAO, 0)) +
                                      (ISNULL(NTAXACCEMPRESA, 0) + ISNULL(NTAXAANTECCCEMPRESA, 0) + ISNULL(NCOMISSAOPROMOTOR, 0) + ISNULL(NTAXACREDITOS,0)) * ISNULL(NQUANTIDADE, 0)), 0) AS totaldespesa,
                            cast(ISNULL(SUM(ISNULL(NCOMISSAOEMISSOR, 0) * ISNULL(NQUANTIDADE, 0)), 0) as numeric(15,2)) AS totalemissor,
                            ISNULL(SUM(ISNULL(NPAGODIRETO, 0)), 0) AS totalpagodireto,
                            (SELECT ISNULL(SUM(ISNULL(NPAGODIRETO, 0)), 0)  FROM  vendaitens vii JOIN FORMAPAGAMENTO fp on fp.idformapagamento = vii.NFORMAPAGAMENTO
                              WHERE vii.idvenda = {0} AND isnull(vii.TIPOVENDA,'') != 'REEMBOLSO' AND fp.flpgtofornecedor = 1) AS totalpagodiretoloja
        
                        FROM
                                 VendaItens ven join VendaMes vm on vm.idVenda = ven.idvenda                     
                        WHERE
                            (ven.IDVENDA = {0} AND isnull(ven.TIPOVENDA,'') != 'REEMBOLSO' )  group by vm.TotalPortal  ) AS calculaRentabilidade";

            // Every {0} marker takes the same literal, so the sale id appears in the main filter
            // and in the TemVendaManual and totalpagodiretoloja subqueries. TemVendaManual counts
            // non-refund items with no nimportadorvenda. totalpagodiretoloja covers direct
            // payments whose payment form has flpgtofornecedor 1.
            sqlSelect = String.Format(sqlSelect, valorNumericoSql(IDVENDA));


            return this.executaQuerySql(sqlSelect, fechatransacao);

        }

        /// <summary>
        /// Same layout as calcularRentabilidadeVenda, but built from the MO columns of VendaItens
        /// alone. Unlike that method it keeps REEMBOLSO items, has no TotalPortal columns and has
        /// no GROUP BY, so the aggregate always yields exactly one row. A sale with no items, or a
        /// null IDVENDA, gives itens 0, zero totals and perrentabilidade 0. The margin is cast to
        /// NUMERIC(10,4) rather than (15,4).
        /// </summary>
        public System.Data.DataTable calcularRentabilidadeVendaPorMoeda(Object IDVENDA, bool fechatransacao = true)
        {


            // totaldespesa follows the same formula as the base-currency method, applied to the MO
            // columns: IRRF, bonus, gifts, expense and provision as stored, plus the card,
            // advance, promoter and credit fees times NQUANTIDADE.
            String sqlSelect = @"SELECT
                        itens,
                        totalvenda,
                        totalpagodireto,
                        totalrepasse,
                        totalfornecedor,
                        totaldespesa,
                        totalemissor,
                        totalvenda - totalrepasse AS totalcliente,
                        totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa AS resultado,
                        totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor AS resultadoliquido,
                        totalpagodiretoloja,
                        totalpagodireto - totalpagodiretoloja AS diretoFornecedor,               
                        CASE
                            WHEN totalvenda = 0 THEN 0 
                            ELSE CAST(((totalvenda - totalrepasse - totalfornecedor - totalpagodireto - totaldespesa - totalemissor) * 100) / totalvenda AS NUMERIC(10,4))
                        END AS perrentabilidade
                    FROM
                        (SELECT 
                            count(idvenda) itens,
                            ISNULL(SUM(ISNULL(NTOTALITEMMO, 0)), 0) AS totalvenda,		
                            ISNULL(SUM(ISNULL(NCOMISSAOREPASSEMO, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalrepasse,
                            ISNULL(SUM(ISNULL(NTOTALNETMO, 0)), 0) AS totalfornecedor,
                            ISNULL(SUM(ISNULL(NVALORIRRFMO, 0)) + SUM((ISNULL(NADICBONUSMO, 0) + ISNULL(NADICBRINDESMO, 0) + ISNULL(NADICDESPESAMO, 0)  +  ISNULL(NTAXAPROVISAOMO, 0)) +
                                      (ISNULL(NTAXACCEMPRESAMO, 0) + ISNULL(NTAXAANTECCCEMPRESAMO, 0) + ISNULL(NCOMISSAOPROMOTORMO, 0) + ISNULL(NTAXACREDITOSMO,0)) * ISNULL(NQUANTIDADE, 0)), 0) AS totaldespesa,
                            ISNULL(SUM(ISNULL(NCOMISSAOEMISSORMO, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalemissor,
                            ISNULL(SUM(ISNULL(NPAGODIRETOMO, 0)), 0) AS totalpagodireto,
                            (SELECT ISNULL(SUM(ISNULL(NPAGODIRETOMO, 0)), 0)  FROM  vendaitens vii JOIN FORMAPAGAMENTO fp on fp.idformapagamento = vii.NFORMAPAGAMENTO
                              WHERE vii.idvenda = {0} AND fp.flpgtofornecedor = 1) AS totalpagodiretoloja
        
                        FROM
                            VendaItens
                        WHERE
                            (IDVENDA = {0})) AS calculaRentabilidade";

            sqlSelect = String.Format(sqlSelect, valorNumericoSql(IDVENDA));


            return this.executaQuerySql(sqlSelect, fechatransacao);

        }

        /// <summary>
        /// Returns per-currency rows through executaQuerySqlList as a list of string dictionaries.
        /// IDVENDA is an int and goes into the text directly. vendaslite 1 chooses a distribution
        /// view that compares base-currency totals with foreign card amounts; any other value
        /// chooses a per-item-currency profitability view.
        /// </summary>
        public List<Dictionary<string, string>> CalcularRentabilidadePorMoeda(int IDVENDA, int vendaslite, bool fechatransacao = true)
        {

            string FilterWhere = "";
            // ncambio is filled by TOP(1) without ORDER BY, so it is one item's ncambiocliente,
            // with no defined choice when items differ. The base row's name and
            // dsfatorconversaoinverso come from currency 1.
            if (vendaslite == 1)
            {
                // Three UNION ALL parts make up the view. The first is one row for currency 1,
                // with the base item total and, as distributed, the direct payments plus card
                // amounts. The second is one row per foreign currency that both cards and items
                // use, with foreign item and card totals. The third is one row per foreign card
                // currency that no item uses, with only the card total. Column names come from the
                // first SELECT, and falta is 0 on foreign rows because both of its inputs are 0
                // there.
                FilterWhere = String.Format(@"select (select top(1) ncambiocliente from vendaitens where idvenda = {0}) as ncambio,idmoeda,moeda,totalvenda,totaldistribuido,totalvenda-totaldistribuido as falta, 
                    totalvendamo, totaldistribuidomo,dsfatorconversaoinverso from (
                    select dsfatorconversaoinverso,mo.idmoeda,mo.dsnome as moeda, isnull(sum(vi.ntotalitem),0) totalvenda, 
                    (select sum(vi.npagodireto)+isnull(sum(nvalorcartao),0) 
                    from CartoesDaVenda where CartoesDaVenda.idvenda= vi.idvenda) as totaldistribuido,
                    0 totalvendamo, 0 totaldistribuidomo
                    from vendaitens vi 
                    join moedas mo on mo.idmoeda = 1
                    where vi.idvenda = {1} 
                    group by idvenda,mo.dsNome,mo.IdMoeda,dsfatorconversaoinverso
                    -- lendo distruicao comparando com as moedas lancadas
                    union all
                    select dsfatorconversaoinverso,m.idmoeda, m.dsNome moeda, 
                    0 totalvenda, 0 totaldistruido ,
                    isnull(sum(vi.ntotalitemmo),0) as totalvendamo,
                    isnull(sum(nvalorcartaomo),0) as totaldistribuidomo 
                    from CartoesDaVenda cv 
                    join vendaitens vi on vi.idvenda = cv.idvenda and vi.idmoeda=cv.idmoeda
                    join moedas m on m.idmoeda = vi.idMoeda
                    where cv.idmoeda <> 1 and cv.idvenda = {2}  group by m.dsNome, m.IdMoeda,dsfatorconversaoinverso
                    union all
                    -- lendo distruicao de outras moedas
                    select dsfatorconversaoinverso,m.idmoeda, m.dsNome moeda, 
                     0 totalvenda, 0 totaldistruido ,
                    0 as totalvendamo,
                    isnull(sum(nvalorcartaomo),0) as totaldistribuidomo  
                    from CartoesDaVenda cv 
                    join moedas m on m.idmoeda = cv.idMoeda
                    where cv.idmoeda <> 1 and cv.idmoeda not in (select idmoeda from vendaitens where idvenda =  {3} 
                    group by idmoeda) and cv.idvenda = {4} 
                    group by m.dsNome, m.IdMoeda,dsfatorconversaoinverso

                    ) as t ", IDVENDA, IDVENDA, IDVENDA, IDVENDA, IDVENDA);
            }
            else
            {
                // Gives one row per item currency, ordered by idmoeda, with vlCambio fixed at 1.
                // faltadistribuirMO subtracts same-currency card amounts and direct payments from
                // that currency's item total: 500 of items with 200 on cards and 100 paid direct
                // leaves 200. itens and totalpagodiretolojaMO cover the whole sale, not just the
                // one currency. This despesa sum adds no provision or credit fee. A currency with
                // no Moedas row gets a null symbol and name.
                FilterWhere = String.Format(@"SELECT	idmoeda,simbolo,moeda,vlCambio,itens,
                        totaldistribuidoMO,
                        totalvendaMO -totaldistribuidoMO - totalpagodiretoMO as faltadistribuirMO, 
                        totalvendaMO,
                        totalpagodiretoMO,
                        totalrepasseMO,
                        totalfornecedorMO,
                        totaldespesaMO,
                        totalemissorMO,
                        totalvendaMO - totalrepasseMO AS totalclienteMO,
                        totalvendaMO - totalrepasseMO - totalfornecedorMO - totalpagodiretoMO - totaldespesaMO AS resultadoMO,
                        totalvendaMO - totalrepasseMO - totalfornecedorMO - totalpagodiretoMO - totaldespesaMO - totalemissorMO AS resultadoliquidoMO,
                        totalpagodiretolojaMO,
                        totalpagodiretoMO - totalpagodiretolojaMO AS diretoFornecedorMO,
                        CASE
                            WHEN totalvendaMO = 0 THEN 0 
                            ELSE CAST(((totalvendaMO - totalrepasseMO - totalfornecedorMO - totalpagodiretoMO - totaldespesaMO - totalemissorMO) * 100) / totalvendaMO AS NUMERIC(10,4))
                        END AS perrentabilidadeMO
                FROM	(
                            SELECT 	VendaItens.IDMOEDA idmoeda,
                                    m.dsSimbolo simbolo,
                                    m.dsNome moeda,
                                    1 as vlCambio,
                                    isnull((select sum(nvalorcartaoMO) from cartoesdavenda where cartoesdavenda.idmoeda = vendaitens.idmoeda and cartoesdavenda.idvenda= vendaitens.idvenda),0) as totaldistribuidoMO,					         
                                    (SELECT count(idvenda) FROM	VendaItens WHERE	idvenda = {0})  itens, 
                                    ISNULL(SUM(ISNULL(NTOTALITEMMO, 0)), 0) AS totalvendaMO,							
                                    ISNULL(SUM(ISNULL(NCOMISSAOREPASSEMO, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalrepasseMO,
                                    ISNULL(SUM(ISNULL(NTOTALNETMO, 0)), 0) AS totalfornecedorMO,					
                                    ISNULL(SUM(ISNULL(NVALORIRRFMO, 0)) + SUM((ISNULL(NADICBONUSMO, 0) + ISNULL(NADICBRINDESMO, 0) + ISNULL(NADICDESPESAMO, 0)) +  
                                    (ISNULL(NTAXACCEMPRESAMO, 0) + ISNULL(NTAXAANTECCCEMPRESAMO, 0) + ISNULL(NCOMISSAOPROMOTORMO, 0)) * ISNULL(NQUANTIDADE, 0)), 0) AS totaldespesaMO,
                                    ISNULL(SUM(ISNULL(NCOMISSAOEMISSORMO, 0) * ISNULL(NQUANTIDADE, 0)), 0) AS totalemissorMO,
                                    ISNULL(SUM(ISNULL(NPAGODIRETOMO, 0)), 0) AS totalpagodiretoMO,
                                    (	SELECT	ISNULL(SUM(ISNULL(NPAGODIRETOMO, 0)), 0)  
                                        FROM		vendaitens vii 
                                                        JOIN FORMAPAGAMENTO fp on fp.idformapagamento = vii.NFORMAPAGAMENTO
                                        WHERE 	vii.idvenda = {1} AND 
                                                fp.flpgtofornecedor = 1
                                    ) AS totalpagodiretolojaMO
                            FROM		VendaItens
                                    LEFT JOIN Moedas m ON m.IdMoeda = VendaItens.idmoeda
                            WHERE		IDVENDA = {2}
                            GROUP BY Vendaitens.idvenda,VendaItens.idmoeda, m.dsSimbolo, m.dsNome 
                        ) calculaRentabilidade
                ORDER BY IDMOEDA ", IDVENDA, IDVENDA, IDVENDA);

            }

            return this.executaQuerySqlList(FilterWhere, fechatransacao);

        }

    }
}
