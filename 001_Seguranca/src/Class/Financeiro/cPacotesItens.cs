/*
 * Data access for Pacotes_Itens, the items of a package. The properties mirror the columns, with
 * the key and foreign keys marked by Atributo. The query methods pass every id through idNumerico
 * before formatting it into SQL, and the supplier search escapes its text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Http;


namespace Seguranca
{
    public class cPacotesItens : cGeradorSql
    {
        [Atributo(IsPk = true)] public int idChave { get; set; }
        [Atributo(IsFk = true)] public int idBaseTarifaria { get; set; }
        [Atributo(IsFk = true)] public int idDestino { get; set; }
        [Atributo(IsFk = true)] public int idFornecedor { get; set; }
        [Atributo(IsFk = true)] public int idMoeda { get; set; }
        [Atributo(IsFk = true)] public int idPacote { get; set; }
        [Atributo(IsFk = true)] public int idRegime { get; set; }
        [Atributo(IsFk = true)] public int idServico { get; set; }
        [Atributo(IsFk = true)] public int idTipoQuarto { get; set; }

        public DateTime dDataIn { get; set; }
        public DateTime dDataOut { get; set; }
        public string dsDescricao1 { get; set; }
        public string dsDescricao2 { get; set; }
        public string dsDescricao3 { get; set; }
        public string dsDescricao4 { get; set; }
        public string dsDestinos { get; set; }
        public string dsLocalizador { get; set; }
        public string dsOrigem { get; set; }
        public int nEmitirNaInclusao { get; set; }
        public int nNoites { get; set; }
        public decimal nOutrasTaxas { get; set; }
        public decimal nTarifa { get; set; }
        public decimal nTarifaNet { get; set; }
        public decimal nTaxaDU { get; set; }
        public decimal nTaxaEmbarque { get; set; }
        public int nTaxasBRL { get; set; }

        public cPacotesItens() : base("Pacotes_Itens")
        {

        }

        public cPacotesItens(SqlTransaction ttransacao) : base("Pacotes_Itens")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Returns every package whose nSistema is 2. string.Format has no arguments and the text
        /// has no braces, so the SQL is unchanged.
        /// </summary>
        public DataTable encheGridEventos()
        {
            string sql =
            @"select * from pacotes where nSistema = 2  ";

            sql = string.Format(
                sql

            );

            return executaQuerySql(sql);
        }

        /// <summary>
        /// Left joins keep items that have no service, supplier, currency or provider. pessoas is
        /// joined twice, once as supplier (dsRazao) and once as provider (Prestador).
        /// </summary>
        public DataTable listaItensPorPacotes(object idpacote)
        {
            string msql =
            @"SELECT nEmitirNaInclusao, dsLocalizador, nTarifa, idChave, Servicos.dsNome, pessoas.dsRazao, Moedas.dsNome as dsmoeda, nperComissaoRepasse, nperEmissor, nperPromotor, p.dsRazao as Prestador
                            FROM Pacotes_Itens 
                            LEFT OUTER JOIN Servicos ON Servicos.idServico = Pacotes_Itens.idServico 
                            LEFT OUTER JOIN pessoas ON Pacotes_Itens.idFornecedor = pessoas.idPessoa 
							LEFT OUTER JOIN Moedas on Moedas.IdMoeda = Pacotes_Itens.idMoeda
                            LEFT OUTER JOIN pessoas as P ON Pacotes_Itens.idPrestador = p.idPessoa
                            WHERE idPacote = {0}
                          ";

            msql = string.Format(msql, idNumerico(idpacote));

            return executaQuerySql(msql);
        }

        /// <summary>
        /// Lists the package's items, newest idChave first, with the service name and supplier
        /// name. Left joins keep items that lack either one.
        /// </summary>
        public DataTable listaEventosServico(object idpacote)
        {
            string sql = string.Format(@"
                    select	i.idChave, 
								i.nTarifaNet,
                                i.dsOpcao,
								i.nTarifa,  
								s.dsNome as DescServicos, 
								p.dsRazao fornecedor
                    from    pacotes_itens i
								LEFT JOIN servicos	s ON	s.idservico = i.idservico
								LEFT JOIN	pessoas		p	ON	p.idPessoa	= i.idFornecedor
                    WHERE 	idpacote = {0}
                    order by i.idChave desc", idNumerico(idpacote));

            return executaQuerySql(sql);
        }

        /// <summary>
        /// Returns the single item with its package name and, through left joins, its service,
        /// supplier and provider.
        /// </summary>
        public DataTable getItem(object idchave)
        {
            string msql =
            @"SELECT pi.*, p.DsNome, p.IdPacote, s.dsCateg, s.dsnome as dsServico, forn.dsRazao as dsFornecedor, prest.dsRazao as dsPrestador
                                        FROM Pacotes_Itens AS pi
                                        INNER JOIN Pacotes AS p ON p.IdPacote = pi.idPacote
                                        left join Servicos AS s on s.IdServico = pi.IdServico
                                        left join pessoas as forn on forn.idPessoa = pi.idFornecedor
                                        left join pessoas as prest on prest.idPessoa = pi.idPrestador
                                        WHERE idChave = {0}
                            ";

            msql = string.Format(msql, idNumerico(idchave));

            return executaQuerySql(msql);
        }

        /// <summary>
        /// Unlike getItem, this uses an inner join on Servicos, so items without a matching service
        /// are left out.
        /// </summary>
        public DataTable getItensPacote(object idpacote)
        {
            string sql =
            @"
SELECT pi.*, p.DsNome, p.IdPacote, s.dsCateg
                            FROM Pacotes_Itens AS pi
                            INNER JOIN Pacotes AS p ON p.IdPacote = pi.idPacote
                            INNER JOIN Servicos AS s on s.IdServico = pi.IdServico
                            WHERE p.IdPacote = {0}";

            sql = string.Format(sql, idNumerico(idpacote));

            return executaQuerySql(sql, false);
        }

        public DataTable ListaLocalizador(object idpacote, object idservico, object idfornecedor)
        {
            string sql = string.Format(@"
                    SELECT  dslocalizador
                    FROM    Pacotes_Itens
                    WHERE   idpacote = {0} AND idservico = {1} AND idfornecedor = {2}
                    ", idNumerico(idpacote), idNumerico(idservico), idNumerico(idfornecedor));

            return executaQuerySql(sql, false);
        }

        /// <summary>
        /// Converts a number or numeric string to long with invariant culture, so only a number is
        /// formatted into the SQL. For example, "42" becomes 42, null becomes 0, and non-numeric
        /// text throws FormatException.
        /// </summary>
        private static long idNumerico(object valor)
        {
            return Convert.ToInt64(valor, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Autocomplete search for suppliers that are already used on the given package. It returns
        /// at most 10 rows ordered by dsRazao.
        /// </summary>
        public List<Dictionary<string, string>> ListaFornecedores(string fornecedor, int idpacote)
        {
            // Null becomes empty and single quotes are doubled. The same escaped text fills three
            // placeholders.
            string fornecedorSeguro = (fornecedor ?? "").Replace("'", "''");

            // The text is matched against the id, the company name or the trade name, case- and
            // accent-insensitively. The category must contain one of the listed codes. The WHERE
            // on pi.idpacote keeps only suppliers with items in this package, once per matching
            // item. The label for dsRazao 'X' with a null nmfantasia and id 15 is 'X | X - ID:
            // 15'.
            string sql = string.Format(@"
                SELECT 	TOP (10)
		                p.idPessoa AS idpessoa,
		                RTRIM(LTRIM(p.dsRazao)) + ' | '+  (CASE   when p.nmfantasia is null then p.dsRazao else p.nmfantasia end)  + ' - ID: ' + CAST(p.idPessoa AS varchar) + '' AS label
                FROM	pessoas AS                  p 
		                LEFT JOIN   Pacotes_Itens	pi	ON	pi.idfornecedor	=	p.idpessoa		
                WHERE		
		                (p.idPessoa LIKE UPPER('%{0}%') OR
		                 UPPER(RTRIM(LTRIM(p.dsRazao)))     LIKE UPPER('%{1}%') COLLATE Latin1_General_CI_AI or
		                 UPPER(RTRIM(LTRIM(p.nmfantasia)))	LIKE UPPER('%{2}%') COLLATE Latin1_General_CI_AI) AND 
		                (UPPER(p.idCategoria) LIKE '%FAB%' OR
		                 UPPER(p.idCategoria) LIKE '%FAC%' OR
		                 UPPER(p.idCategoria) LIKE '%FHO%' OR
		                 UPPER(p.idCategoria) LIKE '%FRE%' OR
		                 UPPER(p.idCategoria) LIKE '%FRO%' OR
		                 UPPER(p.idCategoria) LIKE '%HOT%')	AND
		                 pi.idpacote	= {3}
                ORDER BY dsRazao", fornecedorSeguro, fornecedorSeguro, fornecedorSeguro, idpacote);

            return executaQuerySqlList(sql);
        }

    }
}
