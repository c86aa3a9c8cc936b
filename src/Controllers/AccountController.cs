/*
 * Serves the signed-in customer's account pages: profile, shipping address and name edits, email
 * and password changes, and purchase history. Every action reads the customer id from
 * Session["loggedIn"], and OnActionExecuting redirects to the login page before any action runs
 * when that key is missing, so the later casts assume it is present. Data comes from the Customers
 * and Users tables, matched by CustomerId, and is copied into view models. The POST actions write
 * the form values back to those rows and then redirect to Index, which reloads the saved values.
 */
using Ecommerce.Data;
using Ecommerce.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Helpers;
using System.Web.Mvc;
using System.Web.Security;

namespace Ecommerce.Controllers
{
    [Authorize]
    public class AccountController : Controller
    {
        /// <summary>
        /// The account pages read the customer from the session; when the session has expired
        /// while the sign-in cookie is still valid, the visitor signs in again.
        /// </summary>
        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (Session["loggedIn"] == null)
            {
                FormsAuthentication.SignOut();
                // Setting Result short-circuits the request, so the action body and its (int) cast
                // of the session value never run without a signed-in customer.
                filterContext.Result = new RedirectResult(FormsAuthentication.LoginUrl);
            }
        }

        [Authorize]
        public ActionResult Index()
        {
            ViewBag.Message = "This is your account page.";
            using (var db = new MileraCommerceDbContext())
            {
                var customerId = (int)Session["loggedIn"];
                // Customer and user rows are loaded as lists and copied field by field; if several
                // rows match, the last one wins, and if none match, CustomerId stays 0 and the
                // address fields stay null.
                var customers = db.Customers.Where(c => c.CustomerId == customerId).ToList();
                var users = db.Users.Where(u => u.CustomerId == customerId).ToList();
                AccountViewModel model = new AccountViewModel();
                foreach (var customer in customers)
                {
                    model.CustomerId = customerId;
                    model.Address1 = customer.Address1;
                    model.Address2 = customer.Address2;
                    model.City = customer.City;
                    model.State = customer.State;
                    model.ZIPCode = customer.ZIPCode;
                }
                foreach (var user in users)
                {
                    model.UserId = user.UserId;
                    model.FirstName = user.FirstName;
                    model.LastName = user.LastName;
                    model.EmailAddress = user.EmailAddress;
                }
                return View(model);
            }

        }
        [Authorize]
        public ActionResult UpdateShipping()
        {
            // Any exception, such as a database failure or a failed session cast, is turned into
            // the shared "Error" view instead of surfacing to the visitor.
            try
            {


                using (var db = new MileraCommerceDbContext())
                {

                    var customerId = (int)Session["loggedIn"];
                    var customers = db.Customers.Where(c => c.CustomerId == customerId).ToList();
                    var users = db.Users.Where(u => u.CustomerId == customerId).ToList();
                    // Email is not copied here, so this form edits only the address and the name.
                    UpdateShipping model = new UpdateShipping();
                    foreach (var customer in customers)
                    {
                        model.CustomerId = customerId;
                        model.Address1 = customer.Address1;
                        model.Address2 = customer.Address2;
                        model.City = customer.City;
                        model.State = customer.State;
                        model.ZIPCode = customer.ZIPCode;
                    }
                    foreach (var user in users)
                    {
                        model.UserId = user.UserId;
                        model.FirstName = user.FirstName;
                        model.LastName = user.LastName;
                    }
                    return View(model);
                }
            }
            catch (Exception e)
            {
                return View("Error");
            }
        }

        [HttpPost]
        [Authorize]
        public ActionResult UpdateShipping(UpdateShipping request)
        {
            // On a validation failure the posted values are shown again with the Failed flag set,
            // and nothing is written.
            if (!ModelState.IsValid)
            {
                ViewBag.Failed = true;

                return View(request);
            }
            try
            {
                using (var db = new MileraCommerceDbContext())
                {
                    var customerId = (int)Session["loggedIn"];

                    var customers = db.Customers.Where(c => c.CustomerId == customerId).ToList();
                    // Every customer row with the session's id receives the posted address; the id
                    // comes from the session, not the form, so the edit only reaches the signed-in
                    // customer.
                    foreach (var customer in customers)
                    {
                        customer.Address1 = request.Address1;
                        customer.Address2 = request.Address2;
                        customer.City = request.City;
                        customer.State = request.State;
                        customer.ZIPCode = request.ZIPCode;
                    }
                    // The address is saved before the names are touched, so if the second save
                    // throws, the address change is already stored even though the Error view is
                    // shown.
                    db.SaveChanges();
                    var users = db.Users.Where(u => u.CustomerId == customerId).ToList();
                    // The posted first and last name are applied to every user linked to this
                    // customer.
                    foreach (var user in users)
                    {
                        user.FirstName = request.FirstName;
                        user.LastName = request.LastName;
                    }
                    db.SaveChanges();

                }

            }
            catch (Exception e)
            {
                return View("Error");
            }
            // Redirecting after the save means a browser refresh reloads Index instead of posting
            // the form again.
            return RedirectToAction("Index", "Account");
        }

        [Authorize]
        public ActionResult UpdateLogin()
        {
            try
            {
                using (var db = new MileraCommerceDbContext())
                {
                    var customerId = (int)Session["loggedIn"];
                    // FirstOrDefault returns null when the customer has no user, and reading
                    // UserId from it then throws, which the catch turns into the Error view.
                    var user = db.Users.Where(u => u.CustomerId == customerId).FirstOrDefault();
                    var model = new UpdateLogin
                    {
                        UserId = user.UserId,
                        CurrentEmailAddress = user.EmailAddress
                    };
                    return View(model);
                }
            }
            catch (Exception e)
            {
                return View("Error");
            }
        }

        [HttpPost]
        [Authorize]
        public ActionResult UpdateLogin(UpdateLogin request)
        {
            ViewBag.Message = null;
            // The password is optional on this form. Removing its ModelState entry when it was
            // left empty keeps any error recorded for that field from blocking a change to the
            // email alone.
            if (request.NewPassword == null)
            {
                ModelState.Remove("NewPassword");
            }
            if (!ModelState.IsValid)
            {
                ViewBag.Failed = true;
                ViewBag.Message = "Please fill out all required fields.";
                return View(request);
            }
            try
            {
                using (var db = new MileraCommerceDbContext())
                {
                    var customerId = (int)Session["loggedIn"];
                    var userId = request.UserId;
                    // The match needs both the posted UserId and the session's customer id, so a
                    // UserId from another customer matches no row and nothing is changed.
                    var users = db.Users.Where(u => u.UserId == userId && u.CustomerId == customerId).ToList();
                    bool changesMade = false;


                    if (request.NewEmailAddress != null && request.NewEmailAddress == request.ConfirmNewEmailAddress)
                    {

                        foreach (var user in users)
                        {
                            user.EmailAddress = request.NewEmailAddress;
                        }
                        changesMade = true;
                    }
                    if (request.NewPassword != null && request.NewPassword == request.ConfirmNewPassword)
                    {

                        foreach (var user in users)
                        {
                            // Crypto.HashPassword stores a salted hash string, not the typed
                            // password, so later sign-in checks must verify against that hash.
                            user.Password = Crypto.HashPassword(request.NewPassword);
                        }
                        changesMade = true;

                    }
                    // Nothing is saved unless at least one pair matched. When neither did, or both
                    // new fields were empty, the form is shown again with the message below.
                    if (changesMade)
                    {

                        db.SaveChanges();
                        users = db.Users.Where(u => u.CustomerId == customerId).ToList();
                        var customers = db.Customers.Where(c => c.CustomerId == customerId).ToList();
                        AccountViewModel model = new AccountViewModel();
                        foreach (var user in users)
                        {
                            foreach (var customer in customers)
                            {
                                model.CustomerId = customer.CustomerId;
                                model.UserId = user.UserId;
                                model.CustomerEmail = user.EmailAddress;
                                model.Address1 = customer.Address1;
                                model.Address2 = customer.Address2;
                                model.City = customer.City;
                                model.State = customer.State;
                                model.ZIPCode = customer.ZIPCode;
                                model.FirstName = user.FirstName;
                                model.LastName = user.LastName;
                                model.Password = user.Password;
                            }
                        }
                        // After a successful save the visitor goes back to Index, which reads the
                        // updated rows from the database.
                        return RedirectToAction("Index", "Account");
                    }
                    else
                    {

                        ViewBag.Message = "No changes were made!";
                        return View(request);
                    }

                }
            }
            catch (Exception e)
            {
                return View("Error");
            }
        }

        public ActionResult Purchases()
        {            
            // This default message stays only if no purchased item is found; the first item added
            // replaces it.
            ViewBag.Message = "No purchase history.";
            using (var db = new MileraCommerceDbContext())
            {
                var customerId = (int)Session["loggedIn"];
                var cartProducts = db.CartProducts.ToList();
                var purchases = new List<CartViewModel>();
                // All products are loaded into memory once, so the lookup for each cart item below
                // is an in-memory LINQ filter rather than a separate query.
                var products = db.Products.ToList();
                // Only this customer's carts whose IsCurrent flag is 0 are listed, which leaves
                // out the cart that is still in use.
                var carts = db.Carts.Where(c => c.CustomerId == customerId && c.IsCurrent == 0);
                foreach (var cart in carts)
                {

                    // Each cart's lines are queried separately, giving one query per cart.
                    var purchased = from cp in db.CartProducts
                                    where cp.CartId == cart.CartId
                                    select cp;
                    foreach (var cartProduct in purchased)
                    {
                        //pulls name from product table
                        var productList = from p in products
                                          where p.ProductId == cartProduct.ProductId
                                          select p;

                        // Each cart line adds one row per matching product, with the quantity
                        // taken from the cart line and the price read from Product.CurrentPrice.
                        foreach (var product in productList)
                        {
                             var purchase = new CartViewModel
                             {
                                 productId = product.ProductId,
                                 cartId = cart.CartId,
                                 quantity = cartProduct.Quantity,
                                 name = product.Name,
                                 price = product.CurrentPrice,
                                 imagePath = product.ImagePath,
                                 productURL = product.ProductURL
                             };

                             purchases.Add(purchase);
                             ViewBag.Message = "Your purchases are listed below";
                        }

                    }
                }
                // The view is named explicitly and receives the flat list, which is empty when
                // nothing was found.
                return View("Purchases", purchases);

            }
        }
    }
}
