/*
 * Maps one row of the FaturasNaoEnviadas table with the same fields as FaturaEnviadas apart from
 * the overdue flag, and adds no behaviour of its own.
 */
using Seguranca;
using System;
using System.Web;
using System.Data.SqlClient;

namespace API.Model
{
    public class FaturasNaoEnviadas : cGeradorSql
    {
        /// <summary>
        /// Atributo marks this as the primary key; the name idFaturaEnviada is kept as it stands.
        /// </summary>
        [Atributo(IsPk = true)]
        public int idFaturaEnviada { get; set; }
        [Atributo(IsFk = true)]
        public int idCliente { get; set; }
        public string email { get; set; }
        public DateTime dataEnvio { get; set; }
        public int fatura { get; set; }
        public string tipoFatura { get; set; }
        public DateTime vencimento { get; set; }
        public string documento { get; set; }

        public FaturasNaoEnviadas() : base("FaturasNaoEnviadas", null, "") { }

        /// <summary>
        /// A given transaction and its connection are stored in the inherited fields.
        /// </summary>
        public FaturasNaoEnviadas(SqlTransaction ttransacao) : base("FaturasNaoEnviadas")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
