/*
 * Maps rows of the API table: an integer key marked as primary key plus active flag, cnpj, company
 * and url. Constructors bind it to the table name alone, with a connection string, or to an open
 * transaction.
 */
using System;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cAPI : cGeradorSql
	{

		#region id

		[Atributo(IsPk=true)]
		public Int32 idapi{get;set;}

		#endregion

		#region Constructors

		public cAPI() : base ("API") { }

		public cAPI(string conexaoBancodedados) : base ("API", null, conexaoBancodedados) { }

		public cAPI(SqlTransaction ttransacao) : base ("API")
		{
			if (ttransacao != null)
				{
					trasacao = ttransacao;
					conexao = ttransacao.Connection;
				}
		}

		#endregion

		public bool ativo {get;set;}
		public string cnpj {get;set;}
		public string empresa {get;set;}
		public string url {get;set;}


	}
}
