/*
 * Provides data-access classes that each bind to one database table through the cGeradorSql base,
 * plus one plain holder, cEmissorComissao. Every other class offers a parameterless constructor
 * and one that adopts a caller's open SqlTransaction, which lets its work join that transaction.
 * Query methods build SQL text by string concatenation or string.Format. They usually double the
 * quotes in string arguments, then pass the text to inherited executors that return a DataTable or
 * a list of dictionaries. Several classes also carry properties named after table columns, with
 * the Atributo attribute marking primary and foreign keys.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.Script.Serialization;

namespace Seguranca
{
    public class cCrm_Interesse : cGeradorSql
    {
        /// <summary>
        /// The parameterless constructor passes null as the base's second argument, while the
        /// transaction constructor below uses the one-argument base form; every cGeradorSql class
        /// here follows this same pair.
        /// </summary>
        public cCrm_Interesse() : base("crm_interesse", null) { }

        /// <summary>
        /// Stores the given transaction and its connection in the inherited trasacao and conexao
        /// fields, so later calls can use that transaction; classes below repeat this pattern. A
        /// null transaction is accepted and leaves both fields as the base constructor set them.
        /// </summary>
        public cCrm_Interesse(System.Data.SqlClient.SqlTransaction ttransacao) : base("crm_interesse")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        

        /// <summary>
        /// Returns every interest row, id and description, with no filter or ORDER BY, so row order
        /// is whatever SQL Server returns.
        /// </summary>
        public System.Data.DataTable listaCrmInteresse()
        {
            string cmdW = @"
                         SELECT     idinteresse, dsinteresse
                         FROM       crm_interesse
                         ";

            return executaQuerySql(cmdW, false);
        }

        public System.Data.DataTable getCrmInteresse(string idinteresse)
        {
            string cmdW = @"
                         SELECT     idinteresse, dsinteresse
                         FROM       crm_interesse
                         WHERE      idinteresse = '{0}'
                         ";

            // A null id becomes an empty literal, and each single quote is doubled as SQL string
            // literals require, so an id of 1'2 is sent as '1''2'.
            cmdW = string.Format(cmdW, (idinteresse ?? "").Replace("'", "''"));

            return executaQuerySql(cmdW);
        }
    }
    /// <summary>
    /// Table binding only: this class has no members beyond its two constructors, as with
    /// cCrm_LogContatoAtendimento and cCrm_quartosAtendimentos.
    /// </summary>
    public class cCrm_historicos : cGeradorSql
    {
        public cCrm_historicos() : base("crm_historicos", null) { }
        public cCrm_historicos(System.Data.SqlClient.SqlTransaction ttransacao) : base("crm_historicos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
    public class cCrm_LogContatoAtendimento : cGeradorSql
    {
        public cCrm_LogContatoAtendimento() : base("crm_logcontatoatendimento", null) { }

        public cCrm_LogContatoAtendimento(System.Data.SqlClient.SqlTransaction ttransacao) : base("crm_logcontatoatendimento")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
    public class cCrm_Portal : cGeradorSql
    {
        public cCrm_Portal() : base("crm_portal", null) { }

        public cCrm_Portal(System.Data.SqlClient.SqlTransaction ttransacao) : base("crm_portal")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        

        /// <summary>
        /// Lists every portal with its name, site and type, unfiltered.
        /// </summary>
        public System.Data.DataTable listaCrmPortal()
        {
            string cmdW = @"
                            SELECT     CP.idportal, CP.dsportal, CP.dssite, CP.dstipo
                            FROM       crm_portal AS CP
                         ";

            cmdW = string.Format(cmdW);

            return executaQuerySql(cmdW);
        }

        /// <summary>
        /// Same columns as listaCrmPortal, narrowed to one portal; the id is quote-escaped, and
        /// null becomes an empty literal as in getCrmInteresse.
        /// </summary>
        public System.Data.DataTable getCrmPortal(string idportal)
        {
            string cmdW = @"
                            SELECT     CP.idportal, CP.dsportal, CP.dssite, CP.dstipo
                            FROM       crm_portal AS CP
                            WHERE      CP.idportal = '{0}'
                         ";

            cmdW = string.Format(cmdW, (idportal ?? "").Replace("'", "''"));

            return executaQuerySql(cmdW);
        }
    }
    public class cCrm_quartosAtendimentos : cGeradorSql
    {
        public cCrm_quartosAtendimentos() : base("crm_quartosatendimento", null) { }
        public cCrm_quartosAtendimentos(System.Data.SqlClient.SqlTransaction ttransacao) : base("crm_quartosatendimento")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
    }
    public class cCrm_TipoAtendimento : cGeradorSql
    {

        public cCrm_TipoAtendimento() : base("crm_tipoatendimento", null) { }
        public cCrm_TipoAtendimento(System.Data.SqlClient.SqlTransaction ttransacao) : base("crm_tipoatendimento")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Returns all attendance types, id and description, with no filter or ordering.
        /// </summary>
        public System.Data.DataTable listaCrmTipoAtendimento()
        {
            string cmdW = @"
                         SELECT     idtipoatendimento, dstipoatendimento
                         FROM       crm_tipoatendimento
                         ";

            return executaQuerySql(cmdW, false);
        }
    }
    /// <summary>
    /// Holds one flight segment of a sale item, keyed by idVenda and idSeqitens, and reads those
    /// segments back.
    /// </summary>
    public class cDadosVoo : cGeradorSql
    {
        public int idItem { get; set; }
        public int idVenda { get; set; }
        public int idSeqitens { get; set; }
        public string dsVoo { get; set; }
        public DateTime dData { get; set; }
        public DateTime dDataChegada { get; set; }
        public string dsOrigem { get; set; }
        public string dsDestino { get; set; }
        public string dsClasse { get; set; }
        public string dsHorario { get; set; }

        public cDadosVoo() : base("DadosVoo", null)
        { }

        public cDadosVoo(System.Data.SqlClient.SqlTransaction ttransacao) : base("DadosVoo")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Returns each flight row for the sale and item sequence pair; both ints are inserted
        /// unquoted. The dates are converted with style 103, so they come back as dd/mm/yyyy text
        /// rather than DateTime, e.g. day 5 of month 3 reads 05/03/ followed by the year. The
        /// arrival date is aliased DataChegada, without the d prefix that the property uses.
        /// </summary>
        public List<Dictionary<string, object>> getDadosVooPorIDVendaIDSeqItens(int idvenda, int idseqitens)
        {
            string cmdW = string.Format(@"SELECT
                             	idVenda
                                ,idSeqitens
                                ,dsVoo
                                ,convert(varchar, dData, 103) as dData
                                ,dsOrigem
                                ,dsDestino
                                ,dsClasse
    ,dsHorario
    ,idItem
	,convert(varchar, dDataChegada, 103) as DataChegada 
	,dsHorarioChegada
                          FROM DadosVoo 
                          WHERE idVenda = {0} and idSeqitens = {1}", idvenda, idseqitens);

            return executaQuerySqlListObj(cmdW, false);
        }


    }

    public class cDataMovimento : cGeradorSql
    {

        public cDataMovimento() : base("datamovimento", null) { }

        public cDataMovimento(System.Data.SqlClient.SqlTransaction ttransacao) : base("datamovimento")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Reads the closed flag for one movement date; an empty table means no row exists for that
        /// date. The date is compared as a quoted string, so it must be in a form SQL Server can
        /// compare with dtmovimento. Quotes are doubled, and null becomes an empty literal.
        /// </summary>
        public System.Data.DataTable verificaAbertura(string data)
        {
            string cmdW = @"
                            SELECT  flfechado 
                            FROM    datamovimento
                            WHERE   dtmovimento = '{0}'
                          ";
            cmdW = string.Format(cmdW, (data ?? "").Replace("'", "''"));
            return executaQuerySql(cmdW);
        }

        /// <summary>
        /// Returns every accounting period row with its start, end and closed flag, with no WHERE
        /// clause.
        /// </summary>
        public System.Data.DataTable listaDataContabil(string dtinicial, string dtfinal)
        {
            string cmdW = @"
                            SELECT  iddata, dtinicial, dtfinal, flfechado 
                            FROM    datamovimento
                          ";

            cmdW = string.Format(cmdW, dtinicial, dtfinal);

            return executaQuerySql(cmdW);
        }

    }
    public class cDependente : cGeradorSql
    {
        public cDependente() : base("contratodependentes", null) { }

        public cDependente(System.Data.SqlClient.SqlTransaction ttransacao) : base("contratodependentes")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Lists a contract's dependents with flinativo and flobito both N, youngest first because
        /// birth dates sort descending; getDependentes below runs the identical query.
        /// </summary>
        public System.Data.DataTable listaDependenteContrato(string idcontrato)
        {
            string cmdW = @"
						 SELECT iddependente, nmdependente, idparentesco, dtnascimento
						 FROM   contratodependentes
						 WHERE  idcontrato = '{0}' AND flinativo = 'N' AND flobito = 'N'
						 ORDER BY dtnascimento DESC
						 ";

            cmdW = string.Format(cmdW, (idcontrato ?? "").Replace("'", "''"));

            return executaQuerySql(cmdW);
        }

        public System.Data.DataTable getDependentes(string idcontrato)
        {

            string cmdW = @"
						 SELECT iddependente, nmdependente, idparentesco, dtnascimento
						 FROM   contratodependentes
						 WHERE  idcontrato = '{0}' AND flinativo = 'N' AND flobito = 'N'
						 ORDER BY dtnascimento DESC
						 ";

            cmdW = string.Format(cmdW, (idcontrato ?? "").Replace("'", "''"));

            return executaQuerySql(cmdW);
        }
        /// <summary>
        /// For one unit, finds dependents of uncancelled contracts with a number above zero who
        /// have passed the age limit for their kinship code. Codes 2 and 4 must be over 35, and
        /// codes 5, 8 and 11 over 18; the CASE below gives the labels for those codes. Special and
        /// inactive dependents are excluded.
        /// </summary>
        public System.Data.DataTable listaDependente(object idunidade)
        {

            // Age is whole years, computed as days divided by 365.25 and floored: 12,784 days
            // gives 35.0007, so 35, which fails the over-35 test, while 13,150 days gives 36.003,
            // so 36, which passes. Codes 1 to 12 get fixed labels and 13 uses the row's own
            // dsparentesco text; any other code yields NULL. ORDER BY 5 sorts by the fifth column,
            // Idade, oldest first.
            string cmdW = @"
						SELECT	CD.iddependente, C.nrcontrato AS NºContrato, P.dsRazao AS Dependente, 
						CONVERT(varchar(10),P.dNascimento,103) Nascimento,
						FLOOR(DATEDIFF(DAY, P.dNascimento, GETDATE()) / 365.25) AS Idade,
						CASE    idparentesco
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
								WHEN '13' THEN  cd.dsparentesco
						END AS dsparentesco
					    FROM 	contratodependentes AS CD
								JOIN contratos AS C ON CD.idcontrato = C.idcontrato
								JOIN pessoas AS P ON CD.idpessoa = P.idpessoa
								JOIN unidades AS Uni ON Uni.idunidade = C.idunidade
						WHERE 	C.idunidade = {0} and C.flcancelamento = 'N' AND C.nrcontrato > 0 and
								CD.flespecial = 'N' AND CD.flinativo='N' AND
								((FLOOR(DATEDIFF(DAY, P.dNascimento, GETDATE()) / 365.25) > 35 AND CD.idparentesco IN ('2', '4'))  OR 
								(FLOOR(DATEDIFF(DAY, P.dNascimento, GETDATE()) / 365.25) > 18 AND CD.idparentesco IN ('5', '8','11')))
						ORDER BY 5 DESC
						 ";

            // idunidade goes in unquoted through its ToString, so it must render as a number.
            cmdW = string.Format(cmdW, idunidade);

            return executaQuerySql(cmdW);
        }
    }
    public class cDependenteParentesco : cGeradorSql
    {
        public cDependenteParentesco() : base("dependenteparentesco", null) { }
        public cDependenteParentesco(System.Data.SqlClient.SqlTransaction ttransacao) : base("dependenteparentesco")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Loads all dependents of one person from dependentespessoa, joining this class's table
        /// only for the kinship description. The LEFT JOIN keeps dependents whose idparentesco has
        /// no match, with dsparentesco then NULL. The nome column falls back to dsnome when nome is
        /// NULL.
        /// </summary>
        public System.Data.DataTable carregaDependentes(object idpessoa)
        {

            string cmdW = @"
                            SELECT  D.iddependente, D.dsnome,
                                    CASE 
										WHEN D.nome is null THEN D.dsnome
										ELSE D.nome
									END nome,
                                    D.sobreNome,
                                    D.idpessoa, D.nrcpf, D.dtnascimento, D.nrtelefone, 
                                    D.dsemail, DP.dsparentesco
                            FROM	dependentespessoa D 
                                    LEFT JOIN dependenteparentesco DP ON D.idparentesco = DP.idparentesco
                            WHERE	 D.idpessoa = '{0}'
                          ";

            // Convert.ToString turns a null idpessoa into an empty string, so null yields an empty
            // literal instead of an exception; quotes are doubled as elsewhere.
            cmdW = string.Format(cmdW, Convert.ToString(idpessoa).Replace("'", "''"));

            return executaQuerySql(cmdW);
        }
    }
    /// <summary>
    /// Maps the dependentespessoa table: Atributo marks iddependente as primary key and
    /// idpaispassaport, idparentesco and idpessoa as foreign keys.
    /// </summary>
    public class cDependentePessoa : cGeradorSql
    {
        public cDependentePessoa() : base("dependentespessoa", null) { }
        public cDependentePessoa(string conexaoBancodedados) : base("dependentespessoa", null, conexaoBancodedados) { }

        public cDependentePessoa(System.Data.SqlClient.SqlTransaction ttransacao) : base("dependentespessoa")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }


        [Atributo(IsPk = true)]
        public int iddependente { get; set; }

        [Atributo(IsFk = true)]
        public int idpaispassaport { get; set; }
        [Atributo(IsFk = true)]
        public int idparentesco { get; set; }
        [Atributo(IsFk = true)]
        public int idpessoa { get; set; }

        public string dsAgenciaDepositoDep { get; set; }
        public string dsBancoDepositoDep { get; set; }
        public string dsContaDepositoDep { get; set; }
        public string dsDocumentoContaDepositoDep { get; set; }
        public string dsemail { get; set; }
        public string dsnome { get; set; }
        public string nome { get; set; }
        public string sobreNome { get; set; }
        public string dsorgaoexpeditor { get; set; }
        public string dspassaport { get; set; }
        public string dsprofissao { get; set; }
        public string dstipovisto { get; set; }
        public string dsTitularContaDepositoDep { get; set; }
        public DateTime dtemissaopassaporte { get; set; }
        public DateTime dtnascimento { get; set; }
        public DateTime dtrgemissao { get; set; }
        public DateTime dtvalidade { get; set; }
        public DateTime dtvencimentopassaporte { get; set; }
        public string nAgenciaDepositoDigDep { get; set; }
        public string nBancoDepositoDigDep { get; set; }
        public string nContaDepositoDigDep { get; set; }
        public string nrcpf { get; set; }
        public string nrrg { get; set; }
        public string nrtelefone { get; set; }

        public int dsTipoContaOperacaoDep { get; set; }
        public string chavepixDep { get; set; }
        public int dsTipoChavePixDep { get; set; }


        #region Retorno Json
        
        /// <summary>
        /// Returns one person's dependents as value/label pairs, where the label is the trimmed,
        /// upper-cased name, sorted by name. term must be non-null: the empty default skips the
        /// name filter, and any other value adds a LIKE with % on both sides, so ana matches names
        /// containing ana. Quotes in term are doubled before it is spliced in. The id is placed by
        /// string.Format only after the whole text is assembled.
        /// </summary>
        public DataTable getListaDependentes(int idCliente, string term = "")
        {
            term = term.Replace("'", "''");

            string cmdW = @"SELECT        iddependente AS value, UPPER(LTRIM(RTRIM(dsnome))) AS label
FROM            dependentespessoa
WHERE        (idpessoa = {0})";

            if (term != "")
            {
                cmdW += @" AND dsNome like '%"+ term + @"%'";
            }

            cmdW += " ORDER BY dsnome";

            cmdW = string.Format(cmdW, idCliente);

            return executaQuerySql(cmdW);
        }

        /// <summary>
        /// Reads every dependent of every person with no filter, passing true as the second
        /// argument like the other list readers in this class.
        /// </summary>
        public List<Dictionary<string, string>> ListaTodosDependentes()
        {
            string cmdW = "select  iddependente, idpessoa, dsnome, dtnascimento, dsemail, nrcpf " +
                        "from    dependentespessoa";

            return executaQuerySqlList(cmdW, true);
        }

        /// <summary>
        /// Returns all dependent rows of one person. NULL ids become 0 and NULL dates become
        /// 0001-01-01T00:00:00, which equals DateTime.MinValue, so every value fits the
        /// non-nullable int and DateTime properties above. Text columns are returned as stored and
        /// may be NULL. The account-type and PIX properties are not selected.
        /// </summary>
        public List<Dictionary<string, string>> BuscarAgentes(int idPessoa)
        {
            string cmdW = string.Format(@"   SELECT  COALESCE(iddependente, 0) iddependente,
                                    COALESCE(idpaispassaport, 0) idpaispassaport,
                                    COALESCE(idparentesco, 0) idparentesco,
                                    COALESCE(idpessoa, 0) idpessoa,
                                    dsAgenciaDepositoDep,
                                    dsBancoDepositoDep,
                                    dsContaDepositoDep,
                                    dsDocumentoContaDepositoDep,
                                    dsemail,
                                    dsnome,
                                    nome,
                                    sobreNome,
                                    dsorgaoexpeditor,
                                    dspassaport,
                                    dsprofissao,
                                    dstipovisto,
                                    dsTitularContaDepositoDep,
                                    nAgenciaDepositoDigDep,
                                    nBancoDepositoDigDep,
                                    nContaDepositoDigDep,
                                    nrcpf,
                                    nrrg,
                                    nrtelefone,
                                    COALESCE(dtemissaopassaporte, '0001-01-01T00:00:00') dtemissaopassaporte,
                                    COALESCE(dtnascimento, '0001-01-01T00:00:00') dtnascimento,
                                    COALESCE(dtrgemissao, '0001-01-01T00:00:00') dtrgemissao,
                                    COALESCE(dtvalidade, '0001-01-01T00:00:00') dtvalidade,
                                    COALESCE(dtvencimentopassaporte, '0001-01-01T00:00:00') dtvencimentopassaporte
                            FROM    dependentespessoa
                            WHERE   idpessoa = {0}
                ", idPessoa);

            return executaQuerySqlList(cmdW, true);
        }

        /// <summary>
        /// Matches the CPF with LIKE but adds no wildcards, so a plain CPF matches only the same
        /// text, while a % or _ supplied by the caller widens the match. A null CPF becomes an
        /// empty pattern.
        /// </summary>
        public List<Dictionary<string, object>> buscaAgentePorCPF(string CPF)
        {
            string cmdW = "select iddependente, idpessoa, dsnome, dsemail from dependentespessoa where nrcpf like '" + (CPF ?? "").Replace("'", "''") + "' ";
            return executaQuerySqlListDynamic(cmdW, true, false);
        }

        #endregion
    }
    public class cDisponivel : cGeradorSql
    {
        public int iddisponivel { get; set; }
        public string dsdisponivel { get; set; }

        public cDisponivel() : base("disponiveis", null) { }
        public cDisponivel(System.Data.SqlClient.SqlTransaction ttransacao) : base("disponiveis")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        /// <summary>
        /// Returns every disponiveis entry with temDisponivel set to 1 when the hotel has a
        /// matching hoteldisponiveis link and 0 otherwise, because ISNULL turns an empty subquery
        /// result into 0. Each hotel and item pair must appear at most once, since SQL Server
        /// raises an error when a scalar subquery returns several rows.
        /// </summary>
        public System.Data.DataTable checkHotelDispoe(int idhotel)
        {
            string cmdW = @"
                        SELECT d.iddisponivel, d.dsdisponivel,ISNULL((SELECT 1 FROM hoteldisponiveis hd WHERE hd.idhotel = {0} AND hd.iddisponivel = d.iddisponivel),0) as temDisponivel
                        FROM disponiveis AS d                  
                        ";
            cmdW = string.Format(cmdW, idhotel);

            return executaQuerySql(cmdW);
        }
    }
    public class cDistanciaLocalRelevante : cGeradorSql
    {
        public int iddistancialocalrelevante { get; set; }
        public string ddslocal { get; set; }
        public string dsdistancia { get; set; }
        public int idhotel { get; set; }
        public cDistanciaLocalRelevante() : base("distanciaslocaisrelevantes", null) { }
        public cDistanciaLocalRelevante(System.Data.SqlClient.SqlTransaction ttransacao) : base("distanciaslocaisrelevantes")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        /// <summary>
        /// Returns one page of a hotel's distances; dsfiltro must be non-null, and an empty string
        /// skips the location condition. ROW_NUMBER numbers the filtered rows from 1 in id order
        /// inside the derived table. The outer query keeps rows whose number lies between the two
        /// paging arguments inclusive, so 1 and 10 give the first ten rows, and the second argument
        /// acts as the last row number.
        /// </summary>
        public System.Data.DataTable DistanciasLis(string dsfiltro, int iDisplayStart, int iDisplayLength, int idhotel)
        {
            string cmdW = @"
                    select *
                    from (
                            SELECT     iddistancialocalrelevante, dslocal, dsdistancia, idhotel,ROW_NUMBER() OVER (order by  iddistancialocalrelevante) as RowNumber
                            FROM distanciaslocaisrelevantes
                            WHERE idhotel = " + idhotel.ToString();

            if (dsfiltro != "")
            {
                // Braces are doubled because string.Format later runs over the whole command, so a
                // filter such as a{b} would otherwise be read as a format item and throw
                // FormatException. The filter is an exact match on dslocal, not a LIKE.
                cmdW += " AND dslocal = '" + dsfiltro.Replace("'", "''").Replace("{", "{{").Replace("}", "}}") + "'";
            }
            cmdW += ") Derived where RowNumber between {0} and {1}";
            cmdW = string.Format(cmdW, iDisplayStart, iDisplayLength);

            return executaQuerySql(cmdW);
        }

        /// <summary>
        /// Counts the rows DistanciasLis pages through, using the same hotel and filter without
        /// paging, which gives the total a pager needs. It fetches every matching row and counts
        /// them in memory.
        /// </summary>
        public int countDistancias(string dsfiltro, int idhotel)
        {
            string cmdW = @"
                            SELECT     iddistancialocalrelevante, dslocal, dsdistancia, idhotel,ROW_NUMBER() OVER (order by  iddistancialocalrelevante) as RowNumber
                            FROM distanciaslocaisrelevantes
                            WHERE idhotel = " + idhotel.ToString();
            if (dsfiltro != "")
            {
                // No string.Format follows here, so braces are left as typed, unlike in
                // DistanciasLis.
                cmdW += " AND dslocal = '" + dsfiltro.Replace("'", "''") + "'";
            }
            return executaQuerySql(cmdW).Rows.Count;
        }
    }

    /// <summary>
    /// Plain holder for one issuer's commission figures, with no table binding. idUnidade and
    /// idMeta start as empty strings rather than null, and the decimal fields start at 0.
    /// </summary>
    public class cEmissorComissao
    {
        public int idEmissor { get; set; }
        public string idUnidade = "";
        public string idMeta = "";
        public decimal comissaoDoEmissor;

        public decimal vlPercomissao;
        public decimal vlTotalVendido;
        public decimal vlTotaldoLucro;
        public decimal vlResultadoAB;
        public decimal perMeta;
        public cEmissorComissao()
        { }
    }
    /// <summary>
    /// Maps the empresas table, with Atributo marking idCidade and IdEmpresa as foreign keys.
    /// </summary>
    public class cEmpresa : cGeradorSql
    {
        [Atributo(IsFk = true)]
        public int idCidade { get; set; }
        [Atributo(IsFk = true)]
        public int IdEmpresa { get; set; }

        public string dsAbav { get; set; }
        public string dsBairro { get; set; }
        public string dsCaminhoLogo { get; set; }
        public string dsCaminhoAssinatura { get; set; }
        public string dsCnpj { get; set; }
        public string dscomplemento { get; set; }
        public string dsEmail { get; set; }
        public string dsEndereco { get; set; }
        public string dsIata { get; set; }
        public string dsRazao { get; set; }
        public string dsSite { get; set; }
        public string dsTelefones { get; set; }
        public string nrcep { get; set; }
        public string nrnumero { get; set; }

        public cEmpresa() : base("empresas", null) { }
        public cEmpresa(System.Data.SqlClient.SqlTransaction ttransacao) : base("empresas")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Gets the company name, CNPJ and unit name for one contract by joining contract to unit
        /// to company. The inner joins mean a contract without a matching unit or company returns
        /// no row. fecha is passed straight to executaQuerySql, and idcontrato goes in unquoted.
        /// </summary>
        public System.Data.DataTable listaEmpresas(object idcontrato, bool fecha = true)
        {
            string cmdW = @"
				SELECT  E.dsrazao, E.dscnpj, U.nmunidade
				FROM    contratos AS C
						JOIN unidades AS U ON U.idunidade = C.idunidade
						JOIN Empresas AS E ON E.idempresa = U.idempresa                        
				WHERE   C.idcontrato = {0}
			";

            cmdW = string.Format(cmdW, idcontrato);

            return executaQuerySql(cmdW, fecha);
        }

        /// <summary>
        /// Gets the company of one unit with its address. The LEFT OUTER JOIN to cepcidades keeps
        /// companies whose idCidade has no match, leaving dscidade and dsestado NULL.
        /// </summary>
        public System.Data.DataTable listaEmpresa(object idunidade, bool fecha = true)
        {
            string cmdW = @"
                        SELECT
                        E.IdEmpresa,
                        E.dsRazao,
                        E.dsCnpj,
                        E.dsmensagem,
                        E.dsEndereco,
                        E.nrnumero,
                        cepcidades.dscidade,
                        cepcidades.dsestado
                        FROM                        dbo.Empresas AS E
                        JOIN dbo.unidades AS U ON E.IdEmpresa = U.idempresa
                        LEFT OUTER JOIN dbo.cepcidades ON dbo.cepcidades.idcepcidade = E.idCidade                        
				WHERE   U.idunidade = {0} ";

            cmdW = string.Format(cmdW, idunidade);

            return executaQuerySql(cmdW, fecha);
        }

        /// <summary>
        /// Same as listaEmpresa plus the unit name nmunidade; idunidade again goes in unquoted, so
        /// it must render as a number.
        /// </summary>
        public System.Data.DataTable listaEmpresaUnidade(object idunidade, bool fecha = true)
        {
            string cmdW = @"
				SELECT  E.idempresa, 
                        E.dsrazao, 
                        E.dsCnpj, 
                        E.dsmensagem, 
                        U.nmunidade,
                        E.dsEndereco,
                        E.nrnumero,
                        cepcidades.dscidade,
                        cepcidades.dsestado
				FROM    Empresas AS E join unidades U on E.idempresa = U.idempresa       
                        LEFT OUTER JOIN dbo.cepcidades ON dbo.cepcidades.idcepcidade = E.idCidade                        
				WHERE   U.idunidade = {0} ";

            cmdW = string.Format(cmdW, idunidade);

            return executaQuerySql(cmdW, fecha);
        }

        /// <summary>
        /// Lists every company id and name, unordered.
        /// </summary>
        public System.Data.DataTable carregaEmpresas()
        {
            string cmdW = @"
							SELECT  idempresa, dsRazao
							FROM    Empresas
						   ";

            return executaQuerySql(cmdW);
        }

        public System.Data.DataTable RetornaDadosEmpresa(int idempresa, int idusuario, int idvenda = 0, int idextras = 0)
        {
            string cmdW = @"
                            DECLARE	@return_value int
                            EXEC	@return_value = [dbo].[cabecalhoEmpresa]
		                            @idempresa = {0},
		                            @idvenda = {1},
		                            @idextra = {2},
		                            @idusuario = {3}";

            cmdW = string.Format(cmdW, idempresa, idvenda, idextras, idusuario);

            return executaQuerySql(cmdW, false);
        }


        /// <summary>
        /// Returns at most one PerEmpresa row matching all four ids; with TOP(1) and no ORDER BY,
        /// SQL Server may return any one of several matching rows.
        /// </summary>
        public System.Data.DataTable getPerEmpresaPorIDEmprIDFornIDSerIDPrest(int idEmpresa, int idFornecedor, int idServico, int idPrestador)
        {
            string cmdW = string.Format(@"
                            SELECT top(1) idempresa, idprestador, IdFornecedor, idservico,
                            perempresa, perover, TaxaCCCF, perrepasse, OverRepasse 
                            FROM PerEmpresa
                            WHERE IdEmpresa = {0}
                            AND IdFornecedor = {1}
                            AND IdServico = {2}
                            AND idprestador = {3}
                           ", idEmpresa, idFornecedor, idServico, idPrestador);

            cmdW = string.Format(cmdW);

            return executaQuerySql(cmdW, false);
        }

    }
}
