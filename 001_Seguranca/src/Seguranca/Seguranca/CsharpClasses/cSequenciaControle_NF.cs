/*
 * Follows the same insert-then-read-chave pattern as cSequenciaControle, but against the
 * SequenciaControle_NF table and with the dsprocedimento text supplied by the caller.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cSequenciaControle_NF : cGeradorSql
    {
        public cSequenciaControle_NF()
            : base("SequenciaControle_NF")
        {
        }

        public cSequenciaControle_NF(SqlTransaction ttransacao)
            : base("SequenciaControle_NF")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public static int gerarSeqNotaFiscal(SqlTransaction transacao, int? idUsuario, string dscliente)
        {
            cSequenciaControle_NF seq = new cSequenciaControle_NF(transacao);
            // dscliente is passed to addCampo exactly as received, so each sequence row records
            // whatever text the caller gave.
            seq.addCampo("dsprocedimento", dscliente, true);
            seq.Insert(idUsuario);
            return seq.chave;
        }
    }
}
