/*
 * Manages the Timbrado table, whose rows hold a number range per timbrado, establishment, point of
 * sale and document type, together with the current number. One check looks for an existing row
 * with the same four keys. Listing, edit and autocomplete queries feed the screens. Two invoice
 * queries read the current number: one gives the last number used and the other the next number
 * expected. Text filters are quoted inline with single quotes doubled.
 */
namespace Seguranca
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;

    #region classe repersentativa para Timbrado
    public class cTimbrado : cGeradorSql
    {
        #region Campos
        [Atributo(IsPk = true)]
        public int idTimbrado { get; set; }
        public DateTime dataFinal { get; set; }
        public DateTime dataInicial { get; set; }
        public string estabelecimento { get; set; }
        public string flDesabilitar { get; set; }
        /// <summary>
        /// The queries below treat numeroAtual = 0 as no number used yet and fall back to
        /// numeroInicial, which is stored as text and converted in SQL.
        /// </summary>
        public int numeroAtual { get; set; }
        public string numeroFinal { get; set; }
        public string numeroInicial { get; set; }
        public string pontoDeVenda { get; set; }
        public string timbrado { get; set; }
        public string tipoDocumento { get; set; }
        #endregion
        
        #region Construtor
        public cTimbrado() : base("Timbrado") { }
        /// <summary>
        /// A supplied transaction and its connection become the ones this object's queries run on.
        /// </summary>
        public cTimbrado(SqlTransaction ttransacao) : base("Timbrado")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
        #endregion

        /// <summary>
        /// Verifica se já existe um Timbrado cadastrado
        /// </summary>
        /// <param name="timbrado">Código do timbrado</param>
        /// <param name="estabelecimento">Código do estabelecimento</param>
        /// <param name="pontoDeVenda">Código do ponto de venda</param>
        /// <param name="tipoDocumento">Tipo do documento</param>
        /// <returns>Verdadeiro ou falso</returns>
        public bool VerificaTimbrado(string timbrado
                                    ,string estabelecimento
                                    ,string pontoDeVenda
                                    ,string tipoDocumento)
        {
            // All four columns must match. Each value has its quotes doubled, and a null argument
            // becomes an empty literal, so it matches only an empty column.
            string query = $@"
                SELECT idTimbrado
                FROM    timbrado
                WHERE   timbrado        = '{timbrado?.Replace("'", "''")}'          AND
                        estabelecimento = '{estabelecimento?.Replace("'", "''")}'   AND
                        pontoDeVenda    = '{pontoDeVenda?.Replace("'", "''")}'      AND
                        tipoDocumento   = '{tipoDocumento?.Replace("'", "''")}'
                ";

            // Any matching row, one or more, counts as already existing.
            return executaQuerySqlList(query, false).Count > 0;
        }
        /// <summary>
        /// Lista os timbrado cadastrado na tabela
        /// </summary>
        /// <returns>Um Dictionary com os resultados</returns>
        public List<Dictionary<string, string>> ListaDadosTabela()
        {
            // Dates are rendered with style 103 as dd/mm/yyyy, and flDesabilitar 1 shows as 'SIM'
            // with anything else as 'NÃO', so the values come back as display text.
            string query = $@"
                SELECT  idTimbrado,
                        timbrado,
                        estabelecimento,
                        pontoDeVenda,
                        numeroInicial,
                        numeroFinal,
                        convert(varchar, dataInicial, 103) dataInicial,
                        convert(varchar, dataFinal, 103) dataFinal,
                        numeroAtual,
                        CASE flDesabilitar
                            WHEN 1 THEN 'SIM' ELSE 'NÃO'
                        END flDesabilitar,
                        tipoDocumento
                FROM    timbrado
            ";
            return executaQuerySqlList(query, true);
        }

        /// <summary>
        /// Carrega os dados do timbrado para poder editar
        /// </summary>
        /// <param name="idTimbrado">Id da tabela</param>
        /// <returns>
        /// Um Dictionary com objetos dinâmicos
        /// </returns>
        public List<Dictionary<string, string>> CarregarDadosTimbrado(int idTimbrado)
        {
            // Unlike ListaDadosTabela, dates and flDesabilitar come back without conversion. The
            // int id is formatted straight into the filter.
            string query = string.Format(@"
                SELECT  idTimbrado,
                        timbrado,
                        estabelecimento,
                        pontoDeVenda,
                        numeroInicial,
                        numeroFinal,
                        dataInicial,
                        dataFinal,                        
                        flDesabilitar,
                        tipoDocumento
                FROM    timbrado
                WHERE   idTimbrado  = {0}
            ", idTimbrado);
            return executaQuerySqlList(query, true);
        }

        /// <summary>
        /// Retorna os dados de autocomplete do timbrado
        /// </summary>
        /// <param name="timbrado">Código de referência</param>
        /// <param name="tipoDocumento">Tipo do timbrado</param>
        /// <returns></returns>
        public List<Dictionary<string, string>> AutoCompleteTimbrado(string timbrado
                                                                    , string tipoDocumento)
        {
            // The timbrado text is matched anywhere in the column through LIKE '%...%', so a null
            // or empty value matches every non-null timbrado of the document type. The label joins
            // three fields with hyphens; for example, 4501, 001 and 003 give 4501-001-003.
            string query = $@"
                select	idTimbrado,
				        timbrado + '-' + estabelecimento + '-' + pontoDeVenda AS label				
                from 	timbrado
                where 	timbrado LIKE '%{timbrado?.Replace("'", "''")}%' AND
                        tipoDocumento  = '{tipoDocumento?.Replace("'", "''")}'
				          
            ";
            return executaQuerySqlList(query, true);
        }

        /// <summary>
        /// Carrega os dados de timbrado
        /// </summary>
        /// <returns></returns>
        public List<Dictionary<string, string>> CarregarDadosFatura(string timbrado, string estabelecimento, string pontoDeVenda, string tipoDocumento)
        {
            // numeroFatura is the last number used: numeroAtual when non-zero, otherwise
            // numeroInicial minus 1. For example, numeroInicial '100' with numeroAtual 0 gives 99.
            // idDocumentoLegalFatura is fixed at 0 and cancelado at 'NAO'.
            string query = $@"
                select	0 idDocumentoLegalFatura,
                        timbrado,
                        estabelecimento, 
                        pontoDeVenda, 
                        CASE 
					        WHEN numeroAtual = 0 THEN CONVERT(INT, numeroInicial) - 1
					        ELSE numeroAtual
				        END numeroFatura,
                        'NAO' cancelado,
                        idTimbrado
                from 	timbrado
                where 	timbrado        = '{timbrado?.Replace("'", "''")}'          AND
                     	estabelecimento = '{estabelecimento?.Replace("'", "''")}'   AND
                        pontoDeVenda    = '{pontoDeVenda?.Replace("'", "''")}'      AND
                        tipoDocumento   = '{tipoDocumento?.Replace("'", "''")}'
				          
            ";

            return executaQuerySqlList(query, true);
        }

        /// <summary>
        /// Valida se o número da fatura tem que ser atualizado
        /// </summary>
        /// <param name="timbrado">Código do timbrado</param>
        /// <param name="estabelecimento">Código do estabeleciemnto</param>
        /// <param name="pontoDeVenda">Código do ponto de venda</param>
        /// <param name="cancelado">Código caso a aba esteja cancelada</param>
        /// <param name="tipoDocumento">Tipo do documento</param>
        /// <param name="numeroFatura">Número da fatura para validar</param>
        /// <returns>Se o número da fatura bate com o número atual do controle de timbrado</returns>
        public bool ValidaNumeroDaFatuara(string timbrado
                                         ,string estabelecimento
                                         ,string pontoDeVenda
                                         ,string cancelado
                                         ,string tipoDocumento
                                         ,int    numeroFatura)
        {
            // Computes the next expected number: numeroInicial while numeroAtual is 0, otherwise
            // numeroAtual + 1. With numeroInicial '100', that is 100 at first and 58 once
            // numeroAtual reaches 57.
            string query = $@"
                SELECT  CASE 
						    WHEN numeroAtual = 0 
                                THEN CONVERT(INT, numeroInicial)
						        ELSE numeroAtual + 1
					    END numeroFatura
                FROM    timbrado
                WHERE   timbrado         = '{timbrado?.Replace("'", "''")}'        AND
                        estabelecimento = '{estabelecimento?.Replace("'", "''")}' AND
                        pontoDeVenda    = '{pontoDeVenda?.Replace("'", "''")}'    AND
                        tipoDocumento   = '{tipoDocumento?.Replace("'", "''")}'
                        ";

            var resultado = executaQuerySqlList(query, false);
            // Returns false when no row matches the four keys; otherwise only the first row's
            // number is compared with numeroFatura.
            return resultado.Count > 0 && Convert.ToInt32(resultado[0]["numeroFatura"]) == numeroFatura;
        }

    } 
    #endregion
}
