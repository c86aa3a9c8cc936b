/*
 * Serves the about page by rendering its default view with no model.
 */
using System.Web.Mvc;

namespace Ecommerce.Controllers
{
    public class AboutController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
