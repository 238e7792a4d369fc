namespace Seguranca
{
    // Lâminas pedidas pelas agências.
    public class cLaminaRequisicoes : cGeradorSql
    {
        public cLaminaRequisicoes() : base("laminarequisicoes") { }

        // A transação abre no primeiro uso de trasacao; fechaTransacao grava.
        public void iniciaTransacao()
        {
            var transacao = trasacao;
        }
    }
}
