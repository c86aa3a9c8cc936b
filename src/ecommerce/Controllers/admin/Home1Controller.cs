/*
 * Back office for the shop's administrator, reachable only after OnAuthorization has checked the
 * session that HomeController.Login set up. It lists accounts from one context and manages two
 * catalogues, products and electronics items, each in its own context. Adding an item uploads a
 * picture into ~/Content/files/ and inserts a row, unless an item of that name exists, in which
 * case that row is only marked IsDeleted "No" again. Deleting never removes a row but sets
 * IsDeleted to "Yes", and every edit sets it back to "No".
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Async;
using ecommerce.Models;

namespace ecommerce.Controllers.admin
{
    public class Home1Controller : Controller
    {
        /// <summary>
        /// signups context for the Users list; productDb and electroDb hold the two catalogues.
        /// </summary>
        Database1Entities3 db = new Database1Entities3();
        Database1Entities5 productDb = new Database1Entities5();
        Database1Entities6 electroDb = new Database1Entities6();

        /// <summary>Pictures an upload may be; it goes into a folder the site serves.</summary>
        static readonly string[] PictureExtensions = { ".jpg", ".jpeg", ".png", ".gif" };

        /// <summary>Refuses an upload that is no picture or would overwrite a file.</summary>
        static void CheckNewPicture(string path)
        {
            // GetExtension keeps the dot and ToLowerInvariant folds case, so "Photo.PNG" yields
            // ".png" and passes the list check.
            if (!PictureExtensions.Contains(System.IO.Path.GetExtension(path).ToLowerInvariant()) || System.IO.File.Exists(path))
            {
                throw new Exception("Only a new .jpg, .jpeg, .png or .gif picture can be uploaded.");
            }
        }

        /// <summary>
        /// Only the administrator that HomeController.Login signed in (no shopper session) reaches
        /// these pages; anyone else goes to the shop's home.
        /// </summary>
        protected override void OnAuthorization(AuthorizationContext filterContext)
        {
            // A missing Email makes the as-cast give null, which also fails the comparison.
            // Setting Result stops the requested action from running and sends the redirect
            // instead.
            if (Session["User"] != null || (Session["Email"] as string) != ConfigurationManager.AppSettings["ShopAdminEmail"])
            {
                filterContext.Result = new RedirectResult("~/Home");
            }
        }

        /// <summary>
        /// Disposes all three contexts when called through Dispose().
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
                productDb.Dispose();
                electroDb.Dispose();
            }
            base.Dispose(disposing);
        }

        public ActionResult Index()
        {
            return View();
        }

        public ActionResult Users()
        {
            return View(db.signups.ToList());
        }

        public ActionResult Create()
        {
            return View();

        }

        /// <summary>
        /// Adds a product or revives a soft-deleted one with the same name. A local context shadows
        /// the field and is disposed when the method ends. For a new name, the picture's bare file
        /// name (GetFileName strips any client path) is checked, saved and stored in Image. Any
        /// exception in that block, including CheckNewPicture's, becomes the ViewBag message.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Index(HttpPostedFileBase file)
        {
            using Database1Entities5 productDb = new Database1Entities5();
          
            string name = Request["Name"].ToString();
            string price = Request["Price"].ToString();
            var row= productDb.Products.Where(u => u.Name == name).FirstOrDefault();

            if (row==null)
            {
                if (file != null && file.ContentLength > 0)
                {
                    try
                    {
                        string path = System.IO.Path.Combine(Server.MapPath("~/Content/files/"), System.IO.Path.GetFileName(file.FileName));
                        CheckNewPicture(path);
                        file.SaveAs(path);
                        ViewBag.Message = "File uploaded successfully";
                        Product product = new Product();
                        product.Name = name;
                        product.Price = price;
                        product.Image = System.IO.Path.GetFileName(file.FileName);
                        product.IsDeleted = "No";
                        // The row is added only with a valid model state, and by this point the
                        // picture is already saved.
                        if (ModelState.IsValid)
                        {
                            productDb.Products.Add(product);
                            productDb.SaveChanges();

                        }
                    }
                    catch (Exception ex)
                    {
                        ViewBag.Message = "ERROR:" + ex.Message;
                    }
                }
                else
                {
                    ViewBag.Message = "You have not specified a file.";
                }
            }
            
            else
            {
                // An existing name only has IsDeleted reset; the posted price and any uploaded
                // file are ignored.
                row.IsDeleted = "No";
               
                productDb.Entry(row).State = EntityState.Modified;
                productDb.SaveChanges();
            }

           
            // Returns the view directly, so ViewBag.Message reaches it.
            return View();
        }


        public ActionResult Display()
        {
            return View();
        }

        /// <summary>
        /// Confirmation page for a soft delete; an unknown id gives a 404.
        /// </summary>
        public ActionResult Delete(int id = 0)
        {
            Product pro = productDb.Products.Find(id);
            if (pro == null)
            {
                return HttpNotFound();
            }
            return View(pro);
        }

        [HttpPost, ActionName("Delete")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {

            // Soft delete: the row stays and only IsDeleted becomes "Yes".
            ecommerce.Models.Product pro = productDb.Products.Find(id);
            pro.IsDeleted = "Yes";
            productDb.SaveChanges();
            return RedirectToAction("Index");
        }

        public ActionResult Edit(int id)
        {
            Product pro = productDb.Products.Find(id);
            if (pro == null)
            {
                return HttpNotFound();
            }
            return View(pro);
        }

        /// <summary>
        /// Attaches the posted product and marks it Modified, so every column is overwritten with
        /// the posted values. Because IsDeleted is forced to "No", saving an edit also restores a
        /// deleted item.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(Product pro)
        {
            pro.IsDeleted = "No";
            productDb.Entry(pro).State = EntityState.Modified;
            productDb.SaveChanges();
            return RedirectToAction("Index");
        }
        public ActionResult Contact()
        {
            return View();
        }

        public ActionResult Delstock()
        {
            return View();
        }

        public ActionResult Logout()
        {
            // Clearing Email makes OnAuthorization redirect any later Home1 request.
            Session["Email"] = null;
            Session["Password"] = null;
            return RedirectToAction("../Home");
        }
    


        /// <summary>
        /// Same flow as Index for the electronics catalogue, with Color and Quality added. Messages
        /// go to TempData because this action redirects, and TempData survives one redirect where
        /// ViewBag would not.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult IndexForElectro(HttpPostedFileBase file)
        {
            using Database1Entities6 electroDb = new Database1Entities6();
            string name = Request["Name"].ToString();
            string price = Request["Price"].ToString();
            string color = Request["Color"].ToString();
            string quality = Request["Quality"].ToString();
            var row = electroDb.Electroes.Where(u => u.Name == name).FirstOrDefault();

            if (row == null)
            {
                if (file != null && file.ContentLength > 0)
                {
                    try
                    {
                        string path = System.IO.Path.Combine(Server.MapPath("~/Content/files/"), System.IO.Path.GetFileName(file.FileName));
                        CheckNewPicture(path);
                        file.SaveAs(path);
                        TempData["Message"] = "File uploaded successfully";
                        Electro electro = new Electro();
                        electro.Name = name;
                        electro.Price = price;
                        electro.Color = color;
                        electro.Quality = quality;
                        electro.Image = System.IO.Path.GetFileName(file.FileName);
                        electro.IsDeleted = "No";

                        if (ModelState.IsValid)
                        {
                            electroDb.Electroes.Add(electro);
                            electroDb.SaveChanges();

                        }
                    }
                    catch (Exception ex)
                    {
                        TempData["Message"] = "ERROR:" + ex.Message;
                    }
                }
                else
                {
                    TempData["Message"] = "You have not specified a file.";
                }
            }
            else
            {
                row.IsDeleted = "No";

                electroDb.Entry(row).State = EntityState.Modified;
                electroDb.SaveChanges();
            }
            return RedirectToAction("Index");
        }

        public ActionResult DisplayForElectro()
        {
            return View();
        }
        public ActionResult EditForElectro(int id)
        {
            Electro electro = electroDb.Electroes.Find(id);
            if (electro == null)
            {
                return HttpNotFound();
            }
            return View(electro);
        }

        /// <summary>
        /// Same full-row overwrite as Edit, for Electro rows, which also restores a deleted item.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult EditForElectro(Electro pro)
        {
            pro.IsDeleted = "No";
            electroDb.Entry(pro).State = EntityState.Modified;
            electroDb.SaveChanges();
            return RedirectToAction("Index");
        }

        public ActionResult DeleteForElectro(int id = 0)
        {
            Electro pro = electroDb.Electroes.Find(id);
            if (pro == null)
            {
                return HttpNotFound();
            }
            return View(pro);
        }

        [HttpPost, ActionName("DeleteForElectro")]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmedForElectro(int id)
        {
            // Soft delete for electronics, as in DeleteConfirmed.
            ecommerce.Models.Electro pro = electroDb.Electroes.Find(id);
            pro.IsDeleted = "Yes";
            electroDb.SaveChanges();
            return RedirectToAction("Index");
        }
    }
}
