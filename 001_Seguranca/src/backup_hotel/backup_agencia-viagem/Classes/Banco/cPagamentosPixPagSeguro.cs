/*
 * Maps pagamentosPixPagSeguro payment rows and loads one by id, along with the client's person
 * type from PESSOAS. It also totals the discount given on a sale's paid PIX rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cPagamentosPixPagSeguro : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int id { get; set; }
        public string status { get; set; }
        public int idLancamento { get; set; }
        public DateTime dataCriacao { get; set; }
        
        public cPagamentosPixPagSeguro()
           : base("pagamentosPixPagSeguro")
        {
        }

        public cPagamentosPixPagSeguro(SqlTransaction ttransacao)
           : base("pagamentosPixPagSeguro")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        public DataTable buscaIDPagamento(int id)
        {
            // The left join keeps a payment with no matching client, in which case tipoPessoa is
            // null. dtValidadeLink comes back twice, the second time as DataValidade.
            string strSql = string.Format(@"
SELECT id
      ,reference
      ,status
      ,idUsuario
      ,idLancamento
      ,valorPagamento
      ,referenceQrCode
      ,dataCriacao
      ,IP
      ,localizacao
      ,geolocalizacao
      ,horaAceite
      ,nomeCliente
      ,cpf
      ,idVenda
      ,maxParcelasCC
      ,maxParcelasSJurosCC
      ,Link
      ,dtValidadeLink
      ,pix.dsEmail
      ,valorBase
      ,pix.idCliente
	  ,p.tppessoa tipoPessoa
      ,pix.nacionalidade
      ,pix.dtValidadeLink DataValidade
      ,pix.perDescontoPix
  FROM dbo.pagamentosPixPagSeguro pix
  LEFT OUTER JOIN PESSOAS P ON P.idPessoa = pix.idCliente
  where id = {0}", id);
            return executaQuerySql(strSql, true);
        }
        public decimal BuscarDescontoLinkPagamentos(int venda, bool fechaConexao = true)
        {
            string txtSql;

            // The discount is the sum of valorBase minus the sum of valorPagamento over the sale's
            // PAGO PIX rows, so 100 paid as 95 plus 200 paid as 190 gives 15. ISNULL makes the
            // result 0 when no such rows exist, and Convert.ToDecimal returns it.
            txtSql = string.Format(@"
                SELECT 	ISNULL(SUM(valorBase) - SUM(valorPagamento), 0) ValorDesconto
                FROM    pagamentosPixPagSeguro
                WHERE	idVenda 		= {0}		AND
								        Status			= 'PAGO'    AND
								        tipoPagamento   = 'PIX'
            ", venda);

            string txtSql2 = string.Format(@"
                SELECT 	valorBase, valorPagamento, id
                FROM    pagamentosPixPagSeguro
                WHERE	idVenda 		= {0}		AND
								        Status			= 'PAGO'    AND
								        tipoPagamento   = 'PIX'

            ", venda);

            executaQuerySqlListDynamic(txtSql2, fechaConexao, false);

            return Convert.ToDecimal(executaEscalar(txtSql, fechaConexao));
        }
    }
}
