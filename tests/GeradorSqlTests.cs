/*
 * Checks that a record inserted through InsertObj with its transaction flag set is kept after
 * fechaTransacao and discarded after cancelaTransacao. Each pass uses its own invoice number, so
 * the count query tells the two outcomes apart.
 */
using System;
using Seguranca;
using Xunit;

namespace Tests
{
    [Collection("api")]
    public class GeradorSqlTests
    {
        public GeradorSqlTests(Servicos servicos) { }

        // What the jobs write in a transaction (InsertObj with usaTransacao) stays only when fechaTransacao confirms it.
        [Fact]
        public void GravacaoNaTransacaoSoFicaQuandoConfirmada()
        {
            foreach (var confirma in new[] { false, true })
            {
                var enviada = new cFaturasEnviadas { idCliente = 7001, fatura = confirma ? 700011 : 700010, email = "transacao@cliente.example", dataEnvio = DateTime.Now, vencimento = DateTime.Today };
                // The id is already assigned inside the open transaction, before either commit or
                // rollback.
                enviada.InsertObj(1, true);
                Assert.True(enviada.idFaturaEnviada > 0);
                if (confirma) enviada.fechaTransacao(); else enviada.cancelaTransacao();
                Assert.Equal(confirma ? 1 : 0, Convert.ToInt32(Servicos.Escalar("SELECT COUNT(*) FROM FaturasEnviadas WHERE fatura = " + enviada.fatura)));
            }
        }
    }
}
