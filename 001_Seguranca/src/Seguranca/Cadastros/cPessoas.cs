/*
 * Reads the pessoas table for sales flows. It covers credit balance, a network check against the
 * loaded record, the latest exchange rate, and lookups of suppliers, agencies, clients, commercial
 * promoters and hotels by id, document, e-mail or name. Text inputs are quote-escaped with
 * escapaSql and formatted into the SQL text. Results come back as string or typed dictionaries, or
 * as an empty dictionary when nothing matches. Methods that pass fechaConexao false leave an owned
 * connection open for the next query.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    // Clientes, fornecedores, emissores e agências (tabela pessoas).
    public class cPessoas : cGeradorSql
    {
        /// <summary>
        /// IsFk makes InsertObj and UpdateObj write NULL instead of 0 when the value is zero.
        /// </summary>
        [Atributo(IsFk = true)]
        public int idunidade { get; set; }
        [Atributo(IsFk = true)]
        public int idEmpresa { get; set; }
        public string dsRazao { get; set; }
        public string dsEndereco { get; set; }
        public string tppessoa { get; set; }
        public string idCategoria { get; set; }
        public string CodigoOmnibees { get; set; }
        public decimal nPerImposto { get; set; }
        public string tpimposto { get; set; }

        public cPessoas() : base("pessoas") { }

        public cPessoas(SqlTransaction ttransacao) : base("pessoas")
        {
            // Both setters clear conexaoPropria, so an instance built on a transaction never
            // closes that connection.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Converts the value to text and doubles single quotes so it fits inside a quoted SQL
        /// literal; a null object becomes "".
        /// </summary>
        private static string escapaSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        // Limite de crédito do cliente menos o que ele ainda deve (contas a receber em aberto) na empresa.
        public decimal getValorSaldo(int idCliente, int idEmpresa)
        {
            // Example: a limit of 1000 with open rows of 250 and 150 gives 600. A null limit
            // counts as 0, so a client with no limit and 100 open gets -100. idEmpresa is matched
            // against c.idunidade.
            string sql = string.Format(@"
                SELECT  isnull(p.nLimiteCredito, 0) -
                        isnull((SELECT  sum(c.vltitulo)
                                FROM    contas c
                                WHERE   c.idcreddev = p.idPessoa AND
                                        c.idunidade = {1} AND
                                        c.tpconta   = 1 AND
                                        c.naberfech = 0), 0)
                FROM    pessoas p
                WHERE   p.idPessoa = {0}", idCliente, idEmpresa);
            object saldo = executaEscalar(sql, false);
            // An unknown client yields no row, so ExecuteScalar returns null and the result is 0.
            // The connection is left open.
            return saldo == null ? 0 : Convert.ToDecimal(saldo);
        }

        // Fornecedor credenciado a uma rede só pode ser vendido para cliente (o registro carregado) da mesma rede.
        public bool getPermiteVenderCredenciadoFornecedor(string idFornecedor)
        {
            // The supplier's network is read here; the client side comes from the row loaded
            // earlier by Carregar, so this call must follow a load.
            object idrede = executaEscalar("SELECT idrede FROM pessoas WHERE idPessoa = '" + escapaSql(idFornecedor) + "'", false);
            // An unknown supplier, or one with no network, is allowed. Example: supplier network 7
            // and loaded client "7" give true; a client with no network or no loaded row gives "",
            // so the result is false.
            return idrede == null || idrede == DBNull.Value || Convert.ToString(idrede) == getValorAsString("idrede");
        }

        // Último câmbio diário da moeda cadastrado até a data.
        public decimal getUltimoCambioPorMoeda(string idMoeda, DateTime data)
        {
            // Only the date part of data is sent, as yyyy-MM-dd. TOP(1) with ORDER BY dData DESC
            // picks the latest rate on or before that date.
            string sql = string.Format(@"
                SELECT  TOP(1) nCambioEmpresa
                FROM    CambioDiario
                WHERE   idMoeda = '{0}' AND
                        dData  <= '{1:yyyy-MM-dd}'
                ORDER BY dData DESC", escapaSql(idMoeda), data);
            object cambio = executaEscalar(sql, false);
            // No rate on or before the date, or a NULL rate, returns 0.
            return cambio == null || cambio == DBNull.Value ? 0 : Convert.ToDecimal(cambio);
        }

        public List<Dictionary<string, object>> BuscarDadosFornecedor(int idPessoa)
        {
            return BuscarDadosFornecedor("p.idPessoa = " + idPessoa, true);
        }

        public List<Dictionary<string, object>> BuscarDadosFornecedor(string documento)
        {
            return BuscarDadosFornecedor("p.dscnpjcpf = '" + escapaSql(documento) + "'", true);
        }

        /// <summary>
        /// TOP(1) means the list holds at most one row. A document is compared to dscnpjcpf exactly
        /// as given.
        /// </summary>
        private List<Dictionary<string, object>> BuscarDadosFornecedor(string filtro, bool fechaConexao)
        {
            string sql = @"
                SELECT  TOP(1) p.idPessoa, p.idunidade Unidade, p.dsRazao
                FROM    pessoas p
                WHERE   " + filtro;
            return executaQuerySqlListDynamic(sql, false, fechaConexao);
        }

        // Promotor comercial da agência.
        public List<Dictionary<string, string>> BuscarDadosComercial(int agencia)
        {
            // Only an agency with a promoter set returns a row; otherwise the list is empty.
            string sql = string.Format(@"
                SELECT  p.idComercial comercial
                FROM    pessoas p
                WHERE   p.idPessoa = {0} AND
                        p.idComercial IS NOT NULL", agencia);
            // The true argument is executaQuerySqlList's log flag and writes the SQL to the trace.
            return executaQuerySqlList(sql, true);
        }

        public Dictionary<string, object> BuscarDadosComercial(string documento, string email)
        {
            // Returns the promoter id of the person found under the key Id, not the person's own
            // id.
            return BuscarPessoa("p.idComercial", documento, email);
        }

        public Dictionary<string, object> BuscarDadosCliente(string documento, string email)
        {
            return BuscarPessoa("p.idPessoa", documento, email);
        }

        // Pessoa do documento ou, sem documento, do e-mail.
        private Dictionary<string, object> BuscarPessoa(string campoId, string documento, string email)
        {
            // campoId goes into the SQL as raw text, both as the Id column and in the IS NOT NULL
            // filter. The e-mail is compared only when the cleaned document is empty: a null
            // documento with an e-mail finds by e-mail, but a non-empty document never falls back
            // to e-mail.
            string sql = string.Format(@"
                SELECT  TOP(1) {0} Id, p.dsRazao Nome, p.idunidade Unidade
                FROM    pessoas p
                WHERE   {0} IS NOT NULL AND
                        (p.dscnpjcpf = '{1}' OR ('{1}' = '' AND p.dsEmail = '{2}'))",
                campoId, escapaSql(funcoes.RemoveCaracterEspeciais(documento ?? "")), escapaSql(email));
            // No match gives an empty dictionary, never null.
            return executaQuerySqlListDynamic(sql, false, true).FirstOrDefault() ?? new Dictionary<string, object>();
        }

        public List<Dictionary<string, string>> buscarAgencia(int idPessoa)
        {
            string sql = string.Format(@"
                SELECT  p.idPessoa, p.dsRazao, isnull(p.flDesconsiderarRepasseAdicionais, 0) flDesconsiderarRepasseAdicionais
                FROM    pessoas p
                WHERE   p.idPessoa = {0}", idPessoa);
            return executaQuerySqlList(sql, true);
        }

        // Dados da unidade a que a agência pertence.
        public List<Dictionary<string, string>> BuscarDadosAgencia(int idUnidade)
        {
            // Reads unidades, not pessoas: the argument is a unit id. A null flreceptivo comes
            // back as 0.
            string sql = string.Format(@"
                SELECT  u.idunidade unidade, u.nmunidade, isnull(u.flreceptivo, 0) flreceptivo
                FROM    unidades u
                WHERE   u.idunidade = {0}", idUnidade);
            return executaQuerySqlList(sql, true);
        }

        // Hotel pelo código ou pelo nome; sem cadastro, o fornecedor padrão do integrador.
        public List<Dictionary<string, string>> BuscarFornecedorHotel(int idFornecedor, string nomeFornecedor, string integrador, bool fechaConexao)
        {
            // Matches the id, or a hotel (idCategoria containing HOT) whose legal or trade name
            // equals nomeFornecedor. TOP(1) without ORDER BY leaves the choice among several
            // matches to the database.
            string sql = string.Format(@"
                SELECT  TOP(1) p.idPessoa
                FROM    pessoas p
                WHERE   p.idPessoa = {0} OR
                        (p.idCategoria LIKE '%HOT%' AND (p.dsRazao = '{1}' OR p.nmfantasia = '{1}'))", idFornecedor, escapaSql(nomeFornecedor));
            List<Dictionary<string, string>> fornecedor = executaQuerySqlList(sql, false);
            if (fornecedor.Any())
                return fornecedor;

            // The fallback returns the integrador's CodigoBriverixInter aliased as idPessoa, so
            // both paths give callers the same key. An unknown integrador gives an empty list.
            sql = string.Format(@"
                SELECT  i.CodigoBriverixInter idPessoa
                FROM    integrador i
                WHERE   i.CodigonoIata = '{0}'", escapaSql(integrador));
            return executaQuerySqlList(sql, fechaConexao);
        }

        // Hotel com os serviços e a moeda que o integrador usa para hotéis.
        public Dictionary<string, object> BuscarFornecedorHotel(int idFornecedor, string integrador)
        {
            // Pairs the pessoa with the integrador row in a cross join. If either is missing there
            // is no row, so an empty dictionary comes back; the connection is left open.
            string sql = string.Format(@"
                SELECT  p.idPessoa Id, p.dsRazao Nome, i.nacional Nacional, i.internacional InterNacional, i.moedacobranca MoedaCobranca
                FROM    pessoas p, integrador i
                WHERE   p.idPessoa       = {0} AND
                        i.CodigonoIata   = '{1}'", idFornecedor, escapaSql(integrador));
            return executaQuerySqlListDynamic(sql, false, false).FirstOrDefault() ?? new Dictionary<string, object>();
        }
    }
}
