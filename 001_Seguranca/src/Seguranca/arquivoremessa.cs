/*
 * Manages rows of the arquivoremessa table, which hold entries queued for a bank remessa file; a
 * row counts as pending while its nrremessa is NULL. There are two row shapes: contract rows keyed
 * by idcontrato and idparcela, and boleto rows keyed by idboleto. Each shape is written by one
 * IncluirRemessa overload and read by its own list queries, which join bank, person and address
 * data. geraNomeArquivo builds a per-bank file name and can take an nrseqarquivo like those the
 * queries return. Every query is formatted into a string and run through the inherited
 * executaQuerySql or executaEscalar.
 */
using System;
using System.Web;
using System.Data;

namespace Seguranca
{
    public class cArquivoRemessa : cGeradorSql
    {
        public cArquivoRemessa() : base("arquivoremessa", null, "")
        {
        }
        /// <summary>
        /// Adopts the caller's transaction and its connection into the inherited trasacao and
        /// conexao fields. A null transaction leaves both fields unset, and only the table name
        /// reaches the base constructor.
        /// </summary>
        public cArquivoRemessa(System.Data.SqlClient.SqlTransaction ttransacao) : base("arquivoremessa")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Lists pending contract rows for one bank. The label reads 'Inclusão' only when
        /// dsinstrucao is exactly '01'; any other code, including NULL, reads 'Exclusão'. Inner
        /// joins drop rows whose contract, bank or person is missing.
        /// </summary>
        public System.Data.DataTable listaRemessa(object idbanco)
        {
            string SQL = @"
                    SELECT	b.dsbanco, c.nrcontrato, p.dsrazao, ar.vlparcela, ar.nrparcela, ar.dtvencimento,
				            ar.nrnsnumero, CASE when ar.dsinstrucao  in ('01') THEN 'Inclusão' ELSE 'Exclusão' END instrucao
                    FROM	arquivoremessa ar
				            JOIN bancos b ON b.idbanco = ar.idbanco
				            JOIN contratos c ON c.idcontrato = ar.idcontrato
				            JOIN pessoas p ON p.idpessoa = c.idpessoa
                    WHERE	ar.idbanco = {0} AND ar.nrremessa IS NULL";

            SQL = string.Format(SQL, idbanco);
            return executaQuerySql(SQL, true);
        }
        /// <summary>
        /// Returns contract rows of one bank that are ready to be written: no nrremessa, no
        /// dtarquivo and a non-null nrnsnumero. Every row repeats the same nrseqarquivo, which is
        /// the bank's highest value among rows whose dtarquivo falls on today, or 0 when there are
        /// none. Style 120 cut to ten characters gives yyyy-mm-dd, so the time of day is ignored.
        /// Rows lacking a unit or a city entry are dropped.
        /// </summary>
        public System.Data.DataTable listaParcelasRemessa(object idbanco)
        {
            string SQL = @"
                    SELECT	ar.idremessa, ar.nrnsnumero nrnsnumeroar, ar.vlparcela vlparcelaar, P.dsrazao, ar.dtvencimento,
                            P.dscnpjcpf, P.dsendereco,P.dsbairro, P.nrcep, u.nmunidade, P.nrnumero, b.*, ar.nrparcela, ar.idparcela,
							cep.dscidade, cep.dsestado, c.nrcontrato , ar.dsinstrucao, ar.nrtotalparcela, ar.nrparcela nparcela,
                            (SELECT ISNULL(max(nrseqarquivo), 0) 
                                FROM arquivoremessa 
                                WHERE CONVERT(VARCHAR(10), dtarquivo, 120) = CONVERT(VARCHAR(10), GETDATE(), 120) AND
                                      idbanco = {0}) nrseqarquivo
                    FROM	arquivoremessa ar
                            JOIN contratos c ON c.idcontrato = ar.idcontrato
                            JOIN bancos b ON b.idbanco = ar.idbanco			            
				            JOIN pessoas p ON p.idpessoa = c.idpessoa
                            JOIN unidades u ON  u.idunidade = c.idunidade
							JOIN cepcidades cep on cep.idcepcidade = p.idcidade
                    WHERE	ar.idbanco = {0} AND ar.nrremessa IS NULL AND dtarquivo IS NULL and not ar.nrnsnumero is null";

            SQL = string.Format(SQL, idbanco);
            return executaQuerySql(SQL, false);
        }

        /// <summary>
        /// Returns today's highest nrseqarquivo across all banks, or 0. Unlike the overload above,
        /// it tests dtremessa rather than dtarquivo.
        /// </summary>
        public int listaParcelasRemessa()
        {
            string SQL = @"
                    select	isnull(max(nrseqarquivo),0) nrseqarquivo
                    FROM	arquivoremessa
                    WHERE	CONVERT(VARCHAR(10), dtremessa, 120) = CONVERT(VARCHAR(10), GETDATE(), 120)
                          ";

            return Convert.ToInt32(executaEscalar(SQL, true));
        }

        public void IncluirRemessa(cArquivoRemessa objAr, object carteira, object idcontrato, object idparcela, object idbanco, object nrnsnumero, object dtvencimento, object nrparcela
                                 , object nrtotalparcela ,object vlParcela, object dsinstrucao, int idusuario)
        {
            // Uses object.Equals, so only the strings "1" and "RG" pass; a boxed int 1 does not.
            // Any other carteira queues nothing and returns without error.
            if (carteira.Equals("1") || carteira.Equals("RG"))
            {
                objAr.addCampo("idcontrato", idcontrato, true);
                objAr.addCampo("idparcela", idparcela, true);
                objAr.addCampo("dtinclusao", DateTime.Now, true);
                objAr.addCampo("idusuario", idusuario, true);
                objAr.addCampo("idbanco", idbanco, true);
                objAr.addCampo("nrnsnumero", nrnsnumero, true);
                // Convert.ToDateTime turns a null into DateTime.MinValue and parses text with the
                // current culture, throwing FormatException on text it cannot read.
                objAr.addCampo("dtvencimento", Convert.ToDateTime(dtvencimento), true);
                objAr.addCampo("nrparcela", nrparcela, true);
                objAr.addCampo("nrtotalparcela", nrtotalparcela, true);
                objAr.addCampo("vlparcela", vlParcela, true);
                objAr.addCampo("dsinstrucao", dsinstrucao, true);
                objAr.Insert(idusuario);
                // Runs after Insert, on objAr rather than this instance, so fields gathered for
                // this row are not carried into a later call that reuses the same objAr.
                objAr.camposClean();
            }
        }

        public void IncluirRemessa(cArquivoRemessa objAr, cBancos banco, int idBoleto,long idbanco, object nrnsnumero,
                                   object dtvencimento, object vlBoleto, object dsinstrucao, object idusuario)
        {
            // Queues a boleto row only for three pairs of carteira code and bank number: "109"
            // with 341, "1" with 748 and "SR" with 104. Every other bank is skipped silently.
            if((banco.dscarteira.Equals("109") && banco.nrbanco.Equals(341)) || 
               (banco.dscarteira.Equals("1") && banco.nrbanco.Equals(748)) ||
               (banco.dscarteira.Equals("SR") && banco.nrbanco.Equals(104)))
            {
                // This row carries idboleto and vlboleto but no contract or parcel columns, which
                // is why the boleto queries below join through boletos.
                objAr.addCampo("dtinclusao", DateTime.Now, true);
                objAr.addCampo("idboleto", idBoleto, true);
                objAr.addCampo("idusuario", idusuario, true);
                objAr.addCampo("idbanco", idbanco, true);
                objAr.addCampo("nrnsnumero", nrnsnumero, true);
                objAr.addCampo("dtvencimento", Convert.ToDateTime(dtvencimento), true);
                objAr.addCampo("vlboleto", vlBoleto, true);
                objAr.addCampo("dsinstrucao", dsinstrucao, true);
                objAr.Insert(idusuario);
                objAr.camposClean();
            }
        }

        /// <summary>
        /// Lists pending boleto rows. idbanco fills both placeholders, so it also drives the outer
        /// CASE. For bank id 1, '01' reads INCLUIR and '02' reads ALTERAR; for bank id 2 those two
        /// are swapped. '03' reads BAIXAR in both cases, and any other id or code gives NULL.
        /// </summary>
        public System.Data.DataTable ListaRemessas(object idbanco)
        {
            var SQL = string.Format(@"
                    SELECT	ar.idremessa, b.dsbanco, p.dsrazao, ar.vlboleto, ar.dtvencimento, ar.nrnsnumero,
				            CASE	{0}
							        WHEN    1	THEN 
								    	CASE	ar.dsinstrucao
											WHEN	'01' THEN	'INCLUIR'
											WHEN	'02' THEN	'ALTERAR'
											WHEN	'03' THEN	'BAIXAR'
									    END
							        WHEN	2	THEN
										CASE	ar.dsinstrucao
											WHEN	'01' THEN	'ALTERAR'
											WHEN	'02' THEN	'INCLUIR'
											WHEN	'03' THEN	'BAIXAR'
									    END
				            END dsinstrucao,				
				            CONVERT(NVARCHAR, ar.dtinclusao, 103) dtinclusao
                    FROM	arquivoremessa ar				            
				            JOIN bancos b ON b.idbanco = ar.idbanco
				            JOIN boletos bol on bol.idboleto = ar.idboleto                                				            
				            JOIN pessoas p ON p.idpessoa = bol.idpessoa
                    WHERE	ar.idbanco = {1} AND ar.nrremessa IS NULL AND dtremessa IS NULL
                          ", idbanco, idbanco);
            return executaQuerySql(SQL, true);
        }

        /// <summary>
        /// Contract-side list of pending rows with address, unit and parcel numbers. It filters on
        /// dtremessa and has no nrseqarquivo column.
        /// </summary>
        public System.Data.DataTable ListaRemessaArquivo(object idbanco)
        {
            var SQL = string.Format(@"
                SELECT	ar.idremessa, ar.nrnsnumero, ar.vlparcela vlparcelaar, P.dsrazao,
                        P.dscnpjcpf, P.dsendereco,P.dsbairro, P.nrcep, u.nmunidade, P.nrnumero,
						cep.dscidade, cep.dsestado, c.nrcontrato , ar.dsinstrucao, ar.nrtotalparcela, ar.nrparcela nparcela                            
                FROM	arquivoremessa ar
                        JOIN contratos c ON c.idcontrato = ar.idcontrato
                        JOIN bancos b ON b.idbanco = ar.idbanco			            
				        JOIN pessoas p ON p.idpessoa = c.idpessoa
                        JOIN unidades u ON  u.idunidade = c.idunidade
						JOIN cepcidades cep on cep.idcepcidade = p.idcidade
                WHERE	ar.idbanco = {0} AND ar.nrremessa IS NULL AND dtremessa IS NULL", idbanco);

            return executaQuerySql(SQL, false);
        }

        /// <summary>
        /// Pending boleto rows with customer data. Each row repeats the bank's highest nrseqarquivo
        /// whose dtremessa is today, or 0. The LEFT JOIN keeps cities without a state, leaving
        /// dsestado NULL.
        /// </summary>
        public System.Data.DataTable ListaArquivoRemessa(object idbanco)
        {
            var SQL = string.Format(
            @"SELECT	ar.idremessa, ar.nrnsnumero, ar.vlboleto, ar.dsinstrucao, ar.idboleto, ar.dtvencimento,
				            P.tppessoa, P.dsrazao, P.dscnpjcpf, P.dsendereco,P.dsbairro, P.nrcep, P.nrnumero,
				            cep.dscidade, es.dsestado,
				            (SELECT ISNULL(max(nrseqarquivo), 0) 
				            FROM arquivoremessa 
				            WHERE CONVERT(VARCHAR(10), dtremessa, 120) = CONVERT(VARCHAR(10), GETDATE(), 120) AND
							idbanco = {0}) nrseqarquivo
                    FROM	arquivoremessa ar
			                JOIN boletos bol on bol.idboleto = ar.idboleto
		                    --OIN bancos b ON b.idbanco = ar.idbanco			            
		                    JOIN pessoas p ON p.idpessoa = bol.idpessoa
		                    JOIN cepcidades cep on cep.idcepcidade = p.idcidade
                            LEFT JOIN estados es ON es.idEstado = cep.IdEstado
		            WHERE	ar.idbanco = {1} AND ar.nrremessa IS NULL AND dtremessa IS NULL", idbanco, idbanco);

            return executaQuerySql(SQL, false);
        }

        /// <summary>
        /// Dispatches on the exact, case-sensitive dsbanco text, and any other value throws. Only
        /// SICREDI uses nrseqarquivo; BRADESCO takes its sequence from banco.nrarquivoremessa.
        /// </summary>
        public string geraNomeArquivo(cBancos banco, int nrseqarquivo = 0)
        {
            string nmarquivo = "";

            switch (banco.dsbanco)
            {
                case "ITAU":
                    arquivoItau(out nmarquivo);
                    break;

                case "SICREDI":
                    arquivosICREDI(banco.nrcedente, out nmarquivo, nrseqarquivo);
                    break;

                case "BRADESCO":
                    ArquivosBradesco(out nmarquivo, banco.nrarquivoremessa.ToString());
                    break;

                default:
                    throw new Exception("Banco " + banco.dsbanco + " Não foi encontrato para gerar nome do arquivo de remessa.");

            }

            return nmarquivo;
        }

        private void arquivoItau(out string nmarquivo)
        {
            nmarquivo = "itau1";
        }

        private void ArquivosBradesco(out string nmarquivo, string nr_sequencia)
        {
            // Padding and then taking the last two characters keeps exactly two digits: 7 becomes
            // 07 and 123 becomes 23. Day and month are not padded, so day 5 of month 3 with
            // sequence 7 gives CB5307.TST, and day 15 of month 11 gives CB151107.TST.
            nr_sequencia = nr_sequencia.PadLeft(2, '0');
            nmarquivo = "CB";
            nmarquivo = nmarquivo + DateTime.Today.Day.ToString();
            nmarquivo = nmarquivo + DateTime.Today.Month.ToString();
            nmarquivo = nmarquivo + nr_sequencia.Substring(nr_sequencia.ToString().Length - 2, 2);
            nmarquivo = nmarquivo + ".TST";
        }
        private void arquivosICREDI(int cedente, out string nmarquivo, int nrseqarquivo)
        {
            string nmarq = "";
            string nmext = "";

            // Months 1 to 9 give their digit, and months 10 to 12 give O, N or D, each followed by
            // the two-digit day. Day 5 of month 3 gives 305; day 5 of month 10 gives O05.
            switch (DateTime.Today.Month)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                    nmarq = DateTime.Today.Month.ToString() + DateTime.Today.Day.ToString().PadLeft(2, '0');
                    break;

                case 10:
                    nmarq = "O" + DateTime.Today.Day.ToString().PadLeft(2, '0');
                    break;
                case 11:
                    nmarq = "N" + DateTime.Today.Day.ToString().PadLeft(2, '0');
                    break;
                case 12:
                    nmarq = "D" + DateTime.Today.Day.ToString().PadLeft(2, '0');
                    break;
            }

            // An nrseqarquivo of 0 gives .CRM; any other value is raised by one, so 2 gives .RM3.
            if (!nrseqarquivo.Equals(0))
            {
                nmext = ".RM" + (nrseqarquivo += 1).ToString();
            }
            else
            {
                nmext = ".CRM";
            }

            // The cedente leads the name: cedente 12345 on day 5 of month 3 with nrseqarquivo 0
            // gives 12345305.CRM.
            nmarquivo = cedente + nmarq + nmext;
        }
        public string InclusoesNaoEnviadas(object idcontrato, object idbanco, object nrnsnumero)
        {
            var SQL = "";

            return SQL = SQL.Length > 0 ? SQL.Substring(0, SQL.Length - 1) : SQL;
        }

        /// <summary>
        /// Retorna o último Id da Remessa da Parcela.
        /// </summary>
        public int UltimaRemessa(object idcontrato, object idparcela, object idbanco, object nrnsnumero)
        {
            // Picks the idremessa of the row with the latest dtinclusao among rows matching all
            // four keys; the same four values also fill the subquery.
            var SQL = string.Format(@"
                select  idremessa
                FROM	arquivoremessa 
                WHERE	idparcela = {0} AND idcontrato = {1} and idbanco = {2} and nrnsnumero = {3} and
                        dtinclusao = (SELECT    max(dtinclusao)
									  FROM		arquivoremessa ar
									  WHERE		idparcela = {4} AND idcontrato = {5} 
                                                and idbanco = {6} and nrnsnumero = {7})", idparcela, idcontrato, idbanco, nrnsnumero, idparcela, idcontrato, idbanco, nrnsnumero);
            // A null result, as when no row matches, becomes 0 before conversion.
            return Convert.ToInt32(executaEscalar(SQL, false) ?? 0);
        }


        /// <summary>
        /// Retorna as remessas da parcela ainda não enviadas
        /// </summary>
        public DataTable ParcelasNaoEnviadas(object idparcela)
        {
            // Ids of the parcel's rows with neither dtarquivo nor nrremessa set, across every bank
            // and contract.
            var SQL = string.Format(@"
                    SELECT  idremessa
                    FROM	arquivoremessa
                    WHERE	idparcela = {0}  AND dtarquivo IS NULL AND nrremessa IS NULL
                        ", idparcela);

            return executaQuerySql(SQL, false);
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
