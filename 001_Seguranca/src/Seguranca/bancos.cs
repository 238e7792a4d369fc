/*
 * Wraps the "bancos" table for a base SQL helper: it lists bank rows as DataTables, looks up a
 * bank id by bank number or by agency and assignor codes, and renders bank rows as HTML option
 * tags. It also computes the Sicredi "nosso número" check digit and formats CEF numbers. Every
 * query is built by formatting the arguments into SQL text and passing it to the inherited
 * executaQuerySql or executaEscalar. The transaction-aware constructor stores the caller's
 * transaction and connection in inherited fields so later queries can share them.
 */
using System;
using System.Linq;
using System.Web;
using System.Data;
using System.Text;
using System.Threading.Tasks;

namespace Seguranca
{
    public class cBancos : cGeradorSql
    {
        /// <summary>
        /// The property names match the column names selected by the queries below.
        /// </summary>
        public int idbanco { get; set; }
        public int idcontacontabil { get; set; }
        public int idunidade { get; set; }
        public int dgagencia { get; set; }
        public int dgcedente { get; set; }
        public int dgconta { get; set; }
        public string dsbanco { get; set; }
        public string dscarteira { get; set; }
        public string dsespecie { get; set; }
        public string dsguid { get; set; }
        public int dtminimodias { get; set; }
        public int nragencia { get; set; }
        public int nranoatual { get; set; }
        public int nranoprox { get; set; }
        public int nrarquivoremessa { get; set; }
        public int nrarquivoretorno { get; set; }
        public int nrbanco { get; set; }
        public int nrcedente { get; set; }
        public int nrconta { get; set; }
        public int nrcontroleatual { get; set; }
        public int nrcontroleprox { get; set; }
        public int nrnossonumeroatual { get; set; }
        public int nrnossonumeroprox { get; set; }
        public int nroperacao { get; set; }

        /// <summary>
        /// Passes the table name "bancos" to the base class with a null and an empty-string
        /// argument, as the base constructor expects.
        /// </summary>
        public cBancos() : base("bancos", null, "")
        {
        }
        public cBancos(System.Data.SqlClient.SqlTransaction ttransacao) : base("bancos")
        {
            // With a null transaction nothing is assigned, and the base class defaults for
            // transaction and connection stay in place.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                // The connection is taken from the transaction so both fields stay consistent.
                conexao = ttransacao.Connection;
            }
        }
        public System.Data.DataTable listaBancos()
        {
            string SQL = @"
                SELECT  idbanco, dsbanco, nrbanco, nragencia, dgagencia, nrcedente, dgcedente, nroperacao,
                        dscarteira, dsespecie, dsguid
                FROM    bancos
                ";

            return executaQuerySql(SQL, true);
        }
        public System.Data.DataTable listaBancosSelectTodos()
        {
            string SQL = @"
                SELECT  idbanco, dsbanco, nrbanco, nragencia, dgagencia, nrcedente, dgcedente, nroperacao,
                        dscarteira, dsespecie, dsguid
                FROM    bancos
                ";
            return executaQuerySql(SQL, true);
        }
        public System.Data.DataTable listaBancos(string idbanco)
        {
            var SQL = @"
                SELECT  *
                FROM    bancos               
                WHERE   idbanco = {0}
                ";
            // int.Parse throws FormatException on non-numeric text, so only a parsed integer
            // reaches the query.
            SQL = string.Format(SQL, int.Parse(idbanco));

            return executaQuerySql(SQL, false);
        }

        public System.Data.DataTable listaCadastroBancos()
        {
            string SQL = @"
                SELECT  idbanco, dsbanco, nrbanco, nragencia, dgagencia, nrcedente, dgcedente, nroperacao,
                        dscarteira, dsespecie, nrnossonumero
                FROM    bancos
                ";

            return executaQuerySql(SQL, true);
        }

        public object listaBanco(object nrbanco)
        {
            var SQL = @"
                SELECT  idbanco
                FROM    bancos
                WHERE   nrbanco = {0}
                ";

            // The argument is inserted through its string form, exactly as given.
            SQL = string.Format(SQL, nrbanco);
            return executaEscalar(SQL, false);
        }

        public System.Data.DataTable BancoSelect(object idunidade)
        {
            string SQL = @"
                SELECT  idbanco, dsbanco, nrbanco, nragencia, dgagencia, nrcedente, dgcedente, nroperacao,
                        dscarteira, dsespecie, dsguid
                FROM    bancos
                WHERE   idunidade = {0}
                ";
            // idunidade is inserted into the WHERE clause through its string form.
            SQL = string.Format(SQL, idunidade);

            return executaQuerySql(SQL, true);

        }

        /// <summary>
        /// Joins the string forms of the four values and computes a modulo-11 digit over them.
        /// Every character must be a decimal digit, or Convert.ToInt32 throws FormatException.
        /// </summary>
        public string DigNossoNumeroSicredi(object Agencia, object OperacaConta, object Cedente, object NossoNumero)
        {
            string Variavel = Agencia.ToString();
            string OperacaoConta = OperacaConta.ToString();
            string ctrlCedente = Cedente.ToString();
            string SequencialNossoNumero = NossoNumero.ToString();


            // concatenar os campos para gerar calculo no Nosso Numero
            string concatenarCriarNossoNumero =  Variavel + OperacaoConta + ctrlCedente + SequencialNossoNumero;

            int calculoPrimario;
            int calculoAuxiliar = 0;
            int calculoSequencial = 2; // sequencia de multiplicação
            int calculoMultiplicador = 9;
            // Walks the digits from right to left. For example, "123" gets weights 2, 3, 4 on
            // digits 3, 2, 1, so the sum is 6 + 6 + 4 = 16, 16 % 11 = 5, and 11 - 5 = 6 gives "6".
            for (int i = concatenarCriarNossoNumero.Length - 1; i >= 0; i--)
            {
                //Calculo Sicredi: pesos de 2 a 9 da direita para a esquerda, voltando a 2 após o 9
                calculoAuxiliar = calculoAuxiliar + (Convert.ToInt32(concatenarCriarNossoNumero.Substring(i, 1)) * calculoSequencial);
                if (calculoSequencial < calculoMultiplicador)
                {
                    calculoSequencial = calculoSequencial + 1;
                }
                else
                {
                    calculoSequencial = 2;
                }
            }
            //Calculo do resto da divisão por 11
            int primeiroDigitoSicredi = 11 - (calculoAuxiliar % 11);
            // Remainders 0 and 1 give 11 and 10, and both become the digit 0.
            if (primeiroDigitoSicredi > 9)
            {
                primeiroDigitoSicredi = 0;
            }

            return primeiroDigitoSicredi.ToString();
        }

        public DataTable verificaBanco(object agencia, object cedente)
        {
            var SQL = @" SELECT idbanco  
                            FROM bancos 
                            WHERE nragencia = {0} AND nrcedente = {1} ";

            SQL = string.Format(SQL, agencia, cedente);
            return executaQuerySql(SQL, true);
        }

        /// <summary>
        /// Emits one option per bank ordered by dsbanco, with idbanco as the value and dsbanco as
        /// the text. When incfolha is 1, a FOLHA1 payroll option is appended after the banks.
        /// </summary>
        public StringBuilder GetOptionsBanco(int incfolha = 0)
        {
            DataTable dt = new DataTable();
            StringBuilder sb = new StringBuilder();


            try
            {
                var SQL = @"
SELECT        idbanco, dsbanco, nrbanco, nragencia, dgagencia, nrcedente, dgcedente, nroperacao, dscarteira, dsespecie, nrnossonumero, nrano, dsguid
FROM            bancos
ORDER BY dsbanco";

                dt = executaQuerySql(SQL, false);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    sb.Append(string.Format("<option value='{0}'>{1}</option>", dt.Rows[i]["idbanco"], dt.Rows[i]["dsbanco"]));
                }

                if (incfolha == 1)
                {
                    sb.Append("<option value='FOLHA1'>FOLHA PAGTO</option>");
                }

                // The builder reference is captured as the return value before the finally block
                // runs, so setting the local to null there does not affect the caller.
                return sb;
            }
            finally
            {
                sb = null;
                // The table is disposed only after all rows have been copied into the builder.
                dt.Dispose();
                dt = null;
            }
        }
        /// <summary>
        /// Appends to the caller's builder instead of returning one, and never adds the payroll
        /// option.
        /// </summary>
        public void GetOptionsBanco(StringBuilder options)
        {
            DataTable dt = new DataTable();

            try
            {
                var SQL = @"
SELECT        idbanco, dsbanco, nrbanco, nragencia, dgagencia, nrcedente, dgcedente, nroperacao, dscarteira, dsespecie, nrnossonumero, nrano, dsguid
FROM            bancos
ORDER BY dsbanco";

                dt = executaQuerySql(SQL, false);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    options.Append(string.Format("<option value='{0}'>{1}</option>", dt.Rows[i]["idbanco"], dt.Rows[i]["dsbanco"]));
                }
            }
            finally
            {
                dt.Dispose();
                dt = null;
            }
            // Blocks the calling thread for about 100 ms after the options are built.
            Task.Delay(100).Wait();
        }



        /// <summary>
        /// banco must be a string or null, or the cast throws InvalidCastException. A null value or
        /// an unlisted name matches no case, and nossonumero is returned unchanged as text.
        /// </summary>
        public string FormataNossoNumero(object nossonumero, object banco)
        {
            // Padrão emissão de boleto CAIXA é "14" + 15 digitos que será sequencial

            var dsbanco = (string)banco;

            switch(dsbanco)
            {
                case "SICREDI":
                    break;

                case "CEF":
                    // Pads the value to 15 digits after "14". For example, 123 becomes
                    // "14000000000000123". Values outside the int range make Convert.ToInt32 throw
                    // OverflowException.
                    nossonumero = "14" + Convert.ToInt32(nossonumero).ToString("D15");
                    break;
            }

            return nossonumero.ToString();
        }
    }
}
