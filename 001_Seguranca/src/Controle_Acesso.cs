using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Seguranca
{
    /// <summary>
    /// Tracks logged-in sessions in a process-wide static list and writes one access log entry per
    /// login.
    /// </summary>
    public class cControleAcesso
    {
        public class User
        {
            /// <summary>
            /// Retorna o ID da sessão do navegador automaticamente gerado pelo ASP.NET.
            /// </summary>
            public string SessionID { get; set; }

            /// <summary>
            /// Retorna o ID do usuário, que é gerado de acordo com o usuário que foi autenticado pelo sistema.
            /// </summary>
            public int IdUsuario { get; set; }    

            /// <summary>
            /// Retorna false quando trata-se de uma sessão antiga.
            /// </summary>
            public bool UltimoAcesso { get; set; }
        }

        /// <summary>
        /// Armazena as sessões ativas e converte o usuário para o tipo User. Com isso, podemos adicionar novas informações como o ID da sessão do navegador e etc.
        /// </summary>
        public static List<User> SessoesAtivas = new List<User>();

        /// <summary>
        /// Marks this user's earlier sessions as no longer the latest, then adds the current
        /// session with UltimoAcesso true. The session ID always comes from HttpContext.Current,
        /// and the log is written only when context is given.
        /// </summary>
        public void Register(int idUsuario, HttpContext context = null)
        {
            cLogAcesso _log = new cLogAcesso();


            //1) Atualizando o status do usuario, transformando todas sessões deste id de usuário em Old(antigo).
            lock (SessoesAtivas)
            {
            // Runs under the same lock as the Add below, so another Register call never sees the
            // old sessions demoted without the new one added. ToList copies the matches before
            // ForEach.
            SessoesAtivas.Where(u => u.IdUsuario == idUsuario).ToList().ForEach(u => u.UltimoAcesso = false);

            //2) Logando o usuario, adicionando na lista de sessoes ativas.
            User user = new User { IdUsuario = idUsuario, SessionID = HttpContext.Current.Session.SessionID, UltimoAcesso = true };
            SessoesAtivas.Add(user);
            }

            //3) Gravando o Log do login do usuário no banco utilizando o parametro.
            if (context != null)
            {
                // A failed log write cancels the log transaction and is swallowed, so the login
                // still stands. Dispose runs either way.
                try
                {
                    _log.addCampo("idlogin", idUsuario, true);
                    // Local time. Month and day are not zero-padded, and hours use the 24-hour
                    // clock.
                    _log.addCampo("dtacesso", DateTime.Now.ToString("yyyy-M-d HH:mm:ss"), true);
                    _log.addCampo("dsipacesso", GetIPAddress(context), true);

                    _log.Insert(Convert.ToInt32(idUsuario));

                    _log.fechaTransacao();
                }
                catch (Exception)
                {
                    _log.cancelaTransacao();
                }
                finally
                {
                    _log.Dispose();
                }
            }
         }

        /// <summary>
        /// Prefers the forwarded-for header and marks that value with a "-i" suffix. Falls back to
        /// REMOTE_ADDR. Returns "" when neither is set or reading them throws.
        /// </summary>
        public string GetIPAddress(HttpContext context)
        {
            try
            {
                if (!String.IsNullOrEmpty(context.Request.ServerVariables["HTTP_X_FORWARDED_FOR"]))
                {
                    return (context.Request.ServerVariables["HTTP_X_FORWARDED_FOR"]) + "-i";
                }
                else if (!String.IsNullOrEmpty(context.Request.ServerVariables["REMOTE_ADDR"]))
                {
                    return (context.Request.ServerVariables["REMOTE_ADDR"]);
                }
                else
                {
                    return "";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

    }
}
