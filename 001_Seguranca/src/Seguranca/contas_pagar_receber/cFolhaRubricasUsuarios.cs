/*
 * Maps FolhaRubricasUsuarios, with idRubricaUsuarios marked IsPk; each row ties a user to a rubric
 * with a start date and a value. It lists all rows or one by id, each with the user's name and the
 * rubric's description.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
    public class cFolhaRubricasUsuarios : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public Int32 idRubricaUsuarios { get; set; }
        public Int32 idUsuario { get; set; }
        public DateTime dtInicioVigencia { get; set; }
        public Int32 idRubrida { get; set; }
        public Decimal VlValor { get; set; }

        public cFolhaRubricasUsuarios() : base("FolhaRubricasUsuarios", null, "")
        {

        }

        public cFolhaRubricasUsuarios(SqlTransaction ttransacao) : base("FolhaRubricasUsuarios", null, "")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable getTodosRegistros()
        {
            // The left joins keep rows whose user or rubric is missing; nmusuario or dsDescricao
            // then come back null.
            string sql = @"SELECT  F.idRubricaUsuarios, F.idUsuario, U.nmusuario, F.idRubrica, FR.dsDescricao, F.dtInicioVigencia, F.VlValor FROM FolhaRubricasUsuarios AS F
                            LEFT JOIN usuarios U ON U.idusuario = F.idUsuario
                            LEFT JOIN FolhaRubricas FR ON FR.idRubrica = F.idRubrica";

            // The text has no braces, so Format returns it unchanged.
            sql = string.Format(sql);

            return executaQuerySql(sql, true);
        }

        public DataTable getById(Int32 id)
        {
            string sql = @"SELECT  F.idRubricaUsuarios, F.idUsuario, U.nmusuario, F.idRubrica, FR.dsDescricao, F.dtInicioVigencia, F.VlValor FROM FolhaRubricasUsuarios AS F
                            LEFT JOIN usuarios U ON U.idusuario = F.idUsuario
                            LEFT JOIN FolhaRubricas FR ON FR.idRubrica = F.idRubrica
                            WHERE idRubricaUsuarios = {0}";

            // The integer id is written unquoted into the WHERE clause.
            sql = string.Format(sql, id);

            return executaQuerySql(sql, true);
        }
    }
}
