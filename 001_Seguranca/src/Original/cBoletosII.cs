/*
 * Maps the boletos table through the Atributo marks on its properties: idboleto is the key, and
 * bank, account, origin entry, person and user are foreign keys. InserBoleto fills the cBoletos
 * object passed in, not this instance, with column values. It inserts that object and returns the
 * key the object reports through chave.
 */
using System;
using System.Data.SqlClient;


namespace Seguranca
{
    /// <summary>
    /// Classe que representa um objeto da tabela boletos
    /// </summary>
    public class cBoletosII : cGeradorSql
    {
        /// <summary>
        /// Atributos do banco de dados
        /// </summary>
        [Atributo(IsPk = true)]
        public long idboleto { get; set; }
        [Atributo(IsFk = true)]
        public int idbanco { get; set; }
        [Atributo(IsFk = true)]
        public int idconta { get; set; }
        [Atributo(IsFk = true)]
        public long idlancorigem { get; set; }
        [Atributo(IsFk = true)]
        public int idpessoa { get; set; }
        [Atributo(IsFk = true)]
        public int idusuario { get; set; }

        public DateTime dtpagamento { get; set; }
        public DateTime dtprocessamento { get; set; }
        public DateTime dtvencimento { get; set; }
        public int flpago { get; set; }
        public int nrnsnumero { get; set; }
        public decimal vlboleto { get; set; }
        public decimal vlpagamento { get; set; }


        /// <summary>
        /// Construtor Sem Transação
        ///
        /// </summary>
        public cBoletosII() :
            base("boletos", null, "")
        {

        }

        /// <summary>
        /// Construtor com Transação
        /// </summary>
        /// <param name="ttransacao">Transação</param>
        public cBoletosII(SqlTransaction ttransacao) :
            base("boletos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// Grava boleto em banco de dados
        /// </summary>
        public int InserBoleto(cBoletos oBoleto, cBancos banco, int nrnsnumero, DateTime dtvencimento, decimal TotlFatura, string cliente, object idusuario, object idmepresa)
        {

            oBoleto.addCampo("idbanco", banco.idbanco, true);
            oBoleto.addCampo("nrnsnumero", nrnsnumero, true);
            oBoleto.addCampo("dtvencimento", dtvencimento, true);
            oBoleto.addCampo("vlboleto", TotlFatura, true);
            // The processing date is sent as today's date string in yyyy-MM-dd form, with no time
            // of day. The cliente text goes to idpessoa and idmepresa goes to idunidade.
            oBoleto.addCampo("dtprocessamento", DateTime.Today.ToString("yyyy-MM-dd"), true);
            oBoleto.addCampo("idpessoa", cliente, true);
            oBoleto.addCampo("idunidade", idmepresa, true);
            oBoleto.addCampo("idusuario", idusuario, true);
            // Convert.ToInt32 turns a null idusuario into 0 and throws FormatException for
            // non-numeric text before Insert is called.
            oBoleto.Insert(Convert.ToInt32(idusuario));

            return oBoleto.chave;
        }

    }

}
