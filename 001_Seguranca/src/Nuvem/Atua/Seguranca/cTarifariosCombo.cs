/*
 * Maps the TarifarioPacote table, keyed by idTarifarioPacote, through the base SQL generator and
 * adds two read queries that return rows as dictionaries. Each query first parses its string
 * argument as an int and returns an empty list when parsing fails, so only an integer value is
 * concatenated into the SQL text. The transaction constructor binds the instance to that
 * transaction and its connection so the queries run within it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cTarifariosCombo: cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idTarifarioPacote { get; set; }
        public string dsDescricao { get; set; }
        public Nullable<System.DateTime> dtDatainicial { get; set; }
        public Nullable<System.DateTime> dtDataFinal { get; set; }
        public Nullable<System.DateTime> dtVendaInicial { get; set; }
        public Nullable<System.DateTime> dtVendaFinal { get; set; }
        public string dsObservacao { get; set; }
        public Nullable<int> flativo { get; set; }

        public cTarifariosCombo()
            : base("TarifarioPacote", null, "")
        {
        }

        public cTarifariosCombo(SqlTransaction ttransacao)
            : base("TarifarioPacote")
        {
            // With a null ttransacao neither field is assigned, leaving whatever the base
            // constructor set up.
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public List<Dictionary<string, object>> buscarTarifarioPacotes(string flativo)
        {
            int valorAtivo;
            if (!int.TryParse(flativo, out valorAtivo))
                return new List<Dictionary<string, object>>();

            // CONVERT style 103 turns each date into a dd/mm/yyyy string, so callers receive text
            // rather than DateTime values.
            string queryTarifarios = @"SELECT t.idTarifarioPacote, t.dsDescricao, 
                        CONVERT(VARCHAR(10),t.dtDatainicial,103) as DataInicial, 
                        CONVERT(VARCHAR(10),t.dtDataFinal,103) as DataFinal, 
                        CONVERT(VARCHAR(10),t.dtVendaInicial,103) as DataVendaInicial,
                        CONVERT(VARCHAR(10),t.dtVendaFinal,103) as DataVendaFinal,
                        t.dsObservacao,
						t.flativo
                        FROM TarifarioPacote t
						where t.flativo = "+valorAtivo;


            return executaQuerySqlListObj(queryTarifarios, false);
        }

        public List<Dictionary<string, object>> buscaValoresVendaCombo(string idTarifaPacote)
        {
            int idPacote;
            if (!int.TryParse(idTarifaPacote, out idPacote))
                return new List<Dictionary<string, object>>();

            // The WHERE on tp.idTarifarioPacote discards rows where the left joins found no
            // package, so only adult (ADT) items of the requested package come back.
            string query = @"select ValorVenda from TarifarioPacoteItem ti
left outer join TarifarioPacoteServico ts on ts.idTarifarioPacoteServico = ti.idTarifarioPacoteServico
left outer join TarifarioPacote tp on tp.idTarifarioPacote = ts.idTarifarioPacote
where tp.idTarifarioPacote = " + idPacote + " and ti.TipoPax = 'ADT' ";

            return executaQuerySqlListDynamic(query, false, false);
        }


    }
}
