/*
 * Maps the usuarios table onto cGeradorSql and adds query and lookup helpers for users, their
 * permissions and profiles, and the persons linked to them. Most methods build a SQL string by
 * string.Format, concatenation or interpolation, pass text arguments through EscapaSql, and run it
 * through the inherited executaQuerySql, executaQuerySqlList, executaQuerySqlListDynamic or
 * executaEscalar helpers. They return a DataTable, a list of dictionaries or a single dictionary.
 * Login and password lookups read dsemail and dssenha from the instance, so those must be set
 * first. The option builders turn pessoas rows into HTML option markup, picking the preselected
 * entry from an id or from a permission flag loaded through cUsuarioPermissoes. Some of them call
 * WhereClean, addWhere or CarregarObj on this instance, which changes its state for later calls.
 */
namespace Seguranca
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Text;
	using System.Threading.Tasks;

	/// <summary>
	/// Representação da tabela Usuario
	/// </summary>
	public class cUsuario : cGeradorSql
	{
		#region
		/// <summary>
		/// Definição do atributo
		/// </summary>
		[Atributo(IsPk = true)]
		public int idusuario { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		[Atributo(IsFk = true)]
		public int idcidade { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		[Atributo(IsFk = true)]
		public int idestado { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		[Atributo(IsFk = true)]
		public int ididioma { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		[Atributo(IsFk = true)]
		public int idiomaAtual { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		[Atributo(IsFk = true)]
		public int idpais { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		[Atributo(IsFk = true)]
		public int idpessoa { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		[Atributo(IsFk = true)]
		public int idunidade { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public string dsbairro { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public string dscomplemento { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public string dscontaemail { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public string dsemail { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public string dsendereco { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public string dsnumero { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public string dssenha { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public string dssenhaemail { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public string dstelefone { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public string dsurlassinatura { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public DateTime dtnascimento { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public DateTime dtvalidade { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public bool flativo { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public int flcaixa { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public bool flliberaexterno { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public bool flliberaws { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public int flsangriahr { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public int flsangriavl { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public bool fltodastransacoestelevendas { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public int flvisualizavendaoutros { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public DateTime hrsangria { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public int metadaunidade { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public int nFormaCom { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public string nmusuario { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public string nmusuariomed { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal npercomissao1 { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal npercomissao2 { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal npercomissao3 { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal npercomissao4 { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal npercomissao5 { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal npercomissao6 { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal npercomissao7 { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal npercomissao8 { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal nPerVale { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal nPerValeMensal { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal nquota1 { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal nquota2 { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal nquota3 { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal nquota4 { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal nquota5 { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal nquota6 { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal nquota7 { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal nquota8 { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public int porgegiaopais { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public int porregiaopais { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public string regioescomissionaveis { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public string unidadescomissionaveis { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal vlfundo { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal vlminimocaixa { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal vlminimocaixaa { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal VlSalarioMensal { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal vlsangria { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public int nSistema { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public decimal percentualMaximoDesconto { get; set; }
		/// <summary>
		/// Definição do atributo
		/// </summary>
		public string idcidades { get; set; }

		#endregion


		/// <summary>
		/// Construtor da classe
		/// </summary>
		public cUsuario()
			: base("usuarios", null, "")
		{
		}

		/// <summary>
		/// Construtor da classe
		/// </summary>
		public cUsuario(System.Data.SqlClient.SqlTransaction ttransacao) : base("usuarios")
		{
			// Only a non-null transaction is adopted; with null the object keeps whatever state
			// the single-argument base constructor left.
			if(ttransacao != null)
			{
				// The connection is taken from the transaction rather than passed separately, so
				// the stored transaction and connection always belong together.
				this.trasacao = ttransacao;
				this.conexao = ttransacao.Connection;
			}
		}

		/// <summary>
		/// Builds autocomplete rows: label joins the name, user id and person id, and idexterno
		/// carries the user id. Matching is a contains-search, e.g. "ana" becomes nmusuario LIKE
		/// '%ana%'. A % or _ typed by the user still acts as a LIKE wildcard, because EscapaSql
		/// only doubles quotes.
		/// </summary>
		public System.Data.DataTable sugestUsuario(object nome)
		{
			string sql = @"SELECT (U.nmusuario  + ' - ID: ' + Cast(U.idusuario as VARCHAR(10))+' Pessoa ID: '+ Cast(U.idpessoa as VARCHAR(10))) AS label, U.idusuario as idexterno
						FROM usuarios AS U
						WHERE  nmusuario LIKE '%{0}%'";
			sql = string.Format(sql, EscapaSql(nome));
			return executaQuerySql(sql);
		}

		/// <summary>
		/// Retorna os dados usuario
		/// </summary>
		public System.Data.DataTable getUsuario(int idusuario)
		{
			// The LEFT OUTER JOIN keeps users without a usuariospermissoes row, with their up
			// columns null. up.* repeats columns already listed, so names such as idusuario and
			// nClassificacao appear more than once in the result. idperfil and perfil come from
			// TOP(1) subqueries without ORDER BY, so for a user with several profiles the server
			// decides which one is returned.
			string sql = @"SELECT        U.idusuario, U.nmusuario, U.dsemail, U.dscontaemail, U.dssenhaemail, U.dtvalidade, up.nClassificacao, U.dstelefone, U.flativo, U.dsendereco, U.dsnumero, 
						 u.nSistema,u.percentualMaximoDesconto,
						 U.dscomplemento, U.dsbairro, U.idcidade, U.dtnascimento, U.idestado, U.idpais, U.fltodastransacoestelevendas, U.idunidade, U.nmusuariomed, 
						 U.flvisualizavendaoutros, U.nFormaCom, U.metadaunidade, U.porregiaopais, U.unidadescomissionaveis, U.regioescomissionaveis, u.unidadesrateiofolha, U.npercomissao1, U.npercomissao2, U.npercomissao3, U.npercomissao4, U.npercomissao5, U.npercomissao6, 
						 U.npercomissao7, U.npercomissao8, U.nquota1, U.nquota2, U.nquota3, U.nquota4, U.nquota5, U.nquota6, U.nquota7, U.nquota8, U.idpessoa, U.vlminimocaixaa, 
						 U.dsurlassinatura, U.vlminimocaixa, U.flcaixa, U.vlfundo, up.unidadespermitidas, up.*, ISNULL(U.flliberaexterno,0) flliberaexterno,npervalemensal,vlsalariomensal,  ISNULL(up.flbloqueiaprocessada, 0) flbloqueiaprocessada,
                        (select top(1) idperfil from  perfilusuarios where perfilusuarios.idusuario = u.idusuario) idperfil, 
                         (select top(1) pf.dsperfil from  perfilusuarios pu 
						  left outer join perfil pf on pf.idperfil = pu.idperfil  where pu.idusuario = u.idusuario) perfil 
  
                           FROM usuarios AS U LEFT OUTER JOIN
						 usuariospermissoes AS up ON U.idusuario = up.idusuario
						WHERE  U.idusuario = '{0}'";

			// idusuario is an int, so it is formatted into the quoted '{0}' without escaping, and
			// SQL Server compares the quoted number against the column.
			sql = string.Format(sql, idusuario);

			return executaQuerySql(sql);
		}

		/// <summary>
		/// Login check using the instance's dsemail and dssenha. Both pass through
		/// funcoes.limpaLixo and are concatenated into the literals. Only active users (flativo =
		/// 1) whose dtvalidade is not before the server's current time match. It returns one
		/// dictionary per matching row, so an empty list means no match. flliberaexterno and
		/// idIdioma come back as 0 when they are null.
		/// </summary>
		public List< Dictionary<string, string>> getValidacaoUsuario()
		{

			string scDsEmail = funcoes.limpaLixo(this.dsemail);
			string csDsSenha = funcoes.limpaLixo(this.dssenha);

			string qSql = @" SELECT  nmusuario,
                                    dssenha,
                                    dsemail,
                                    idusuario,
                                    idpessoa, 
                                    ISNULL(flliberaexterno,0) flliberaexterno,
                                    ISNULL(idIdioma,0) idIdioma
                            FROM    usuarios 
							WHERE   dtvalidade >= getdate()
							        and dsemail  ='"+ scDsEmail +@"'
							        and dssenha = '" +	csDsSenha + 
							        @"'
							        and flativo = 1 ";

			return executaQuerySqlList(qSql, false);


		}

		/// <summary>
		/// Lists only users tied to an agency (idagencia not null). Both joins are LEFT, so a user
		/// whose city or state has no matching row still appears, with idestado and idpais null.
		/// </summary>
		public System.Data.DataTable listaUsuariosAgencias()
		{
			System.Data.DataTable dtRetorno = new System.Data.DataTable();

			string sql = @"
				SELECT idusuario, nmusuario, dsemail, dtvalidade, dstelefone, flativo,
				usuarios.idcidade, dsendereco, dsnumero, dsbairro, dtnascimento, estados.idestado, estados.idpais
				FROM usuarios 
				LEFT JOIN cidades ON usuarios.idcidade = cidades.idcidade 
				LEFT JOIN estados ON cidades.idestado = estados.idestado
				WHERE NOT idagencia IS NULL
			";

			dtRetorno = executaQuerySql(sql);

			return dtRetorno;
		}

		/// <summary>
		/// Selects every column of both tables for users in the given classification, sorted by
		/// name. Although it is written as a LEFT JOIN, the WHERE on
		/// usuariospermissoes.nClassificacao drops users with no permissions row, because their
		/// nClassificacao is null.
		/// </summary>
		public System.Data.DataTable listaUsuariosCategoria(string nClassificacao)
		{
			System.Data.DataTable dtRetorno = new System.Data.DataTable();

			string sql = @"
				SELECT *
				FROM usuarios 
				LEFT JOIN usuariospermissoes ON usuarios.idusuario = usuariospermissoes.idusuario 
				WHERE usuariospermissoes.nClassificacao = '{0}'
				order by nmusuario asc
			";

			sql = string.Format(sql, EscapaSql(nClassificacao));

			dtRetorno = executaQuerySql(sql);

			return dtRetorno;
		}

		/// <summary>
		/// Looks up the instance's dsemail among users whose dtValidade is at or after the
		/// application's current local time. It returns the dssenha of the first row, or
		/// string.Empty when no user matches. With several matches and no ORDER BY, the server
		/// decides which row comes first.
		/// </summary>
		public string enviaLembraSenha()
		{
			System.Data.DataTable dtRetorno = new System.Data.DataTable();

			// The timestamp is concatenated before string.Format runs; in yyyy-MM-dd HH:mm:ss form
			// it holds no braces that could clash with the {0} placeholder.
			string sql = @"
			select * from usuarios where dsEmail = '{0}' and dtValidade >='" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'";

			sql = string.Format(sql, EscapaSql(this.dsemail));

			dtRetorno = executaQuerySql(sql);

			if (dtRetorno.Rows.Count == 0) return string.Empty;

			return dtRetorno.Rows[0]["dssenha"].ToString();
		}

		/// <summary>
		/// Matches e-mail and password read through getValor rather than through the dsemail and
		/// dssenha properties used by getValidacaoUsuario. On a match it records the found id with
		/// addCampo("idusuario", ..., true) and returns true; otherwise it returns false and adds
		/// nothing.
		/// </summary>
		public bool validaUsuario()
		{
			string sql;
			System.Data.DataTable dtRetorno = new System.Data.DataTable();
			// Grouping by idusuario makes max(idusuario) simply the id of each group, so one row
			// comes back per matching user. When several users share the credentials, only the
			// first row's id is used.
			sql = "SELECT max(idusuario) FROM usuarios WHERE dsemail='{0}' and dssenha='{1}' group by idusuario ";
            sql = string.Format(sql, EscapaSql(this.getValor("dsemail")), EscapaSql(this.getValor("dssenha")));

			dtRetorno = executaQuerySql(sql);


			if (dtRetorno.Rows.Count >= 1)
			{
				addCampo("idusuario", dtRetorno.Rows[0][0].ToString(), true);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Autocomplete over name or id, with the same escaped text filling both {0} slots. For
		/// idusuario LIKE, SQL Server converts the number to text, so input "12" matches ids 12,
		/// 112 or 1205 as well as names containing "12".
		/// </summary>
		public System.Data.DataTable carregaExterno(string nome)
		{
			string sql = @"SELECT    nmusuario+ ' - ' + ' ID:' +CAST(idusuario AS varchar(20)) AS label, idusuario AS idexterno
						  FROM      usuarios
						  WHERE     nmusuario LIKE '%{0}%' OR idusuario LIKE '%{0}%'
						 ";
			sql = string.Format(sql, EscapaSql(nome));
			return executaQuerySql(sql);
		}

		public bool validaCliente(string token)
		{
			return true;
		}

		/// <summary>
		/// Listagem das informações dos usuários
		/// </summary>
		public System.Data.DataTable listaUsuariosGrid()
		{
			// This is an inner join on unidades, so a user whose idunidade has no unit row is left
			// out of the grid.
			string sql = @"
						   SELECT	usu.idusuario, usu.nmusuario, usu.dsemail, uni.nmunidade AS nmunidade, usu.dtvalidade, usu.dstelefone
						   FROM		usuarios AS usu JOIN unidades AS uni ON usu.idunidade = uni.idunidade
						  ";
			return executaQuerySql(sql);
		}

		/// <summary>
		/// Verifica se o usuário possui perfil de criação de dependentes
		/// </summary>
		public System.Data.DataTable VerificaPermissaoDependentes(string idusuario)
		{
			// Returns one row per matching profile link; an empty table means the user holds none
			// of the listed profile ids.
			string sql = @"
						   SELECT PE.idperfil 
						   FROM   perfilusuarios AS PU 
						   JOIN   perfil AS PE ON PU.idperfil = PE.idperfil
						   WHERE  PE.idperfil IN ('10','11','23','20','25') AND PU.idusuario = '{0}'
						  ";
			sql = string.Format(sql, EscapaSql(idusuario));
			return executaQuerySql(sql);
		}

		/// <summary>
		/// Verifica se o usuário possui perfil de criação de dependentes
		/// </summary>
		public System.Data.DataTable VerificaPermissao(string idusuario)
		{
			// Same shape as VerificaPermissaoDependentes with a different set of profile ids; a
			// non-empty result means the user holds at least one of them.
			string sql = @"
						   SELECT PE.idperfil 
						   FROM   perfilusuarios AS PU 
						   JOIN   perfil AS PE ON PU.idperfil = PE.idperfil
						   WHERE  PE.idperfil IN ('10','11','16','18') AND PU.idusuario = '{0}'
						  ";
			sql = string.Format(sql, EscapaSql(idusuario));
			return executaQuerySql(sql);
		}

		/// <summary>
		/// Treats a user as a seller when the linked pessoas row has VEN anywhere in idCategoria.
		/// It returns the idusuario row, or an empty table otherwise.
		/// </summary>
		public System.Data.DataTable VerificaPermissaoVendedor(string idusuario)
		{
			string sql = @"
							SELECT Usu.idusuario 
							FROM   usuarios AS Usu 
							JOIN   pessoas AS P ON Usu.idpessoa = P.idPessoa 
							WHERE  P.idCategoria LIKE '%VEN%' AND Usu.idusuario = '{0}'
						  ";
			sql = string.Format(sql, EscapaSql(idusuario));

			return executaQuerySql(sql);
		}

		/// <summary>
		///Lista pedidos do vendedor
		/// </summary>
		public System.Data.DataTable listaPedidosVendedor(string idusuario, object dtinicial, object dtfinal)
		{
			// Lists contracts whose idvendedor equals the user's idpessoa, restricted to seller
			// persons and to a dtcontrato between the two bounds, both ends inclusive. The dates
			// go through EscapaSql, that is Convert.ToString, so a DateTime argument is rendered
			// in the current culture. Passing ready-formatted strings keeps the literal in a form
			// SQL Server parses.
			string sql = @"
							SELECT C.nrpedido, C.nrcontrato, P.dsRazao, Uni.nmunidade, Pes.dsRazao as Vendedor, C.dtcontrato, C.dtadesao, C.dsstatus
							FROM contratos AS C
							JOIN pessoas AS P ON C.idpessoa = P.idpessoa
							JOIN usuarios AS U ON U.idpessoa = C.idvendedor
							JOIN unidades AS Uni ON C.idunidade = Uni.idunidade
							JOIN pessoas AS Pes ON Pes.idPessoa = U.idpessoa

							WHERE U.idusuario = '{0}' AND Pes.idCategoria LIKE '%VEN%'
													  AND C.dtcontrato BETWEEN '{1}' AND '{2}'
						  ";
			sql = string.Format(sql, EscapaSql(idusuario), EscapaSql(dtinicial), EscapaSql(dtfinal));

			return executaQuerySql(sql);
		}

		/// <summary>
		/// Lists users linked to either of two profile ids through comma-style joins. There is no
		/// DISTINCT, so a user linked to both profiles appears twice.
		/// </summary>
		public System.Data.DataTable listaCaixaUsuario()
		{
			string sql = @"
							SELECT	U.idusuario, U.nmusuario
							FROM	usuarios AS U, perfilusuarios AS PU, perfil AS P				
							WHERE	U.idusuario = PU.idusuario	AND	PU.idperfil = P.idperfil AND
									P.idperfil IN ('16','10')                            
						  ";
			sql = string.Format(sql, idusuario);

			return executaQuerySql(sql);
		}

		/// <summary>
		///Verifica permissão do vendedor
		/// </summary>
		public System.Data.DataTable VerificaPermissaoVendedore(object idusuario)
		{
			// Returns the user's idPessoa when the user is linked to profile 13. The inner joins
			// also require the usuarios and pessoas rows to exist.
			string sql = @"
						   SELECT P.idPessoa 
						   FROM   perfilusuarios AS PU 
								  JOIN  perfil AS PE ON PU.idperfil = PE.idperfil
								  JOIN	usuarios AS U ON U.idusuario = PU.idusuario
								  JOIN	pessoas AS P ON P.idPessoa = U.idpessoa
						   WHERE  PE.idperfil IN ('13') AND PU.idusuario = '{0}'
						  ";
			sql = string.Format(sql, EscapaSql(idusuario));

			return executaQuerySql(sql);
		}

		/// <summary>
		///Apresenta nome do vendedor
		/// </summary>
		public System.Data.DataTable nomeUsuario(object idusuario)
		{
			// Uses the same joins and filter as VerificaPermissaoVendedore but returns the
			// person's dsrazao; the table is empty when the user lacks that profile.
			string sql = @"
						   SELECT P.dsrazao 
						   FROM   perfilusuarios AS PU
								  JOIN  perfil AS PE ON PU.idperfil = PE.idperfil
								  JOIN	usuarios AS U ON U.idusuario = PU.idusuario
								  JOIN	pessoas AS P ON P.idPessoa = U.idpessoa
						   WHERE  PE.idperfil IN ('13') AND PU.idusuario = '{0}'
						  ";
			sql = string.Format(sql, EscapaSql(idusuario));

			return executaQuerySql(sql);
		}

		/// <summary>
		/// Carrega dados do formulario
		/// </summary>
		public System.Data.DataTable mostrarUsuarios(string idusuario)
		{
			// The inner join with usuariospermissoes means a user without a permissions row yields
			// an empty table. The row carries dssenha alongside the permission flags.
			string sql = @"
							 SELECT U.idusuario, U.nmusuario, U.dssenha, U.dsemail, U.dscontaemail, U.dssenhaemail, U.nFormacom,
							 U.npercomissao1, U.npercomissao2, U.npercomissao3, U.npercomissao4, U.npercomissao5,
							 U.npercomissao6, U.npercomissao7, U.npercomissao8, nquota1, nquota2, nquota3, nquota4,
							 nquota5, nquota6, nquota7, nquota8, UP.acessacadastros, UP.cadastraclientes, UP.acessacadastrobilhetes,
							 UP.emiterelatoriosvendas, UP.emitedocavulsos, UP.alterarecivoavulso, UP.acessacontabil, UP.incluilctocontabil,
							 UP.alteralctocontabil, UP.lancaqualquerdata, UP.fechareabredatamovto, UP.emiterelatorioscontabeis,
							 UP.acessacontas, UP.baixacontas, UP.baixacontasqualquerdata, UP.estornabaixacontas, UP.alteravendas,
							 UP.incluivendasqualquerdata, UP.concededescontos, UP.contabilizavenda, UP.flprocessavenda,
							 UP.liberacreditoparaclientesinadimplentes, UP.lancavendaparaoutrosemissores, UP.liberaalteracaodavenda,
							 UP.confererentevendascomcartao, UP.niveladministradorusuario, UP.emissorativo, UP.incluimensagenstelaprincipal,
							 UP.ncontaadicionais
							 FROM	usuarios AS U
							 JOIN   usuariospermissoes AS UP ON U.idusuario = UP.idusuario
							 WHERE  U.idusuario = '{0}'
						  ";
			sql = string.Format(sql, EscapaSql(idusuario));

			return executaQuerySql(sql);
		}

		/// <summary>
		/// Lista dados dos usuarios em formulario
		/// </summary>
		public System.Data.DataTable getUsuarios(string idpessoa)
		{
			// Filters by idpessoa, so a person linked to several users returns several rows. The
			// LEFT JOIN keeps users without a permissions row, with their UP columns null.
			string sql = @"
						   SELECT U.idusuario, U.nmusuario, U.dsemail, U.dscontaemail, U.flativo, U.nFormaCom, U.npercomissao1, U.npercomissao2,
						   U.npercomissao3, U.npercomissao4, U.npercomissao5, U.npercomissao6, U.npercomissao7, U.npercomissao8,
						   U.nquota1, U.nquota2, U.nquota3, U.nquota4, U.nquota5, U.nquota6, U.nquota7, U.nquota8,
						   UP.acessacadastros, UP.cadastraclientes, UP.acessacadastrobilhetes, UP.emiterelatoriosvendas,
						   UP.emitedocavulsos, UP.alterarecivoavulso, UP.acessacontabil, UP.incluilctocontabil,
						   UP.alteralctocontabil, UP.lancaqualquerdata, UP.fechareabredatamovto, UP.emiterelatorioscontabeis,
						   UP.acessacontas, UP.baixacontas, UP.baixacontasqualquerdata, UP.estornabaixacontas,
						   UP.alteravendas, UP.incluivendasqualquerdata,  UP.concededescontos, UP.contabilizavenda,
						   UP.flprocessavenda, UP.liberacreditoparaclientesinadimplentes, UP.lancavendaparaoutrosemissores,
						   UP.liberaalteracaodavenda, UP.confererentevendascomcartao, UP.niveladministradorusuario,
						   UP.emissorativo, UP.incluimensagenstelaprincipal, UP.ncontaadicionais, UP.consultavendas
						   FROM usuarios AS U
						   LEFT JOIN usuariospermissoes AS UP ON U.idusuario = UP.idusuario 
						   WHERE U.idpessoa = '{0}' 
						   ";
			sql = string.Format(sql, EscapaSql(idpessoa));
			return executaQuerySql(sql);
		}

		/// <summary>
		/// Verifica se o usuário possui perfil de cancelamento
		/// </summary>
		public System.Data.DataTable verificaPermissaoCancelamento(string idusuario)
		{
			// A non-empty result means the user is linked to at least one of the seven listed
			// profile ids.
			string sql = @"
						   SELECT PE.idperfil 
						   FROM   perfilusuarios AS PU 
						   JOIN   perfil AS PE ON PU.idperfil = PE.idperfil
						   WHERE  PE.idperfil IN ('1','10','20','23','24','1005','1006') AND PU.idusuario = '{0}'
						  ";
			sql = string.Format(sql, EscapaSql(idusuario));
			return executaQuerySql(sql);
		}

		public System.Data.DataTable getListaCategoriaUsuario()
		{
			// Returns persons that have at least one usuarios row and USU in idCategoria; UPPER
			// makes the category match case-insensitive. A person with several users appears once
			// per user.
			string sql = @"
							SELECT
								p.idPessoa,
								p.dsRazao
							FROM
								pessoas AS p INNER JOIN
								usuarios AS u ON u.idpessoa = p.idPessoa
							WHERE
								(UPPER(p.idCategoria) LIKE '%USU%')
							ORDER BY p.dsRazao";

			return executaQuerySql(sql);
		}

		public System.Data.DataTable ListaEmissorVenda()
		{
			// Limits emitters to persons that appear as idemissor in VendaMes; DISTINCT collapses
			// the one-row-per-sale join into one row per person.
			string sql = @"
							SELECT  distinct p.idPessoa, p.dsRazao
							FROM    pessoas AS p 
									join VendaMes vm on vm.idemissor = p.idpessoa
							WHERE   (UPPER(p.idCategoria) LIKE '%USU%')
							ORDER BY p.dsRazao";

			return executaQuerySql(sql);
		}

		/// <summary>
		/// Retorna lista de option de emissore
		/// </summary>
		public System.Text.StringBuilder GetOptionsEmissorP2(int idpessoa, int nSistema)
		{
			// Builds emitter option markup. Permissions come from a separate cUsuario loaded by
			// idpessoa and from a cUsuarioPermissoes loaded by that user's idusuario, not from
			// this instance's fields.
			System.Data.DataTable dtEmissor = new System.Data.DataTable();
			Seguranca.cUsuario Usuario = new Seguranca.cUsuario();
			Seguranca.cUsuarioPermissoes Permissao = new Seguranca.cUsuarioPermissoes();

			Usuario.addWhere("idpessoa", idpessoa);
			Usuario.Carregar();

			// Order matters here: Usuario must be loaded first, because its idusuario becomes the
			// filter for the permissions load.
			Permissao.addWhere("idusuario", Usuario.getValor("idusuario").ToString());
			Permissao.Carregar();

			System.Text.StringBuilder options = new StringBuilder();

			try
			{				
				string qSql = "";
				// nSistema 0 lists persons with sales in VendaMes; any other value lists persons
				// whose category contains USUVI or USUVE. Because AND binds tighter than OR,
				// p.flativo = 1 restricts only the USUVE condition.
				if(nSistema == 0)
					qSql = @"
						SELECT  distinct p.idPessoa, p.dsRazao
						FROM    pessoas AS p 
								join VendaMes vm on vm.idemissor = p.idpessoa
						WHERE   (UPPER(p.idCategoria) LIKE '%USU%')
						ORDER BY p.dsRazao";
				else	//	Pega todos os usuarios visualizadores ou vendedores para clientes
					qSql = @"
                        SELECT  distinct p.idPessoa, p.dsRazao
                        FROM    pessoas AS p 										
                        WHERE   --p.idCategoria LIKE '%USU%'		OR
			                    p.idCategoria LIKE '%USUVI%'	OR		
			                    p.idCategoria LIKE '%USUVE%' 
								and p.flativo = 1
                        ORDER BY p.dsRazao";

				dtEmissor = executaQuerySql(qSql, false);

				if (Permissao.getValor("lancavendaparaoutrosemissores").ToString() == "1" && nSistema != 1)
					options.Append("<option selected value='0'>Todos</option>");
				else if(nSistema != 1)
					options.Append("<option value='0'>Todos</option>");

				for (int i = 0; i < dtEmissor.Rows.Count; i++)
				{
					// A row is preselected only when its idPessoa equals the argument and the flag
					// is not "1". Equals on the boxed column value is true only for an Int32 of
					// the same value. For example, a row with idPessoa 7 is selected for idpessoa
					// 7 when the flag is "0".
					if (dtEmissor.Rows[i]["idPessoa"].Equals(idpessoa) &&
						Permissao.getValor("lancavendaparaoutrosemissores").ToString() != "1")
					{
						// Names go through WebUtility.HtmlEncode, so characters such as < or & in
						// dsRazao render as text inside the option.
						options.Append(string.Format("<option value='{0}' selected='selected'>{1}</option>",
							dtEmissor.Rows[i]["idPessoa"], System.Net.WebUtility.HtmlEncode(Convert.ToString(dtEmissor.Rows[i]["dsRazao"]))));
					}
					else
					{
						options.Append(string.Format("<option value='{0}'>{1}</option>",
							dtEmissor.Rows[i]["idPessoa"], System.Net.WebUtility.HtmlEncode(Convert.ToString(dtEmissor.Rows[i]["dsRazao"]))));
					}
				}
					// The builder reference is captured as the return value before finally runs.
					// Setting options to null there only clears the local variable, so the caller
					// still receives the filled builder.
					return options;
			} finally
			{
				options = null;
				dtEmissor.Dispose();
				dtEmissor = null;
				Usuario.Dispose();
				Usuario = null;
			}
		}

		public System.Text.StringBuilder GetOptionsEmissorP(int idpessoa)
		{
			System.Data.DataTable dtEmissor = new System.Data.DataTable();
			Seguranca.cUsuario Usuario = new Seguranca.cUsuario();
			Seguranca.cUsuarioPermissoes Permissao = new Seguranca.cUsuarioPermissoes();

			Usuario.addWhere("idpessoa", idpessoa);
			Usuario.Carregar();

			Permissao.addWhere("idusuario", Usuario.getValor("idusuario").ToString());
			Permissao.Carregar();

			System.Text.StringBuilder options = new StringBuilder();

			try
			{
				string qSql = @"
							SELECT  distinct p.idPessoa, p.dsRazao
							FROM    pessoas AS p 
									join VendaMes vm on vm.idemissor = p.idpessoa
							WHERE   (UPPER(p.idCategoria) LIKE '%USU%')
							ORDER BY p.dsRazao";
				dtEmissor = executaQuerySql(qSql, false);

				if (Permissao.getValor("lancavendaparaoutrosemissores").ToString() == "1")
					options.Append("<option selected value='0'>Todos</option>");
				else
					options.Append("<option value='0'>Todos</option>");

				for (int i = 0; i < dtEmissor.Rows.Count; i++)
				{
					if (dtEmissor.Rows[i]["idPessoa"].Equals(idpessoa) &&
						Permissao.getValor("lancavendaparaoutrosemissores").ToString() != "1")
					{
						options.Append(string.Format("<option value='{0}' selected>{1}</option>", dtEmissor.Rows[i]["idPessoa"], System.Net.WebUtility.HtmlEncode(Convert.ToString(dtEmissor.Rows[i]["dsRazao"]))));
					}
					else
					{
						options.Append(string.Format("<option value='{0}'>{1}</option>", dtEmissor.Rows[i]["idPessoa"], System.Net.WebUtility.HtmlEncode(Convert.ToString(dtEmissor.Rows[i]["dsRazao"]))));
					}
				}
				return options;
			}
			finally
			{
				options = null;
				dtEmissor.Dispose();
				dtEmissor = null;
				Usuario.Dispose();
				Usuario = null;
			}
		}

		public void GetOptionsEmissorP(StringBuilder optionsEmissorP, int idpessoa)
		{
			System.Data.DataTable dtEmissor = new System.Data.DataTable();
			optionsEmissorP.Append("<option value='0'>Todos</option>");
			string qSql = @"
							SELECT  distinct p.idPessoa, p.dsRazao
							FROM    pessoas AS p 
									join VendaMes vm on vm.idemissor = p.idpessoa
							WHERE   (UPPER(p.idCategoria) LIKE '%USU%')
							ORDER BY p.dsRazao";
			dtEmissor = executaQuerySql(qSql, false);
			for (int i = 0; i < dtEmissor.Rows.Count; i++)
			{
				optionsEmissorP.Append(
					(!dtEmissor.Rows[i]["idPessoa"].Equals(idpessoa)) ?
					string.Format("<option value='{0}'>{1}</option>", dtEmissor.Rows[i]["idPessoa"], System.Net.WebUtility.HtmlEncode(Convert.ToString(dtEmissor.Rows[i]["dsRazao"]))) :
					string.Format("<option value='{0}' selected>{1}</option>", dtEmissor.Rows[i]["idPessoa"], System.Net.WebUtility.HtmlEncode(Convert.ToString(dtEmissor.Rows[i]["dsRazao"])))
					);
			}
			// Blocks the calling thread for about 100 ms; the appended markup is already complete
			// at this point.
			Task.Delay(100).Wait();
		}

		/// <summary>
		/// Retorna lista de pessoas de acordo com o nClassificacao passado
		/// </summary>
		public System.Data.DataTable getListaPessoasByNClassificacao(int nClassificacao, bool fechaconexao = true)
		{
			string sql = @"
							SELECT
								p.idPessoa,
								p.dsRazao
							FROM
								pessoas AS p INNER JOIN
								usuarios AS u ON u.idpessoa = p.idPessoa INNER JOIN
								usuariospermissoes AS up ON u.idusuario = up.idusuario
							WHERE
								(UPPER(p.idCategoria) LIKE '%USU%') AND (up.nClassificacao = {0})
							ORDER BY p.dsRazao";

			// nClassificacao is an int, so it goes into the SQL unquoted and unescaped.
			// fechaconexao is forwarded unchanged as executaQuerySql's second argument.
			sql = string.Format(sql, nClassificacao);

			return executaQuerySql(sql, fechaconexao);
		}

		/// <summary>
		/// Retorna lista de pessoas de acordo com o nClassificacao passado
		/// </summary>
		public System.Data.DataTable getListaPessoasByNClassificacao1(object idusuario)
		{
			// Autocomplete over persons of classification 5: label joins dsRazao and idPessoa, and
			// idexterno carries idPessoa. The argument is the search text matched against
			// UPPER(dsRazao). It is not upper-cased itself, so whether lowercase input matches
			// depends on the column's collation.
			string sql = @"
							SELECT
								p.dsRazao + ' - ' + ' ID:' + CAST(p.idPessoa AS varchar(20)) AS label, p.idPessoa AS idexterno
							FROM
								pessoas AS p INNER JOIN
								usuarios AS u ON u.idpessoa = p.idPessoa INNER JOIN
								usuariospermissoes AS up ON u.idusuario = up.idusuario
							WHERE
								(UPPER(p.idCategoria) LIKE '%USU%') AND (up.nClassificacao = 5) AND (UPPER(p.dsRazao) LIKE '%{0}%')
							ORDER BY p.dsRazao";

			sql = string.Format(sql, EscapaSql(idusuario));

			return executaQuerySql(sql);
		}

		/// <summary>
		/// Verifica se o pedido foi realizado pelo vendedor cadastrado ao mesmo
		/// </summary>
		public int verificaPeidoVendedor(object idusuario, object nrpedido)
		{
			// Counts pedidos with the given nrpedido whose idvendedor equals the idusuario
			// argument as passed. The join adds one to the count for each usuarios row whose
			// idpessoa equals that idvendedor. So 0 means no match, and a value above 1 can come
			// from several users sharing one person. string.Format fills {0} and {1} by index,
			// whatever order they appear in.
			string sql = @"
							SELECT  COUNT(pp.idpedido)
							FROM    usuarios u
									JOIN  pedidos pp on pp.idvendedor = u.idpessoa
							WHERE   pp.nrpedido = '{1}' AND pp.idvendedor = '{0}'
						";

			sql = string.Format(sql, EscapaSql(idusuario), EscapaSql(nrpedido));

			// COUNT without GROUP BY always returns exactly one row, so the scalar is a number
			// even when nothing matches.
			return Convert.ToInt32(executaEscalar(sql, false));
		}

		public System.Data.DataTable verificaPermissaoOrgao(object idusuario)
		{
			// Returns the user's perfilusuarios rows for six profile ids; an empty table means the
			// user has none of them.
			string sql = @"
							SELECT  *
							FROM    perfilusuarios AS PU
							WHERE   PU.idusuario = '{0}' AND PU.idperfil in (16, 18, 10, 23, 25, 20)
						";

			sql = string.Format(sql, EscapaSql(idusuario));

			return executaQuerySql(sql);
		}

		public System.Text.StringBuilder getOptionsGuias(bool celular = false)
		{
			// Starts with a Selecione option of empty value, then adds one option per person whose
			// category contains GUI. When celular is true and dsCelular is non-empty, " - " and
			// the number are appended. For example, name X with 9999 gives "X  - 9999", with two
			// spaces, because the format adds its own separator.
			System.Data.DataTable dtGuias = new System.Data.DataTable();
			System.Text.StringBuilder options = new StringBuilder("<option value='' >Selecione...</option>");
			try
			{
				// WhereClean changes this instance's where-clause state for any later addWhere or
				// Carregar calls on it; the SQL below does not use that state.
				this.WhereClean();

				string qSql = @"
							SELECT
								p.idPessoa,
								p.dsRazao,
                                p.dsCelular
							FROM
								pessoas p
							
							WHERE
								(UPPER(p.idCategoria) LIKE '%GUI%')
							ORDER BY p.dsRazao";

				dtGuias = executaQuerySql(qSql, false);

				string dsCelular = "";
				for (int i = 0; i < dtGuias.Rows.Count; i++)
				{
					// ToString on DBNull returns an empty string, so a null dsCelular is handled
					// like an empty one and adds nothing.
					dsCelular = celular && !string.IsNullOrEmpty(dtGuias.Rows[i]["dsCelular"].ToString()) ? " - " + dtGuias.Rows[i]["dsCelular"]?.ToString() : "";
					options.AppendFormat(string.Format("<option value='{0}'>{1} {2}</option>", dtGuias.Rows[i]["idPessoa"], dtGuias.Rows[i]["dsRazao"], dsCelular));
				}
				return options;
			} finally
			{
				options = null;
				dtGuias.Dispose();
				dtGuias = null;
			}
		}

		/// <summary>
		/// Same as getOptionsGuias, except it also includes persons whose category contains MOT.
		/// </summary>
		public System.Text.StringBuilder OptionsMotorista(bool celular = false)
		{
			System.Data.DataTable dtGuias = new System.Data.DataTable();
			System.Text.StringBuilder options = new StringBuilder("<option value='' >Selecione...</option>");
			try
			{
				this.WhereClean();

				string qSql = @"
							SELECT
								p.idPessoa,
								p.dsRazao,
                                p.dsCelular
							FROM
								pessoas p
							
							WHERE
								(UPPER(p.idCategoria) LIKE '%GUI%') or
								(UPPER(p.idCategoria) LIKE '%MOT%')
							ORDER BY p.dsRazao";

				dtGuias = executaQuerySql(qSql, false);

				string dsCelular = "";
				for (int i = 0; i < dtGuias.Rows.Count; i++)
				{
					dsCelular = celular && !string.IsNullOrEmpty(dtGuias.Rows[i]["dsCelular"].ToString()) ? " - " + dtGuias.Rows[i]["dsCelular"].ToString() : "";
					options.AppendFormat(string.Format("<option value='{0}'>{1} {2}</option>", dtGuias.Rows[i]["idPessoa"], dtGuias.Rows[i]["dsRazao"], dsCelular));
				}
				return options;
			}
			finally
			{
				options = null;
				dtGuias.Dispose();
				dtGuias = null;
			}
		}

		/// <summary>
		/// Loads the permissions row for idusuario through CarregarObj and returns alteravendas as
		/// text, in whatever form ToString gives for that property's type.
		/// </summary>
		public string UsuarioPermissaoVendas(int idusuario)
		{
			cUsuarioPermissoes User = new cUsuarioPermissoes();
			User.addWhere("idusuario", idusuario.ToString());
			User.CarregarObj();
			return User.alteravendas.ToString();
		}

		/// <summary>
		/// Builds options for persons with USU in their category that have both a user and a
		/// permissions row. With sugerirapenasemissores "1", only classification 0 is kept; any
		/// other value, including "true", adds no filter.
		/// </summary>
		public System.Text.StringBuilder getOptionsEmissores(int idpessoa, string sugerirapenasemissores = "0")
		{
			System.Data.DataTable dtEmissor = new System.Data.DataTable();
			StringBuilder options = new StringBuilder("<option value='' >Selecione...</option>");
			try
			{
				string qSql = @"
							SELECT
								p.idPessoa,
								p.dsRazao
							FROM
								pessoas AS p INNER JOIN usuarios AS u ON u.idpessoa = p.idPessoa
							INNER JOIN usuariospermissoes up on up.idusuario = 	u.idusuario
							WHERE (UPPER(p.idCategoria) LIKE '%USU%') ";

				if (sugerirapenasemissores == "1")
					qSql += " AND up.nClassificacao=0 ";

				qSql += " ORDER BY p.dsRazao ";

				dtEmissor = executaQuerySql(qSql, false);

				for (int i = 0; i < dtEmissor.Rows.Count; i++)
				{
					// The (int) cast unboxes the column value, so it throws InvalidCastException
					// when idPessoa is not an Int32, DBNull included. The matching row gets
					// selected='selected'. Because of the inner joins, a person appears once per
					// user and permissions pair.
					options.AppendFormat(((int)dtEmissor.Rows[i]["idPessoa"] == idpessoa) ?
						"<option value='{0}' selected='selected'>{1}</option>" : "<option value='{0}'>{1}</option>",
						dtEmissor.Rows[i]["idPessoa"], System.Net.WebUtility.HtmlEncode(Convert.ToString(dtEmissor.Rows[i]["dsRazao"])));
				}

				return options;
			}
			finally
			{
				options = null;
				dtEmissor.Dispose();
				dtEmissor = null;
			}
		}

		/// <summary>
		/// The LEFT OUTER JOIN keeps persons with no usuarios row and lists a person once per
		/// linked user. The filter is a category containing USUVI or USUVE.
		/// </summary>
		public System.Text.StringBuilder getOptionsVendedores(int idpessoa)
		{
			System.Data.DataTable dtEmissor = new System.Data.DataTable();
			System.Text.StringBuilder options = new System.Text.StringBuilder("<option value='' >Selecione...</option>");
			try
			{
				string qSql = @"
							SELECT
								p.idPessoa,
								p.dsRazao
							FROM
								pessoas AS p LEFT OUTER JOIN
								usuarios AS u ON u.idpessoa = p.idPessoa
							WHERE
								(UPPER(p.idCategoria) LIKE '%USUVI%') OR
                                (UPPER(p.idCategoria) LIKE '%USUVE%') 
							ORDER BY p.dsRazao";

				dtEmissor = executaQuerySql(qSql, false);
				for (int i = 0; i < dtEmissor.Rows.Count; i++)
				{
					options.AppendFormat(((int)dtEmissor.Rows[i]["idPessoa"] == idpessoa) ?
						"<option value='{0}' selected='selected'>{1}</option>" : "<option value='{0}'>{1}</option>",
						dtEmissor.Rows[i]["idPessoa"], System.Net.WebUtility.HtmlEncode(Convert.ToString(dtEmissor.Rows[i]["dsRazao"])));
				}

				return options;
			}
			finally
			{
				options = null;
				dtEmissor.Dispose();
				dtEmissor = null;
			}
		}

		/// <summary>
		/// Overload that writes into the caller's builder. It filters this instance by idUsuario
		/// and calls CarregarObj, then preselects the row whose idPessoa equals this instance's
		/// idpessoa property, not a parameter.
		/// </summary>
		public void getOptionsEmissores(StringBuilder options, int idUsuario)
		{
			System.Data.DataTable dtEmissor = new System.Data.DataTable();
			options.Append("<option value='' >Selecione...</option>");
			try
			{
				// WhereClean must come before addWhere, so that filters left by earlier calls on
				// this object do not combine with idusuario.
				this.WhereClean();
				this.addWhere("idusuario", idUsuario);
				this.CarregarObj();

				string qSql = @"
							SELECT
								p.idPessoa,
								p.dsRazao
							FROM
								pessoas AS p INNER JOIN
								usuarios AS u ON u.idpessoa = p.idPessoa
							WHERE
								(UPPER(p.idCategoria) LIKE '%USU%')
							ORDER BY p.dsRazao";

				dtEmissor = executaQuerySql(qSql, false);
				for (int i = 0; i < dtEmissor.Rows.Count; i++)
				{
					options.AppendFormat(((int)dtEmissor.Rows[i]["idPessoa"] == idpessoa) ?
						"<option value='{0}' selected>{1}</option>" : "<option value='{0}'>{1}</option>",
						dtEmissor.Rows[i]["idPessoa"], System.Net.WebUtility.HtmlEncode(Convert.ToString(dtEmissor.Rows[i]["dsRazao"])));
				}
			}
			finally
			{
				dtEmissor.Dispose();
				dtEmissor = null;
			}
			// The same 100 ms blocking wait as the other appending overloads. It sits after the
			// finally block, so it is skipped when an exception escapes the query.
			Task.Delay(100).Wait();
		}

		public System.Text.StringBuilder GetOptionsComerciais()
		{
			System.Data.DataTable dtComerciais = new System.Data.DataTable();
			System.Text.StringBuilder options = new StringBuilder("<option value=''>Selecione...</option>");
			try
			{
				// Passes classification 5 and false as fechaconexao, the flag
				// getListaPessoasByNClassificacao forwards to executaQuerySql. Unlike the emitter
				// lists, nothing is preselected.
				dtComerciais = this.getListaPessoasByNClassificacao(5, false);

				for (int i = 0; i < dtComerciais.Rows.Count; i++)
				{
					options.Append(string.Format("<option value='{0}'>{1}</option>", dtComerciais.Rows[i]["idPessoa"], dtComerciais.Rows[i]["dsRazao"]));
				}
				return options;
			}
			finally
			{
				options = null;
				dtComerciais.Dispose();
				dtComerciais = null;
			}
		}

		/// <summary>
		/// Appending overload of GetOptionsComerciais; it ends with the same 100 ms wait as the
		/// other void builders.
		/// </summary>
		public void GetOptionsComerciais(StringBuilder options)
		{
			System.Data.DataTable dtComerciais = new System.Data.DataTable();
			options.Append("<option value=''>Selecione...</option>");
			try
			{
				dtComerciais = getListaPessoasByNClassificacao(5, false);

				for (int i = 0; i < dtComerciais.Rows.Count; i++)
				{
					options.Append(string.Format("<option value='{0}'>{1}</option>", dtComerciais.Rows[i]["idPessoa"], dtComerciais.Rows[i]["dsRazao"]));
				}
			}
			finally
			{
				dtComerciais.Dispose();
				dtComerciais = null;
			}
			Task.Delay(100).Wait();
		}

		/// <summary>
		/// Returns emitters of one unit that have sales in VendaMes. idusuario 0 disables the user
		/// filter, because the clause becomes (u.idusuario = 0 OR 0 = 0). idusuario 42 gives
		/// (u.idusuario = 42 OR 42 = 0), which keeps only that user. Both ints are formatted
		/// unquoted.
		/// </summary>
		public System.Data.DataTable ListaEmissorPorUnidade(int idunidade, int idusuario = 0)
		{
			string qSql = string.Format(@"
                            SELECT  distinct p.idpessoa, u.nmusuario
							FROM    pessoas AS p 
									join VendaMes vm on vm.idemissor = p.idpessoa
                                    JOIN usuarios u on u.idpessoa = p.idpessoa
							WHERE   (UPPER(p.idCategoria) LIKE '%USU%') and p.idunidade = {0} AND
                                    (u.idusuario = {1} OR {2} = 0) 
							ORDER BY u.nmusuario", idunidade, idusuario, idusuario);

			return executaQuerySql(qSql, false);
		}

		public List<Dictionary<string, string>> ListaDadosDoUsuario(object idusuario)
		{
			// Returns the row for that idusuario, with nmusuario aliased as nome, or an empty
			// list.
			string qSql = string.Format(@"select idusuario, nmusuario nome
                         from   usuarios
                         where  idusuario = '{0}'", EscapaSql(idusuario));

			return executaQuerySqlList(qSql);
		}

		public List<Dictionary<string, string>> ListaDadosDoUsuario2(object idusuario)
		{
			// Returns up to 100 vendames rows; with no ORDER BY, the server decides which rows
			// come back.
			string qSql = string.Format(@"select top(100) * from vendames ");
			return executaQuerySqlList(qSql);
		}

		/// <summary>
		/// Busca dados do emissor no Banco
		/// </summary>
		/// <param name="emailEmissor">email do emissor</param>
		public List<Dictionary<string, string>> BuscarDadosDoEmissor(string emailEmissor)
		{
			// Uses TOP(1) without ORDER BY, so if several users share the e-mail the server
			// decides which one is returned. There is no flativo filter here. The inner joins drop
			// users whose unit or country row is missing. u.idpessoa is returned twice, as pessoa
			// and as idPessoa.
			string qSql = @"
                SELECT TOP(1) u.idUsuario id,
				        u.nmusuario emissor, 
				        u.dsemail	email, 
				        u.idunidade unidade,
				        u.idpessoa pessoa,
                        u.idpessoa idPessoa,
				        p.dspais pais, uni.flreceptivo
                FROM    usuarios 			u
				        JOIN    unidades	uni	ON uni.idunidade	= u.idunidade
				        JOIN	Paises		p  	ON p.idpais 		= uni.idpais
                WHERE   u.dsemail   =  '" + EscapaSql(emailEmissor) + @"'  
            ";

			return executaQuerySqlList(qSql);
		}

		/// <summary>
		/// Busca dados do emissor no Banco
		/// </summary>
		/// <param name="email">email do emissor</param>
		public Dictionary<string, object> BuscarDadosEmissor(string email, int operadora)
		{
			// Same lookup restricted to active users, returned as object-valued dictionaries. It
			// returns the first row, or an empty dictionary when no user matches.
			string qSql = @"
                SELECT  u.idUsuario id,
				        u.nmusuario emissor, 
				        u.dsemail	email, 
				        u.idunidade unidade,
				        u.idpessoa pessoa,
				        p.dspais pais
                FROM    usuarios 			u
				        JOIN    unidades	uni	ON uni.idunidade	= u.idunidade
				        JOIN	Paises		p  	ON p.idpais 		= uni.idpais
                WHERE   u.dsemail   = '" + EscapaSql(email) + @"' AND
                        flativo     = 1
            ";

			// The second argument, true, is the flag that DadosUsuario passes as fechaConexao.
			System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> dtEmissor = executaQuerySqlListDynamic(qSql, true, false);

			// The duplicate check applies only to operadora 1. For example, two active rows with
			// operadora 1 throw, while the same two rows with operadora 2 return the first.
			if (operadora == 1 && dtEmissor.Count > 1)
				throw new Exception("#Consultor coma mais de um cadastro para o Email: " + email);

			if (dtEmissor.Any())
				return dtEmissor[0];
			else
				return new Dictionary<string, object>();
		}

		public Dictionary<string, object> BuscaEmailEmissor(int idPessoa)
		{
			// idPessoa is an int, so interpolation puts a plain number into the SQL. It returns
			// the person's first row, or an empty dictionary.
			string qSql = $"SELECT IDPESSOA, IDCATEGORIA, DSRAZAO, DSEMAIL FROM PESSOAS WHERE IDPESSOA = {idPessoa}";
			System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> dtEmissor = executaQuerySqlListDynamic(qSql, true, false);

			if (dtEmissor.Any())
				return dtEmissor[0];
			else
				return new Dictionary<string, object>();
		}

		public Dictionary<string, object> BuscarDadosEmissor(int Emissor)
		{
			// Looks up active users by idpessoa instead of e-mail. When a person has several
			// users, the first row is returned, with none of the duplicate check the e-mail
			// overload applies for operadora 1.
			string qSql = $@"
                SELECT  u.idUsuario id,
				        u.nmusuario emissor, 
				        u.dsemail	email, 
				        u.idunidade unidade,
				        u.idpessoa pessoa,
				        p.dspais pais
                FROM    usuarios 			u
				        JOIN    unidades	uni	ON uni.idunidade	= u.idunidade
				        JOIN	Paises		p  	ON p.idpais 		= uni.idpais
                WHERE   u.idpessoa  = {Emissor} AND
                        flativo     = 1
            ";

			System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> dtEmissor = executaQuerySqlListDynamic(qSql, true, false);

			if (dtEmissor.Any())
				return dtEmissor[0];
			else
				return new Dictionary<string, object>();
		}


		/// <summary>
		/// Metodo retorna se a senha do usuario corresponde a senha que ele esta passando
		/// </summary>
		/// <param name="usuario">Id do Usuario</param>
		/// <param name="senha">Senha do Usuario</param>
		public Dictionary<string, object> DadosUsuario(int usuario, string senha, bool fechaConexao = true)
		{
			Dictionary<string, object> scDicAutorizacao = new Dictionary<string, object>();

			// Returns nmusuario and percentualMaximoDesconto when both the id and the password
			// match, otherwise an empty dictionary. usuario is an int and goes in unquoted; the
			// password is escaped.
			string qSql = string.Format(@"
                SELECT 	nmusuario, percentualMaximoDesconto
                FROM	usuarios
                WHERE	idusuario 	= {0} AND
				        dssenha     = '{1}'
            ", usuario, EscapaSql(senha));

			// fechaConexao is forwarded unchanged as the second argument.
			System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> dtUsuarioSenha = executaQuerySqlListDynamic(qSql, fechaConexao, false);
			if (dtUsuarioSenha.Any())
			{
				scDicAutorizacao = dtUsuarioSenha[0];
			}
			return scDicAutorizacao;
		}

		/// <summary>
		/// Busca dados do emissor no Banco
		/// </summary>
		/// <param name="email">email do emissor</param>
		public Dictionary<string, object> PegarDadosEmissor(string email, int operadora)
		{
			// Runs the same query as BuscarDadosEmissor(string, int) plus dsiata, with the aliases
			// IdUsuario, Nome, Email, Unidade, Id, Pais and Sigla. Id holds idpessoa, not
			// idusuario. The operadora duplicate check works the same way.
			string qSql = @"
                SELECT  u.idUsuario IdUsuario,
				        u.nmusuario Nome, 
				        u.dsemail	Email, 
				        u.idunidade Unidade,
				        u.idpessoa Id,
				        p.dspais Pais,
				        p.dsiata Sigla
                FROM    usuarios 			u
				        JOIN    unidades	uni	ON uni.idunidade	= u.idunidade
				        JOIN	Paises		p  	ON p.idpais 		= uni.idpais
                WHERE   u.dsemail   = '" + EscapaSql(email) + @"' AND
                        flativo     = 1
            ";

			System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>> dtEmissor = executaQuerySqlListDynamic(qSql, true, false);

			if (operadora == 1 && dtEmissor.Count > 1)
				throw new Exception("#Consultor coma mais de um cadastro para o Email: " + email);

			if (dtEmissor.Any())
				return dtEmissor[0];
			else
				return new Dictionary<string, object>();
		}

		/// <summary>
		/// Escapa as aspas simples de um valor usado em literal SQL
		/// </summary>
		private static string EscapaSql(object valor)
		{
			// Doubles each single quote so the value stays inside a quoted SQL literal; D'Avila
			// becomes D''Avila. Convert.ToString turns null into an empty string. %, _ and [ are
			// left untouched, so they keep their LIKE meaning.
			return Convert.ToString(valor).Replace("'", "''");
		}

	}

}
