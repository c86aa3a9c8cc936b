/*
 * Signs the user out by ending the forms-authentication ticket and clearing the session's login,
 * user and cart entries, then redirects home with a one-time TempData message.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace Ecommerce.Controllers
{
    public class LogoutController : Controller
    {
        public ActionResult Index()
        {
            FormsAuthentication.SignOut();
            Session.Remove("loggedIn");
            Session.Remove("userId");
            Session.Remove("cart");
            Session.Remove("cartQuantity");
            TempData["Message"] = "You've been successfully signed out.";
            return RedirectToAction("Index", "Home");
        }

    }
}
