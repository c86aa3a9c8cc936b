/*
 * Serves five pages, Index, Distribuidor, Ventaja, Presentacion and ClienteFeliz, each returning
 * its default view with no model, so the views hold all content and any shared behaviour comes
 * from BaseController.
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
    public class OportunidadController : BaseController
    {
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult Distribuidor()
        {
            return View();
        }

        public ActionResult Ventaja()
        {
            return View();
        }

        public ActionResult Presentacion()
        {
            return View();
        }

        public ActionResult ClienteFeliz()
        {
            return View();
        }
    }
}
