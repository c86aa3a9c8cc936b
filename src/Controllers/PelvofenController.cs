/*
 * Serves five content pages, Index, Acerca, Principio, Productos and Responsabilidad, each
 * returning its default view without a model; a new page needs an action returning View() plus the
 * matching view.
 */
using Ecommerce.Data;
using Ecommerce.Classes;
using Ecommerce.Models;
using Ecommerce.Resources;
using PelvofenUtil;
using System;
using System.Web.Mvc;

namespace Ecommerce.Controllers
{
    public class PelvofenController : BaseController
    {
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult Acerca()
        {
            return View();
        }

        public ActionResult Principio()
        {
            return View();
        }

        public ActionResult Productos()
        {
            return View();
        }

        public ActionResult Responsabilidad()
        {
            return View();
        }
    }
}
