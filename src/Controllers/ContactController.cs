/*
 * Serves the contact page by rendering its default view with no data.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace Ecommerce.Controllers
{
    public class ContactController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
