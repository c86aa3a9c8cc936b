/*
 * Registers an account. The GET action renders the sign-up form; the POST action validates it,
 * then writes a Customer row with the lowercased email and address, and a User row linked to it
 * with a hashed password. On success the browser goes to the login page, and a database failure
 * shows the Error view.
 */
using Ecommerce.Data;
using Ecommerce.Data.Entities;
using Ecommerce.Models;
using System;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;

namespace Ecommerce.Controllers
{
    public class SignupController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

        [HttpPost]
        /// <summary>
        /// Provides basic validation for the user's input
        /// </summary>
        /// <param name="request">Signup model to be validated</param>
        /// <returns>Signup View or UI view for an alert</returns>
        public ActionResult Index(Signup request)
        {
            // Invalid input redisplays the form with the values as typed and sets ViewBag.Failed.
            if (!ModelState.IsValid)
            {
                ViewBag.Failed = true;
                return View(request);
            }
            try
            {
                using (var db = new MileraCommerceDbContext())
                {
                    Customer customer = new Customer()
                    {
                        CustomerEmail = request.Email.ToLower(),
                        Address1 = request.Address1,
                        Address2 = request.Address2,
                        City = request.City,
                        State = request.State,
                        ZIPCode = request.ZIPCode
                    };
                    db.Customers.Add(customer);
                    db.SaveChanges();
                    // The database generates the customer's id, which is read after the first
                    // SaveChanges so the User row can reference it.
                    int customerId = customer.CustomerId;
                    var newUserSignup = new Data.Entities.User()
                    {
                        FirstName = request.FirstName,
                        LastName = request.LastName,
                        EmailAddress = request.Email,
                        CustomerId = customerId,
                        Password = Crypto.HashPassword(request.Password)
                    };
                    db.Users.Add(newUserSignup);
                    db.SaveChanges();
                }
            }
            catch (Exception)
            {
                return View("Error");
            }
            return Redirect("~/Login/Index");
        }
    }
}
