/*
 * Runs checkout as a chain of steps that pass state through the session, and writes the order to
 * the database only at the last step. Each page step checks the session's cart list first and
 * sends the browser back to the cart page when it is null or empty. The shipping step resolves the
 * customer, creating a Customer row for guests, and stores a ShippingAndBillingViewModel under
 * checkoutInfo. The billing step replaces that model with the posted one but keeps its ids, and
 * the confirm step shows the order. ProcessOrder then writes billing, cart lines and cart state in
 * one transaction and clears the checkout entries from the session.
 */
using Ecommerce.Data;
using Ecommerce.Data.Entities;
using Ecommerce.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Ecommerce.Controllers
{
    /// <summary>
    /// Session keys used here: cart holds the List&lt;CartProduct&gt;, loggedIn the signed-in
    /// customer's id, userId the user's id, and checkoutInfo the model built up across the steps.
    /// </summary>
    public class CheckoutController : Controller
    {
        /// <summary>
        /// Returns true if the supplied cart has items in it
        /// </summary>
        /// <param name="sessionCart">The user's cart list</param>
        /// <returns></returns>
        public bool CartIsValid(List<CartProduct> sessionCart)
        {
            // Null and empty are treated alike: both mean there is nothing to check out.
            if (sessionCart == null || sessionCart.Count() == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets CartViewModel object for a supplied user's cart
        /// </summary>
        public IEnumerable<CartViewModel> GetCartProducts()
        {
            // The cart lines come from the session, while names, prices and images come from the
            // database.
            List<CartProduct> sessionCart = (List<CartProduct>)Session["cart"];
            using (var db = new MileraCommerceDbContext())
            {
                // All products are loaded into memory, so the join below runs in LINQ to Objects
                // against the session list. The query is built here but only runs when the caller
                // enumerates it, which needs no open context because both sources are already in
                // memory.
                List<Product> products = db.Products.ToList();
                // The inner join drops cart lines whose ProductId has no matching product, and
                // yields each line once per matching product.
                var cartProductList =
                    from cartProduct in sessionCart
                    join product in products
                    on cartProduct.ProductId equals product.ProductId
                    select new CartViewModel()
                    {
                        cartId = cartProduct.CartId,
                        productId = product.ProductId,
                        quantity = cartProduct.Quantity,
                        name = product.Name,
                        price = product.CurrentPrice,
                        imagePath = product.ImagePath,
                        productURL = product.ProductURL
                    };
                return cartProductList;

            }

        }
        // GET: Checkout
        /// <summary>
        /// Renders the default checkout page
        /// </summary>
        public ActionResult Index()
        {
            List<CartProduct> sessionCart = (List<CartProduct>)Session["cart"];
            if (sessionCart == null || sessionCart.Count() == 0)
            {
                return RedirectToAction("Index", "Cart");
            }
            // A signed-in customer skips the guest page and goes straight to shipping, where the
            // form is prefilled.
            if (Session["loggedIn"] != null)
            {
                return RedirectToAction("ShippingInfo");
            }
            return View("Index");
        }

        /// <summary>
        /// Begins checkout by filling the forms with known user data
        /// </summary>
        public ActionResult ShippingInfo()
        {
            List<CartProduct> sessionCart = (List<CartProduct>)Session["cart"];
            if (!CartIsValid(sessionCart))
            {
                return RedirectToAction("Index", "Cart");
            }

            // Only signed-in customers get a prefilled form; guests get an empty view.
            if (Session["loggedIn"] != null)
            {
                using (var db = new MileraCommerceDbContext())
                {
                    // loggedIn holds the customer id, so it keys both the Customer row and the
                    // User rows.
                    int custID = (int)Session["loggedIn"];
                    var customers = from c in db.Customers where c.CustomerId == custID select c;
                    ShippingAndBillingViewModel request = new ShippingAndBillingViewModel();
                    // FirstOrDefault runs a separate query just to test for a match; the loop then
                    // copies from each match, so when there are several rows the last one wins.
                    if (customers.FirstOrDefault() != null)
                    {
                        foreach (var cust in customers)
                        {
                            request.ShippingAddress1 = cust.Address1;
                            request.ShippingAddress2 = cust.Address2;
                            request.ShippingCity = cust.City;
                            request.ShippingState = cust.State;
                            request.ShippingZIPCode = cust.ZIPCode;
                        }
                    }
                    // Name and email are taken from the User row linked to the same customer id,
                    // not from the Customer row.
                    var users = from u in db.Users where u.CustomerId == custID select u;
                    if (users.FirstOrDefault() != null)
                    {
                        foreach (var user in users)
                        {
                            request.ShippingFirstName = user.FirstName;
                            request.ShippingLastName = user.LastName;
                            request.CustomerEmail = user.EmailAddress;
                        }
                    }
                    return View("ShippingInfo", request);
                }
            }
            return View();
        }

        /// <summary>
        /// Stores the provided Shipping Information in a ShippingAndBillingViewModel request variable and passes along
        /// to billing
        /// </summary>
        /// <param name="request">The initial, partially-filled ShippingAndBillingViewModel</param>
        [HttpPost]
        public ActionResult ShippingInfo(ShippingAndBillingViewModel request)
        {
            List<CartProduct> sessionCart = (List<CartProduct>)Session["cart"];
            if (!CartIsValid(sessionCart))
            {
                return RedirectToAction("Index", "Cart");
            }
            /* if model state is no good, return the information as it was entered for correction */
            if (!ModelState.IsValid)
            {
                ViewBag.Failed = true;
                return View(request);
            }

            //add the shipping and billing viewmodel to the session
            /* switching and filling in info for sharing */
            try
            {
                using (var db = new MileraCommerceDbContext())
                {
                    // customerId and cartId start at -1, meaning not yet known, and a cartId left
                    // at -1 tells ProcessOrder to find or create a cart. userId stays 0 for a
                    // guest.
                    int customerId = -1;
                    int userId = 0;
                    int cartId = -1;
                    // A guest gets a Customer row at this step, before any payment. Its id is
                    // generated by the database and read back after SaveChanges.
                    if (Session["loggedIn"] == null)
                    {
                        userId = 0;
                        Customer customer = new Customer()
                        {
                            CustomerEmail = request.CustomerEmail.ToLower(),
                            Address1 = request.ShippingAddress1,
                            Address2 = request.ShippingAddress2,
                            City = request.ShippingCity,
                            State = request.ShippingState,
                            ZIPCode = request.ShippingZIPCode
                        };
                        db.Customers.Add(customer);
                        db.SaveChanges();
                        customerId = customer.CustomerId;
                    }
                    else
                    {
                        // Signed-in customers reuse their session ids and the cart id that
                        // CartController.GetDatabaseCartID returns for this customer.
                        customerId = (int)Session["loggedIn"];
                        userId = (int)Session["userId"];
                        CartController c = new CartController();
                        cartId = c.GetDatabaseCartID(customerId);
                    }

                    // A fresh model is built instead of storing request, so only the shipping
                    // fields and the resolved ids carry forward, and the billing fields start
                    // empty.
                    var shippingAndBilling = new ShippingAndBillingViewModel()
                    {
                        /* set ints */
                        CustomerId = customerId,
                        UserId = userId,
                        CartId = cartId,
                        /* checkout only entered, unmodified data */
                        CustomerEmail = request.CustomerEmail.ToLower(),
                        ShippingFirstName = request.ShippingFirstName,
                        ShippingLastName = request.ShippingLastName,
                        ShippingAddress1 = request.ShippingAddress1,
                        ShippingAddress2 = request.ShippingAddress2,
                        ShippingCity = request.ShippingCity,
                        ShippingState = request.ShippingState,
                        ShippingZIPCode = request.ShippingZIPCode
                    };

                    // Later steps read this entry back; BillingInfo and ProcessOrder take their
                    // ids from it.
                    Session["checkoutInfo"] = shippingAndBilling;

                    return RedirectToAction("BillingInfo");

                }
            }
            catch (Exception)
            {
                // Any failure here, including a null CustomerEmail reaching ToLower, shows the
                // Error view and leaves checkoutInfo as it was.
                return View("Error");
            }
        }

        /// <summary>
        /// Renders the BillingInfo page
        /// </summary>
        public ActionResult BillingInfo()
        {
            List<CartProduct> sessionCart = (List<CartProduct>)Session["cart"];
            if (!CartIsValid(sessionCart))
            {
                return RedirectToAction("Index", "Cart");
            }
            // checkoutInfo is null if the shipping step has not run, and the view then gets a null
            // model.
            ShippingAndBillingViewModel checkoutInfo = (ShippingAndBillingViewModel)Session["checkoutInfo"];
            return View("BillingInfo", checkoutInfo);
        }
        /// <summary>
        /// Stores the provided BillingInfo in the ShippingAndBillingViewModel
        /// </summary>
        /// <param name="request">The initial, partially-filled ShippingAndBillingViewModel</param>
        [HttpPost]
        public ActionResult BillingInfo(ShippingAndBillingViewModel request)
        {
            List<CartProduct> sessionCart = (List<CartProduct>)Session["cart"];
            if (!CartIsValid(sessionCart))
            {
                return RedirectToAction("Index", "Cart");
            }
            /* if model state is no good, return the information as it was entered for correction */
            if (!ModelState.IsValid)
            {
                ViewBag.Failed = true;
                return View(request);
            }

            // Without a stored shipping step there are no ids to carry over, so the customer is
            // sent back to shipping.
            var storedInfo = Session["checkoutInfo"] as ShippingAndBillingViewModel;
            if (storedInfo == null)
            {
                return RedirectToAction("ShippingInfo");
            }
            /* account and cart ids come from the shipping step, not from the posted form */
            request.CustomerId = storedInfo.CustomerId;
            request.UserId = storedInfo.UserId;
            request.CartId = storedInfo.CartId;

            // The posted model replaces the stored one as a whole, so shipping fields survive only
            // if the billing form posts them back.
            Session["checkoutInfo"] = request;

            return RedirectToAction("ConfirmOrder");
        }
        /// <summary>
        /// Renders the final Confirm Order page
        /// </summary>
        public ActionResult ConfirmOrder()
        {
            List<CartProduct> sessionCart = (List<CartProduct>)Session["cart"];
            if (!CartIsValid(sessionCart))
            {
                return RedirectToAction("Index", "Cart");
            }
            var checkoutInfo = (ShippingAndBillingViewModel)Session["checkoutInfo"];
            // A null card number means billing is not complete, and the same holds when
            // checkoutInfo itself is missing.
            if (checkoutInfo?.BillingCreditCard == null)
            {
                return RedirectToAction("BillingInfo");
            }
            // The card number needs at least four characters or Substring throws; a number ending
            // in 1234 gives "1234".
            var lastFourDigits = checkoutInfo.BillingCreditCard.Substring(checkoutInfo.BillingCreditCard.Length - 4);
            var confirmationCreditCard = "Credit card ending in " + lastFourDigits;
            ViewBag.CCN = confirmationCreditCard;
            // The summary reads the session cart and current product data, so the prices shown are
            // those at confirmation time.
            var cartSummary = GetCartProducts();
            var pageDisplay = new ProcessCheckoutViewModel()
            {
                ShippingAndBilling = checkoutInfo,
                Cart = cartSummary
            };
            return View("Confirm", pageDisplay);
        }

        /// <summary>
        /// Processes the order and adds everything necessary to the database
        /// </summary>
        /// <param name="shippingAndBilling">The shipping information from the ConfirmOrder page</param>
        [HttpPost]
        public ActionResult ProcessOrder(ShippingAndBillingViewModel shippingAndBilling)
        {
            List<CartProduct> sessionCart = (List<CartProduct>)Session["cart"];
            var storedInfo = Session["checkoutInfo"] as ShippingAndBillingViewModel;
            // The ids come from the session, not the form, so the posted model gets the customer,
            // user and cart resolved at the shipping step.
            if (storedInfo == null || shippingAndBilling == null)
            {
                return RedirectToAction("Index", "Cart");
            }
            shippingAndBilling.CustomerId = storedInfo.CustomerId;
            shippingAndBilling.UserId = storedInfo.UserId;
            shippingAndBilling.CartId = storedInfo.CartId;
            ProcessCheckoutViewModel productOverview = new ProcessCheckoutViewModel();
            IEnumerable<CartViewModel> cart = GetCartProducts();
            productOverview.Cart = cart;
            productOverview.ShippingAndBilling = shippingAndBilling;
            try
            {
                // All writes share one transaction: if anything throws before Commit, disposing
                // the transaction rolls the work back, and the catch sends the browser to the cart
                // with the session untouched.
                using (var db = new MileraCommerceDbContext())
                using (var transaction = db.Database.BeginTransaction())
                {
                    // A negative CartId is the guest marker set at the shipping step; a new
                    // current cart is created only when the customer has none.
                    if (productOverview.ShippingAndBilling.CartId.Value < 0) //create a new ID in the database for this user
                    {
                        int customerId = productOverview.ShippingAndBilling.CustomerId.Value;
                        var activeCart = db.Carts.Where(c => c.CustomerId == customerId && c.IsCurrent == 1);
                        if (activeCart.FirstOrDefault() == null)
                        {
                            var cartAdd = new Cart()
                            {
                                CustomerId = customerId,
                                IsCurrent = 1
                            };
                            db.Carts.Add(cartAdd);
                            // This save makes the database assign CartId before the billing row
                            // references it.
                            db.SaveChanges();
                            int newCartId = cartAdd.CartId;
                            productOverview.ShippingAndBilling.CartId = newCartId;
                        }
                    }
                    /* Billing Information : */
                    BillingInformation billingInfo = new BillingInformation()
                    {
                        FirstName = productOverview.ShippingAndBilling.BillingFirstName,
                        LastName = productOverview.ShippingAndBilling.BillingLastName,
                        Address1 = productOverview.ShippingAndBilling.BillingAddress1,
                        Address2 = productOverview.ShippingAndBilling.BillingAddress2,
                        City = productOverview.ShippingAndBilling.BillingCity,
                        State = productOverview.ShippingAndBilling.BillingState,
                        ZIPCode = productOverview.ShippingAndBilling.BillingZIPCode,
                        /* only the card's last four digits are kept, and never its security code */
                        CreditCard = "************" + productOverview.ShippingAndBilling.BillingCreditCard.Substring(productOverview.ShippingAndBilling.BillingCreditCard.Length - 4),
                        CVC = null,
                        ExpMonth = productOverview.ShippingAndBilling.BillingExpMonth,
                        ExpYear = productOverview.ShippingAndBilling.BillingExpYear,
                        UserId = productOverview.ShippingAndBilling.UserId,
                        CustomerId = productOverview.ShippingAndBilling.CustomerId.Value,
                        CartId = productOverview.ShippingAndBilling.CartId
                    };
                    // Saving yields BillingId, which the CustomerBilling link below needs.
                    db.BillingInformation.Add(billingInfo);
                    db.SaveChanges();
                    // From here on, cartId is the one stored with the billing row, which is the
                    // new cart's id when a cart was just created.
                    int cartId = billingInfo.CartId.Value;
                    /* CustomerBilling */
                    int billId = billingInfo.BillingId;
                    var customerBilling = new CustomerBilling()
                    {
                        CustomerId = productOverview.ShippingAndBilling.CustomerId.Value,
                        BillingId = billId
                    };
                    db.CustomerBilling.Add(customerBilling);
                    db.SaveChanges();
                    /* The cart's saved lines are replaced by the session's, as UpdateDatabaseCart does */
                    db.CartProducts.RemoveRange(db.CartProducts.Where(c => c.CartId == cartId));
                    // Each line is saved as it is added, and all saves stay inside the
                    // transaction, so a failure partway leaves no partial cart.
                    foreach (var product in sessionCart)
                    {
                        var cartProduct = new CartProduct()
                        {
                            CartId = cartId,
                            ProductId = product.ProductId,
                            Quantity = product.Quantity
                        };
                        db.CartProducts.Add(cartProduct);
                        db.SaveChanges();
                    }
                    /* Set Cart's IsCurrent to False; prepare for a new cart if user logs in again */
                    var currentCart = db.Carts.Where(c => c.CartId == cartId).FirstOrDefault();
                    currentCart.IsCurrent = 0;
                    db.SaveChanges();
                    // Commit comes before the session is cleared, so a failed order keeps the cart
                    // and checkout data for another try.
                    transaction.Commit();

                    Session.Remove("cart");
                    Session.Remove("cartQuantity");
                    Session.Remove("checkoutInfo");

                    // cartId 42 gives ZV000000042; PadLeft never truncates, so ids longer than
                    // nine digits appear in full.
                    string confirmationNumber = "ZV" + cartId.ToString().PadLeft(9, '0');

                    // The confirmation number is passed to OrderSuccess as a route value.
                    return RedirectToAction("OrderSuccess", "Checkout", new { confirmationNumber = confirmationNumber }); //give the confirmation number to success
                }
            }
            catch (Exception)
            {
                return RedirectToAction("Index", "Cart");
            }
        }

        public ActionResult OrderSuccess(string confirmationNumber)
        {
            // The confirmation number is shown as passed in the request; nothing here looks it up.
            ViewBag.Message = confirmationNumber;
            return View();
        }
    }
}
