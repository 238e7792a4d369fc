/*
 * Maps the SequenciaEscala table, with idEscala marked as key and idUsuario as foreign key. It
 * produces escala numbers by inserting a row through InsertObj inside the caller's transaction and
 * returning chave.
 */
using System;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cSequenciaEscala : cGeradorSql
    {
        [Atributo(IsPk = true)]
        public int idEscala { get; set; }
        [Atributo(IsFk = true)]
        public int idUsuario { get; set; }
        public int idStatusServicoEscala { get; set; }

        public cSequenciaEscala()
            : base("SequenciaEscala")
        {

        }

        public cSequenciaEscala(SqlTransaction ttransacao)
            : base("SequenciaEscala")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Gera sequencia de codigos para numero de escala
        /// </summary>
        /// <returns></returns>
        public int GeraSequenciaEscala(SqlTransaction transacao, int? idUsuario)
        {
            // A fresh instance is built on the given transaction; the instance the method is
            // called on is left unchanged.
            cSequenciaEscala seq = new cSequenciaEscala(transacao);
            // Convert.ToInt32 turns a null int? into 0, so a missing user is stored as 0 instead
            // of throwing.
            seq.idUsuario = Convert.ToInt32(idUsuario);
            seq.InsertObj(idUsuario, true);
            return seq.chave;
        }
    }
}
