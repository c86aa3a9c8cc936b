/*
 * Keeps a shopping cart as a list of CartProduct entries in the session and, while
 * Session["loggedIn"] holds a customer id, mirrors it into the database. Each cart action edits
 * the session list in place, rewrites the customer's database rows through UpdateDatabaseCart when
 * logged in, recounts the item total into Session["cartQuantity"], sets the "Updated" flag and
 * redirects. Index then joins the session list with the product table to build the rows it shows.
 * On the database side the customer's current cart (IsCurrent == 1) is found or created and its
 * CartProduct rows are replaced with the given list; CombineSessionWithDatabase first merges the
 * session and database lists by summing quantities per product.
 */
using Ecommerce.Data;
using Ecommerce.Data.Entities;
using Ecommerce.Models;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Web.Mvc;

namespace Ecommerce.Controllers
{
    public class CartController : Controller
    {
        // GET: Cart
        public ActionResult Index()
        {
            // With no cart in the session the view is rendered without a model.
            if (Session["cart"] == null)
            {
                return View("Index");
            }
            // The session holds the list object itself, so the cast only works if a
            // List<CartProduct> was stored under "cart".
            List<CartProduct> sessionCart = (List<CartProduct>)Session["cart"];

            using (var db = new MileraCommerceDbContext())
            {
                // Every product is loaded into memory, so the join below runs over two lists and
                // the lazy cartView can still be enumerated by the view after the context is
                // disposed.
                List<Product> dbProduct = db.Products.ToList();

                // This is an inner join: a cart entry whose ProductId has no product row is left
                // out of the view, and the shown price is the product's CurrentPrice, not anything
                // stored with the cart entry.
                IEnumerable<CartViewModel> cartView = sessionCart.Join(dbProduct,
                                                                c => c.ProductId,
                                                                p => p.ProductId,
                                                                (c, p) => new CartViewModel
                                                                {
                                                                    cartId = c.CartId,
                                                                    productId = p.ProductId,
                                                                    quantity = c.Quantity,
                                                                    name = p.Name,
                                                                    price = p.CurrentPrice,
                                                                    imagePath = p.ImagePath,
                                                                    productURL = p.ProductURL
                                                                });

                // The flag is handed to the view before it is cleared, so an "Updated" notice set
                // by the cart actions shows on one rendering of the page only.
                ViewBag.CartWasUpdated = Session["cartWasUpdated"];
                Session["cartWasUpdated"] = "";
                return View("Index", cartView);
            }
        }

        /// <summary>
        /// Only "Increase" and "Decrease" change quantities; any other click value leaves the list
        /// as it is but still syncs, recounts and flags the cart.
        /// </summary>
        public ActionResult HandleSessionCartItemAmount(int prodID, string click)
        {
            using (var db = new MileraCommerceDbContext())
            {
                List<CartProduct> sessionCart = (List<CartProduct>)Session["cart"];

                if (click.Equals("Increase"))
                {
                    // Every entry with this product id is raised by one, so duplicate entries for
                    // one product each grow.
                    for (int i = 0; i < sessionCart.Count; i++)
                    {
                        if (sessionCart[i].ProductId == prodID)
                        {
                            sessionCart[i].Quantity += 1;
                        }
                    }
                }
                else if (click.Equals("Decrease"))
                {
                    for (int i = 0; i < sessionCart.Count; i++)
                    {
                        if (sessionCart[i].ProductId == prodID)
                        {
                            sessionCart[i].Quantity -= 1;
                        }
                        // The zero check runs on every entry, not just the matching one, so any
                        // entry at zero or below is dropped; for example, quantity 1 decreased to
                        // 0 is removed here.
                        if (sessionCart[i].Quantity <= 0)
                        {
                            // The post-decrement makes the loop look at index i again, which now
                            // holds the entry that followed the removed one.
                            sessionCart.RemoveAt(i--);
                        }
                    }
                }

                if (Session["loggedIn"] != null)
                {
                    // Session["cart"] is known to be set at this point, so UpdateDatabaseCart
                    // hands back the same list rather than null.
                    sessionCart = UpdateDatabaseCart(sessionCart);
                }                                

                Session["cart"] = sessionCart;
                // The total is recounted after any removals, so the badge count matches the list
                // that was stored.
                UpdateSessionCartQuantity(sessionCart);
              
                Session["cartWasUpdated"] = "Updated";
                return RedirectToAction("Index", "Cart");
            }
        }
        /// <summary>
        /// Drops every entry with this product id whatever its quantity, using the same index
        /// step-back as the decrease loop.
        /// </summary>
        public ActionResult RemoveSessionCartItem(int prodID)
        {
            List<CartProduct> sessionCart = (List<CartProduct>)Session["cart"];

            for (int i = 0; i < sessionCart.Count; i++)
            {
                if (sessionCart[i].ProductId == prodID)
                {
                    sessionCart.RemoveAt(i--);
                }
            }
            if (Session["loggedIn"] != null)
            {
                sessionCart = UpdateDatabaseCart(sessionCart);
            }
            Session["cart"] = sessionCart;
            UpdateSessionCartQuantity(sessionCart);
            Session["cartWasUpdated"] = "Updated";
            return RedirectToAction("Index", "Cart");
        }
        /// <summary>
        /// A product not yet in the cart enters with quantity 1; one already present is raised by
        /// one instead, so repeated adds of one id keep a single entry.
        /// </summary>
        public ActionResult AddToSessionCart(int prodID)
        {
            using (var db = new MileraCommerceDbContext())
            {
                if (Session["cart"] == null)
                {
                    // Creating the list first lets the cast below succeed on the very first add.
                    Session["cart"] = new List<CartProduct>();
                }

                CartProduct cp = new CartProduct();

                // This is the same reference the session holds, so the edits below change the
                // session cart directly without writing it back.
                List<CartProduct> sessionCart = (List<CartProduct>)Session["cart"];

                if (!sessionCart.Any(x => x.ProductId == prodID))
                {
                    cp.ProductId = prodID;
                    cp.Quantity = 1;
                    sessionCart.Add(cp);
                }
                else
                {
                    foreach (var item in sessionCart)
                    {
                        if (item.ProductId == prodID)
                        {
                            item.Quantity += 1;
                        }
                    }
                }

                if (Session["loggedIn"] != null)
                {
                    sessionCart = UpdateDatabaseCart(sessionCart);
                }

                UpdateSessionCartQuantity(sessionCart);
                Session["cartWasUpdated"] = "Updated";

            }
            
            // Redirects back to the page that sent the request; without a Referer header it
            // goes to the cart.
            if (Request.UrlReferrer == null)
            {
                return RedirectToAction("Index", "Cart");
            }
            return Redirect(Request.UrlReferrer.ToString());
        }

        /// <summary>
        /// NonAction keeps these public helpers from being reachable as controller actions.
        /// </summary>
        [NonAction]
        public void UpdateSessionCartQuantity(List<CartProduct> sessionCart)
        {

            // Sums quantities across all entries; for entries of 2 and 3 the stored count is 5,
            // and an empty list stores 0.
            int cartQuantity = 0;
            foreach (CartProduct prod in sessionCart)
            {
                cartQuantity += prod.Quantity;
            }
            Session["cartQuantity"] = cartQuantity;
        }

        [NonAction]
        public List<CartProduct> CombineSessionWithDatabase(int custID, List<CartProduct> sessionCart)
        {
            using (var db = new MileraCommerceDbContext())
            {
                int cartId = 0;

                IQueryable<Cart> dbCart = db.Carts.Where(c => (c.CustomerId == custID) && (c.IsCurrent == 1));
                // When more than one cart is marked current, the loop leaves the id of the last
                // one enumerated.
                if (dbCart.FirstOrDefault() != null)
                {
                    foreach (Cart cart in dbCart)
                    {
                        cartId = cart.CartId;
                    }
                }
                else
                {
                    //If can't find open cart create and use new one
                    Cart newCart = new Cart();

                    newCart.CustomerId = custID;
                    newCart.IsCurrent = 1;
                    db.Carts.Add(newCart);
                    // Saving here makes the database assign CartId before it is read on the next
                    // line.
                    db.SaveChanges();

                    cartId = newCart.CartId;
                }
                //Get database cart
                IQueryable<CartProduct> dbCartProducts = db.CartProducts.Where(c => c.CartId == cartId);
                //Create local cart
                List<CartProduct> localCart = new List<CartProduct>();
                //Create list of database cart data

                List<CartProduct> dbCartProductList = new List<CartProduct>();

                if (dbCartProducts.FirstOrDefault() != null)
                {
                    foreach (CartProduct cartProducts in dbCartProducts)
                    {
                        dbCartProductList.Add(cartProducts);
                    } 
                } 


                //Combine two lists into local cart by checking if session cart info is in database cart
                foreach (var sCart in sessionCart)
                {
                    // Session entries go in first and database entries are folded in after; for
                    // session {P5:2} and database {P5:1, P7:4} the result is {P5:3, P7:4}.
                    if (localCart.Any(x => x.ProductId == sCart.ProductId))
                    {                       
                        CartProduct temp = localCart.Find(x => x.ProductId == sCart.ProductId);
                        temp.Quantity += sCart.Quantity;
                    }
                    else
                    {
                        // The session's own object is added, so a database quantity summed into it
                        // later also changes the caller's session entry.
                        localCart.Add(sCart);
                    }
                }
                //Combine two lists into local cart by checking if database cart info is in session cart
                foreach (var dCart in dbCartProductList)
                {
                    if (localCart.Any(x => x.ProductId == dCart.ProductId))
                    {
                        CartProduct temp = localCart.Find(x => x.ProductId == dCart.ProductId);
                        temp.Quantity += dCart.Quantity;
                    }
                    else
                    {
                        localCart.Add(dCart);
                    }
                }
                //Clear all from database for this cart, based here
                IQueryable<CartProduct> oldCartInfoQuery = db.CartProducts.Where(c => c.CartId == cartId);

                // These removals are only tracked here; the first SaveChanges in the re-add loop
                // commits them together with the first new row.
                if (oldCartInfoQuery.FirstOrDefault() != null)
                {
                    foreach (CartProduct product in oldCartInfoQuery)
                    {
                        db.CartProducts.Remove(product);
                    }
                }

                //Re-add all from local cart
                
                foreach (CartProduct item in localCart)
                {
                    // Fresh entities are built rather than re-adding the loaded ones, which are
                    // already marked for removal.
                    CartProduct product = new CartProduct();
                    product.CartId = cartId;
                    product.ProductId = item.ProductId;
                    product.Quantity = item.Quantity;
                    db.CartProducts.Add(product);
                    db.SaveChanges();
                }
                // The returned list carries the summed quantities and can contain both session
                // objects and loaded database entities.
                return localCart;

            }
        }

        [NonAction]
        public int GetDatabaseCartID(int custID)
        {
            int cartId = 0;
            // A customer id of zero or below returns 0 without touching the database.
            if (custID > 0)
            {
                using (var db = new MileraCommerceDbContext())
                {                  
                    IQueryable<Cart> dbCart = db.Carts.Where(c => (c.CustomerId == custID) && (c.IsCurrent == 1));
                    if (dbCart.FirstOrDefault() != null)
                    {
                        // As in the merge helper, several current carts resolve to the last one
                        // enumerated.
                        foreach (Cart cart in dbCart)
                        {
                            cartId = cart.CartId;
                        }
                    }
                    else 
                    {
                        //If can't find open cart create and use new one
                        Cart newCart = new Cart();

                        newCart.CustomerId = custID;
                        newCart.IsCurrent = 1;
                        db.Carts.Add(newCart);
                        db.SaveChanges();

                        cartId = newCart.CartId;
                    }

                }
            }
                return cartId;
        }

        [NonAction]
        public List<CartProduct> UpdateDatabaseCart(List<CartProduct> sessionCart)
        {
            if (Session["loggedIn"] != null && Session["cart"] != null)
            {
                using (var db = new MileraCommerceDbContext())
                {
                    // Session["loggedIn"] must hold a boxed int for this unboxing cast; the lookup
                    // uses its own context and saves any newly created cart before this context
                    // queries its rows.
                    int cartId = GetDatabaseCartID((int)Session["loggedIn"]);

                    // The database copy is replaced wholesale: every existing row for the cart is
                    // removed, then one row per session entry is added.
                    IQueryable<CartProduct> oldCartInfoQuery = db.CartProducts.Where(c => c.CartId == cartId);

                    if (oldCartInfoQuery.FirstOrDefault() != null)
                    {
                        foreach (CartProduct product in oldCartInfoQuery)
                        {
                            db.CartProducts.Remove(product);
                        }
                    }

                    foreach (CartProduct item in sessionCart)
                    {
                        // New entities are attached with the cart id, so the session objects
                        // themselves are never tracked by this context.
                        CartProduct product = new CartProduct();
                        product.CartId = cartId;
                        product.ProductId = item.ProductId;
                        product.Quantity = item.Quantity;
                        db.CartProducts.Add(product);
                        db.SaveChanges();
                    }
                    // Saved once more for an empty session list, whose removals the loop never saves.
                    db.SaveChanges();
                    return sessionCart;
                }
            }
            
            // Null comes back only when no customer is logged in or the session holds no cart.
            return null;
        }
    }
}
