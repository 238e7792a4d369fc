using API.Model;
using Newtonsoft.Json;
using Seguranca;
using System.Dynamic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Remoting.Messaging;
using System.Web;
using System.Web.Http;
using System.Web.UI.WebControls;


namespace API.Model
{
    public static partial class IntegracaoFenvaVex
    {
    }
}
