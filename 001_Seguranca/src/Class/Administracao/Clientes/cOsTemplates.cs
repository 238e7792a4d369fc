/*
 * Turns active OS templates into real OS records for the current day. geraOsPeriodicas reads every
 * template with flativo = 1 and uses dsperiodicidade (D, S, M or A) and the comma-separated
 * dsfrequencia to decide whether the template is due today. For each hit it inserts an OS, then a
 * movement that points at that OS, then copies of the template's attachments that point at that
 * movement. The insert objects are chained through one transaction value, so the OS key must be
 * read before the movement insert and the movement key before the attachment inserts. A failure
 * calls cancelaTransacao on one of the chained objects.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    /// <summary>
    /// Adds the periodic generation routine on top of the ostemplates table access inherited from
    /// cGeradorSql.
    /// </summary>
    public class cOsTemplates : cGeradorSql
    {
        public cOsTemplates() : base("ostemplates")
        {

        }

        /// <summary>
        /// When a transaction is passed, the object joins it and uses its connection. With null it
        /// keeps whatever the base constructor set, exactly like the parameterless constructor.
        /// </summary>
        public cOsTemplates(SqlTransaction ttransacao) : base("ostemplates")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Keeps no record of earlier runs, so each call inserts a new OS for every template that
        /// is due today.
        /// </summary>
        public void geraOsPeriodicas()
        {
            // A fresh instance reads the templates, so its where clause does not touch this
            // object. Each following object is built from the previous one's trasacao, and when
            // that value is not null they all adopt the same transaction and connection.
            cOsTemplates os = new cOsTemplates();
            cOsTemplateAnexos sAnexos = new cOsTemplateAnexos(os.trasacao);
            cOs ope = new cOs(sAnexos.trasacao);
            cOsMovimentacoes omov = new cOsMovimentacoes(ope.trasacao);
            cOsAnexos opeAnexos = new cOsAnexos(omov.trasacao);
            DataTable dt = new DataTable();
            // Only active templates are read. An empty result just makes the loop below do
            // nothing.
            os.addWhere("flativo", "1");
            dt = os.getTodosRegistros();

            try
            {

                // Each template row is handled on its own. The daily branch catches its own errors
                // and moves on to the next row, while an error in the other branches leaves the
                // loop through the outer catch.
                foreach (DataRow r in dt.Rows)
                {
                    // Split keeps spaces and empty pieces, so '1, 3' yields '1' and ' 3', and a
                    // trailing comma yields an empty piece. The weekly branch converts each piece
                    // to a number, while the monthly and annual branches compare the text exactly.
                    string[] diasTratados = r["dsfrequencia"].ToString().Split(',');
                    // The value is trimmed and upper-cased, so ' d ' selects the daily branch. Any
                    // other value falls to default and the template is skipped.
                    string perido = r["dsperiodicidade"].ToString().Trim().ToUpper();

                    switch (perido)
                    {
                        // Daily templates are due every day, so dsfrequencia is not consulted
                        // here.
                        case "D":
                            #region Diário
                            try
                            {
                                //Geramos a OS
                                ope.camposClean();
                                // camposClean just above drops the fields of the previous
                                // template, so each OS carries only this row's values.
                                ope.addCampo("dstitulo", r["dstitulo"].ToString(), true);
                                ope.addCampo("dsos", r["dsos"].ToString(), true);
                                ope.addCampo("idusuarioabertura", r["idusuariocriacao"].ToString(), true);
                                // The opening time is today's date as yyyy-MM-dd, then a space,
                                // then the template's dshora, for example today's date followed by
                                // 08:00. The same text is used for the movement and attachment
                                // timestamps.
                                ope.addCampo("dthoraabertura", DateTime.Now.ToString("yyyy-MM-dd ") + r["dshora"].ToString(), true);
                                ope.addCampo("idnivel", r["idnivel"].ToString(), true);
                                // Convert.ToInt16 throws for a creator id above 32767 or for a
                                // non-numeric value, and that lands in this branch's catch.
                                ope.Insert(Convert.ToInt16(r["idusuariocriacao"]));

                                //Inserimos a movimentaçao no pacote
                                omov.camposClean();
                                omov.addCampo("dsmovimentacao", r["dsmovimentacao"], true);
                                omov.addCampo("idusuariomovimentacao", r["idusuariocriacao"], true);
                                // ope.chave is read only after ope.Insert, so the movement is tied
                                // to the OS just inserted. This order must be kept.
                                omov.addCampo("idos", ope.chave, true);
                                omov.addCampo("idetapadestino", r["idetapadadestino"], true);
                                omov.addCampo("dthoramovimentacaosaida", DateTime.Now.ToString("yyyy-MM-dd ") + r["dshora"].ToString(), true);
                                omov.addCampo("idusuariodestino", r["idusuariodestino"], true);
                                omov.Insert(Convert.ToInt16(r["idusuariocriacao"]));


                                DataTable dtanexos = new DataTable();
                                // WhereClean drops the earlier template's filter, so only this
                                // template's idtemplate is matched.
                                sAnexos.WhereClean();
                                sAnexos.addWhere("idos", r["idtemplate"].ToString());

                                // Attachments are looked up by the template id in the idos column,
                                // and each one is copied with the key of the movement just
                                // inserted. A template without attachments gets only an OS and a
                                // movement.
                                foreach (DataRow anx in sAnexos.getTodosRegistros().Rows)
                                {
                                    opeAnexos.camposClean();
                                    opeAnexos.addCampo("dsarquivo", anx["dsarquivo"], true);
                                    opeAnexos.addCampo("idmovimentacao", omov.chave, true);
                                    opeAnexos.addCampo("dthoraanexo", DateTime.Now.ToString("yyyy-MM-dd ") + r["dshora"].ToString(), true);
                                    opeAnexos.Insert(Convert.ToInt16(r["idusuariocriacao"]));
                                }
                            }
                            catch
                            { opeAnexos.cancelaTransacao(); }
                            #endregion
                            break;
                        case "S":
                            #region Semanal
                            //Iniciamos objetos que inserir ao pacote
                            cOs opeS = new cOs(sAnexos.trasacao);
                            cOsMovimentacoes omovS = new cOsMovimentacoes(opeS.trasacao);
                            cOsAnexos opeAnexosS = new cOsAnexos(omovS.trasacao);

                            //Iniciando objeto para comparar os dias da semana               
                            int dayOfW = (int)DateTime.Now.DayOfWeek;

                            // DayOfWeek is compared as a number from 0 for Sunday to 6 for
                            // Saturday. On a Wednesday (3), the list 1,3,5 matches once. A
                            // repeated day such as 3,3 creates two OS, and an empty piece makes
                            // ToInt16 throw into the outer catch.
                            foreach (var item in diasTratados)
                            {
                                //Se o para os dias da semana forem iguais
                                if (Convert.ToInt16(item) == dayOfW)
                                {
                                    //Geramos a OS
                                    opeS.addCampo("dstitulo", r["dstitulo"].ToString(), true);
                                    opeS.addCampo("dsos", r["dsos"].ToString(), true);
                                    opeS.addCampo("idusuarioabertura", r["idusuariocriacao"].ToString(), true);
                                    opeS.addCampo("dthoraabertura", DateTime.Now.ToString("yyyy-MM-dd ") + r["dshora"].ToString(), true);
                                    opeS.addCampo("idnivel", r["idnivel"].ToString(), true);
                                    opeS.Insert(Convert.ToInt16(r["idusuariocriacao"]));

                                    //Inserimos a movimentaçao no pacote
                                    omovS.addCampo("dsmovimentacao", r["dsmovimentacao"], true);
                                    omovS.addCampo("idusuariomovimentacao", r["idusuariocriacao"], true);
                                    omovS.addCampo("idos", opeS.chave, true);
                                    omovS.addCampo("idetapadestino", r["idetapadadestino"], true);
                                    omovS.addCampo("dthoramovimentacaosaida", DateTime.Now.ToString("yyyy-MM-dd ") + r["dshora"].ToString(), true);
                                    omovS.addCampo("idusuariodestino", r["idusuariodestino"], true);
                                    omovS.Insert(Convert.ToInt16(r["idusuariocriacao"]));


                                    DataTable dtanexos = new DataTable();
                                    sAnexos.WhereClean();
                                    sAnexos.addWhere("idos", r["idtemplate"].ToString());

                                    foreach (DataRow anx in sAnexos.getTodosRegistros().Rows)
                                    {
                                        opeAnexosS.camposClean();
                                        opeAnexosS.addCampo("dsarquivo", anx["dsarquivo"], true);
                                        opeAnexosS.addCampo("idmovimentacao", omovS.chave, true);
                                        opeAnexosS.addCampo("dthoraanexo", DateTime.Now.ToString("yyyy-MM-dd ") + r["dshora"].ToString(), true);
                                        opeAnexosS.Insert(Convert.ToInt16(r["idusuariocriacao"]));
                                    }
                                }
                            }
                            break;
                            #endregion
                        case "M":
                            #region Mesal
                            //Iniciamos objetos que inserir ao pacote
                            cOs opeM = new cOs(sAnexos.trasacao);
                            cOsMovimentacoes omovM = new cOsMovimentacoes(opeM.trasacao);
                            cOsAnexos opeAnexosM = new cOsAnexos(omovM.trasacao);

                            //Iniciando objeto para comparar os dias do mês
                            string day = DateTime.Now.ToString("dd");

                            // Days of the month are compared with the two-digit text from
                            // ToString("dd"). On the 5th only an entry written 05 matches, while 5
                            // or ' 05' never does.
                            foreach (var item in diasTratados)
                            {
                                //Se os dias do mês forem iguais
                                if (item == day)
                                {
                                    //Geramos a OS
                                    opeM.addCampo("dstitulo", r["dstitulo"].ToString(), true);
                                    opeM.addCampo("dsos", r["dsos"].ToString(), true);
                                    opeM.addCampo("idusuarioabertura", r["idusuariocriacao"].ToString(), true);
                                    opeM.addCampo("dthoraabertura", DateTime.Now.ToString("yyyy-MM-dd ") + r["dshora"].ToString(), true);
                                    opeM.addCampo("idnivel", r["idnivel"].ToString(), true);
                                    opeM.Insert(Convert.ToInt16(r["idusuariocriacao"]));

                                    //Inserimos a movimentaçao no pacote
                                    omovM.addCampo("dsmovimentacao", r["dsmovimentacao"], true);
                                    omovM.addCampo("idusuariomovimentacao", r["idusuariocriacao"], true);
                                    omovM.addCampo("idos", opeM.chave, true);
                                    omovM.addCampo("idetapadestino", r["idetapadadestino"], true);
                                    omovM.addCampo("dthoramovimentacaosaida", DateTime.Now.ToString("yyyy-MM-dd ") + r["dshora"].ToString(), true);
                                    omovM.addCampo("idusuariodestino", r["idusuariodestino"], true);
                                    omovM.Insert(Convert.ToInt16(r["idusuariocriacao"]));


                                    DataTable dtanexos = new DataTable();
                                    sAnexos.WhereClean();
                                    sAnexos.addWhere("idos", r["idtemplate"].ToString());

                                    foreach (DataRow anx in sAnexos.getTodosRegistros().Rows)
                                    {
                                        opeAnexosM.camposClean();
                                        opeAnexosM.addCampo("dsarquivo", anx["dsarquivo"], true);
                                        opeAnexosM.addCampo("idmovimentacao", omovM.chave, true);
                                        opeAnexosM.addCampo("dthoraanexo", DateTime.Now.ToString("yyyy-MM-dd ") + r["dshora"].ToString(), true);
                                        opeAnexosM.Insert(Convert.ToInt16(r["idusuariocriacao"]));
                                    }
                                }
                            }
                            break;
                            #endregion
                        case "A":
                            #region Anual
                            //Iniciamos objetos que inserir ao pacote
                            cOs opeA = new cOs(sAnexos.trasacao);
                            cOsMovimentacoes omovA = new cOsMovimentacoes(opeA.trasacao);
                            cOsAnexos opeAnexosA = new cOsAnexos(omovA.trasacao);

                            //Iniciando objeto para comparar dia e mês
                            string dayA = DateTime.Now.ToString("dd/MM");

                            // Entries must be a two-digit day and a two-digit month joined by the
                            // separator. The '/' in the format is the current culture's date
                            // separator, so a match depends on the server culture.
                            foreach (var item in diasTratados)
                            {
                                //Se dia e mês forem iguais
                                if (item == dayA)
                                {
                                    //Geramos a OS
                                    opeA.addCampo("dstitulo", r["dstitulo"].ToString(), true);
                                    opeA.addCampo("dsos", r["dsos"].ToString(), true);
                                    opeA.addCampo("idusuarioabertura", r["idusuariocriacao"].ToString(), true);
                                    opeA.addCampo("dthoraabertura", DateTime.Now.ToString("yyyy-MM-dd ") + r["dshora"].ToString(), true);
                                    opeA.addCampo("idnivel", r["idnivel"].ToString(), true);
                                    opeA.Insert(Convert.ToInt16(r["idusuariocriacao"]));

                                    //Inserimos a movimentaçao no pacote
                                    omovA.addCampo("dsmovimentacao", r["dsmovimentacao"], true);
                                    omovA.addCampo("idusuariomovimentacao", r["idusuariocriacao"], true);
                                    omovA.addCampo("idos", opeA.chave, true);
                                    omovA.addCampo("idetapadestino", r["idetapadadestino"], true);
                                    omovA.addCampo("dthoramovimentacaosaida", DateTime.Now.ToString("yyyy-MM-dd ") + r["dshora"].ToString(), true);
                                    omovA.addCampo("idusuariodestino", r["idusuariodestino"], true);
                                    omovA.Insert(Convert.ToInt16(r["idusuariocriacao"]));


                                    DataTable dtanexos = new DataTable();
                                    sAnexos.WhereClean();
                                    sAnexos.addWhere("idos", r["idtemplate"].ToString());

                                    foreach (DataRow anx in sAnexos.getTodosRegistros().Rows)
                                    {
                                        opeAnexosA.camposClean();
                                        opeAnexosA.addCampo("dsarquivo", anx["dsarquivo"], true);
                                        opeAnexosA.addCampo("idmovimentacao", omovA.chave, true);
                                        opeAnexosA.addCampo("dthoraanexo", DateTime.Now.ToString("yyyy-MM-dd ") + r["dshora"].ToString(), true);
                                        opeAnexosA.Insert(Convert.ToInt16(r["idusuariocriacao"]));
                                    }
                                }
                            }
                            break;
                            #endregion
                        // Unknown periodicity codes, including an empty one, generate nothing.
                        default:
                            break;
                    }
                }
            }
            catch
            {
                // This is reached from the weekly, monthly or annual branches or from the loop
                // itself. It cancels through sAnexos, and the remaining templates are not
                // processed.
                sAnexos.cancelaTransacao();
            }

        }

    }
}
