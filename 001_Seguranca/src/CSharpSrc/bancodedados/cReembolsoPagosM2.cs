/*
 * Maps the reembolsos_pagosM2 table, whose idReembolso Atributo marks as primary key, to a refund
 * item (idItem).
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cReembolsoPagosM2 : cGeradorSql
    {
        #region Campos
        [Atributo(IsPk = true)]
        public int idReembolso { get; set; }

        public int idItem { get; set; }

        #endregion

        public cReembolsoPagosM2() : base("reembolsos_pagosM2", null, "")
        {
        }

        /// <summary>
        /// A non-null transaction and its connection are stored on the instance.
        /// </summary>
        public cReembolsoPagosM2(SqlTransaction ttransacao) : base("reembolsos_pagosM2")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }
    }
}
