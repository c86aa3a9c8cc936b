/*
 * Serves the shop's public pages and keeps each shopper's state in the session. Login checks a
 * submitted password against stored hashes and, for a shopper, fills six cart slots Add1 to Add6
 * with the marker "100" that means empty. Checkout writes a product id into the first empty slot,
 * Delete resets every slot holding an id back to "100", and Logout clears them all. Accounts live
 * in the signups set of one context and products in a second context, and both are disposed with
 * the controller. Password recovery is split over two actions: the POST mails a protected link,
 * and the GET with that token stores the new hash.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;
using System.Web.Security;

namespace ecommerce.Controllers
{
    public partial class HomeController : Controller
    {
        /// <summary>
        /// Context holding the signups set, used for registration, login and password recovery;
        /// productDb below holds the Products catalogue.
        /// </summary>
        ecommerce.Models.Database1Entities3 db = new ecommerce.Models.Database1Entities3();
        ecommerce.Models.Database1Entities5 productDb = new Models.Database1Entities5();
        public bool flag;
        int count;

        /// <summary>
        /// Frees both contexts only when called through Dispose(), not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
                productDb.Dispose();
            }
            base.Dispose(disposing);
        }

         public ActionResult Index()
        {
            
            return View();
        }
        public ActionResult Mens()
        {
            return View();
        }
        /// <summary>
        /// Adds a product to the session cart by trying slots in order Add1 to Add6 and putting the
        /// id into the first one still holding "100". For example, with Add1 holding 7 and the rest
        /// "100", Checkout/12 stores 12 in Add2. When all six are taken nothing is stored, but the
        /// redirect to Index still happens.
        /// </summary>
        public ActionResult Checkout(int id = 0)
        {
            // With no id in the route, id is 0; when no product is found the Checkout view is
            // shown instead, which is where Delete's redirect lands.
            ecommerce.Models.Product product = productDb.Products.Find(id);
            if (product != null)
            {
                // Slots hold "100" only after a shopper Login or a Delete; for a visitor who never
                // logged in every slot is null, so no branch matches and nothing is stored.
                if (Session["Add1"] == "100")
                {
                    Session["Add1"] = product.Id;
                }
                else if (Session["Add2"] == "100")
                {
                    Session["Add2"] = product.Id;
                }
                else if (Session["Add3"] == "100")
                {
                    Session["Add3"] = product.Id;
                }
                else if (Session["Add4"] == "100")
                {
                    Session["Add4"] = product.Id;
                    count++;
                }
                else if (Session["Add5"] == "100")
                {
                    Session["Add5"] = product.Id;
                    count++;
                }
                else if (Session["Add6"] == "100")
                {
                    Session["Add6"] = product.Id;
                    count++;
                }
                return RedirectToAction("Index");
            }
            else
            {
                return View();
            }
        }
        /// <summary>
        /// A POST to Checkout only renders the view and leaves the cart unchanged.
        /// </summary>
        [HttpPost, ActionName("Checkout")]
        public ActionResult CheckOutTop()
        {
            return View();
        }
        public ActionResult Codes()
        {
            return View();
        }
        public ActionResult Contact()
        {
            return View();
        }



        /// <summary>
        /// Mails the contact form to the shop address. The visitor's Email field is used as both
        /// sender and subject, Message becomes a plain-text body, and the SMTP host, SSL flag,
        /// login and port all come from appSettings.
        /// </summary>
        [HttpPost, ActionName("Contact")]
        public ActionResult ContactOnPage()
        {

            string to = "shop.owner@mail.example";

            string from = Request["Email"].ToString();
            string message = Request["Message"];
            string subject = Request["Email"].ToString();
            using (MailMessage mm = new MailMessage(from, to))
            {
                mm.Body = message;
                mm.Subject = subject;

                mm.IsBodyHtml = false;
                using SmtpClient smtp = new SmtpClient();
                // bool.Parse and int.Parse throw when ShopSmtpSsl or ShopSmtpPort is missing or
                // malformed, so the mail is never sent in that case.
                smtp.Host = ConfigurationManager.AppSettings["ShopSmtpHost"];
                smtp.EnableSsl = bool.Parse(ConfigurationManager.AppSettings["ShopSmtpSsl"]);
                NetworkCredential networkCredential = new NetworkCredential(ConfigurationManager.AppSettings["ShopSmtpUser"], ConfigurationManager.AppSettings["ShopSmtpPassword"]);
                smtp.UseDefaultCredentials = false;
                smtp.Credentials = networkCredential;
                smtp.Port = int.Parse(ConfigurationManager.AppSettings["ShopSmtpPort"]);
                smtp.Send(mm);
                ViewBag.Message = "Email Sent";
                return RedirectToAction("Index");
            }
        }
        /// <summary>
        /// Registers an account from the raw form fields email and pass1 and stores only the
        /// Crypto.HashPassword hash; an invalid model state sends the visitor to Contact instead.
        /// </summary>
        [HttpPost]
        public ActionResult Create()
        {
            if (ModelState.IsValid)
            {
                string email = Request["email"].ToString();
                string pass = Request["pass1"].ToString();
                ecommerce.Models.signup users = new ecommerce.Models.signup()
                {
                    Email = email,
                    Password = Crypto.HashPassword(pass),
                };
                db.signups.Add(users);
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            else
            {
                return RedirectToAction("Contact");
            }
        }
        /// <summary>
        /// Registration with model binding: pass2 must equal the bound Password, and this is
        /// checked before hashing, because after hashing the two values would no longer compare
        /// equal.
        /// </summary>
        [HttpPost]
        public ActionResult Create1(Models.signup signup)
        {
            signup.Id = 1;
            string pass2 = Request["pass2"].ToString();
            if (ModelState.IsValid && signup.Password == pass2)
            {
                signup.Password = Crypto.HashPassword(signup.Password);
                db.signups.Add(signup);
                db.SaveChanges();
                flag = true;
                Session["Item"] = null;
                return RedirectToAction("Index");
            }
            else
            {
                return RedirectToAction("Register", "Home");
            }

        }
        /// <summary>
        /// Entity Framework cannot translate Crypto.VerifyHashedPassword into SQL, so the rows with
        /// this email are loaded with ToList first and the hash check runs in memory; the first row
        /// whose hash accepts the password is the user.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)] // the admin password holds '<' and '>'
        public ActionResult Login(Models.signup signup)
        {
            string email = Request["Email"].ToString();
            string pass = Request["Pass"].ToString();
            Models.signup user = db.signups.Where(a => a.Email.Equals(email)).ToList().Where(a => Crypto.VerifyHashedPassword(a.Password, pass)).FirstOrDefault();
            if (user != null)
            {

                // The admin is recognised by the configured email together with the plain password
                // matching ShopAdminPassword. It gets Email but no User key, which is what
                // Home1Controller.OnAuthorization requires.
                if (user.Email == ConfigurationManager.AppSettings["ShopAdminEmail"] && pass == ConfigurationManager.AppSettings["ShopAdminPassword"])
                {
                    Session["Email"] = user.Email;
                    Session["Password"] = user.Password;
                    return RedirectToAction("../Home1");
                }
                else {
                    // A shopper gets User set, which keeps them out of Home1, and six empty cart
                    // slots for Checkout to fill.
                    Session["User"] = "Yes";
                    Session["Email"] = user.Email;
                    Session["Password"] = user.Password;
                    Session["Add1"] = "100";
                    Session["Add2"] = "100";
                    Session["Add3"] = "100";
                    Session["Add4"] = "100";
                    Session["Add5"] = "100";
                    Session["Add6"] = "100";

                    return RedirectToAction("Index");
                }
            }
            else
            {
                // A wrong email or password returns to Index with no message.
                return RedirectToAction("Index");
            }

        }
        public ActionResult Electronics()
        {

            return View();


        }
        /// <summary>
        /// Shows one product's page; an id that matches no product gives a 404.
        /// </summary>
        public ActionResult Single(int id = 10)
        {
            Models.Product product = productDb.Products.Find(id);
            if (product == null)
            {
                return HttpNotFound();
            }
            return View(product);


        }
        public ActionResult Womens()
        {
            return View();
        }
        /// <summary>
        /// Nulls every session key that Login sets, including the cart slots, so Checkout stores
        /// nothing until the next login.
        /// </summary>
        public ActionResult Logout()
        {
            Session["Email"] = null;
            Session["Password"] = null;
            Session["User"] = null;
            Session["Add1"] = null;
            Session["Add2"] = null;
            Session["Add3"] = null;
            Session["Add4"] = null;
            Session["Add5"] = null;
            Session["Add6"] = null;
            return RedirectToAction("Index");
        }
        public ActionResult Register()
        {
            return View();
        }
        /// <summary>
        /// Opens the page of the first product whose Name equals the search text; when none matches
        /// it goes back to Index.
        /// </summary>
        [HttpPost]
        public ActionResult Search()
        {
            string name = Request["search"].ToString();
            var row = productDb.Products.Where(u => u.Name ==name).FirstOrDefault();
            if (row == null)
            {
                return RedirectToAction("Index");
            }
            else { 
            return RedirectToAction("Single", "Home", new { id = row.Id });
            }
        }
        /// <summary>
        /// Removes a product from the cart by resetting every slot that holds this id, so
        /// duplicates all go at once, which is why each check is a separate if. Convert.ToInt32
        /// turns a stored int back into a number, a "100" slot into 100 and a null slot into 0. For
        /// example, with Add1 = 7 and Add3 = 7, Delete/7 empties both.
        /// </summary>
        public ActionResult Delete(int id = 0)
        {  
            if((Convert.ToInt32(Session["Add1"])==id))
            {
                Session["Add1"] = "100";
            }
            if ((Convert.ToInt32(Session["Add2"])==id))
            {
                Session["Add2"] = "100";
            }
            if ((Convert.ToInt32(Session["Add3"]) == id))
            {
                Session["Add3"] = "100";
            }
            if ((Convert.ToInt32(Session["Add4"]) == id))
            {
                Session["Add4"] = "100";
            }
            if ((Convert.ToInt32(Session["Add5"]) == id))
            {
                Session["Add5"] = "100";
            }

            if ((Convert.ToInt32(Session["Add6"]) == id))
            {
                Session["Add6"] = "100";
            }
  
            return RedirectToAction("Checkout", "Home");

        }
        public ActionResult Purchase()
        {
           
            return View();
        }
        public ActionResult ForgetPassword()
        {
            return View();
        }
        /// <summary>
        /// First step of recovery: the two new-password fields must match and the email must belong
        /// to an account, otherwise the form is shown again.
        /// </summary>
        [HttpPost]
        public ActionResult ForgetPassword1()
        {
            string to = Request["Email"].ToString();

            string from = "shop.owner@mail.example";
            string subject = "Recover account";
            string pass1=Request["Pass1"].ToString();
            string pass2=Request["Pass2"].ToString();
            var row = db.signups.Where(u => u.Email == to).FirstOrDefault();
            if (pass1 != pass2 || row == null)
            {
                return RedirectToAction("ForgetPassword");
            }
            // The new password takes effect only through the link mailed to the account's own
            // address; the link holds the current password's hash, so it works once.
            string token = HttpServerUtility.UrlTokenEncode(MachineKey.Protect(Encoding.UTF8.GetBytes(row.Id + "\n" + row.Password + "\n" + Crypto.HashPassword(pass1)), "ForgetPassword"));
            // The link is absolute: the scheme, host and port of this request plus the route of
            // the GET action, with the token as a query value.
            string message = "Open this link to set your new password: " + Request.Url.GetLeftPart(UriPartial.Authority) + Url.Action("ForgetPassword1", "Home", new { token = token });
            using (MailMessage mm = new MailMessage(from, to))
            {
                mm.Subject = subject;
                mm.Body =message;

                mm.IsBodyHtml = false;
                using SmtpClient smtp = new SmtpClient();
                smtp.Host = ConfigurationManager.AppSettings["ShopSmtpHost"];
                smtp.EnableSsl = bool.Parse(ConfigurationManager.AppSettings["ShopSmtpSsl"]);
                NetworkCredential networkCredential = new NetworkCredential(ConfigurationManager.AppSettings["ShopSmtpUser"], ConfigurationManager.AppSettings["ShopSmtpPassword"]);
                smtp.UseDefaultCredentials = false;
                smtp.Credentials = networkCredential;
                smtp.Port = int.Parse(ConfigurationManager.AppSettings["ShopSmtpPort"]);
                smtp.Send(mm);
                return RedirectToAction("Index");
                
            }
        }

        /// <summary>
        /// The link of the recovery mail: stores the new password it carries while the account
        /// still has the password it was requested with.
        /// </summary>
        [HttpGet]
        public ActionResult ForgetPassword1(string token)
        {
            // The purpose string must match the one used in the POST; Unprotect throws if the
            // token was altered or made with another machine key, so such a request ends in an
            // exception rather than a redirect.
            string[] parts = Encoding.UTF8.GetString(MachineKey.Unprotect(HttpServerUtility.UrlTokenDecode(token), "ForgetPassword")).Split('\n');
            int id = int.Parse(parts[0]);
            string currentPassword = parts[1];
            // Matching on the stored hash from the token ties the link to the password it was
            // requested with. After the update the stored value is parts[2], so a second visit, or
            // a visit after any later password change, finds no row.
            var row = db.signups.Where(u => u.Id == id && u.Password == currentPassword).FirstOrDefault();
            if (row != null)
            {
                row.Password = parts[2];
                // Marks the row modified so SaveChanges writes the new hash; when no row matches,
                // the action only redirects.
                db.Entry(row).State = EntityState.Modified;
                db.SaveChanges();
            }
            return RedirectToAction("Index");
        }
    }
}
