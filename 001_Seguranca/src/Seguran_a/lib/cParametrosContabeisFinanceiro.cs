/*
 * Maps ParametrosContabeis_Financeira, where each row ties a company, a person and a card
 * administrator to interest and provision accounts, a repayment period and single-due-date
 * settings. encheGrid lists all rows with names resolved and two flags shown as S or N for
 * display. mostraRegistro returns one row with raw ids and numeric flags. ListaOperadoraCC lists
 * the operators configured for the units named in the unidadereceptivo parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Seguranca
{
    public class cParametrosContabeisFinanceiro : cGeradorSql
    {
        #region ATRIBUTOS
        public static int NAO_GERAR_CONTA = 0;
        public static int GERAR_A_PAGAR = 1;
        public static int GERAR_A_RECEBER = 2;

        /// <summary>
        /// idParametro is the only property marked IsPk. The person, company and card administrator
        /// ids are marked IsFk.
        /// </summary>
        [Seguranca.Atributo(IsPk = true)] public int idParametro { get; set; }

        [Seguranca.Atributo(IsFk = true)] public int idadmcc { get; set; }

        [Seguranca.Atributo(IsFk = true)] public int idempresa { get; set; }

        [Seguranca.Atributo(IsFk = true)] public int idpessoa { get; set; }

        public String dsGeraValorLiquido { get; set; }

        public Int32 nContaCreditoJuros { get; set; }

        public Int32 nContaCreditoProvisao { get; set; }

        public Int32 nContaDebitoJuros { get; set; }

        public Int32 nContaDebitoProvisao { get; set; }

        public Int32 nDiasPrazoRepasse { get; set; }

        public Int32 nPedirCpf { get; set; }

        public int tpConta { get; set; }

        public Int32 nPermiteVencimentoUnico { get; set; }

        public Int32 nDiasVencimentoUnico { get; set; }

        #endregion

        #region CONSTRUTORES
        public cParametrosContabeisFinanceiro() : base("ParametrosContabeis_Financeira", null, "")
        {
        }

        public cParametrosContabeisFinanceiro(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("ParametrosContabeis_Financeira")
        {
            if (ttransacao != null) { trasacao = ttransacao; conexao = ttransacao.Connection; }
        }
        #endregion

        #region METODOS PUBLICOS
        /// <summary>
        /// The left outer joins keep parameter rows whose person, unit or administrator is missing,
        /// with nulls in those columns. The unit name is aliased dsRazao1 so it does not clash with
        /// the person's dsRazao. nPedirCpf 1 shows as S, and any other value, including NULL, shows
        /// as N. A NULL nPermiteVencimentoUnico is treated as 0 and shows as N.
        /// </summary>
        public DataTable encheGrid()
        {
            string sql = @"SELECT
	                        PC.idParametro,
	                        P.dsRazao,
	                        U.nmunidade AS dsRazao1,
	                        PC.nContaCreditoJuros,
	                        PC.nContaCreditoProvisao,
	                        PC.nContaDebitoJuros,
	                        PC.nContaDebitoProvisao,
	                        PC.dsGeraValorLiquido,
	                        PC.nDiasPrazoRepasse,
                            case PC.nPedirCpf
		                        when 1
		                        THEN 'S'
	                        ELSE 'N' END AS nPedirCpf,
                            adm.dsnome,
                            isnull(nDiasVencimentoUnico,0) as nDiasVencimentoUnico, 
                            case isnull(PC.nPermiteVencimentoUnico,0)
		                        when 1
		                        THEN 'S'
	                        ELSE 'N' END AS nPermiteVencimentoUnico
                        FROM
	                        ParametrosContabeis_Financeira AS PC LEFT OUTER JOIN
	                        pessoas AS P ON P.idPessoa = PC.idpessoa LEFT OUTER JOIN
	                        unidades AS U ON U.idunidade = PC.idempresa
	                        LEFT OUTER JOIN AdmCC AS adm ON adm.idadmcc = PC.idadmcc";
            // string.Format with no arguments returns the text unchanged, because the SQL contains
            // no braces.
            sql = string.Format(sql);
            return this.executaQuerySql(sql);
        }

        /// <summary>
        /// Unlike encheGrid, this returns raw ids and flag values so that one record can be edited.
        /// The two vencimento columns come back as 0 when NULL. The id is sent as a quoted literal,
        /// and SQL Server converts it for the numeric comparison.
        /// </summary>
        public DataTable mostraRegistro(string idParametro)
        {
            string sql = @"SELECT
	                        PC.idParametro,
	                        P.idPessoa,
	                        P.dsRazao AS pessoa,
	                        U.nmunidade AS empresa,
	                        U.idunidade AS idunidade,
	                        PC.nContaCreditoJuros,
	                        PC.nContaCreditoProvisao,
	                        PC.nContaDebitoJuros, 
	                        PC.nContaDebitoProvisao,
	                        PC.dsGeraValorLiquido,
	                        PC.nDiasPrazoRepasse,
                            PC.nPedirCpf,
                            adm.idadmcc,
                            isnull(PC.nDiasVencimentoUnico,0) as nDiasVencimentoUnico, 
                            isnull(PC.nPermiteVencimentoUnico,0) as nPermiteVencimentoUnico
                        FROM
	                        ParametrosContabeis_Financeira AS PC LEFT OUTER JOIN
	                        pessoas AS P ON P.idPessoa = PC.idpessoa LEFT OUTER JOIN
	                        unidades AS U ON U.idunidade = PC.idempresa
                            LEFT OUTER JOIN AdmCC AS adm ON adm.idadmcc = PC.idadmcc
                        WHERE PC.idParametro = '{0}'";
            // Quotes in the id are doubled and null becomes an empty string before formatting.
            sql = string.Format(sql, (idParametro ?? "").Replace("'", "''"));

            return this.executaQuerySql(sql);
        }

        public List<Dictionary<string, string>> ListaOperadoraCC()
        {
            // LIKE '%CC%' matches CC anywhere in idcategoria. The GROUP BY collapses an operator
            // configured for several units into a single entry, ordered by name.
            string sql = @"select pc.idpessoa idOperadoraCC,p.dsrazao NomeOperadora from ParametrosContabeis_Financeira pc
                                        join pessoas p on p.idpessoa = pc.idpessoa AND  p.idcategoria like '%CC%' 
                                        where pc.idempresa in 
                                        (select vlparametro from parametro where nmparametro='unidadereceptivo')
                                        group by pc.idpessoa,p.dsrazao 
                                        order by p.dsrazao";

            return executaQuerySqlList(sql, false);
        }
        #endregion
    }
}
