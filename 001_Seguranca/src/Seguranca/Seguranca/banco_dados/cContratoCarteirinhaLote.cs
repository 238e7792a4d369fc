/*
 * Queries card batches (contratocarteirinhalote) through cGeradorSql. It can search batches by
 * status and unit, call the reEnviaLote procedure, and list a contract's holder with its active
 * dependents. Each argument is turned into quoted SQL text with embedded quotes doubled before
 * executaQuerySql runs it.
 */
namespace Seguranca
{
    using System;
    using System.Data;
    using System.Data.SqlClient;

	/// <summary>
	/// cContratoCarteirinhaLote
	/// </summary>
	public class cContratoCarteirinhaLote : cGeradorSql
	{
		/// <summary>
		/// Construtor Padrão
		/// </summary>
		public cContratoCarteirinhaLote() : base("contratocarteirinhalote")
		{
		}

		/// <summary>
		/// Construtor com parametros
		/// parametro {SqlTransaction} transação do Banco de Dados
		/// </summary>
		/// <param name="ttransacao">transação do Banco de Dados</param>
		public cContratoCarteirinhaLote(SqlTransaction ttransacao) : base("contratocarteirinhalote")
		{
			// With a transaction, this object adopts it and its connection; with null, it keeps
			// the base constructor's setup.
			if (ttransacao != null)
			{
				trasacao = ttransacao;
				conexao = ttransacao.Connection;
			}
		}

		public DataTable pesquisaLote(string flstatus, object idunidade)
		{
			string cSql = @"
				SELECT  CCL.idlote, CCL.idunidade, CONVERT(varchar(10), CCL.dtabertura, 103) AS dtabertura ,  CONVERT(varchar(10), CCL.dtfechamento, 103) AS dtfechamento, 
						CONVERT(varchar(10), CCL.dtenvio, 103)  AS dtenvio,  PE.dsrazao AS usuario, 
						CASE CCL.flstatus
							WHEN 'A' THEN 'ABERTO' 
							WHEN 'F' THEN 'FECHADO'
							WHEN 'E' THEN 'ENVIADO'
						END AS flsstatus
				FROM	contratocarteirinhalote AS CCL
						JOIN	usuarios U ON U.idusuario = CCL.idusuario 
						JOIN pessoas AS PE ON PE.idPessoa = U.idpessoa
				WHERE	CCL.flstatus =  '{0}' AND CCL.idunidade = '{1}'
                order by CCL.idlote desc
				";
			// A null flstatus formats as empty text, and Convert.ToString gives "" for a null
			// idunidade, so either case compares against '' instead of failing. Statuses A, F and
			// E get labels, and the newest idlote comes first.
			cSql = string.Format(cSql, flstatus?.Replace("'", "''"), Convert.ToString(idunidade).Replace("'", "''"));

			return executaQuerySql(cSql);
		}
        public DataTable reenviaLote(object idcarteirinha)
        {
            string cSql = @"
							reEnviaLote '{0}'
						  ";
            // The value is passed as one quoted argument to the reEnviaLote stored procedure, and
            // whatever rows it returns come back as the DataTable.
            cSql = string.Format(cSql, Convert.ToString(idcarteirinha).Replace("'", "''"));

            return executaQuerySql(cSql);
        }

		public DataTable pesquisaDependente(string idcontrato)
		{
			// Returns the active dependents (flinativo 'N') of one contract plus the contract
			// holder labelled Titular. The quoted idcontrato fills both {0} slots, and UNION
			// removes duplicate rows.
			string cSql = @"
				
				SELECT P.idpessoa, CD.idcontrato AS idcontrato, C.nrcontrato AS nrcontrato, P.dsRazao AS dsRazao,
				 CASE    CD.idparentesco
					WHEN '1'  THEN 'Companheiro(a)'
					WHEN '2'  THEN 'Enteado(a)'
					WHEN '3'  THEN 'Esposa'
					WHEN '4'  THEN 'Filho(a)'
					WHEN '5'  THEN 'Irmã(o)'
					WHEN '6'  THEN 'Mãe'
					WHEN '7'  THEN 'Marido'
					WHEN '8'  THEN 'Neto(a)'
					WHEN '9'  THEN 'Pai'
					WHEN '10' THEN 'Tio(a)'
					WHEN '11' THEN 'Sobrinho(a)'
					WHEN '12' THEN 'Avô(ó)'
					WHEN '13' THEN CD.dsparentesco				
					END AS dsparentesco,
				C.nrsolicitacao AS nrsolicitacao
				FROM contratodependentes AS CD
				JOIN contratos AS C ON CD.idcontrato = C.idcontrato
				JOIN pessoas AS P ON CD.idpessoa = P.idPessoa
				WHERE CD.idcontrato = '{0}' AND CD.flinativo = 'N'
		
				UNION 

				SELECT P.idpessoa, C.idcontrato AS idcontrato, C.nrcontrato AS nrcontrato, P.dsRazao AS dsRazao,
				   'Titular' AS dsparentesco, C.nrsolicitacao AS nrsolicitacao
				FROM contratos AS C
				JOIN pessoas AS P ON C.idpessoa = P.idPessoa
				WHERE C.idcontrato = '{0}'
				";
			cSql = string.Format(cSql, idcontrato?.Replace("'", "''"));

			return executaQuerySql(cSql);
		}
	}
}
