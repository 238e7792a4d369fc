/*
 * Reads the links between users and stages from osetapausuarios in two directions. One query
 * returns the stages assigned to a user; the other returns the active users of a stage plus a
 * synthetic entry meaning all of them.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cOsEtapaUsuario : cGeradorSql
    {
        public cOsEtapaUsuario()
            : base("osetapausuarios")
        {
        }

        public cOsEtapaUsuario(SqlTransaction ttransacao)
            : base("osetapausuarios")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        /// <summary>
        /// Returns every link of the user, active or not. The flativo column here is the stage's
        /// own flag from osetapas, not the link's.
        /// </summary>
        public DataTable getEtapaUsuarios(int idusuario)
        {
            String sql = @"SELECT osetapausuarios.idusuario, osetapas.dsestapa, osetapas.flativo, osetapausuarios.idetapausuario
                            FROM osetapausuarios 
                            INNER JOIN osetapas ON osetapausuarios.idetapa = osetapas.idetapa
                            WHERE osetapausuarios.idusuario = {0} 
                    ";
            sql = String.Format(sql, idusuario);
            return executaQuerySql(sql, true);
        }

        public DataTable getUsuariosdaEtapa(int idetapa)
        {
            DataTable tabela = new DataTable();

                          String  sql = @" SELECT     osetapausuarios.idusuario, usuarios.dsemail,usuarios.nmusuario, osetapausuarios.flativo, osetapas.dsestapa
                            FROM         osetapausuarios INNER JOIN
                                                  usuarios ON osetapausuarios.idusuario = usuarios.idusuario INNER JOIN
                                                  osetapas ON osetapausuarios.idetapa = osetapas.idetapa
                            WHERE osetapausuarios.flativo = 1 and osetapas.idetapa =  " + idetapa.ToString();

            tabela = executaQuerySql(sql, true);

            // Only a non-empty result gets the extra row, placed last, with idusuario 0 and only
            // nmusuario filled. AcceptChanges marks it unchanged like the loaded rows. Destination
            // 0 is what the inbox query in cOs treats as any user of the stage.
            if (tabela.Rows.Count > 0)
            {
                DataRow drow = tabela.NewRow();

                drow["idusuario"] = 0;
                drow["nmusuario"] = "Todos Usuários da Etapa";
                tabela.Rows.Add(drow);
                tabela.AcceptChanges();
            }

            return tabela;
        }

    }
    
}
