/*
 * Builds SQL Server queries over the importacaoCartoes table, which holds rows imported from card
 * and bank files, and runs them through query helpers inherited from cGeradorSql.
 * carregaImportacaoCartao picks its query shape from the uppercased layout name and the matching
 * mode. It pairs file rows with open accounts or with sale cards, then appends each pending file
 * row again without a match. carregaImportacaoFaturas pairs rows with accounts grouped by invoice
 * number in the same way. Caller strings reach the SQL text only after textoSql quotes them or
 * inteiroSql reduces them to a plain integer, and queries join a transaction only when one is
 * passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Seguranca
{
    /// <summary>
    /// Each instance is bound to the importacaoCartoes table name given to the base class; the
    /// query methods are independent and need no call order.
    /// </summary>
    public class cImportacaoCartoes : cGeradorSql
    {
        /// <summary>
        /// Passes null and an empty string for the base constructor's other two parameters and
        /// stores no transaction.
        /// </summary>
        public cImportacaoCartoes() : base("importacaoCartoes", null, string.Empty)
        {

        }
        /// <summary>
        /// When a transaction is given, both it and its connection are stored, so later queries run
        /// on that same connection inside it; with null nothing beyond the base constructor's setup
        /// is stored.
        /// </summary>
        public cImportacaoCartoes(System.Data.SqlClient.SqlTransaction ttransacao) : base("importacaoCartoes")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Prepares a value for a single-quoted SQL literal by doubling each apostrophe, so it's
        /// becomes it''s and the quote cannot end the literal; a null value gives an empty string.
        /// </summary>
        private static string textoSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// Reduces a value to the digits of a long so it can be spliced into SQL without quotes;
        /// anything that is not an integer throws before it reaches the query.
        /// </summary>
        private static string inteiroSql(object valor)
        {
            string texto = valor as string;
            // Strings are trimmed and parsed with the invariant culture, so " 42 " gives 42, while
            // "4.2" or "abc" throw FormatException and values past the long range throw
            // OverflowException. Non-strings go through Convert.ToInt64, and null is swapped for
            // an empty string, so it fails instead of becoming 0.
            long numero = texto != null
                ? long.Parse(texto.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture)
                : Convert.ToInt64(valor ?? string.Empty, CultureInfo.InvariantCulture);
            // Invariant formatting keeps the text to digits and an optional minus sign.
            return numero.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns every imported row owned by the given user; the id is an int, so its text can
        /// only be a number.
        /// </summary>
        public DataTable carregarImportacao(int idusuarioSession)
        {

            return this.executaQuerySql(" SELECT * FROM importacaoCartoes " +
                                        "WHERE idUsuario = " + idusuarioSession.ToString(), true);
        }
        /// <summary>
        /// Returns the pending rows (nrFatura is null) of one imported file as a select over UNION
        /// ALL branches wrapped in a derived table named cart. Within a layout every branch must
        /// list the same columns in the same order, so a column added to one branch needs a filler
        /// value in each other branch. Rows matched by a join branch come back again in the
        /// unmatched branch, with zeros in the account and sale columns.
        /// </summary>
        public List<Dictionary<string, string>> carregaImportacaoCartao(string nmarquivo, string idOperadora,string leyoutEmpresa,string formaconferircc)
        {
            // Layout names are compared in upper case, so "cielo" takes the CIELO path; a null
            // layout throws here.
            leyoutEmpresa = leyoutEmpresa.ToUpper();
            string strsql = " select * from ( ";

            // IXLALIN forces the mode away from "join", so its files get only the closing
            // unmatched branch.
            if (leyoutEmpresa == "IXLALIN")
            {
                formaconferircc = "semjoin";
            }
            // SICOOB ignores the matching mode and the operator id, and matches file rows to sale
            // cards rather than to accounts.
            if (leyoutEmpresa == "SICOOB")
            {
                // Pairs each row with CartoesDaVenda where the first 40 characters of dsnome equal
                // dssacado and the locator equals nImportadorVenda, keeping only sales whose
                // vendames.nsituacao is not 3. The row gets idvenda, the card's idlancamento and
                // its dscpfcnpj. The two "--" pieces are SQL line comments; the \r\n after each
                // ends them, and without it the joins that follow would be commented out too.
                strsql = strsql + " select ISNULL(cast((valor)as numeric(15, 2)), 0)  as vlLiquido , " +
                "ISNULL(cast(replace(substring(descricao, CHARINDEX('-', descricao) + 1, (CHARINDEX('/', descricao) - CHARINDEX('-', descricao))), '/', '') as int), 0) as nrparcelaarquivo," +
                "ISNULL(idImportacao, 0) idImportacao," +
                "ISNULL(imp.dssacado, '') nrAutorizacao," +
                "ISNULL(descricao, '') descricao," +
                "ISNULL(CONVERT(DATETIME, imp.dtPagamento, 103), null) dtPagamento," +
                "ISNULL(CONVERT(DATETIME, imp.dtVencimento, 103), null) dtVencimento, " +
                "ISNULL(CONVERT(DATETIME, dtVenda, 103), null) dtVenda," +
                "ISNULL(imp.nImportadorVenda, '') nrCartao," +
                "ISNULL(valor, 0) vlBruto," +
                "0 vltitulo," +
                "0 nValorParcela," +
                "0 diferença," +
                "ISNULL(NumParcela, 0) NumParcela," +
                "0 idsequenciaparcela," +
                "0 nrpacela," +
                "0 nrparcelas," +
                "ISNULL(Bandeira, '') Bandeira," +
                "0 idConta," +
                "nrDocumento documento," +
                "0 vlDiferenca," +
                "0 idParcelaConta," +
                "imp.SeuNumero, imp.NossoNumero,"+
                "imp.dssacado, dsSacado dsnome,  cv.dscpfcnpj,"+
                "cv.idvenda, cv.idlancamento as idCartoesdaVenda, vlMora , ISNULL(imp.nomepax, '') dsnomepax, imp.loc " +
                "from importacaoCartoes imp " +
                "--left outer join CartoesDaVenda cv on \r\n" +
                "--cv.localizador=substring(imp.seunumero,1,6)\r\n" +
                "join CartoesDaVenda cv on substring(cv.dsnome,1,40) = imp.dssacado and cv.localizador = imp.nimportadorvenda "+
                "join vendames m on m.idvenda = cv.idvenda and m.nsituacao <> 3 "+
                "where nmarquivo = '" + textoSql(nmarquivo) + "' and imp.nrFatura is null " +
                "union all ";

                // Second SICOOB branch: every pending row of the file with zero ids and its own
                // nrDocumento as dscpfcnpj, so a row matched above appears twice.
                strsql = strsql + " select ISNULL(cast((valor)as numeric(15, 2)), 0)  as vlLiquido , " +
                            "ISNULL(cast(replace(substring(descricao, CHARINDEX('-', descricao) + 1, (CHARINDEX('/', descricao) - CHARINDEX('-', descricao))), '/', '') as int), 0) as nrparcelaarquivo," +
                            "ISNULL(idImportacao, 0) idImportacao," +
                            "ISNULL(imp.dssacado, '') nrAutorizacao," +
                            "ISNULL(descricao, '') descricao," +
                            "ISNULL(CONVERT(DATETIME, imp.dtPagamento, 103), null) dtPagamento," +
                            "ISNULL(CONVERT(DATETIME, imp.dtVencimento, 103), null) dtVencimento," +
                            "ISNULL(CONVERT(DATETIME, dtVenda, 103), null) dtVenda," +
                            "ISNULL(imp.nImportadorVenda, '') nrCartao," +
                            "ISNULL(valor, 0) vlBruto," +
                            "0 vltitulo," +
                            "0 nValorParcela," +
                            "0 diferença," +
                            "ISNULL(NumParcela, 0) NumParcela," +
                            "0 idsequenciaparcela," +
                            "0 nrpacela," +
                            "0 nrparcelas," +
                            "ISNULL(Bandeira, '') Bandeira," +
                            "0 idConta," +
                            "nrDocumento documento," +
                            "0 vlDiferenca," +
                            "0 idParcelaConta," +
                            "imp.SeuNumero, imp.NossoNumero, imp.dssacado, dsSacado dsnome, imp.nrdocumento dscpfcnpj, 0 idvenda, 0 idCartoesdaVenda, isnull(vlMora,0) vlMora,  ISNULL(imp.nomepax, '') dsnomepax, imp.loc " +
                            "from importacaoCartoes imp " +
                            "where nmarquivo = '" + textoSql(nmarquivo) + "' and imp.nrFatura is null ";

                // Closes the derived table opened by the initial " select * from ( ".
                strsql = strsql + ") cart ";
            }
            else
            {

            // Only the "join" mode adds the branch that pairs file rows with open accounts; any
            // other value skips it.
            if (formaconferircc == "join")
            {
                // vlLiquido is gross minus fees, with missing fees as 0: gross 100.00 and fees
                // 3.50 give 96.50. nrparcelaarquivo takes the text after the first '-' up to and
                // including the first '/' and drops the '/': "VENDA-03/10" gives "03/", then 3.
                // Dates are read with style 103, day/month/year.
                strsql = strsql + " select ISNULL(cast((vlbruto-coalesce(vltaxas,0))as numeric(15,2)), 0)  as vlLiquido , " +
                                "ISNULL(cast (replace(substring(descricao,CHARINDEX('-',descricao)+1,(CHARINDEX('/',descricao) -CHARINDEX('-',descricao) )),'/','') as int), 0) as nrparcelaarquivo," +
                                "ISNULL(idImportacao, 0) idImportacao,";
                if (leyoutEmpresa == "CIELO")
                {
                    // CIELO authorization codes are left-padded with zeros to six characters, so
                    // "1234" is shown as "001234".
                    strsql = strsql + " REPLICATE('0', 6 - LEN(nrAutorizacao)) + RTrim(nrAutorizacao) nrAutorizacao, ";
                }
                else
                {
                    strsql = strsql + " ISNULL(nrAutorizacao, '') nrAutorizacao, ";
                }
                // diferença and vlDiferenca both hold the file's gross value minus the installment
                // value on the sale card due date, e.g. 100.00 against 98.00 gives 2.00.
                strsql = strsql + " ISNULL(descricao, '') descricao," +
                                "ISNULL(CONVERT(DATETIME, importacaoCartoes.dtPagamento, 103), null) dtPagamento," +
                                "ISNULL(CONVERT(DATETIME, importacaoCartoes.dtVencimento, 103), null) dtVencimento," +
                                "ISNULL(CONVERT(DATETIME, dtVenda, 103), null) dtVenda," +
                                "ISNULL(nrCartao, '') nrCartao," +
                                "ISNULL(vlBruto, 0) vlBruto," +
                                "c.vltitulo," +
                                "cvv.nValorParcela," +
                                "vlBruto -  cvv.nValorParcela diferença," +
                                "ISNULL(NumParcela, 0) NumParcela," +
                                "c.idsequenciaparcela," +
                                "c.idsequenciaparcela as nrpacela," +
                                "c.nrparcelas," +
                                "ISNULL(Bandeira, '') Bandeira," +
                                "c.idConta," +
                                "nrDocumento documento," +
                            "(vlBruto -  cvv.nValorParcela ) vlDiferenca," +
                            "c.idparcela as idParcelaConta," +
                            "importacaoCartoes.SeuNumero, importacaoCartoes.NossoNumero," +
                            "cvv.idlancamento as idCartoesdaVenda, '' dssacado,'' dsnome,'' dscpfcnpj, 0 vlMora, ISNULL(nomepax, '') dsnomepax, loc " +
                            "from importacaoCartoes   join contas c on ";
                if (leyoutEmpresa == "CIELO")
                {
                    // For CIELO both sides are padded to six characters before comparing, so an
                    // account holding "1234" matches a file row holding "001234".
                    strsql = strsql + " REPLICATE('0', 6 - LEN(c.dsnfautorizacao)) + RTrim(c.dsnfautorizacao) =" +
                                    "REPLICATE('0', 6 - LEN(importacaoCartoes.nrAutorizacao)) + RTrim(importacaoCartoes.nrAutorizacao) ";
                }
                else
                {
                    strsql = strsql + " c.dsnfautorizacao  = importacaoCartoes.nrAutorizacao ";
                }
                // A match also needs the same installment number, an account whose idcreddev is
                // the chosen operator and whose naberfech is 0, a due-date row in
                // CartoesDaVendaVencimento and a sale whose nsituacao is not 3. A file row that
                // fits several accounts comes back once per account.
                strsql = strsql + " and   NumParcela =  c.idsequenciaparcela and c.idcreddev = " + inteiroSql(idOperadora) + " and c.naberfech = 0 " +
                                "INNER JOIN CartoesDaVendaVencimento cvv on cvv.idVencimentoCartao = c.idVencimentoParcela " +
                                "join vendames m on m.idvenda = c.idvenda and m.nsituacao <> 3 " +
                                "where nmarquivo = '" + textoSql(nmarquivo) + "' and importacaoCartoes.nrFatura is null  ";
                if (leyoutEmpresa == "OUTROS")
                {
                    // For OUTROS the file row itself must also carry the chosen operator id.
                    strsql = strsql + " and importacaoCartoes.idOperadora = " + inteiroSql(idOperadora) + " ";
                }

                // Links the matched branch to the unmatched branch below without removing
                // duplicates.
                strsql = strsql + " union all ";

            }

            // Closing branch for every layout except SICOOB: each pending row of the file with
            // zeros in the account and sale columns and nomepax as dsnome.
            strsql = strsql + " select ISNULL(cast((vlbruto-coalesce(vltaxas,0))as numeric(15, 2)), 0)  as vlLiquido , " +
                            "ISNULL(cast(replace(substring(descricao, CHARINDEX('-', descricao) + 1, (CHARINDEX('/', descricao) - CHARINDEX('-', descricao))), '/', '') as int), 0) as nrparcelaarquivo," +
                            "ISNULL(idImportacao, 0) idImportacao,";
                if (leyoutEmpresa == "CIELO")
                {
                    // Same padding as the matched branch, so both branches show CIELO
                    // authorization codes the same way.
                    strsql = strsql + " REPLICATE('0', 6 - LEN(nrAutorizacao)) + RTrim(nrAutorizacao) nrAutorizacao, ";
                }
                else
                {
                    strsql = strsql + " ISNULL(nrAutorizacao, '') nrAutorizacao, ";
                }
                strsql = strsql + " ISNULL(descricao, '') descricao," +
                            "ISNULL(CONVERT(DATETIME, importacaoCartoes.dtPagamento, 103), null) dtPagamento," +
                            "ISNULL(CONVERT(DATETIME, importacaoCartoes.dtVencimento, 103), null) dtVencimento," +
                            "ISNULL(CONVERT(DATETIME, dtVenda, 103), null) dtVenda," +
                            "ISNULL(nrCartao, '') nrCartao," +
                            "ISNULL(vlBruto, 0) vlBruto," +
                            "0 vltitulo," +
                            "0 nValorParcela," +
                            "0 diferença," +
                            "ISNULL(NumParcela, 0) NumParcela," +
                            "0 idsequenciaparcela," +
                            "0 nrpacela," +
                            "0 nrparcelas," +
                            "ISNULL(Bandeira, '') Bandeira," +
                            "0 idConta," +
                            "nrDocumento documento," +
                            "0 vlDiferenca," +
                            "0 idParcelaConta," +
                            "importacaoCartoes.SeuNumero, importacaoCartoes.NossoNumero," +
                            "0 as idCartoesdaVenda,'' dssacado, nomepax dsnome, '' dscpfcnpj, 0 vlMora, ISNULL(nomepax, '') dsnomepax, loc " +
                            "from importacaoCartoes  where nmarquivo = '" + textoSql(nmarquivo) + "' ";
                if (leyoutEmpresa == "OUTROS")
                {
                    // Same operator filter as the matched branch, so OUTROS queries list only the
                    // chosen operator's rows in both branches.
                    strsql = strsql + " and importacaoCartoes.idOperadora = " + inteiroSql(idOperadora) + " ";
                }
                // This text starts without a space and relies on each piece before it ending in
                // one.
                strsql = strsql + "and importacaoCartoes.nrFatura is null) cart ";
            }

            // Caller values are already escaped or parsed at this point, so the text runs as built
            // with no parameters.
            return this.executaQuerySqlList(strsql, true);
        }
        /// <summary>
        /// Lists the rows of one file for invoice settlement, filtered by layoutArquivo equal to
        /// the layout name as given, without uppercasing. Unlike carregaImportacaoCartao, rows that
        /// already carry nrFatura are not excluded.
        /// </summary>
        public List<Dictionary<string, string>> carregaImportacaoFaturas(string nmarquivo, string idOperadora, string leyoutEmpresa, string formaconferircc)
        {

            // Joins each row to every account whose nrfatura equals SUBSTRING(nossoNumero, 0, 6).
            // In SQL Server a start of 0 with length 6 yields the first five characters, so
            // "123456789" matches invoice "12345". GROUP BY on the row's own columns folds those
            // accounts into one row whose vltitulo is their sum, and nrparcelaarquivo is fixed at
            // 1.
            string strsql = " select ISNULL(cast((valor)as numeric(15, 2)), 0)  as vlLiquido , " +
                            "1 as nrparcelaarquivo," +
                            "ISNULL(idImportacao, 0) idImportacao," +
                            "ISNULL(imp.dssacado, '') nrAutorizacao," +
                            "ISNULL(descricao, '') descricao," +
                            "ISNULL(CONVERT(DATETIME, imp.dtPagamento, 103), null) dtPagamento," +
                            "ISNULL(CONVERT(DATETIME, imp.dtVencimento, 103), null) dtVencimento," +
                            "ISNULL(CONVERT(DATETIME, dtVenda, 103), null) dtVenda," +
                            "ISNULL(imp.seunumero, '') nrCartao," +
                            "ISNULL(vlbruto, 0) vlBruto," +
                            "sum(ct.vltitulo) vltitulo," +
                            "0 nValorParcela," +
                            "0 diferença," +
                            "ISNULL(NumParcela, 0) NumParcela," +
                            "0 idsequenciaparcela," +
                            "0 nrpacela," +
                            "0 nrparcelas," +
                            "ISNULL(Bandeira, '') Bandeira," +
                            "0 idConta," +
                            "nrDocumento documento," +
                            "0 vlDiferenca," +
                            "0 idParcelaConta," +
                            "imp.SeuNumero, imp.NossoNumero, imp.dssacado, dsSacado dsnome, '' dscpfcnpj, 0 idvenda, 0 idCartoesdaVenda, vlMora " +
                            "from importacaoCartoes imp join contas ct on ct.nrfatura = substring(imp.nossoNumero,0,6)" +
                            "where nmarquivo = '" + textoSql(nmarquivo) + "' and layoutArquivo = '" + textoSql(leyoutEmpresa) + "' " +
                            "group by valor,idImportacao,dssacado,descricao,imp.dtPagamento,imp.dtVencimento,"+
                            " imp.dtVenda, imp.seuNumero ,imp.vlBruto, imp.NumParcela, imp.bandeira,"+
                            " imp.nrDocumento, imp.vlmora, imp.NossoNumero";

            // UNION, not UNION ALL, adds every row of the file with vltitulo 0 and removes exact
            // duplicates. A row whose accounts sum to 150.00 appears twice, once with 150.00 and
            // once with 0, while a row whose sum is 0 appears once. Both parts must keep the same
            // column list and order.
            strsql = strsql + " union select ISNULL(cast((valor)as numeric(15, 2)), 0)  as vlLiquido , " +
                            "1 as nrparcelaarquivo," +
                            "ISNULL(idImportacao, 0) idImportacao," +
                            "ISNULL(imp.dssacado, '') nrAutorizacao," +
                            "ISNULL(descricao, '') descricao," +
                            "ISNULL(CONVERT(DATETIME, imp.dtPagamento, 103), null) dtPagamento," +
                            "ISNULL(CONVERT(DATETIME, imp.dtVencimento, 103), null) dtVencimento," +
                            "ISNULL(CONVERT(DATETIME, dtVenda, 103), null) dtVenda," +
                            "ISNULL(imp.seunumero, '') nrCartao," +
                            "ISNULL(vlbruto, 0) vlBruto," +
                            "0 vltitulo," +
                            "0 nValorParcela," +
                            "0 diferença," +
                            "ISNULL(NumParcela, 0) NumParcela," +
                            "0 idsequenciaparcela," +
                            "0 nrpacela," +
                            "0 nrparcelas," +
                            "ISNULL(Bandeira, '') Bandeira," +
                            "0 idConta," +
                            "nrDocumento documento," +
                            "0 vlDiferenca," +
                            "0 idParcelaConta," +
                            "imp.SeuNumero, imp.NossoNumero," +
                            " imp.dssacado, dsSacado dsnome, '' dscpfcnpj, 0 idvenda, 0 idCartoesdaVenda," +
                            "vlMora from importacaoCartoes imp "+
                            "where nmarquivo = '" + textoSql(nmarquivo) + "' and layoutArquivo = '" + textoSql(leyoutEmpresa) + "' ";
            // The combined text runs as one query through the inherited list helper.
            return this.executaQuerySqlList(strsql, true);
        }
    }

}
