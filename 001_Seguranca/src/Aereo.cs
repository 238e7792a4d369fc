using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cAereo : cGeradorSql
	{

		#region id

		[Atributo(IsPk=true)]
		public Int32 idaereo{get;set;}

		#endregion

		#region Constructors

		public cAereo() : base ("Aereo") { }

		/// <summary>
		/// Copies the transaction and its connection into the inherited fields; a null transaction
		/// leaves both as the base constructor set them.
		/// </summary>
		public cAereo(SqlTransaction ttransacao) : base ("Aereo")
		{
			if (ttransacao != null)
				{
					trasacao = ttransacao;
					conexao = ttransacao.Connection;
				}
		}

		#endregion

		public string domingoIN {get; set;}
        public string domingoOUT {get; set;}
        public string quartaIN {get; set;}
        public string quartaOUT {get; set;}
        public string quintaIN {get; set;}
        public string quintaOUT {get; set;}
        public string sabadoIN {get; set;}
        public string sabadoOUT {get; set;}
        public string segundaIN {get; set;}
        public string segundaOUT {get; set;}
        public string sextaIN {get; set;}
        public string sextaOUT {get; set;}
        public string tercaIN {get; set;}
        public string tercaOUT {get; set;}
		public string tipo {get; set;}
		public string voo {get; set;}
		public string aeroporto {get; set;}


        /// <summary>
        /// Returns every row, highest idaereo first.
        /// </summary>
        public List<Dictionary<string, string>> ListaDadosTabela()
        {
            var query = $@"
                SELECT  *
                FROM    Aereo
                ORDER BY idaereo desc
            ";

            return executaQuerySqlList(query, true);
        }



        public List<Dictionary<string, string>> CarregarDadosAereo(int idaereo)
        {
            var query = $@"
                SELECT  *
                FROM    Aereo
                WHERE   idaereo = {idaereo}
            ";

            return executaQuerySqlList(query, true);
        }

		        /// <summary>
		        /// diaDaSemana picks which weekday column comes back as hora, for example
		        /// "quartaIN" becomes [quartaIN]; term matches anywhere inside voo and tipo must
		        /// match exactly.
		        /// </summary>
		        public List<Dictionary<string, string>> AutoCompletePorTipo(string term, string diaDaSemana, string tipo)
        {
            var query = @"
                SELECT  voo label, " + Coluna(diaDaSemana) + @" hora, aeroporto
                FROM    Aereo
                WHERE   voo like '%" + Texto(term) + @"%'                        
						AND	tipo    = '" + Texto(tipo) + @"'
                order by voo
            ";

            return executaQuerySqlList(query, true);
        }
		
		public List<Dictionary<string, string>> BuscaHoradoVoo(string voo, string diaDaSemana)
		{
			var query = @"
                SELECT  " + Coluna(diaDaSemana) + @" hora
                FROM    aereo
                WHERE   voo     =   '" + Texto(voo) + @"'
            ";

            return executaQuerySqlList(query, true);
		}

		/// <summary>
		/// Doubles single quotes so the value stays inside its SQL string literal, for example
		/// O'Hare becomes O''Hare.
		/// </summary>
		private static string Texto(string valor)
		{
			return (valor ?? "").Replace("'", "''");
		}

		/// <summary>
		/// Brackets the name and doubles any closing bracket, so "a]b" becomes [a]]b] and is still
		/// read as one identifier.
		/// </summary>
		private static string Coluna(string nome)
		{
			return "[" + (nome ?? "").Replace("]", "]]") + "]";
		}
	}
}
