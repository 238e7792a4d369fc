using System.Web.Http;

namespace API
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Sign-in: the stand-in for OWIN's OAuth server (stubs/oauth) answers POST /token and
            // turns bearer tokens into the caller's principal; the route lets the web host hand /token to Web API.
            config.MessageHandlers.Add(new ServidorTokenOAuth());
            config.Routes.MapHttpRoute("token", "token", null, null, new ServidorTokenOAuth());
            config.MapHttpAttributeRoutes();
        }
    }
}
