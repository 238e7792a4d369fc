/*
 * Manages the forms (formularios) table and the links between profiles and forms. It lists forms
 * that are or are not linked to a profile, forms a user can reach grouped by module, and menu
 * entries that match a text. It also answers whether a user may open a form URL. A user's access
 * always comes from the perfilusuarios rows that join the user to profiles, and then from
 * perfilformularios, which joins profiles to forms. Text values have their single quotes doubled;
 * ids are written unquoted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace Seguranca
{
    public class cFormularios : cGeradorSql
    {
        public Int32 idformulario { get; set; }
        public String dsformulario { get; set; }
        public String dsurl { get; set; }
        public Int32 flativo { get; set; }
        public Int32 idmodulo { get; set; }
        public int idagrupador { get; set; }

        public cFormularios() : base("formularios", null, "")
        {
        }

        public cFormularios(SqlTransaction ttransacao) : base("formularios")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public DataTable getFormulariosNaoPerfil(Int32 idperfil)
        {
            DataTable dt = new DataTable();

            // Returns every form that has no perfilformularios row for the profile, for example
            // the forms that can still be added to it.
            string sql = @" select * from formularios
                            where idformulario not in
                            (select perfilformularios.idformulario from perfilformularios where idperfil = {0})
                        ";

            sql = string.Format(sql, idperfil);

            return executaQuerySql(sql, true);
        }

        public bool temPermissaoFormulario(string formulario, int idusuario)
        {
            
            string sql = @"      SELECT      perfilformularios.*, 
                                            formularios.dsformulario
                                FROM        perfilformularios INNER JOIN
                                            formularios ON dbo.perfilformularios.idformulario = dbo.formularios.idformulario
                                where       perfilformularios.idperfil in (select distinct idperfil from perfilusuarios where idusuario = {0})
											and formularios.dsurl = '{1}'

            ";


            // Returns true when at least one of the user's profiles is linked to a form whose
            // dsurl matches exactly; a null form becomes an empty string. This uses the
            // one-argument executaQuerySql overload.
            sql = string.Format(sql, idusuario, (formulario ?? "").Replace("'", "''"));

            if (executaQuerySql(sql)
                .Rows.Count > 0)
            {
                return true;
            }

            return false;
        }

        public DataTable getFormulariosPerfil(Int32 idperfil)
        {
            DataTable dt = new DataTable();

            // The edit, delete and insert flags become 'Sim' for 1 and 'Não' for any other value.
            // Only forms linked to the profile appear.
            string sql = @" 
                        SELECT perfilformularios.idperfilformulario, perfilformularios.idformulario, perfilformularios.idperfil, CASE perfilformularios.fleditar WHEN 1 THEN 'Sim' ELSE 'Não' END fleditar, CASE perfilformularios.flexcluir WHEN 1 THEN 'Sim' ELSE 'Não' END flexcluir, 
                        CASE perfilformularios.flinserir WHEN 1 THEN 'Sim' ELSE 'Não' END flinserir, formularios.dsformulario
                        FROM formularios 
                        INNER JOIN perfilformularios ON formularios.idformulario = perfilformularios.idformulario
                        WHERE     (perfilformularios.idperfil = {0})     
                        ";

            sql = string.Format(sql, idperfil);

            return executaQuerySql(sql, true);
        }

        public DataTable getFormulariosModulo(Int32 idusuario)
        {
            DataTable dt = new DataTable();
            // Returns the active forms reached through any of the user's profiles, with their
            // module's names and icons, as distinct rows ordered by module and then form. The
            // inner join drops forms whose module does not exist.
            string sql = $@"  
                           SELECT	distinct dsformulario,
				                    dsurl,
				                    modulos.idmodulo,
				                    dsmodulo, 
				                    dsmoduloEnUs, 
				                    dsmoduloEs,
				                    dsicone,
				                    dsiconeformulario,
				                    flaba
                            FROM 	perfilformularios  INNER JOIN formularios ON perfilformularios.idformulario = formularios.idformulario
				                    INNER JOIN modulos on modulos.idmodulo = formularios.idmodulo
                            WHERE 	idperfil IN (SELECT distinct idperfil FROM perfilusuarios WHERE idusuario  = {idusuario})
				                    and formularios.flativo = 1
                            ORDER BY modulos.dsmodulo, dsformulario

                            ";

            // Interpolation has already inserted idusuario and no braces remain, so Format returns
            // the text unchanged.
            sql = string.Format(sql, idusuario);

            return executaQuerySql(sql, true);
        }

         
        public DataTable listaFormularios()
        {
            DataTable dt = new DataTable();

            // Lists every form with its module name; the inner join leaves out forms whose
            // idmodulo has no matching module. The flags show as 'Sim' or 'Não'.
            string sql = @"SELECT   formularios.idformulario, 
                                    formularios.dsformulario, 
                                    formularios.dsurl, 
                                    CASE formularios.flativo 
                                        WHEN 1 THEN 'Sim' ELSE 'Não' 
                                    END flativo,
                                    CASE formularios.flaba 
                                        WHEN 1 THEN 'Sim' ELSE 'Não' 
                                    END flaba,
                                    formularios.idmodulo,
                                    modulos.dsmodulo
                            FROM formularios 
                            INNER JOIN modulos ON formularios.idmodulo = modulos.idmodulo
              ";

            return executaQuerySql(sql, true);
        }

        public bool getUsuarioPermissaoFormulario(int idUsuario, string dsUrl)
        {
            // Like temPermissaoFormulario, but it starts from the usuarios table, so a user id
            // with no row there gives false even if profile links exist.
            string sql = @"SELECT
	f.idformulario,
	f.dsformulario,
	f.dsurl,
	pf.fleditar,
	pf.flexcluir,
	pf.flinserir
FROM
	usuarios AS u INNER JOIN
	perfilusuarios AS pu ON u.idusuario = pu.idusuario INNER JOIN
	perfilformularios AS pf ON pu.idperfil = pf.idperfil INNER JOIN
	formularios AS f ON pf.idformulario = f.idformulario
WHERE
	(u.idusuario = {0})
	AND (f.dsurl = '{1}')";

            sql = string.Format(sql, idUsuario, (dsUrl ?? "").Replace("'", "''"));

            return executaQuerySql(sql).Rows.Count > 0;
        }

        public DataTable ListaFormularios()
        {
            // Differs from listaFormularios only in capitalization. It returns raw columns with no
            // join, ordered by name.
            string sql = "SELECT * from formularios order by dsformulario asc";

            return executaQuerySql(sql, true);
        }

        public List<Dictionary<string, string>> PegarDadosFormulario(int formulario)
        {
            // Reads one form by id, including its raw flativo and flaba values.
            var sql = string.Format(@"
                    SELECT  idformulario,
                            dsformulario,
                            dsurl,
                            flativo,
                            idmodulo,
                            flaba
                    FROM    FORMULARIOS
                    WHERE   idformulario = {0}
            ", formulario);

            return executaQuerySqlList(sql, true);
        }

        public List<Dictionary<string, dynamic>> BuscarMenu(int usuario, string formulario)
        {
            // Builds the menu search. It returns label, URL and ABA for each active form the user
            // reaches that has the text anywhere in its name; DISTINCT collapses duplicates that
            // come through several profiles, and a null text matches every name.
            var sql = string.Format(@"
                SELECT 	DISTINCT
				        fo.dsformulario label,
				        fo.dsurl URL,
				        fo.flaba ABA
                FROM 	perfilusuarios 				pu
				        JOIN    perfilformularios   pf 	ON pf.idperfil 		= pu.idperfil
				        JOIN    formularios 		fo	ON fo.idformulario	= pf.idformulario				
                WHERE	pu.idusuario	= {0}	AND
				        fo.flativo		= 1		AND
				        fo.dsformulario like '%{1}%'
            
            ", usuario, (formulario ?? "").Replace("'", "''"));

            return executaQuerySqlListDynamic(sql);
        }
    }
}
