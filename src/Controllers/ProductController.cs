/*
 * Lists products for the storefront: the full catalog, a clearance list of products with a
 * positive PercentOff, and a single product looked up by its URL. Each action reads from its own
 * database context and, before rendering, seeds the session's cartWasUpdated entry with an empty
 * string when it is absent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Ecommerce.Data;
using Ecommerce.Data.Entities;
namespace Ecommerce.Controllers
{
    public class ProductController : Controller
    {
        public ActionResult Index()
        {
            using (var db = new MileraCommerceDbContext())
            {
                var productList = db.Products.ToList();
                // The entry is set only when missing, so an existing value is left as it is.
                if (Session["cartWasUpdated"] == null)
                {
                    Session["cartWasUpdated"] = "";
                }
                return View("Index", productList);
            }
        }
        [Route("Product/Index")]
        public ActionResult Index2()
        {
            return RedirectToAction("Index");
        }
        [Route("Product/Clearance")]
        public ActionResult Clearance()
        {
            List<Product> discounts = new List<Product>();
            using (var db = new MileraCommerceDbContext())
            {
                var product = from p in db.Products where p.PercentOff > 0 select p;
                if (product.FirstOrDefault() != null)
                {
                    foreach (var p in product)
                    {
                        discounts.Add(p);
                    }
                }
            }
            if (Session["cartWasUpdated"] == null)
            {
                Session["cartWasUpdated"] = "";
            }
            return View("Index", discounts);
        }

        [Route("product/{productName}")]
        public ActionResult Detail(string productName)
        {
            // Requests for product/index or product/detail, in any letter case, go to the catalog
            // instead of a product lookup.
            if(productName.ToLower().Equals("index") || productName.ToLower().Equals("detail"))
            {
                return RedirectToAction("Index", "Product");
            }
            else
            {
                using (var db = new MileraCommerceDbContext())
                {
                    // ProductURL is compared with a Product/ prefix, so product/blue-mug matches
                    // ProductURL Product/blue-mug; SingleOrDefault gives null when none matches.
                    productName = "Product/" + productName;
                    var products = db.Products.SingleOrDefault(x => x.ProductURL == productName);
                    if (Session["cartWasUpdated"] == null)
                    {
                        Session["cartWasUpdated"] = "";
                    }
                    return View("Detail", products);
                }
            }
        }
    }
}
