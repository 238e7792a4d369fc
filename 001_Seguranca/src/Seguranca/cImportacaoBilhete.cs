/*
 * Maps a row of the importacaobilhetes table and builds raw SQL text for reading imported tickets
 * and for changing sales (VendaMes, vendaitens) and accounting entries (lancamentos). Each method
 * formats its values straight into a SQL string and hands it to executaQuerySql or executaNaoQuery
 * from cGeradorSql. Text values are escaped by textoSql and most ids are normalized by inteiroSql
 * before they are embedded. When a transaction is given, the constructor copies it and its
 * connection into the inherited trasacao and conexao members.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace Seguranca
{
    public class cImportacaoBilhete : cGeradorSql
    {

        /// <summary>
        /// The attributes mark idimportacao as the primary key and idusuario as a foreign key for
        /// the cGeradorSql base.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idimportacao { get; set; }

        [Atributo(IsFk = true)]
        public int idusuario { get; set; }
        public string basecomissao { get; set; }

        public decimal comissoes { get; set; }

        public DateTime data { get; set; }

        public string documento { get; set; }

        public string dsbilhete { get; set; }

        public string dsFatura { get; set; }

        public string dssigla { get; set; }

        /// <summary>
        /// Emission and occurrence dates are nullable, while dtfinal and dtinicial below are held
        /// as plain strings.
        /// </summary>
        public DateTime? dtemissao { get; set; }

        public string dtfinal { get; set; }

        public string dtinicial { get; set; }

        public DateTime? dtocorrencia { get; set; }

        public decimal incentivos { get; set; }

        public string loc { get; set; }

        public string observacoes { get; set; }

        public string dsfaturaconferencia { get; set; }

        public decimal outrastaxas { get; set; }

        public decimal repasseterceiros { get; set; }

        public decimal tarifacc { get; set; }

        public decimal tarifainv { get; set; }

        public decimal taxaadm { get; set; }

        public decimal taxadu { get; set; }

        public decimal taxasembarque { get; set; }

        public decimal valornet { get; set; }

        public int nrFatura { get; set; }

        public int idVenda { get; set; }

        public string Pax { get; set; }

        public int idEmissor { get; set; }

        public string Emissor { get; set; }

        public decimal PagoCartao { get; set; }

        public decimal Repasse { get; set; }

        public decimal CCFinanciado { get; set; }

        public decimal ValorDevido { get; set; }

        public cImportacaoBilhete() : base("importacaobilhetes", null, string.Empty)
        {

        }
        public cImportacaoBilhete(SqlTransaction ttransacao) : base("importacaobilhetes")
        {
            // With a null transaction, trasacao and conexao are left as the base constructor set
            // them.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Convert.ToString turns null into an empty string, and each quote is doubled so the value
        /// can sit inside a quoted SQL literal, e.g. O'Brien becomes O''Brien.
        /// </summary>
        private static string textoSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// Strings are trimmed and parsed with invariant culture, so " 42 " gives "42". Other
        /// values go through Convert.ToInt64, so null becomes an empty string and throws
        /// FormatException, and 3.6 rounds to 4. Non-numeric text throws FormatException and values
        /// beyond the long range throw OverflowException. The returned text holds only an optional
        /// minus sign and digits.
        /// </summary>
        private static string inteiroSql(object valor)
        {
            string texto = valor as string;
            long numero = texto != null
                ? long.Parse(texto.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture)
                : Convert.ToInt64(valor ?? string.Empty, CultureInfo.InvariantCulture);
            return numero.ToString(CultureInfo.InvariantCulture);
        }

        public DataTable listaGol(object txtselecao, object FFselecao, object FFselecao1)
        {
            // All three arguments are escaped text placed inside quotes in the stored procedure
            // call.
            string strsql = "reembolsos_selecionar '{0}', '{1}', '{2}'";
            strsql = string.Format(strsql, textoSql(txtselecao), textoSql(FFselecao), textoSql(FFselecao1));
            return this.executaQuerySql(strsql, true);
        }

        public void darUpdate(object idvenda)
        {
            // Sets nSituacao to 3 for the single sale whose idvenda matches.
            var strsql = string.Format(@"
                UPDATE	VendaMes 
                set			nSituacao	=   3
                WHERE		idvenda		=   {0}

            ", inteiroSql(idvenda));

            this.executaNaoQuery(strsql, false);
        }

        public void SubstituirFornecedornaVenda(Object TrocarFornecedorInter, Object NomeFornecedorTroca, Object iditem)
        {
            // The same new id is written to both idfornecedor and idprestador, along with the
            // escaped name, for one item.
            var strsql = string.Format(@"
                UPDATE	vendaitens set idfornecedor = {0} , idprestador = {1} , dsnomeprestador = '{2}' 
                 where iditem = {3} ", inteiroSql(TrocarFornecedorInter), inteiroSql(TrocarFornecedorInter), textoSql(NomeFornecedorTroca), inteiroSql(iditem));

            this.executaNaoQuery(strsql, false);
        }


        public void SubstituirFornecedornoContabil(Object TrocarFornecedorInter, Object idvenda, Object idfornecedor)
        {
            // Only entries of this sale that still point to the old supplier are moved to the new
            // one, so entries with other idexterno values are left untouched.
            var strsql = string.Format(@"
                UPDATE	lancamentos set idexterno = {0}  
                 where idlancamentodavenda = {1} and idexterno = {2}   ", inteiroSql(TrocarFornecedorInter), inteiroSql(idvenda), inteiroSql(idfornecedor));

            this.executaNaoQuery(strsql, false);
        }


        public DataTable buscalocalizadores()
        {
            // The date range, client id and situation filters are fixed literals. The inner query
            // counts passengers per localizador and initial ticket, and the outer query keeps
            // pairs seen more than once. COUNT skips nulls, so groups with a null localizador give
            // cnt_loc 0 and are dropped. Each remaining pair is joined back to VendaPax to list
            // its idVenda values.
            string strsql = @"
                select  cnt_loc, tb.dslocalizador,  cnt_bil, tb.dsbilhetelocinicial, idVenda
                from (
	                select  count (dslocalizador) cnt_loc, dslocalizador dslocalizador, count(dsbilhetelocinicial) cnt_bil, 
                            dsbilhetelocinicial dsbilhetelocinicial
	                from 	vendapax p 
					        left outer join vendames m on m.idvenda = p.idvenda
					        left outer join vendaitens i on i.idvenda = p.idvenda and i.idseqitens = p.idseqitens
	                where 	ddataemissao between '2019-01-24' and '2019-02-28'
					        and m.idcliente = 10977
					        and m.nsituacao = 1 
					        and m.nsituacaoprocessada is null 
					        and p.dsbilhetelocinicial is not null
	                GROUP BY dsLocalizador, dsbilhetelocinicial
                ) tb
                left JOIN VendaPax vp on vp.dsLocalizador = tb.dslocalizador and vp.dsBilheteLocInicial = tb.dsBilheteLocInicial
                where   cnt_loc > 1
			            and cnt_bil > 1
                GROUP BY tb.dslocalizador, tb.dsbilhetelocinicial, idVenda, cnt_loc, cnt_bil
                ORDER BY tb.dslocalizador, tb.dsBilheteLocInicial, idVenda
                ";
            return this.executaQuerySql(strsql, false);
        }

        public DataTable carregarImportacao(int idusuarioSession, string operador, int idFornecedor, string Arquivo, string dtArquivoApoio, string nrfatura)
        {
            // tarifainv comes back as the sum of tarifainv and tarifacc under the same name, e.g.
            // 100 and 20 give 120. NomeFornecedorTroca is null when TrocarFornecedorInter matches
            // no person. Only rows with a null utilizado are returned.
            string strsql = @"SELECT
	idimportacao,
	loc,
	data,
	tarifacc,
	(tarifainv+tarifacc) as tarifainv,
	taxasembarque,
	taxadu,
	taxaadm,
	comissoes,
	incentivos,
	valornet,
	observacoes,
	idusuario,
	dsbilhete,
	dtemissao,
	dtinicial,
	dtfinal,
	dtocorrencia,
	documento,
	repasseterceiros,
	basecomissao,
	importacaobilhetes.dsFatura,
	outrastaxas,
    dssigla,
utilizado,
TrocarFornecedorInter,
p.dsrazao as NomeFornecedorTroca,
idvenda, idseqitens, nomepax,npax,locportal
FROM
	importacaobilhetes 
left outer join pessoas p on p.idpessoa = importacaobilhetes.TrocarFornecedorInter
WHERE utilizado is null and 
	((dssigla = {1}) and importacaobilhetes.idFornecedor = {2}) and (arquivo = '{3}')  ";
            strsql += " order by dsbilhete";


            // Placeholder {1} is unquoted in the SQL, so the escaped operator gets its quotes
            // here. Arquivo is escaped and placed inside the literal quotes around {3}.
            operador = "'" + textoSql(operador) + "'";
            strsql = string.Format(strsql, idusuarioSession, operador, idFornecedor, textoSql(Arquivo), dtArquivoApoio);
            return this.executaQuerySql(strsql, true);
        }
    }

}
