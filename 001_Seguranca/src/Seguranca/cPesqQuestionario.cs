/*
 * Builds monthly chart data from survey answers by running fixed SQL queries through the inherited
 * query runner. Each graficoN method returns one DataTable with one row per anomes month from the
 * last twelve months up to now. It gets counts by calling the database function dbo.qtdRespostas
 * with the month date, a numeric id and an answer label. Rating methods turn the five labels Ruim
 * to Excelente into scores 1 to 5 and average them. Yes/no and source methods return raw counts.
 * No method takes parameters or shares state beyond the connection and transaction held by the
 * base class.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Every query shares the same pattern. An inner SELECT over anomes computes per-month counts
    /// and weighted sums. An outer SELECT, where one exists, divides those to get averages. The
    /// month columns are siglames, mes and ano. mes and ano are read from character positions 6–7
    /// and 1–4 of data cast to VARCHAR(10), so they rely on that text beginning yyyy-mm as in the
    /// yyyy-mm-dd form.
    /// </summary>
    public class cPesqQuestionario : cGeradorSql
    {

        /// <summary>
        /// Passes the name "pesqquestionarios" to cGeradorSql and leaves the connection and
        /// transaction as the base constructor sets them.
        /// </summary>
        public cPesqQuestionario() : base("pesqquestionarios") { }

        /// <summary>
        /// Lets the queries run inside a caller's open transaction by reusing its connection.
        /// Passing null behaves like the parameterless constructor.
        /// </summary>
        public cPesqQuestionario(SqlTransaction ttransacao) : base("pesqquestionarios")
        {
            // Both fields are set together, so the connection used is always the one the
            // transaction belongs to; a null transaction leaves the base defaults untouched.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Returns siglames, ano, mes and Avaliacao, the average 1–5 rating for id 29 in each
        /// month.
        /// </summary>
        public DataTable grafico1()
        {
            // qtdavaliacao is the number of answers carrying any of the five labels, each null
            // count turned into 0 by ISNULL. Avaliacao is the weighted sum. The sum is cast to
            // DECIMAL(10,2) before the outer division so the average keeps its fraction. Example:
            // 2 Ruim and 3 Bom give a count of 5 and a sum of 2*1+3*4=14, so Avaliacao is 2.80. A
            // month with no answers gets 0 through the CASE rather than a division by zero.
            String strAux =
            @"SELECT siglames,ano,mes,
                CAST(CASE qtdavaliacao WHEN 0 THEN 0 ELSE Avaliacao/qtdavaliacao END AS DECIMAL(10,2)) Avaliacao
                 FROM (SELECT 
				        ISNULL(dbo.qtdRespostas(data,29,'Ruim'),0)+ISNULL(dbo.qtdRespostas(data,29,'Razoável'),0)+ISNULL(dbo.qtdRespostas(data,29,'Médio'),0)+ISNULL(dbo.qtdRespostas(data,29,'Bom'),0)+ISNULL(dbo.qtdRespostas(data,29,'Excelente'),0) qtdavaliacao,
				        CAST((ISNULL(dbo.qtdRespostas(data,29,'Ruim'),0)*1+
				        ISNULL(dbo.qtdRespostas(data,29,'Razoável'),0)*2+
				        ISNULL(dbo.qtdRespostas(data,29,'Médio'),0)*3+
                        ISNULL(dbo.qtdRespostas(data,29,'Bom'),0)*4+
				        ISNULL(dbo.qtdRespostas(data,29,'Excelente'),0)*5) AS Decimal(10,2)) Avaliacao,
	
				        CAST(datename(month, data) AS CHAR(3)) siglames,
				        SUBSTRING(CAST(data AS VARCHAR(10)),6,2) mes,
				        SUBSTRING(CAST(data AS VARCHAR(10)),1,4) ano,
				        CAST(data AS VARCHAR(10)) data
				            from anomes
                            WHERE data >= DATEADD(month,-12,GETDATE()) and
                            data <= GETDATE() 
                ) AS Resp
              ";

            // The query is sent through the base class's executaQuerySql, whose DataTable is
            // returned unchanged. The second argument is passed as true, as in every method here.
            return executaQuerySql(strAux, true);
        }
        /// <summary>
        /// Returns raw monthly counts for id 1 across six labels, with no averaging and no outer
        /// query. Unlike the rating methods, it also keeps the data column.
        /// </summary>
        public DataTable grafico2()
        {
            // Each label becomes its own column: internet, amigo, livro, revista, agencia, outro.
            // A label with no count becomes 0 instead of NULL. Any answer text outside these six
            // labels is not counted in any column.
            String strAux = @"SELECT 
				ISNULL(dbo.qtdRespostas(data,1,'Internet'),0) internet,
				ISNULL(dbo.qtdRespostas(data,1,'Amigo'),0) amigo,
				ISNULL(dbo.qtdRespostas(data,1,'Livro'),0) livro,
				ISNULL(dbo.qtdRespostas(data,1,'Revista'),0) revista,
				ISNULL(dbo.qtdRespostas(data,1,'Agência de Viagem'),0) agencia,
				ISNULL(dbo.qtdRespostas(data,1,'Outro'),0) outro,
				CAST(datename(month, data) AS CHAR(3)) siglames,
				SUBSTRING(CAST(data AS VARCHAR(10)),6,2) mes,
				SUBSTRING(CAST(data AS VARCHAR(10)),1,4) ano,
				CAST(data AS VARCHAR(10)) data
				  from anomes
                  WHERE data >= DATEADD(month,-12,GETDATE()) and
                  data <= GETDATE() 
              ";
            // Same call as in grafico1; the result carries siglames, mes, ano and data alongside
            // the six counts.
            return this.executaQuerySql(strAux, true);
        }

        /// <summary>
        /// Returns two monthly average ratings, Van for id 7 and Atendimento for id 8, each on the
        /// 1–5 scale.
        /// </summary>
        public DataTable grafico3()
        {
            // Ids 7 and 8 are averaged independently, each with its own count column. Example: Van
            // can be 4.00 from a single Bom answer while Atendimento is 0 because it had no
            // answers that month. A zero here means either no answers or the CASE fallback, never
            // a real rating, since the lowest scored label weighs 1.
            String strAux =
            @"
                SELECT siglames,ano,mes,
                CAST(CASE qtdrespvan WHEN 0 THEN 0 ELSE Van/qtdrespvan END AS DECIMAL(10,2)) Van ,
                CAST(CASE qtdrespatenbdimento WHEN 0 THEN 0 ELSE Atendimento/qtdrespatenbdimento END AS DECIMAL(10,2)) Atendimento
                 FROM (SELECT 
				        ISNULL(dbo.qtdRespostas(data,7,'Ruim'),0)+ISNULL(dbo.qtdRespostas(data,7,'Razoável'),0)+ISNULL(dbo.qtdRespostas(data,7,'Médio'),0)+ISNULL(dbo.qtdRespostas(data,7,'Bom'),0)+ISNULL(dbo.qtdRespostas(data,7,'Excelente'),0) qtdrespvan,
				        CAST((ISNULL(dbo.qtdRespostas(data,7,'Ruim'),0)*1+
				        ISNULL(dbo.qtdRespostas(data,7,'Razoável'),0)*2+
				        ISNULL(dbo.qtdRespostas(data,7,'Médio'),0)*3+
                        ISNULL(dbo.qtdRespostas(data,7,'Bom'),0)*4+
				        ISNULL(dbo.qtdRespostas(data,7,'Excelente'),0)*5) AS Decimal(10,2)) Van,
				
				        ISNULL(dbo.qtdRespostas(data,8,'Ruim'),0)+ISNULL(dbo.qtdRespostas(data,8,'Razoável'),0)+ISNULL(dbo.qtdRespostas(data,8,'Médio'),0)+ISNULL(dbo.qtdRespostas(data,8,'Bom'),0)+ISNULL(dbo.qtdRespostas(data,8,'Excelente'),0) qtdrespatenbdimento,
				        CAST((ISNULL(dbo.qtdRespostas(data,8,'Ruim'),0)*1+
				        ISNULL(dbo.qtdRespostas(data,8,'Razoável'),0)*2+
				        ISNULL(dbo.qtdRespostas(data,8,'Médio'),0)*3+
                        ISNULL(dbo.qtdRespostas(data,8,'Bom'),0)*4+
				        ISNULL(dbo.qtdRespostas(data,8,'Excelente'),0)*5) AS Decimal(10,2)) Atendimento,
				        CAST(datename(month, data) AS CHAR(3)) siglames,
				        SUBSTRING(CAST(data AS VARCHAR(10)),6,2) mes,
				        SUBSTRING(CAST(data AS VARCHAR(10)),1,4) ano,
				        CAST(data AS VARCHAR(10)) data
				            from anomes
                            WHERE data >= DATEADD(month,-12,GETDATE()) and
                            data <= GETDATE() 
                ) AS Resp
            ";
            return this.executaQuerySql(strAux, true);
        }

        /// <summary>
        /// Returns monthly Sim and Não counts for id 2 together with the month columns and data.
        /// </summary>
        public DataTable grafico4()
        {
            // The string is an interpolated verbatim literal but contains no braces, so it is sent
            // as written. Columns nao and sim are the ISNULL-protected counts, so a month with no
            // answers shows 0 and 0.
            String strAux =
                $@"
                SELECT 
				ISNULL(dbo.qtdRespostas(data,2,'Não'),0) nao,
				ISNULL(dbo.qtdRespostas(data,2,'Sim'),0) sim,
				CAST(datename(month, data) AS CHAR(3)) siglames,
				SUBSTRING(CAST(data AS VARCHAR(10)),6,2) mes,
				SUBSTRING(CAST(data AS VARCHAR(10)),1,4) ano,
				CAST(data AS VARCHAR(10)) data
				  from anomes
                  WHERE data >= DATEADD(month,-12,GETDATE()) and
                  data <= GETDATE() 
    ";
            return this.executaQuerySql(strAux, true);
        }
        /// <summary>
        /// Returns the monthly average rating for id 4 as the column Recepcao.
        /// </summary>
        public DataTable grafico5()
        {
            // Same count-and-weight scheme as grafico1, applied to id 4. A month where qtdrecepcao
            // is 0 yields Recepcao 0.
            String strAux =
                $@"
                SELECT siglames,ano,mes,
                CAST(CASE qtdrecepcao WHEN 0 THEN 0 ELSE Recepcao/qtdrecepcao END AS DECIMAL(10,2)) Recepcao 
                 FROM (SELECT 
				        ISNULL(dbo.qtdRespostas(data,4,'Ruim'),0)+ISNULL(dbo.qtdRespostas(data,4,'Razoável'),0)+ISNULL(dbo.qtdRespostas(data,4,'Médio'),0)+ISNULL(dbo.qtdRespostas(data,4,'Bom'),0)+ISNULL(dbo.qtdRespostas(data,4,'Excelente'),0) qtdrecepcao,
				        CAST((ISNULL(dbo.qtdRespostas(data,4,'Ruim'),0)*1+
				        ISNULL(dbo.qtdRespostas(data,4,'Razoável'),0)*2+
				        ISNULL(dbo.qtdRespostas(data,4,'Médio'),0)*3+
                        ISNULL(dbo.qtdRespostas(data,4,'Bom'),0)*4+
				        ISNULL(dbo.qtdRespostas(data,4,'Excelente'),0)*5) AS Decimal(10,2)) Recepcao,

				        CAST(datename(month, data) AS CHAR(3)) siglames,
				        SUBSTRING(CAST(data AS VARCHAR(10)),6,2) mes,
				        SUBSTRING(CAST(data AS VARCHAR(10)),1,4) ano,
				        CAST(data AS VARCHAR(10)) data
				            from anomes
                            WHERE data >= DATEADD(month,-12,GETDATE()) and
                            data <= GETDATE() 
                ) AS Resp
            ";
            return this.executaQuerySql(strAux, true);
        }
        /// <summary>
        /// Combines a yes/no question and a rating in one row per month: sim and nao for id 3, and
        /// Governanca, the average rating for id 5.
        /// </summary>
        public DataTable grafico6()
        {
            // The outer SELECT orders the columns siglames, mes, ano, while the other rating
            // methods use siglames, ano, mes. Callers reading by position must account for this.
            // Here the CAST to DECIMAL(10,2) wraps only the division in the ELSE branch, so the
            // zero-count branch returns a plain 0. The yes/no counts pass through the outer query
            // untouched.
            String strAux =
                $@"
                SELECT siglames,mes,ano,sim,nao, CASE qtdgovernanca WHEN 0 THEN 0 ELSE CAST(Governanca/qtdgovernanca AS DECIMAL(10,2)) END Governanca FROM (SELECT 
				ISNULL(dbo.qtdRespostas(data,3,'Não'),0) nao,
				ISNULL(dbo.qtdRespostas(data,3,'Sim'),0) sim,
				ISNULL(dbo.qtdRespostas(data,5,'Ruim'),0)+ISNULL(dbo.qtdRespostas(data,5,'Razoável'),0)+ISNULL(dbo.qtdRespostas(data,5,'Médio'),0)+ISNULL(dbo.qtdRespostas(data,5,'Bom'),0)+ISNULL(dbo.qtdRespostas(data,5,'Excelente'),0) qtdgovernanca,
				        CAST((ISNULL(dbo.qtdRespostas(data,5,'Ruim'),0)*1+
				        ISNULL(dbo.qtdRespostas(data,5,'Razoável'),0)*2+
				        ISNULL(dbo.qtdRespostas(data,5,'Médio'),0)*3+
                        ISNULL(dbo.qtdRespostas(data,5,'Bom'),0)*4+
				        ISNULL(dbo.qtdRespostas(data,5,'Excelente'),0)*5) AS Decimal(10,2)) Governanca,
				CAST(datename(month, data) AS CHAR(3)) siglames,
				SUBSTRING(CAST(data AS VARCHAR(10)),6,2) mes,
				SUBSTRING(CAST(data AS VARCHAR(10)),1,4) ano,
				CAST(data AS VARCHAR(10)) data
				  from anomes
                  WHERE data >= DATEADD(month,-12,GETDATE()) and
                  data <= GETDATE() ) AS resp
            ";
            return this.executaQuerySql(strAux, true);
        }
        /// <summary>
        /// Returns six monthly average ratings, one per id 9 through 14. The columns are Reservas,
        /// Recepcao, Mensageiros, Camareira, Lavanderia and Garcons.
        /// </summary>
        public DataTable grafico7()
        {
            // Each id gets its own count column and weighted-sum column in the inner query. The
            // outer query then divides them pairwise with a zero-count guard. A month therefore
            // calls dbo.qtdRespostas ten times per id, five for the count and five for the
            // weighted sum, which makes sixty calls per row here. Recepcao in this result comes
            // from id 10, not the id 4 used by grafico5.
            String strAux =
                $@"
                 SELECT siglames,ano,mes,
                CAST(CASE qtdreservas WHEN 0 THEN 0 ELSE Reservas/qtdreservas END AS DECIMAL(10,2)) Reservas,
                CAST(CASE qtdrecepcao WHEN 0 THEN 0 ELSE Recepcao/qtdrecepcao END AS DECIMAL(10,2)) Recepcao,
                CAST(CASE qtdmensageiro WHEN 0 THEN 0 ELSE Mensageiros/qtdmensageiro END AS DECIMAL(10,2)) Mensageiros,
                CAST(CASE qtdcamareira WHEN 0 THEN 0 ELSE Camareira/qtdcamareira END AS DECIMAL(10,2)) Camareira,
                CAST(CASE qtdlavanderia WHEN 0 THEN 0 ELSE Lavanderia/qtdlavanderia END AS DECIMAL(10,2)) Lavanderia,
                CAST(CASE qtdgarcons WHEN 0 THEN 0 ELSE Garcons/qtdgarcons END AS DECIMAL(10,2)) Garcons      
                 FROM (SELECT 
				        ISNULL(dbo.qtdRespostas(data,9,'Ruim'),0)+ISNULL(dbo.qtdRespostas(data,9,'Razoável'),0)+ISNULL(dbo.qtdRespostas(data,9,'Médio'),0)+ISNULL(dbo.qtdRespostas(data,9,'Bom'),0)+ISNULL(dbo.qtdRespostas(data,9,'Excelente'),0) qtdreservas,
				        CAST((ISNULL(dbo.qtdRespostas(data,9,'Ruim'),0)*1+
				        ISNULL(dbo.qtdRespostas(data,9,'Razoável'),0)*2+
				        ISNULL(dbo.qtdRespostas(data,9,'Médio'),0)*3+
				        ISNULL(dbo.qtdRespostas(data,9,'Bom'),0)*4+
                        ISNULL(dbo.qtdRespostas(data,9,'Excelente'),0)*5) AS Decimal(10,2)) Reservas,

				        ISNULL(dbo.qtdRespostas(data,10,'Ruim'),0)+ISNULL(dbo.qtdRespostas(data,10,'Razoável'),0)+ISNULL(dbo.qtdRespostas(data,10,'Médio'),0)+ISNULL(dbo.qtdRespostas(data,10,'Bom'),0)+ISNULL(dbo.qtdRespostas(data,10,'Excelente'),0) qtdrecepcao,
				        CAST((ISNULL(dbo.qtdRespostas(data,10,'Ruim'),0)*1+
				        ISNULL(dbo.qtdRespostas(data,10,'Razoável'),0)*2+
				        ISNULL(dbo.qtdRespostas(data,10,'Médio'),0)*3+
                        ISNULL(dbo.qtdRespostas(data,10,'Bom'),0)*4+
				        ISNULL(dbo.qtdRespostas(data,10,'Excelente'),0)*5) AS Decimal(10,2)) Recepcao,
				        
				        ISNULL(dbo.qtdRespostas(data,11,'Ruim'),0)+ISNULL(dbo.qtdRespostas(data,11,'Razoável'),0)+ISNULL(dbo.qtdRespostas(data,11,'Médio'),0)+ISNULL(dbo.qtdRespostas(data,11,'Bom'),0)+ISNULL(dbo.qtdRespostas(data,11,'Excelente'),0) qtdmensageiro,
				        CAST((ISNULL(dbo.qtdRespostas(data,11,'Ruim'),0)*1+
				        ISNULL(dbo.qtdRespostas(data,11,'Razoável'),0)*2+
				        ISNULL(dbo.qtdRespostas(data,11,'Médio'),0)*3+
                        ISNULL(dbo.qtdRespostas(data,11,'Bom'),0)*4+
				        ISNULL(dbo.qtdRespostas(data,11,'Excelente'),0)*5) AS Decimal(10,2)) Mensageiros,
				        
				        ISNULL(dbo.qtdRespostas(data,12,'Ruim'),0)+ISNULL(dbo.qtdRespostas(data,12,'Razoável'),0)+ISNULL(dbo.qtdRespostas(data,12,'Médio'),0)+ISNULL(dbo.qtdRespostas(data,12,'Bom'),0)+ISNULL(dbo.qtdRespostas(data,12,'Excelente'),0) qtdcamareira,
				        CAST((ISNULL(dbo.qtdRespostas(data,12,'Ruim'),0)*1+
				        ISNULL(dbo.qtdRespostas(data,12,'Razoável'),0)*2+
				        ISNULL(dbo.qtdRespostas(data,12,'Médio'),0)*3+
                        ISNULL(dbo.qtdRespostas(data,12,'Bom'),0)*4+
				        ISNULL(dbo.qtdRespostas(data,12,'Excelente'),0)*5) AS Decimal(10,2)) Camareira,

						ISNULL(dbo.qtdRespostas(data,13,'Ruim'),0)+ISNULL(dbo.qtdRespostas(data,13,'Razoável'),0)+ISNULL(dbo.qtdRespostas(data,13,'Médio'),0)+ISNULL(dbo.qtdRespostas(data,13,'Bom'),0)+ISNULL(dbo.qtdRespostas(data,13,'Excelente'),0) qtdlavanderia,
				        CAST((ISNULL(dbo.qtdRespostas(data,13,'Ruim'),0)*1+
				        ISNULL(dbo.qtdRespostas(data,13,'Razoável'),0)*2+
				        ISNULL(dbo.qtdRespostas(data,13,'Médio'),0)*3+
                        ISNULL(dbo.qtdRespostas(data,13,'Bom'),0)*4+
				        ISNULL(dbo.qtdRespostas(data,13,'Excelente'),0)*5) AS Decimal(10,2)) Lavanderia,
				        
				        ISNULL(dbo.qtdRespostas(data,14,'Ruim'),0)+ISNULL(dbo.qtdRespostas(data,14,'Razoável'),0)+ISNULL(dbo.qtdRespostas(data,14,'Médio'),0)+ISNULL(dbo.qtdRespostas(data,14,'Bom'),0)+ISNULL(dbo.qtdRespostas(data,14,'Excelente'),0) qtdgarcons,
				        CAST((ISNULL(dbo.qtdRespostas(data,14,'Ruim'),0)*1+
				        ISNULL(dbo.qtdRespostas(data,14,'Razoável'),0)*2+
				        ISNULL(dbo.qtdRespostas(data,14,'Médio'),0)*3+
                        ISNULL(dbo.qtdRespostas(data,14,'Bom'),0)*4+
				        ISNULL(dbo.qtdRespostas(data,14,'Excelente'),0)*5) AS Decimal(10,2)) Garcons,

				        CAST(datename(month, data) AS CHAR(3)) siglames,
				        SUBSTRING(CAST(data AS VARCHAR(10)),6,2) mes,
				        SUBSTRING(CAST(data AS VARCHAR(10)),1,4) ano,
				        CAST(data AS VARCHAR(10)) data
				            from anomes
                            WHERE data >= DATEADD(month,-12,GETDATE()) and
                            data <= GETDATE() 
                ) AS Resp
            ";
            return this.executaQuerySql(strAux, true);
        }
        /// <summary>
        /// Returns two monthly average ratings, Qualidade for id 15 and Variedade for id 16.
        /// </summary>
        public DataTable grafico8()
        {
            // Follows the same pattern as grafico3. Each average is computed and guarded against a
            // zero count on its own, so one can be 0 while the other carries a value.
            String strAux =
                $@"
                  SELECT siglames,ano,mes,
                CAST(CASE qtdqualidade WHEN 0 THEN 0 ELSE Qualidade/qtdqualidade END AS DECIMAL(10,2)) Qualidade,
                CAST(CASE qtdvariedade WHEN 0 THEN 0 ELSE Variedade/qtdvariedade END AS DECIMAL(10,2)) Variedade 
                 FROM (SELECT 
				        ISNULL(dbo.qtdRespostas(data,15,'Ruim'),0)+ISNULL(dbo.qtdRespostas(data,15,'Razoável'),0)+ISNULL(dbo.qtdRespostas(data,15,'Médio'),0)+ISNULL(dbo.qtdRespostas(data,15,'Bom'),0)+ISNULL(dbo.qtdRespostas(data,15,'Excelente'),0) qtdqualidade,
				        CAST((ISNULL(dbo.qtdRespostas(data,15,'Ruim'),0)*1+
				        ISNULL(dbo.qtdRespostas(data,15,'Razoável'),0)*2+
				        ISNULL(dbo.qtdRespostas(data,15,'Médio'),0)*3+
                        ISNULL(dbo.qtdRespostas(data,15,'Bom'),0)*4+
				        ISNULL(dbo.qtdRespostas(data,15,'Excelente'),0)*5) AS Decimal(10,2)) Qualidade,
				        
				        ISNULL(dbo.qtdRespostas(data,16,'Ruim'),0)+ISNULL(dbo.qtdRespostas(data,16,'Razoável'),0)+ISNULL(dbo.qtdRespostas(data,16,'Médio'),0)+ISNULL(dbo.qtdRespostas(data,16,'Bom'),0)+ISNULL(dbo.qtdRespostas(data,16,'Excelente'),0) qtdvariedade,
				        CAST((ISNULL(dbo.qtdRespostas(data,16,'Ruim'),0)*1+
				        ISNULL(dbo.qtdRespostas(data,16,'Razoável'),0)*2+
				        ISNULL(dbo.qtdRespostas(data,16,'Médio'),0)*3+
                        ISNULL(dbo.qtdRespostas(data,16,'Bom'),0)*4+
				        ISNULL(dbo.qtdRespostas(data,16,'Excelente'),0)*5) AS Decimal(10,2)) Variedade,

				        CAST(datename(month, data) AS CHAR(3)) siglames,
				        SUBSTRING(CAST(data AS VARCHAR(10)),6,2) mes,
				        SUBSTRING(CAST(data AS VARCHAR(10)),1,4) ano,
				        CAST(data AS VARCHAR(10)) data
				            from anomes
                            WHERE data >= DATEADD(month,-12,GETDATE()) and
                            data <= GETDATE() 
                ) AS Resp
            ";
            return this.executaQuerySql(strAux, true);
        }
        /// <summary>
        /// Returns eight monthly average ratings in one row per month. The columns are Quarto,
        /// Business, Academia, Churrasqueira, Piscina, SalaTV, SalaReuniao and SalaJogos.
        /// </summary>
        public DataTable grafico9()
        {
            // The ids used are 18 through 24 and then 28, mapped in that order to the eight
            // columns. Every average uses the Ruim=1 to Excelente=5 weights, divided by that id's
            // own answer count. Example: 1 Médio and 1 Excelente for id 22 give (3+5)/2 = 4.00 in
            // Piscina. With eight ids, each row makes eighty dbo.qtdRespostas calls.
            String strAux =
                $@"
                 SELECT siglames,ano,mes,
                CAST(CASE qtdquarto WHEN 0 THEN 0 ELSE Quarto/qtdquarto END AS DECIMAL(10,2)) Quarto,
                CAST(CASE qtdbusiness WHEN 0 THEN 0 ELSE Business/qtdbusiness END AS DECIMAL(10,2)) Business,
                CAST(CASE qtdacademia WHEN 0 THEN 0 ELSE Academia/qtdacademia END AS DECIMAL(10,2)) Academia,
                CAST(CASE qtdchurrasqueira WHEN 0 THEN 0 ELSE Churrasqueira/qtdchurrasqueira END AS DECIMAL(10,2)) Churrasqueira,
                CAST(CASE qtdpiscina WHEN 0 THEN 0 ELSE Piscina/qtdpiscina END AS DECIMAL(10,2)) Piscina,
                CAST(CASE qtdsalatv WHEN 0 THEN 0 ELSE SalaTV/qtdsalatv END AS DECIMAL(10,2)) SalaTV,
                CAST(CASE qtdsalareuniao WHEN 0 THEN 0 ELSE SalaReuniao/qtdsalareuniao END AS DECIMAL(10,2)) SalaReuniao ,
                CAST(CASE qtdsalajogos WHEN 0 THEN 0 ELSE SalaJogos/qtdsalajogos END AS DECIMAL(10,2)) SalaJogos       
                 FROM (SELECT 
				        ISNULL(dbo.qtdRespostas(data,18,'Ruim'),0)+ISNULL(dbo.qtdRespostas(data,18,'Razoável'),0)+ISNULL(dbo.qtdRespostas(data,18,'Médio'),0)+ISNULL(dbo.qtdRespostas(data,18,'Bom'),0)+ISNULL(dbo.qtdRespostas(data,18,'Excelente'),0) qtdquarto,
				        CAST((ISNULL(dbo.qtdRespostas(data,18,'Ruim'),0)*1+
				        ISNULL(dbo.qtdRespostas(data,18,'Razoável'),0)*2+
				        ISNULL(dbo.qtdRespostas(data,18,'Médio'),0)*3+
				        ISNULL(dbo.qtdRespostas(data,18,'Bom'),0)*4+
                        ISNULL(dbo.qtdRespostas(data,18,'Excelente'),0)*5) AS Decimal(10,2)) Quarto,

				        ISNULL(dbo.qtdRespostas(data,19,'Ruim'),0)+ISNULL(dbo.qtdRespostas(data,19,'Razoável'),0)+ISNULL(dbo.qtdRespostas(data,19,'Médio'),0)+ISNULL(dbo.qtdRespostas(data,19,'Bom'),0)+ISNULL(dbo.qtdRespostas(data,19,'Excelente'),0) qtdbusiness,
				        CAST((ISNULL(dbo.qtdRespostas(data,19,'Ruim'),0)*1+
				        ISNULL(dbo.qtdRespostas(data,19,'Razoável'),0)*2+
				        ISNULL(dbo.qtdRespostas(data,19,'Médio'),0)*3+
                        ISNULL(dbo.qtdRespostas(data,19,'Bom'),0)*4+
				        ISNULL(dbo.qtdRespostas(data,19,'Excelente'),0)*5) AS Decimal(10,2)) Business,
				        
				        ISNULL(dbo.qtdRespostas(data,20,'Ruim'),0)+ISNULL(dbo.qtdRespostas(data,20,'Razoável'),0)+ISNULL(dbo.qtdRespostas(data,20,'Médio'),0)+ISNULL(dbo.qtdRespostas(data,20,'Bom'),0)+ISNULL(dbo.qtdRespostas(data,20,'Excelente'),0) qtdacademia,
				        CAST((ISNULL(dbo.qtdRespostas(data,20,'Ruim'),0)*1+
				        ISNULL(dbo.qtdRespostas(data,20,'Razoável'),0)*2+
				        ISNULL(dbo.qtdRespostas(data,20,'Médio'),0)*3+
                        ISNULL(dbo.qtdRespostas(data,20,'Bom'),0)*4+
				        ISNULL(dbo.qtdRespostas(data,20,'Excelente'),0)*5) AS Decimal(10,2)) Academia,
				        
				        ISNULL(dbo.qtdRespostas(data,21,'Ruim'),0)+ISNULL(dbo.qtdRespostas(data,21,'Razoável'),0)+ISNULL(dbo.qtdRespostas(data,21,'Médio'),0)+ISNULL(dbo.qtdRespostas(data,21,'Bom'),0)+ISNULL(dbo.qtdRespostas(data,21,'Excelente'),0) qtdchurrasqueira,
				        CAST((ISNULL(dbo.qtdRespostas(data,21,'Ruim'),0)*1+
				        ISNULL(dbo.qtdRespostas(data,21,'Razoável'),0)*2+
				        ISNULL(dbo.qtdRespostas(data,21,'Médio'),0)*3+
                        ISNULL(dbo.qtdRespostas(data,21,'Bom'),0)*4+
				        ISNULL(dbo.qtdRespostas(data,21,'Excelente'),0)*5) AS Decimal(10,2)) Churrasqueira,

						ISNULL(dbo.qtdRespostas(data,22,'Ruim'),0)+ISNULL(dbo.qtdRespostas(data,22,'Razoável'),0)+ISNULL(dbo.qtdRespostas(data,22,'Médio'),0)+ISNULL(dbo.qtdRespostas(data,22,'Bom'),0)+ISNULL(dbo.qtdRespostas(data,22,'Excelente'),0) qtdpiscina,
				        CAST((ISNULL(dbo.qtdRespostas(data,22,'Ruim'),0)*1+
				        ISNULL(dbo.qtdRespostas(data,22,'Razoável'),0)*2+
				        ISNULL(dbo.qtdRespostas(data,22,'Médio'),0)*3+
                        ISNULL(dbo.qtdRespostas(data,22,'Bom'),0)*4+
				        ISNULL(dbo.qtdRespostas(data,22,'Excelente'),0)*5) AS Decimal(10,2)) Piscina,
				        
				        ISNULL(dbo.qtdRespostas(data,23,'Ruim'),0)+ISNULL(dbo.qtdRespostas(data,23,'Razoável'),0)+ISNULL(dbo.qtdRespostas(data,23,'Médio'),0)+ISNULL(dbo.qtdRespostas(data,23,'Bom'),0)+ISNULL(dbo.qtdRespostas(data,23,'Excelente'),0) qtdsalatv,
				        CAST((ISNULL(dbo.qtdRespostas(data,23,'Ruim'),0)*1+
				        ISNULL(dbo.qtdRespostas(data,23,'Razoável'),0)*2+
				        ISNULL(dbo.qtdRespostas(data,23,'Médio'),0)*3+
                        ISNULL(dbo.qtdRespostas(data,23,'Bom'),0)*4+
				        ISNULL(dbo.qtdRespostas(data,23,'Excelente'),0)*5) AS Decimal(10,2)) SalaTV,
				        
				        
				        ISNULL(dbo.qtdRespostas(data,24,'Ruim'),0)+ISNULL(dbo.qtdRespostas(data,24,'Razoável'),0)+ISNULL(dbo.qtdRespostas(data,24,'Médio'),0)+ISNULL(dbo.qtdRespostas(data,24,'Bom'),0)+ISNULL(dbo.qtdRespostas(data,24,'Excelente'),0) qtdsalareuniao,
				        CAST((ISNULL(dbo.qtdRespostas(data,24,'Ruim'),0)*1+
				        ISNULL(dbo.qtdRespostas(data,24,'Razoável'),0)*2+
				        ISNULL(dbo.qtdRespostas(data,24,'Médio'),0)*3+
                        ISNULL(dbo.qtdRespostas(data,24,'Bom'),0)*4+
				        ISNULL(dbo.qtdRespostas(data,24,'Excelente'),0)*5) AS Decimal(10,2)) SalaReuniao,
				        
				        ISNULL(dbo.qtdRespostas(data,28,'Ruim'),0)+ISNULL(dbo.qtdRespostas(data,28,'Razoável'),0)+ISNULL(dbo.qtdRespostas(data,28,'Médio'),0)+ISNULL(dbo.qtdRespostas(data,28,'Bom'),0)+ISNULL(dbo.qtdRespostas(data,28,'Excelente'),0) qtdsalajogos,
				        CAST((ISNULL(dbo.qtdRespostas(data,28,'Ruim'),0)*1+
				        ISNULL(dbo.qtdRespostas(data,28,'Razoável'),0)*2+
				        ISNULL(dbo.qtdRespostas(data,28,'Médio'),0)*3+
                        ISNULL(dbo.qtdRespostas(data,28,'Bom'),0)*4+
				        ISNULL(dbo.qtdRespostas(data,28,'Excelente'),0)*5) AS Decimal(10,2)) SalaJogos,


				        CAST(datename(month, data) AS CHAR(3)) siglames,
				        SUBSTRING(CAST(data AS VARCHAR(10)),6,2) mes,
				        SUBSTRING(CAST(data AS VARCHAR(10)),1,4) ano,
				        CAST(data AS VARCHAR(10)) data
				            from anomes
                            WHERE data >= DATEADD(month,-12,GETDATE()) and
                            data <= GETDATE() 
                ) AS Resp
            ";
            // Like the other rating methods, the outer query drops the inner data column. The
            // result carries only siglames, ano, mes and the eight averages.
            return this.executaQuerySql(strAux, true);
        }




    }
}
