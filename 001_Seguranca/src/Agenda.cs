/*
 * Loads calendar entries for a scheduling view by joining agenda rows to their person in pessoas.
 * The columns are renamed to id, idpaciente, paciente, title, start, end and color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Net.Http;
using Newtonsoft.Json;

namespace Seguranca
{
    public class cAgenda : cGeradorSql
	{

		#region id

		[Atributo(IsPk=true)]
		public Int32 idagenda{get;set;}

		#endregion

		#region Constructors

		public cAgenda() : base ("agenda") { }

		public cAgenda(SqlTransaction ttransacao) : base ("agenda")
		{
			if (ttransacao != null)
				{
					trasacao = ttransacao;
					conexao = ttransacao.Connection;
				}
		}

		#endregion

		[Atributo(IsFk=true)]
		public Int32 idpessoa{get;set;}
		public string cor {get;set;}
		public DateTime final {get;set;}
		public DateTime inicial {get;set;}
		public string title {get;set;}

		public List<Dictionary<string, string>> CarregarAgenda()
		{
			// The inner join drops agenda rows whose idpessoa has no match in pessoas, and there
			// is no WHERE clause, so all matched rows return. end is quoted because END is a
			// reserved word in T-SQL.
			var query = $@" select  idagenda id,
					                    p.idpessoa idpaciente,
				                        p.dsrazao paciente,
					                    title as title,
					                    dbo.ConverterDataHora(inicial, 120) start,
					                    dbo.ConverterDataHora(final  , 120) 'end',
					                    cor color
                            from    agenda ag
					                    join pessoas p on p.idpessoa = ag.idpessoa";

			return executaQuerySqlList(query, true);
		}
	}
}
