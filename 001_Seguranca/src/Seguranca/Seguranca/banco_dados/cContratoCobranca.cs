/*
 * Puts contracts with overdue parcels into collection. dtIncluiContratoCobranda reads the
 * collectors, then the qualifying contracts, and inserts one contratocobranca row per contract,
 * assigning collectors in turn. All inserts go through one local cContratoCobranca: its
 * fechaTransacao runs after the loop, and on any error its cancelaTransacao runs before the
 * exception is rethrown.
 */
namespace Seguranca
{
    using System;
    using System.Data;
    using System.Data.SqlClient;

    /// <summary>
    /// cContratoCobranca
    /// </summary>
    public class cContratoCobranca : cGeradorSql
    {
        /// <summary>
        /// Construtor Padrão
        /// </summary>
        public cContratoCobranca() : base("contratocobranca")
        {
        }

        /// <summary>
        /// Construtor com parametros
        /// parametro {SqlTransaction} transação do Banco de Dados
        /// </summary>
        /// <param name="ttransacao">transação do Banco de Dados</param>
        public cContratoCobranca(SqlTransaction ttransacao) : base("contratocobranca")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

		public DataTable dtIncluiContratoCobranda(int idusuario = 1)
		{
			// Model Contrato Cobrança
			cContratoCobranca contratoCobranca = new cContratoCobranca();
			cContratoParcelas contratoParcelas = new cContratoParcelas();            
			cPessoas pessoa = new cPessoas();
			cContratos contrato_o = new cContratos();
			
			DataTable data = new DataTable();
			DataTable parcelasVencidas_o = new DataTable();

			// Select único para retorno de Parcelas Vencidas
			string SQlGetParcelasVencidas = " SELECT DISTINCT cp.idcontrato, p.idpessoa FROM contratoparcelas cp"
											+ "						JOIN contratos c on c.idcontrato = cp.idcontrato"
											+ "						JOIN	pessoas p on p.idpessoa = c.idpessoa"
											+ "                 WHERE  cp.dtpagamento IS NULL AND c.flcancelamento = 'N'"
											+ "						AND DATEDIFF(DAY,dtvencimento,getdate()) >= (SELECT TOP 1 vlparametro FROM parametro WHERE nmparametro = 'diasentracobranca')"
											+ "						AND cp.idcontrato NOT IN (select contratocobranca.idcontrato from contratocobranca WHERE contratocobranca.idcontrato = idcontrato AND contratocobranca.flativo = 1)"
											+ "                 ORDER BY idcontrato ASC";


			// Select único para retorno de Cobradores Ativos
			string SQlGetCobrador = "select idpessoa from pessoas where idCategoria like '%CCB%'";

			try
			{
				// parcelasVencidas_o holds collectors, meaning people whose idCategoria contains
				// CCB. At least one row is needed, because row 0 is read for the first contract.
				parcelasVencidas_o = pessoa.executaQuerySql(SQlGetCobrador, false);

				// Selects contracts that have an unpaid parcel overdue by at least the
				// diasentracobranca parameter, are not cancelled and are not already in active
				// collection. With the parameter at 30, a parcel due 30 days ago qualifies and one
				// due 29 days ago does not.
				DataTable parcelasVencidas = contratoParcelas.executaQuerySql(SQlGetParcelasVencidas, false);

				int indexCont = parcelasVencidas_o.Rows.Count;
				int contCobrador = 0;

				foreach (DataRow rowCobranca in parcelasVencidas.Rows)
				{
					// Fields and filters are cleared on each row so the previous contract's values
					// are not carried into this insert.
					contratoCobranca.camposClean();

					pessoa.camposClean();
					pessoa.WhereClean();

					pessoa.addWhere("idpessoa", rowCobranca["idpessoa"]);
					pessoa.Carregar();             

					contratoCobranca.addCampo("idcontrato", rowCobranca["idcontrato"], true);
					contratoCobranca.addCampo("dtentradacobranca", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), true);
					contratoCobranca.addCampo("flativo", 1, true);
					contratoCobranca.addCampo("idcobrador", parcelasVencidas_o.Rows[contCobrador]["idpessoa"], true);
                    // When getValor returns null, ?.ToString() yields null, which concatenates as
                    // empty text.
                    contratoCobranca.addCampo("dsobservacoes", "Telefones: "+ pessoa.getValor("dsTelefones")?.ToString() +" " + pessoa.getValor("dsCelular")?.ToString(), true);

					// Round robin over the collectors: with 3 of them, contracts get indexes 0, 1,
					// 2, 0, 1 and so on.
					if (contCobrador == (indexCont - 1))
					{
						contCobrador = 0;
					}
					else
					{
						contCobrador++;
					}

					contratoCobranca.Insert(idusuario);
				}
				contratoCobranca.fechaTransacao();
			}
			catch
			{
				contratoCobranca.cancelaTransacao();
				throw;
			}
			// The result is always null; the useful work is the inserts.
			return null;
		}
	}
}
