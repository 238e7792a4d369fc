/*
 * Produces a payment slip file. geraboleto loads the bank row by idbanco, builds slip text only
 * for bank number 237, and passes the text to GravaBoletos. GravaBoletos writes it to the system
 * temp folder under a new GUID name and stores that name in the fileName field. geraboleto then
 * returns the field, so the write must finish before the name is read, and each call replaces the
 * previous name on the instance.
 */
using System;
using System.Data;
using System.Web;
using System.Data.SqlClient;
using System.IO;

namespace Seguranca
{
    public class cBoletosNovo : cGeradorSql
    {
        private string fileName;

        DataTable dtBanco = new DataTable();

        /// <summary>
        /// Construtor Sem Transação
        /// </summary>
        public cBoletosNovo() :
            base("boletos", null, "")
        {

        }

        /// <summary>
        /// Construtor com Transação
        /// </summary>
        /// <param name="ttransacao">Transação</param>
        public cBoletosNovo(SqlTransaction ttransacao) :
            base("boletos")
        {
            if (ttransacao != null)
            {
                trasacao = ttransacao;
                conexao = ttransacao.Connection;
            }
        }

       
        public string geraboleto(int idbanco, int idpessoa, DateTime dtVencimento, decimal vlBoleto, int idusuario)
        {
            cBancos oBancos = new cBancos();
            oBancos.addWhere("idbanco", idbanco);
            string leti = "";


            // CarregarObj fills properties such as nrbanco from the filter set by addWhere. For
            // any bank number other than 237 the slip text stays empty, and an empty file is still
            // written.
            oBancos.CarregarObj();

            //HTML Boleto Bradesco

            if (oBancos.nrbanco == 237)
            {
                leti = montaBoletoBradesco(oBancos, idpessoa, dtVencimento, vlBoleto, idusuario);
            }



            GravaBoletos(leti);
            return fileName;
        }

        /// <summary>
        /// Grava HTML No Servidor Temporario e Deixa 
        /// Disponivel Para Montagem de Arquivos
        /// </summary>
        private void GravaBoletos(string htmlBoleto)
        {

            // The N format gives 32 hex digits without hyphens. The returned name has no folder,
            // so readers must combine it with Path.GetTempPath themselves.
            fileName = Guid.NewGuid().ToString("N") + ".txt";

            string UsualTemp = "";
            UsualTemp = Path.GetTempPath();

            //Verifica se Diretorio Existe, caso contrario cria diretorio
            DirectoryInfo VerificaDiretorio = new DirectoryInfo(UsualTemp);
            if (!VerificaDiretorio.Exists)
            {
                Directory.CreateDirectory(UsualTemp);
            }

            using (StreamWriter html = new StreamWriter(UsualTemp + fileName, true))
            {
                html.Write(htmlBoleto);
            }
        }

        /// <summary>
        /// Montagem Remessa Bradesco
        /// </summary>
        private void montaArquivoRemessaBradesco()
        {
            cBoletosNovo objBanco = new cBoletosNovo();
        }

        private string montaBoletoBradesco(cBancos objBanco, int idpessoa, DateTime dtVencimento, decimal vlBoleto, int iduser)
        {
            string retornaBoletoBradesco = " ";
            return retornaBoletoBradesco;
        }

    }

    
}
