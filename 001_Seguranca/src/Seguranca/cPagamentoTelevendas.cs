/*
 * Reads telesales payments from pagamentotelevendas: a consultant's paid total for the current
 * month, and a grid of payments showing the consultant's user name.
 */
using System;
using System.Data;
using System.Linq;

namespace Seguranca
{
    public class cPagamentoTelevendas : cGeradorSql
    {
        public cPagamentoTelevendas()
            : base("pagamentotelevendas")
        {
        }

        public cPagamentoTelevendas(System.Data.SqlClient.SqlTransaction ttransacao)
            : base("pagamentotelevendas")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
        public object vlMes(int idusuario)
        {
            // Sums vltransacao of PAGO rows for one consultant, from the first of the current
            // month through today. ISNULL turns no rows into 0. The month is not zero-padded, so
            // March gives a lower bound like year-3-01, and the upper bound is today's date with
            // no time.
            string mes = DateTime.Now.Month.ToString();
            string ano = DateTime.Now.Year.ToString();

            string txtsql = "select isnull(SUM(vltransacao),0)  from pagamentotelevendas where dsstatus  = 'PAGO' and dttransacao between '"
                + ano + "-" + mes + "-01' and '" + Convert.ToDateTime(DateTime.Now).ToString("yyyy-MM-dd") + "' and idconsultor = " + idusuario;
            return executaEscalar(txtsql, true);
        }


        public DataTable dtGrid(int idusuario)
        {
            // When idusuario is 0, the {0} = 0 test is true and every consultant's payments are
            // returned; any other value keeps only that user's. The inner join drops payments
            // whose consultant has no usuarios row.
            string txtsql = @"

                        SELECT      pagamentotelevendas.*,  
                                    usuarios.nmusuario

                        FROM         pagamentotelevendas INNER JOIN
                                              usuarios ON pagamentotelevendas.idconsultor = usuarios.idusuario
                        WHERE       (usuarios.idusuario = {0} or  {0} = 0)";
            txtsql = string.Format(txtsql, idusuario);
            return executaQuerySql(txtsql, false);
        }
    }
}
