/*
 * Groups plain nested classes that carry data only, through public get/set properties, with no
 * logic of their own. Financiamento holds one person's financing record: contact details, address,
 * bank account, dates, amounts, installment count and status. ClassIxlaLin refers to a
 * Financiamento both by its id and through a nested object. It also adds dates, a value, an
 * installment number and two status pairs. NewTokenIxlaLin, LoginIxlaLin and Data each carry only
 * one or two string fields.
 */
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Web;

namespace Seguranca
{
    /// <summary>
    /// The outer class has no state of its own, so nested types are reached as
    /// cIxlaLin.Financiamento and the others without creating an instance.
    /// </summary>
    public class cIxlaLin
    {
        #region Class Variables

        public cIxlaLin()
        {
        }

        /// <summary>
        /// Identifiers such as cpf, cep and account numbers are strings, so leading zeros and
        /// punctuation stay exactly as supplied. Dates here are strings too, unlike the DateTime
        /// fields in ClassIxlaLin.
        /// </summary>
        public class Financiamento
        {
            public int id { get; set; }
            public string agenciaNome { get; set; }
            public string agenciaEmail { get; set; }
            public string agenciaTelefone { get; set; }
            public string nome { get; set; }
            public string cpf { get; set; }

            public string rg { get; set; }
            public string orgaoEmissor { get; set; }
            public string telefoneResidencial { get; set; }
            public string celular { get; set; }
            public string referenciaComercial { get; set; }
            public string telefoneComercial { get; set; }
            public string ramal { get; set; }
            public string email { get; set; }
            public string cep { get; set; }
            public string endereco { get; set; }
            public string numero { get; set; }
            public string complemento { get; set; }
            public string bairro { get; set; }
            public string cidade { get; set; }
            public string uf { get; set; }
            public string bancoNumero { get; set; }
            public string agenciaNumero { get; set; }
            public string agenciaDigito { get; set; }
            public string contaNumero { get; set; }
            public string contaDigito { get; set; }
            public string clienteDesde { get; set; }
            public string profissaoCBO { get; set; }
            public string dataNascimento { get; set; }
            public string primeiroVencimento { get; set; }
            public string dataEmbarque { get; set; }
            public string nomeArquivo { get; set; }
            public string destino { get; set; }
            /// <summary>
            /// Money amounts are double, while parcelaQuantidade is an integer count.
            /// </summary>
            public double renda { get; set; }
            public double valor { get; set; }
            public int parcelaQuantidade { get; set; }
            public double valorEntrada { get; set; }
            public string referencia { get; set; }
            public int empresaId { get; set; }
            /// <summary>
            /// The numeric status and its text description are separate fields, and nothing here
            /// keeps them consistent with each other.
            /// </summary>
            public int status { get; set; }
            public string statusDescription { get; set; }
        }

        public class ClassIxlaLin
        {
            public int id { get; set; }
            public int financiamentoId { get; set; }
            /// <summary>
            /// Both financiamentoId and the nested object can be set independently, so the nested
            /// object may be null while the id is filled, or the two may disagree.
            /// </summary>
            public cIxlaLin.Financiamento financiamento { get; set; }
            /// <summary>
            /// Typed as object, so it can hold any value, and callers must check its runtime type
            /// before using it.
            /// </summary>
            public object linhaDigitavel { get; set; }
            /// <summary>
            /// As a non-nullable DateTime, an unset value stays DateTime.MinValue rather than null.
            /// </summary>
            public DateTime dataVencimento { get; set; }
            public double valor { get; set; }
            public int parcela { get; set; }
            public string nossoNumero { get; set; }
            public DateTime dataProcessamento { get; set; }
            public string banco { get; set; }
            public int clienteStatus { get; set; }
            public int remessaStatus { get; set; }
            public string clienteStatusDescription { get; set; }
            public string remessaStatusDescription { get; set; }
        }

        public class NewTokenIxlaLin
        {
            public string token { get; set; }
            /// <summary>
            /// The expiry is a string, so callers must parse it before comparing it with a date.
            /// </summary>
            public string validade { get; set; }
        }

        public class LoginIxlaLin
        {
            public string Usuario { get; set; }
            public string Senha { get; set; }
        }

        public class Data
        {
            /// <summary>
            /// Held as a string, unlike the DateTime dataProcessamento in ClassIxlaLin.
            /// </summary>
            public string DataProcessamento { get; set; }
        }
        #endregion
    }
}
