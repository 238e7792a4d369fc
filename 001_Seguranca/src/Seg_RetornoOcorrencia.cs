/*
 * Reads retornoocorrencia, the table of bank return occurrences. ListaDataOcorrencias turns the
 * distinct occurrence dates of one bank in a range into HTML option tags. ListaOcorrencias lists
 * the occurrence details of one date and bank. The option values are yyyy-MM-dd date text, the
 * form ListaOcorrencias then compares against dtocorrencia. The transaction constructor stores a
 * caller's transaction and its connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cRetornoOcorrencia : cGeradorSql
    {
        public cRetornoOcorrencia() : base("retornoocorrencia") { }

        public cRetornoOcorrencia(System.Data.SqlClient.SqlTransaction ttransacao) : base("retornoocorrencia")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }


        [Atributo(IsPk = true)]
        public int idretornoerro { get; set; }
        [Atributo(IsFk = true)]
        public int idbanco { get; set; }
        
        public string dsmotivo { get; set; }
        public string dsocorrencia { get; set; }
        public DateTime dtocorrencia { get; set; }
        public string nmarquivo { get; set; }

        private static string EscapaSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// dtInicio and dtFim go in as quoted text, so they must be in a form SQL Server reads as a
        /// date; BETWEEN includes both bounds, and dates come newest first.
        /// </summary>
        public string ListaDataOcorrencias(string idbanco, string dtInicio, string dtFim)
        {
            string strsql = @"select  distinct dtocorrencia, CONVERT(varchar(10), dtocorrencia, 103) data
                    FROM	retornoocorrencia
                    where 	idbanco = '" + EscapaSql(idbanco) + "' AND dtocorrencia BETWEEN '" + EscapaSql(dtInicio) + "' AND '" + EscapaSql(dtFim) + @"'
                    ORDER BY dtocorrencia DESC";            

            DataTable dt = executaQuerySql(strsql);

            // The first option always has an empty value and the text Selecione, so an empty
            // result still yields one option. Each row then adds an option whose value is the date
            // as yyyy-MM-dd and whose text is the style-103 dd/mm/yyyy form.
            string r = "<option value=''>Selecione</option>";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                r += string.Format("<option value='{0}'>{1}</option>", Convert.ToDateTime(dt.Rows[i]["dtocorrencia"]).ToString("yyyy-MM-dd"), dt.Rows[i]["data"]);
            }

            return r;

        }

        /// <summary>
        /// Returns distinct occurrence details for the date and bank, ordered by contract then due
        /// date. Motive id '0' and instalment number 1 are skipped. The inner joins leave out
        /// occurrences lacking a contract, person, occurrence or motive match, or a remittance row
        /// matching both nrnsnumero and idbanco.
        /// </summary>
        public DataTable ListaOcorrencias(string dtocorrencia, object idbanco)
        {
            string strsql = string.Format(@"
                select  distinct c.nrcontrato, p.dsRazao, o.dsdescricao ,om.dsmotivo, P.nrcep, 
                        CONVERT(VARCHAR(10), ar.dtvencimento, 103) vencimento, ar.nrparcela, ar.dtvencimento
                from    retornoocorrencia r
                        join contratos c on c.idcontrato = r.idcontrato
                        join pessoas p on p.idpessoa = c.idpessoa
                        join arquivoremessa ar on ar.nrnsnumero = r.nrnsnumero and ar.idbanco = r.idbanco
                        join ocorrencias o on o.idocorrencia = r.ocorrencia
                        join ocorrenciasmotivo om on om.idocorrenciamotivo = r.idmotivo
                where   dtocorrencia = '{0}' AND om.idmotivo != '0' 
                        and r.idbanco = '{1}' and nrparcela != 1
                ORDER BY nrcontrato, dtvencimento
                ", EscapaSql(dtocorrencia), EscapaSql(idbanco));

            return executaQuerySql(strsql);
        }

    }
}
