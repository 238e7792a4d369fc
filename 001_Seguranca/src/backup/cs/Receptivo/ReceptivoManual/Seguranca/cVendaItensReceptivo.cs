/*
 * Checks whether a user may grant a sales discount and looks up the discount already applied
 * through payment links. ValidarDesconto authenticates the user through cUsuario, then compares
 * the requested percentages with that user's stored maximum. BuscarDescontoLinkPagamentos
 * delegates to cPagamentosPixPagSeguro on the class's transaction. Both read their inputs from a
 * ParametrosDesconto passed by reference.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Seguranca
{
    public partial class cVendaItensReceptivo : cGeradorSql
    {

        /// <summary>
        /// Each failed rule throws an Exception whose message begins with '#', and returning
        /// normally means the discount passed. When f.automatico is true, only the justification
        /// rule applies.
        /// </summary>
        private void ValidarDesconto(SqlTransaction _transacao, decimal _desconto, Dictionary<string, object> totalVenda, decimal _percentualDesconto, ref ParametrosDesconto f)
        {
            cUsuario usuario = new cUsuario(_transacao);
            Dictionary<string, object> dadosUsuario = usuario.DadosUsuario(f.usuario, f.senha, false);

            if (!dadosUsuario.Any() && !f.automatico)
            {
                throw new Exception("#Senha inválida");
            }

            // A stored maximum of zero blocks every manual discount. Otherwise, with a maximum of
            // 10, a 12% amount-derived percentage fails the next check, and a 12% requested
            // percentage fails the one after.
            if (!f.automatico && (dynamic)dadosUsuario["percentualMaximoDesconto"] == 0)
            {
                throw new Exception("#Usuário não tem percentual cadastrado para desconto.");
            }

            if (!f.automatico && _desconto > 0 && _percentualDesconto > (dynamic)dadosUsuario["percentualMaximoDesconto"])
            {
                throw new Exception(string.Format("#Percentual do valor informado: {0} - percentual máximo permitido: {1}%", _percentualDesconto, dadosUsuario["percentualMaximoDesconto"]));
            }

            if (!f.automatico && f.percentualDesconto > 0 && f.percentualDesconto > (dynamic)dadosUsuario["percentualMaximoDesconto"])
            {
                throw new Exception(string.Format("#Percentual máximo permitido: {0}%", dadosUsuario["percentualMaximoDesconto"]));
            }

            if (string.IsNullOrEmpty(f.justificativa))
            {
                throw new Exception("#Campo justificativa obrigatório.");
            }
        }

        private decimal BuscarDescontoLinkPagamentos(ref ParametrosDesconto f)
        {
            cPagamentosPixPagSeguro linkPagamentos = new cPagamentosPixPagSeguro(trasacao);
            return linkPagamentos.BuscarDescontoLinkPagamentos(f.venda, false);
        }


        public class Codigo
        {
            public int idVenda { get; set; }
            public int idItem { get; set; }
            public int idSeqItens { get; set; }
            public string chave { get; set; }
        }

        private struct ParametrosDesconto
        {
            public int usuario;
            public string senha;
            public bool automatico;
            public decimal percentualDesconto;
            public string justificativa;
            public cVendaItensReceptivo cls;
            public int venda;
        }
    }
}
