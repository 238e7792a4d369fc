/*
 * At application start, registers the Web API configuration through WebApiConfig.Register.
 */
using System.Web;
using System.Web.Http;

namespace API
{
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }
}
