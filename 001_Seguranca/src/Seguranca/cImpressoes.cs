/*
 * Records a print event (form name, user id and print time) through the cGeradorSql base, which is
 * given "impressoes". The transaction constructor stores the caller's transaction and its
 * connection in inherited fields.
 */
using System;
using System.Data.SqlClient;


namespace Seguranca
{
    public class cImpressoes : cGeradorSql
    {
        public int idImpressoes
        {
            get; set;
        }

        public DateTime dtHoraImpressao
        {
            get; set;
        }

        public int idusuario
        {
            get; set;
        }

        public string nomeformulario
        {
            get; set;
        }

        public cImpressoes() : base("impressoes", null, "")
        {
        }

        public cImpressoes(SqlTransaction ttransacao) : base("impressoes")
        {
            // A null transaction leaves those inherited fields as the base constructor set them.
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }
        /// <summary>
        /// Works on the instance passed in, not on this one: it adds the three fields to that
        /// instance, then calls Insert with idusuario.
        /// </summary>
        public void InserirLogDeImpressao(cImpressoes cImpressoes)
        {            
            cImpressoes.addCampo("nomeformulario", cImpressoes.nomeformulario, true);
            // The property idusuario is stored under the column name idUsuarioImpressao.
            cImpressoes.addCampo("idUsuarioImpressao", cImpressoes.idusuario, true);
            cImpressoes.addCampo("dtHoraImpressao", cImpressoes.dtHoraImpressao, true);
            cImpressoes.Insert(cImpressoes.idusuario);
        }
    }
}
