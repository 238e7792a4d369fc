/*
 * Maps the ws table of integrator settings, one row per integrator with credentials, URLs,
 * supplier links and pricing values, through cGeradorSql. It fetches a row by id, lists active
 * integrators that have a last supplier along with that supplier's name, and builds the HTML
 * option list for choosing an integrator, preselecting the principal one. Every query goes through
 * the inherited executaQuerySql, and the transaction constructor makes the class share the
 * caller's connection.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;

namespace Seguranca
{
    public class cWS : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idws { get; set; }
        [Atributo(IsFk = true)]
        public int idCategoriaComissao { get; set; }
        [Atributo(IsFk = true)]
        public string idClientePadrao { get; set; }
        [Atributo(IsFk = true)]
        public string idEmissorPadrao { get; set; }
        [Atributo(IsFk = true)]
        public string idFornecedorAereo { get; set; }
        [Atributo(IsFk = true)]
        public string idFornecedorHotel { get; set; }
        [Atributo(IsFk = true)]
        public string idFornecedorRodoviario { get; set; }
        [Atributo(IsFk = true)]
        public string idFornecedorServicos { get; set; }
        [Atributo(IsFk = true)]
        public int idFornecedorTransfer { get; set; }
        [Atributo(IsFk = true)]
        public int idGerarVendaPor { get; set; }
        [Atributo(IsFk = true)]
        public string idUltimoFornecedor { get; set; }
        public string client_id { get; set; }
        public string codintegrador { get; set; }
        public string dssenha { get; set; }
        public string dssigla { get; set; }
        public string dsurl { get; set; }
        public string dsurl2 { get; set; }
        public string dsuser { get; set; }
        public string dsversao { get; set; }
        public string dsws { get; set; }
        public int emailconsultor { get; set; }
        public int flativo { get; set; }
        public int flvenda { get; set; }
        public string header { get; set; }
        // Se esse integrador será usado por default no processo de venda. 
        public int principal { get; set; }
        public decimal vlmarkup { get; set; }
        public int idCategoriaComissaoExterno { get; set; }
        public string CodIntegrador { get; set; }
        public string Token { get; set; }
        public string CodigoAcesso { get; set; }
        public string ChavePublica { get; set; }
        public int floperadora { get; set; }
        public decimal vlRav { get; set; }
        public decimal vlFee { get; set; }
        public decimal perRepasse { get; set; }
        public decimal perTaxaRav { get; set; }
        public string dsUrlNotificacao { get; set; }
        public string tourcode { get; set; }
        public cWS() : base("ws") { }

        public cWS(System.Data.SqlClient.SqlTransaction ttransacao) : base("ws")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable getWs(object idws, bool fechaconexao = true)
        {
            string getWsQuery = @"" +
                            @"
                            SELECT	*                                                                                                                                                                   
                            FROM	ws 
                            WHERE	idws = '{0}' 
                          ";
            // idws can be any object: it is turned into text, and its single quotes are doubled so
            // it stays one SQL string literal. fechaconexao is forwarded unchanged.
            getWsQuery = string.Format(getWsQuery, Convert.ToString(idws).Replace("'", "''"));
            return executaQuerySql(getWsQuery, fechaconexao);
        }

        public DataTable ultimosFornecedores()
        {
            // The CASE turns four known dssigla values into an origin label and any other value
            // into an empty string. The LEFT JOIN keeps active rows whose idUltimoFornecedor has
            // no pessoas row, leaving dsRazao null for them.
            string ultimosFornecedoresQuery = @"SELECT
	CASE dssigla
		WHEN 'AD' THEN 'Advance' 
		WHEN 'WB' THEN 'Zaldatia' 
		WHEN 'Rextur' THEN 'Rextur' 
		WHEN 'Tv8t' THEN 'Tv8t' 
		ELSE '' 
	END AS origem, 
	dssigla, 
	idUltimoFornecedor,
	p.dsRazao 
FROM
	ws LEFT JOIN pessoas p ON p.idPessoa = ws.idUltimoFornecedor
WHERE
	(ws.flativo = 1) AND (idUltimoFornecedor IS NOT NULL)";

            return executaQuerySql(ultimosFornecedoresQuery, true);
        }

        /// <summary>
        /// Monta select do Integradores
        /// </summary>
        /// <returns>Option com Integradores cadastradas</returns>
        public string SelectIntegrador()
        {
            // isnull turns a null principal into 0 so that Convert.ToInt16 below receives a number
            // rather than DBNull, which it cannot convert. Rows appear if they are active and
            // either principal or for sale.
            string sql = @"
                select  idws,
				        dsws,
				        dssigla, 
				        isnull(principal,0) principal,
				        flvenda
                from    ws
                where   flativo 	= 1	AND
                		(Principal	= 1 OR
                		 flvenda    = 1)";
            // The placeholder with an empty value always comes first and is the seed of the
            // Aggregate below.
            string optintegradores = "<option value=''>Selecione...</option>";
            // Unlike the other queries here, this one passes false as the second argument to
            // executaQuerySql.
            optintegradores = executaQuerySql(sql, false)
                    .Rows
                    .Cast<DataRow>()
                    .Aggregate(optintegradores, (atual, dtr) => atual + (Convert.ToInt16(dtr["principal"]) == 1 ?
                        $"<option value='{dtr["idws"]}'  data-ws='{WebUtility.HtmlEncode(Convert.ToString(dtr["dsws"]))}' data-venda='{dtr["flvenda"]}' selected='selected'>{WebUtility.HtmlEncode(Convert.ToString(dtr["dsws"]))}</option>"
                        : $"<option value='{dtr["idws"]}'  data-ws='{WebUtility.HtmlEncode(Convert.ToString(dtr["dsws"]))}' data-venda='{dtr["flvenda"]}'>{WebUtility.HtmlEncode(Convert.ToString(dtr["dsws"]))}</option>"
                    ));

            return optintegradores;
        }

    }
}
