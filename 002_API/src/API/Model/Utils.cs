using API.Model;
using Seguranca;
using System;
using System.Data.SqlClient;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;
using static API.Model.InfoTravel;
using System.Net;

using System.Configuration;

namespace API.Model
{
    public static class Utils
    {
        /// <summary>
        /// Sends msg by email with the status code appended. Nothing is thrown.
        /// </summary>
        public static void debug(string onde, string msg, HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            Email email = new Email();
            email.EmailDebug(onde, $"{msg} - {statusCode}");
        }

        /// <summary>
        /// Recebe o objeto Booking do B2b, devolve uma menssage com a stastus String dentro do content da mensage 
        /// Envia também um email para o fornecedor ou cliente que realizou a operação com a mensagem de erro
        /// </summary>
        /// <param name="booking"></param>
        /// <param name="msg"></param>
        /// <param name="statusCode"></param>
        public static void OnException(BookingDetail booking, string msg, HttpStatusCode statusCode)
        {
            DateTime.Now.ToString("hh:mm:ss");
            HttpResponseMessage erro = new HttpResponseMessage(statusCode);
            erro.Content = new StringContent(msg, Encoding.UTF8, "text/plain");
            erro.StatusCode = statusCode;

            if (ValidarHoraDeEnvio())
            {
                Email email = new Email();
                email.EnviarAvisoDeErro(booking.attendant.email, $"Reserva: {booking.id} - {msg} - {statusCode}");
            }

            // Static fields: the last failure overwrites them for every caller.
            IntegracaoFenvaVex.Menssagem = $"Reserva: {booking.id} - {msg} - {statusCode}";
            IntegracaoFenvaVex.StatusCode = statusCode;
            throw new HttpResponseException(erro);
        }

        /// <summary>
        /// Sobrecarga que recebe o objeto ReservaFenvaVex, devolve uma menssage com a stastus String dentro do content da mensage 
        /// </summary>
        /// <param name="reserva"></param>
        /// <param name="msg"></param>
        /// <param name="statusCode"></param>
        public static void OnException(IntegracaoFenvaVex.ReservaFenvaVex reserva, string msg, HttpStatusCode statusCode)
        {
            DateTime.Now.ToString("hh:mm:ss");
            HttpResponseMessage erro = new HttpResponseMessage(statusCode);
            erro.Content = new StringContent(msg, Encoding.UTF8, "text/plain");
            erro.StatusCode = statusCode;

            if (ValidarHoraDeEnvio())
            {
                Email email = new Email();
                email.EnviarAvisoDeErro(reserva.Consultor.Email, $"Reserva: {reserva.Id} - {msg} - {statusCode}");
            }

            IntegracaoFenvaVex.Menssagem = $"Reserva: {reserva.Id} - {msg} - {statusCode}";
            IntegracaoFenvaVex.StatusCode = statusCode;
            throw new HttpResponseException(erro);
        }
        /// <summary>
        /// Bloqueio para e-mails de erro em um momento para um horario especifico para não ficar bombardeando com muitos e-mails
        /// </summary>
        /// <returns></returns>
        private static bool ValidarHoraDeEnvio()
        {
            bool Envio = false;

            TimeSpan[] horaDeEnvio = {
                new TimeSpan(09,00,00), new TimeSpan(12,00,00), new TimeSpan(15,00,00), new TimeSpan(18,00,00), new TimeSpan(21,00,00)
            };

            // Paired by index with horaDeEnvio, so both arrays must keep the same length and
            // order.
            TimeSpan[] horaDeEnvioMaxi = {
                new TimeSpan(09,20,00), new TimeSpan(12,20,00), new TimeSpan(15,20,00), new TimeSpan(18,20,00), new TimeSpan(21,20,00)
            };

            TimeSpan horaAtual = DateTime.Now.TimeOfDay;

            for (int i = 0; i < horaDeEnvio.Length; i++)
            {
                if (horaDeEnvio[i] <= horaAtual && horaAtual <= horaDeEnvioMaxi[i])
                {
                    Envio = true;
                    break;
                }
            }

            return Envio;
        }
        /// <summary>
        /// Sobrecarga 
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="statusCode"></param>
        public static void OnException(string msg, HttpStatusCode statusCode, bool enviarEmail = true)
        {
            HttpResponseMessage erro = new HttpResponseMessage(statusCode);
            
            erro.Content = new StringContent(msg ?? "", Encoding.UTF8, "text/plain");
            
            erro.StatusCode = statusCode;
            IntegracaoFenvaVex.Menssagem = $"Erro ao importar reserva - {msg} - {statusCode}";
            IntegracaoFenvaVex.StatusCode = statusCode;

            if (enviarEmail)
            {
                Email email = new Email();
                email.EnviarAvisoDeErro("", $"Erro ao importar reserva - {msg} - {statusCode}");


            }

            throw new HttpResponseException(erro);
           
        }

        /// <summary>
        /// Constroi uma resposta usando HttpResponseMessage com base no status e no texto
        /// </summary>
        /// <param name="statusCode"> O que deseja retornar de status http</param>
        /// <param name="msg">uma string com conteudo que deseja retornar</param>
        /// <returns></returns>
        public static HttpResponseMessage retorno(HttpStatusCode statusCode = HttpStatusCode.OK, string msg = "")
        {
            var retorno = new HttpResponseMessage(statusCode)
            {
                Content = new StringContent(msg, Encoding.UTF8, "text/plain"),
                StatusCode = statusCode
            };
            return retorno;
        }

        /// <summary>
        /// Sobrecarga que recebe o VendaAfiliado, devolve uma menssage com a stastus String dentro do content da mensage
        /// </summary>
        /// <param name="reserva"></param>
        /// <param name="msg"></param>
        /// <param name="statusCode"></param>
        public static void OnException(VendaAfiliados reserva, string msg, HttpStatusCode statusCode)
        {
            HttpResponseMessage erro = new HttpResponseMessage(statusCode);
            erro.Content = new StringContent(msg, Encoding.UTF8, "text/plain");
            erro.StatusCode = statusCode;

            Email email = new Email();
            email.EnviarAvisoDeErro("", $"Reserva: {reserva.OS} - {msg} - {statusCode}");
            
            IntegracaoFenvaVex.Menssagem = $"Reserva: {reserva.OS} - {msg} - {statusCode}";
            IntegracaoFenvaVex.StatusCode = statusCode;
            throw new HttpResponseException(erro);
        }
        public static string BuscarEmailSuporte()
        {
            return funcoes.BuscarEmailSuporte();
        }
        public static string BuscarServidor()
        {
            return funcoes.BuscarServidor();
        }
        /// <summary>
        /// Appends to ~/LogAPI/log.txt and writes a blank line after each entry. It needs
        /// HttpContext.Current, so it only works inside a request.
        /// </summary>
        public static void DebugLog(string local, string msg)
        {
            System.IO.StreamWriter file = new System.IO.StreamWriter(HttpContext.Current.Server.MapPath("~/LogAPI/log.txt"), true);
            string mensagem = $"{DateTime.Now}  -  | {local} | - {msg}";

            file.WriteLine(mensagem);
            file.WriteLine("");
            file.Close();
        }


        /// <summary>
        /// Como a API calcula o desconto
        /// </summary>
        /// <param name="operador"></param>
        /// <param name="valorItem"></param>
        /// <param name="descontoPromocional"></param>
        /// <returns></returns>
        public static decimal CalcularDescontoItem(string operador, decimal valorItem, decimal descontoPromocional)
        {
            decimal resultado = 0.00M;
            switch (operador)
            {
                case "*":
                    // Math.Round on decimal rounds midpoints to even, so 0.125 becomes 0.12.
                    resultado = valorItem - Math.Round((valorItem) * descontoPromocional, 2);
                    break;
                case "/":
                    resultado = valorItem - Math.Round((valorItem) / descontoPromocional, 2);
                    break;
                default:

                    break;
            }
            return resultado;
        }

        public static void GravarErro(string mensagem)
        {
            funcoes.GravarErro(mensagem);
        }

        /// <summary>
        /// Matches on dssigla and flativo = 1. Throws when no active row exists, so callers get
        /// either a loaded record or an exception.
        /// </summary>
        public static cWS DadosAPI(string api)
        {
            cWS clientes = null;
            using (clientes = new cWS())
            {
                clientes.addWhere("dssigla", api);
                clientes.addWhere("flativo", 1);
                clientes.CarregarObj();
            }
            if (!clientes.temregistro)
            {
                throw new System.Exception($"#API: {api} Não foi localizada.");
            } 

            return clientes;
        }

    }
}
