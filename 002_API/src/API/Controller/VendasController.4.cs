using System.Web.Http;

namespace API.Controller
{
    public partial class VendasController : ApiController
    {
    }
}
