/*
 * Declares an MVC controller class that defines no actions of its own.
 */
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.UI;
using Seguranca;

namespace API.Controller
{
    public class VendaItensEmissivoController : System.Web.Mvc.Controller
    {
       
    }
}
