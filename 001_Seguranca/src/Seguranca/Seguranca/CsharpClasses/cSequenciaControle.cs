/*
 * Issues sequence numbers for different procedures by inserting a row into the SequenciaControle
 * table through the cGeradorSql base and returning the base's chave. Each static generator builds
 * an instance bound to the caller's transaction and sets dsprocedimento to a fixed label for its
 * procedure. It then calls Insert with the user id and only after that reads chave, so the
 * returned number depends on Insert having run first.
 */
using System.Data.SqlClient;

namespace Seguranca
{
    public class cSequenciaControle : cGeradorSql
    {
        public cSequenciaControle()
            : base("SequenciaControle")
        {
        }

        public cSequenciaControle(SqlTransaction ttransacao)
            : base("SequenciaControle")
        {
            // A null transaction leaves the base connection as the base constructor set it.
            // Otherwise both the transaction and its own connection are stored, so the base has a
            // matching pair to run the insert on.
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        public static int gerarSeqVenda(SqlTransaction transacao, int? idUsuario)
        {
            cSequenciaControle seq = new cSequenciaControle(transacao);
            seq.addCampo("dsprocedimento", "Venda", true);
            seq.Insert(idUsuario);
            // chave is read only after Insert; read before it, it would hold whatever value the
            // new instance started with.
            return seq.chave;
        }

        public static int gerarSeqInclusaoTitulo(SqlTransaction transacao, int? idUsuario)
        {
            cSequenciaControle seq = new cSequenciaControle(transacao);
            seq.addCampo("dsprocedimento", "Inclusão titulo", true);
            seq.Insert(idUsuario);
            return seq.chave;
        }

        public static int gerarSeqAtendimento(SqlTransaction transacao, int? idUsuario)
        {
            cSequenciaControle seq = new cSequenciaControle(transacao);
            seq.addCampo("dsprocedimento", "Atendimento", true);
            seq.Insert(idUsuario);
            return seq.chave;
        }

        public static int gerarSeqFaturaConferencia(SqlTransaction transacao, int? idUsuario)
        {
            cSequenciaControle seq = new cSequenciaControle(transacao);
            seq.addCampo("dsprocedimento", "Fatura Conferencia", true);
            seq.Insert(idUsuario);
            return seq.chave;
        }

        public static int geraSeqBoleto(SqlTransaction transacao, int? idUsuario)
        {
            cSequenciaControle seq = new cSequenciaControle(transacao);
            seq.addCampo("dsprocedimento", "Boleto", true);
            seq.Insert(idUsuario);
            return seq.chave;
        }



    }
}
