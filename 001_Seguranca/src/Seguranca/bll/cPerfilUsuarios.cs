/*
 * Maps the perfilusuarios table linking users to profiles and answers permission questions about a
 * user. Every permission check joins the user's links with active profiles and restricts the
 * profile ids. The allowed set is either a comma list stored in the parametro table, a fixed id
 * set, a caller-supplied list, or a fixed set of profile descriptions. Most checks return a
 * DataTable whose rows signal permission, so callers test for a non-empty result; verificaAdmin
 * returns a link id and VerificarPermissaoDoUsuario a boolean. User ids pass through
 * Convert.ToInt32 and caller lists through listaInteiros before being formatted into SQL.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
namespace Seguranca
{
    public class cPerfilUsuarios : cGeradorSql
    {
        
        public int idperfilusuario { get; set; }
        public int idperfil { get; set; }
        public int idusuario { get; set; }
        
        public cPerfilUsuarios() : base("perfilusuarios") { }
        /// <summary>
        /// Binds the instance to the caller's transaction and its connection; a null transaction
        /// keeps the base-class defaults.
        /// </summary>
        public cPerfilUsuarios(SqlTransaction ttransacao) : base("perfilusuarios")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Retorna todos os perfis que estão associados ao determinado usuario
        /// </summary>
        /// <param name="idusuario"></param>
        /// <returns></returns>
        public DataTable getPerfisAssociados(object idusuario)
        {
            string sql = @"SELECT     perfil.dsperfil, perfil.flativo, perfilusuarios.idperfilusuario, usuarios.nmusuario
FROM         perfilusuarios INNER JOIN
					  perfil ON perfilusuarios.idperfil = perfil.idperfil INNER JOIN
					  usuarios ON perfilusuarios.idusuario = usuarios.idusuario
						   WHERE        perfilusuarios.idusuario = {0} 

					";
            // Convert.ToInt32 forces a numeric id, so a null object becomes 0 and non-numeric text
            // throws; unlike the checks below, inactive profiles are listed too.
            sql = String.Format(sql, Convert.ToInt32(idusuario));

            return executaQuerySql(sql,true);
        }


        /// <summary>
        /// Verifica se esse usuário está autorizada a autorizar contrato (cancelamento, alteração ,etc)
        /// </summary>
        /// <param name="idusuario"></param>
        /// <returns></returns>
        public DataTable verificaAutorizacaoContrato(object idusuario)
        {
            // The allowed profile ids come from the parametro value named permissaocarencia, split
            // on commas by dbo.fnsplit, so editing that parameter changes who passes.
            string sql = @"SELECT	PU.idperfilusuario
						   FROM		perfilusuarios AS PU, perfil AS P
						   WHERE	P.idperfil = PU.idperfil AND P.flativo = 1 AND
                                    P.idperfil in (select item from dbo.fnsplit((select vlparametro from parametro where nmparametro = 'permissaocarencia'), ',' )) and
										PU.idusuario = {0}";
            sql = String.Format(sql, Convert.ToInt32(idusuario));

            return executaQuerySql(sql, true);
        }


        public DataTable listaPerfilCobranca()
        {
            // Returns person id, user id and user name for every user linked to profile 18,
            // without the active-profile condition.
            string sql =  @"                           
						   SELECT P.idPessoa, U.idusuario, U.nmusuario
						   FROM   perfilusuarios AS PU
								  JOIN usuarios AS U ON U.idusuario = PU.idusuario
								  JOIN pessoas AS P ON P.idPessoa = U.idpessoa								
						   WHERE  PU.idperfil = 18;
						  ";

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Verifica se esse usuário está autorizada a autorizar cadastro com data retroativa
        /// </summary>
        /// <param name="idusuario"></param>
        /// <returns></returns>
        public DataTable autorizaCadastroData(object idusuario)
        {
            // Only active profiles 10, 20 or 25 qualify.
            string sql = @"SELECT	PU.idperfilusuario
						   FROM		perfilusuarios AS PU, perfil AS P
						   WHERE	P.idperfil = PU.idperfil	AND	P.idperfil in ('10','20','25') AND P.flativo = 1	AND
										PU.idusuario = {0}";
            sql = String.Format(sql, Convert.ToInt32(idusuario));

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Verifica se esse usuário tem permissao para executar essa rotina
        /// </summary>
        /// <param name="idusuario"></param>
        /// <returns></returns>
        public DataTable verificaPermissao(object idInParametros, object idusuario)
        {
            string sql = @"SELECT	PU.idperfilusuario
						   FROM		perfilusuarios AS PU, perfil AS P
						   WHERE	P.idperfil = PU.idperfil	AND	P.idperfil in {0} AND P.flativo = 1	AND
										PU.idusuario = {1}";
            // listaInteiros rebuilds the IN list from parsed integers, so the caller may pass
            // "(1,2)" or "'1','2'".
            sql = String.Format(sql, listaInteiros(idInParametros), Convert.ToInt32(idusuario));

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Strips outer parentheses, splits on commas, trims spaces and single quotes from each
        /// item and parses it: " ( 3,'7' ) " becomes "(3,7)"; a null or empty input, or any
        /// non-integer item, throws a FormatException.
        /// </summary>
        private static string listaInteiros(object lista)
        {
            string texto = Convert.ToString(lista).Trim().TrimStart('(').TrimEnd(')');
            return "(" + string.Join(",", texto.Split(',').Select(i => Convert.ToInt32(i.Trim().Trim('\'')).ToString())) + ")";
        }

        /// <summary>
        /// Verifica se esse usuário tem permissao para executar essa rotina
        /// </summary>
        /// <param name="idusuario"></param>
        /// <returns></returns>
        public DataTable verificaPermissaoCarencia(object idInParametros, object idusuario)
        {
            string sql = @"SELECT	PU.idperfilusuario
						   FROM		perfilusuarios AS PU, perfil AS P
						   WHERE	P.idperfil = PU.idperfil	AND	P.idperfil in {0}  AND P.flativo = 1 AND
										PU.idusuario = {1}";
            // Same query as verificaPermissao; only the profile list the caller passes differs.
            sql = String.Format(sql, listaInteiros(idInParametros), Convert.ToInt32(idusuario));

            return executaQuerySql(sql, true);
        }

        /// <summary>
        /// Verifica se esse usuário tem permissao de administrador
        /// </summary>
        /// <param name="idusuario"></param>
        /// <returns></returns>
        public int verificaAdmin(object idusuario)
        {
            string sql = @"SELECT	PU.idperfilusuario
                           FROM		perfilusuarios AS PU, perfil AS P
                           WHERE	P.idperfil = PU.idperfil AND P.flativo = 1 AND
				                    P.idperfil in (select item from dbo.fnsplit((select vlparametro from parametro where nmparametro = 'permissaoadmin'), ',' )) AND
	                       PU.idusuario = {0}";
            // The admin profiles come from the permissaoadmin parameter; the scalar is a matching
            // link id, and a null result converts to 0, so any nonzero value means the user is an
            // admin.
            sql = String.Format(sql, Convert.ToInt32(idusuario));
            return Convert.ToInt32(executaEscalar(sql, false));
        }
        
        public bool VerificarPermissaoDoUsuario(int usuario, bool fechaConexao = false)
        {
            // Counts active links whose profile description is in a fixed list; fechaConexao is
            // handed on to executaEscalar, and any count above zero returns true.
            string sql = string.Format(@"
                SELECT	count(idusuario) usuario
                FROM	perfilusuarios	pu
		                JOIN	perfil	p	ON	p.idperfil	= pu.idperfil
                WHERE	p.flativo	= 1			AND 
		                idusuario	= {0}	AND
		                dsperfil	in ('GERENTE', 'Administrador', 'ADM', 'ADM-BRIVERIX')
            ", usuario);

            return Convert.ToInt32(executaEscalar(sql, fechaConexao)) > 0;
        }

    }
}
