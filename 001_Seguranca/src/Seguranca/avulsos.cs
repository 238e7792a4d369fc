/*
 * Maps the Avulsos table and runs its read queries: company and currency lookups, one record's
 * value spelled out by a database function, and a filtered list of records. Atributo marks
 * idavulso as the key and the other id properties as foreign keys.
 */
using System;
using System.Web;
using System.Data;

namespace Seguranca
{
    public class cAvulsos : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idavulso { get; set; }
        [Atributo(IsFk = true)]
        public int idemitente { get; set; }
        [Atributo(IsFk = true)]
        public int idempresa { get; set; }
        [Atributo(IsFk = true)]
        public int idmoeda { get; set; }
        [Atributo(IsFk = true)]
        public int idsolicitante { get; set; }
        public DateTime ddataemissao { get; set; }
        public string dsdocumento { get; set; }
        public string dsemitente { get; set; }
        public string dsreferente { get; set; }
        public string dssolicitante { get; set; }
        public decimal nvalor { get; set; }
        public string tipo { get; set; }

        public cAvulsos() : base("Avulsos", null, "")
        {
        }
        public cAvulsos(System.Data.SqlClient.SqlTransaction ttransacao) : base("Avulsos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public System.Data.DataTable carregaEmpresas()
        {
            var SQL = @"
                            SELECT  idempresa, dsRazao
                            FROM    Empresas
                           ";
            return executaQuerySql(SQL, true);
        }

        public System.Data.DataTable carregaMoedas()
        {
            var SQL = @"
                            SELECT  idmoeda, dsSimbolo
                            FROM    Moedas
                           ";
            return executaQuerySql(SQL, true);
        }

        /// <summary>
        /// Passes the record's nvalor and its currency's dsNome to dbo.Extenso_Moedas and casts the
        /// scalar to string. Because of the inner join, a record whose idmoeda has no Moedas row
        /// yields no value.
        /// </summary>
        public string MoedaExtenso(object idavulso)
        {
            var SQL = string.Format(@"
                    SELECT  dbo.Extenso_Moedas(a.nvalor, m.dsNome)
                    FROM	Avulsos a
				            JOIN Moedas m on m.idmoeda = a.idmoeda
                    where 	a.idavulso = {0}", idavulso);

            return (string)executaEscalar(SQL, false);
        }
        public System.Data.DataTable ListaRecibos(string perInicial, string perFinal, string isConferido)
        {
            string SQL = @"SELECT	top(2000)idavulso, CONVERT(varchar(10),ddataemissao , 103) dtemissao, m.dsnome, nvalor,
nmunidade, dssolicitante, dsdocumento, dsemitente, dsreferente,dtgerada,nmusuario, reciboIsConferido, idVenda
FROM      Avulsos a
LEFT JOIN unidades u ON u.idunidade = a.idempresa
LEFT JOIN Moedas m ON m.idmoeda = a.idmoeda
LEFT JOIN Usuarios on usuarios.idusuario = a.idusuario
WHERE ";
            // The period filter is added only when both bounds are non-empty, and both bounds are
            // inclusive. The added text ends in AND so that the mandatory reciboIsConferido test
            // completes the clause; with no period, the WHERE holds that test alone. Results are
            // capped at 2000, newest idavulso first.
            if (perInicial != "" & perFinal != "")
            {
                SQL = SQL + " ddataemissao >= '" + perInicial?.Replace("'", "''") + "' and " +
                "ddataemissao <= '" + perFinal?.Replace("'", "''") + "' AND";
            }
            SQL = SQL + " reciboIsConferido = '" + isConferido?.Replace("'", "''") + "'" + @"
                order by idavulso desc";
            return executaQuerySql(SQL, true);
        }
    }
}
