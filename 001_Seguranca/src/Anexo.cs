/*
 * Reads attachment rows from the anexos table by attachment, person, service record or sale id and
 * returns them as DataTables. Each lookup formats its id through Valor before the text goes to the
 * inherited query runner.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cAnexo : cGeradorSql
	{
		public Int32  idAnexo { get; set; }
		public string dsNomeArquivo{ get; set; }
		public string fileName{ get; set; } 
		public Int32 idPessoa{ get; set; } 
		public Int32 idVenda{ get; set; }
		#region Constructors
		public cAnexo() : base ("anexos"){ }

		public cAnexo(SqlTransaction ttransacao) : base ("anexos")
		{
			if (ttransacao != null)
				{
					trasacao = ttransacao;
					conexao = ttransacao.Connection;
				}
		}

		#endregion

		public DataTable getAnexoById(object idAnexo)
		{
			string query = @"SELECT * FROM anexos WHERE idAnexo = {0}";
			query = string.Format(query, Valor(idAnexo));
			return executaQuerySql(query, true);
		}

		public DataTable getAllByUser(object idpessoa)
		{
			string query = @"SELECT * FROM anexos WHERE idPessoa = {0}";
			query = string.Format(query, Valor(idpessoa));
			return executaQuerySql(query, true);
		}
		
		public DataTable getAnexosAtendimento(object idatendimento)
		{
			string query = @"select idAnexo, dsNomeArquivo, fileName, idAtendimento from anexos where idAtendimento = {0}";
			query = string.Format(query, Valor(idatendimento));
			return executaQuerySql(query, true);
		}

        public DataTable getAllByVenda(object idVenda)
        {
            string query = @"SELECT * FROM anexos WHERE idVenda = {0}";
            query = string.Format(query, Valor(idVenda));
            return executaQuerySql(query, true);
        }

		/// <summary>
		/// Numbers are written in invariant culture, so decimal 1.5 gives 1.5 in every locale. Any
		/// other value, even the string "7", is quoted as '7' with inner quotes doubled. Null
		/// becomes NULL, and a comparison such as idAnexo = NULL matches no row under standard SQL
		/// null comparison.
		/// </summary>
		private static string Valor(object valor)
		{
			if (valor == null)
				return "NULL";
			if (valor is int || valor is long || valor is short || valor is decimal)
				return Convert.ToString(valor, CultureInfo.InvariantCulture);
			return "'" + valor.ToString().Replace("'", "''") + "'";
		}
    }
}
