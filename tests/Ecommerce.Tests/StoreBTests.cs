/*
 * Drives the StoreB web app end to end and checks pages, redirects and the rows the app wrote,
 * which it reads through AppFixture.Sql. Each test takes a fresh browser from the shared fixture,
 * so cookies and session state do not leak between tests. The tests cover the catalogue, the
 * session cart, guest checkout, field validation, and a signed-in account from signup to logout.
 * Form data is passed as name, value, name, value; Envio and Cobranca hold complete valid forms,
 * and Quantidade reads a cart line's count from the cart page.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Ecommerce.Tests
{
    /// <summary>
    /// xUnit builds one AppFixture for the "app" collection, shares it with every class in that
    /// collection, and does not run those classes in parallel with each other.
    /// </summary>
    [Collection("app")]
    public class StoreBTests
    {
        private readonly AppFixture app;

        public StoreBTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Takes the digits between the first data-product="N"&gt; and the next &lt;, so a page
        /// holding data-product="1"&gt;2&lt; gives "2" for produto 1. The closing quote in the
        /// pattern keeps product 1 from matching product 10. With no match the result is "", not
        /// null.
        /// </summary>
        private static string Quantidade(string html, int produto) =>
            Regex.Match(html, "data-product=\"" + produto + "\">(\\d+)<").Groups[1].Value;

        /// <summary>
        /// A valid shipping form only; posting it moves checkout on to billing.
        /// </summary>
        private static readonly string[] Envio =
        {
            "CustomerEmail", "guest@example.com", "ShippingFirstName", "Gail", "ShippingLastName", "Guest",
            "ShippingAddress1", "1 Oak Road", "ShippingCity", "Dayton", "ShippingState", "OH", "ShippingZIPCode", "45402"
        };

        /// <summary>
        /// Repeats the shipping fields because the billing and process steps take the whole form,
        /// then adds the billing fields with BillingStep set to true. Only the card number varies
        /// between calls.
        /// </summary>
        private static string[] Cobranca(string cartao) => new[]
        {
            "CustomerEmail", "guest@example.com", "ShippingFirstName", "Gail", "ShippingLastName", "Guest",
            "ShippingAddress1", "1 Oak Road", "ShippingCity", "Dayton", "ShippingState", "OH", "ShippingZIPCode", "45402",
            "BillingStep", "true", "BillingFirstName", "Gail", "BillingLastName", "Guest", "BillingAddress1", "1 Oak Road",
            "BillingCity", "Dayton", "BillingState", "OH", "BillingZIPCode", "45402", "BillingCreditCard", cartao,
            "BillingCVC", "123", "BillingExpMonth", "12", "BillingExpYear", "2030"
        };

        [Fact]
        public void ProductPagesAndClearanceListOnlyDiscountedProducts()
        {
            var b = app.NewBrowser();
            // Clearance should list only discounted products, so one undiscounted product is
            // checked for absence.
            string clearance = b.Page("/Product/Clearance");
            Assert.Contains("Water Bottle", clearance);
            Assert.Contains("Rain Jacket", clearance);
            Assert.DoesNotContain("Trail Backpack", clearance);
            Assert.Contains("Insulated steel bottle", b.Page("/product/Water-Bottle"));
            // An unknown slug still renders a page, which carries a not-found message.
            Assert.Contains("Product not found", b.Page("/product/No-Such-Thing"));
            foreach (var pagina in new[] { "/Home", "/About", "/Contact" })
            {
                Assert.Equal(HttpStatusCode.OK, b.Get(pagina).StatusCode);
            }
        }

        [Fact]
        public void SessionCartAddsTwiceDecreasesOnceAndRemoves()
        {
            var b = app.NewBrowser();
            // Adding answers with a redirect rather than a page, so the count is read from /Cart
            // afterwards.
            Assert.Equal(HttpStatusCode.Redirect, b.Get("/Cart/AddToSessionCart?prodID=1").StatusCode);
            b.Get("/Cart/AddToSessionCart?prodID=1");
            // Two adds of the same product give one line with quantity 2; Decrease takes it to 1.
            Assert.Equal("2", Quantidade(b.Page("/Cart"), 1));
            b.Get("/Cart/HandleSessionCartItemAmount?prodID=1&click=Decrease");
            Assert.Equal("1", Quantidade(b.Page("/Cart"), 1));
            b.Get("/Cart/RemoveSessionCartItem?prodID=1");
            Assert.Contains("Your cart is empty", b.Page("/Cart"));
            b.Get("/Cart/AddToSessionCart?prodID=2");
            // The update notice set by the add shows on the next page rendered.
            Assert.Contains("Your cart was updated", b.Page("/Product"));
        }

        [Fact]
        public void GuestCheckoutGivesConfirmationNumberAndClosesTheCart()
        {
            var b = app.NewBrowser();
            b.Get("/Cart/AddToSessionCart?prodID=3");
            Assert.Contains("Shipping information", b.Page("/Checkout/ShippingInfo"));
            // Each checkout step answers with a redirect to the next one, and Location reads that
            // target.
            Assert.Equal("/Checkout/BillingInfo", Browser.Location(b.Post("/Checkout/ShippingInfo", Envio)));
            Assert.Equal("/Checkout/ConfirmOrder", Browser.Location(b.Post("/Checkout/BillingInfo", Cobranca("4111111111111111"))));
            Assert.Contains("Credit card ending in 1111", b.Page("/Checkout/ConfirmOrder"));
            // ProcessOrder redirects to the success page, which Follow fetches.
            string sucesso = b.Follow(b.Post("/Checkout/ProcessOrder", Cobranca("4111111111111111")));
            // The confirmation is ZV followed by nine digits. Those digits parse as the cart id,
            // so ZV000000042 gives CartId 42 in the queries below.
            string numero = Regex.Match(sucesso, "id=\"confirmation\">ZV(\\d{9})<").Groups[1].Value;
            Assert.NotEqual("", numero);
            // Placing the order closes the cart: IsCurrent goes to 0 and the cart keeps its one
            // line for product 3.
            Assert.Equal("0", AppFixture.Sql("StoreB", "select IsCurrent from Cart where CartId = " + int.Parse(numero)));
            Assert.Equal("1", AppFixture.Sql("StoreB", "select count(*) from CartProduct where ProductId = 3 and CartId = " + int.Parse(numero)));
        }

        [Fact]
        public void CheckoutStepsRefuseInvalidFields()
        {
            var b = app.NewBrowser();
            b.Get("/Cart/AddToSessionCart?prodID=2");
            // Invalid fields re-render the form with status 200 instead of redirecting.
            var envio = b.Post("/Checkout/ShippingInfo", "CustomerEmail", "not-an-email", "ShippingState", "Ohio");
            Assert.Equal(HttpStatusCode.OK, envio.StatusCode);
            Assert.Contains("Please correct", Browser.Text(envio));
            b.Post("/Checkout/ShippingInfo", Envio);
            // Shipping is stored, so jumping ahead to ConfirmOrder sends the browser back to
            // billing, the first unfinished step.
            Assert.Equal("/Checkout/BillingInfo", Browser.Location(b.Get("/Checkout/ConfirmOrder")));
            var cobranca = b.Post("/Checkout/BillingInfo", Cobranca("1234"));
            Assert.Equal(HttpStatusCode.OK, cobranca.StatusCode);
            Assert.Contains("The card number has 16 digits.", Browser.Text(cobranca));
        }

        [Fact]
        public void SignupSignInAccountUpdatesAndPurchases()
        {
            // A random eight-character suffix keeps the address unique when the tests run again
            // against the same database.
            string email = "sam" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            var b = app.NewBrowser();
            var cadastro = b.Post("/Signup", "FirstName", "Sam", "LastName", "Lee", "Email", email, "Password", "Secret123",
                "Address1", "9 Elm Street", "City", "Austin", "State", "TX", "ZIPCode", "73301");
            Assert.Equal("/Login/Index", Browser.Location(cadastro));
            // The stored password must not contain the plain text.
            Assert.DoesNotContain("Secret123", AppFixture.Sql("StoreB", "select Password from User where EmailAddress = '" + email + "'"));
            Assert.Contains("incorrect", Browser.Text(b.Post("/Login/Index", "EmailAddress", email, "Password", "wrong-one")));
            Assert.Equal("/Account", Browser.Location(b.Post("/Login/Index", "EmailAddress", email, "Password", "Secret123")));
            Assert.Contains("9 Elm Street", b.Page("/Account"));

            // Joins email and stored password so one comparison shows that neither changed.
            string antes = AppFixture.Sql("StoreB", "select EmailAddress || Password from User where EmailAddress = '" + email + "'");
            string recusado = Browser.Text(b.Post("/Account/UpdateLogin", "UserId", AppFixture.Sql("StoreB", "select UserId from User where EmailAddress = '" + email + "'"),
                "NewEmailAddress", "other@example.com", "ConfirmNewEmailAddress", "different@example.com"));
            Assert.Contains("No changes were made!", recusado);
            Assert.Equal(antes, AppFixture.Sql("StoreB", "select EmailAddress || Password from User where EmailAddress = '" + email + "'"));

            string usuario = AppFixture.Sql("StoreB", "select UserId from User where EmailAddress = '" + email + "'");
            Assert.Equal("/Account", Browser.Location(b.Post("/Account/UpdateLogin", "UserId", usuario, "NewPassword", "Changed456", "ConfirmNewPassword", "Changed456")));
            Assert.DoesNotContain("Changed456", AppFixture.Sql("StoreB", "select Password from User where EmailAddress = '" + email + "'"));
            // A separate browser signs in with the new password, so the check does not depend on
            // this browser's session.
            Assert.Equal("/Account", Browser.Location(app.NewBrowser().Post("/Login/Index", "EmailAddress", email, "Password", "Changed456")));

            // A session that expired while the sign-in cookie is still valid asks for the sign-in again.
            var semSessao = app.NewBrowser();
            // Copies every cookie this browser holds for the site except the session cookie.
            foreach (Cookie c in b.Cookies.GetCookies(new Uri(app.BaseUrl)))
            {
                if (c.Name != "ASP.NET_SessionId")
                {
                    semSessao.Cookies.Add(c);
                }
            }
            Assert.Equal("/Login/Index", Browser.Location(semSessao.Get("/Account")));

            // The saved cart follows a line lowered to zero and a removed line, and so does the badge.
            string carrinhoSalvo = "select count(*) from CartProduct p join Cart c on c.CartId = p.CartId join User u on u.CustomerId = c.CustomerId where c.IsCurrent = 1 and u.EmailAddress = '" + email + "'";
            // A signed-in cart is mirrored to the saved Cart rows. One add followed by one
            // Decrease leaves quantity 0, and that line must be gone from the database.
            b.Get("/Cart/AddToSessionCart?prodID=2");
            b.Get("/Cart/HandleSessionCartItemAmount?prodID=2&click=Decrease");
            Assert.Equal("0", AppFixture.Sql("StoreB", carrinhoSalvo));
            b.Get("/Cart/AddToSessionCart?prodID=3");
            b.Get("/Cart/RemoveSessionCartItem?prodID=3");
            Assert.Equal("0", AppFixture.Sql("StoreB", carrinhoSalvo));
            Assert.Contains("Cart (0)", b.Page("/Cart"));

            b.Post("/Account/UpdateShipping", "FirstName", "Sam", "LastName", "Lee", "Address1", "10 Pine Road", "City", "Austin", "State", "TX", "ZIPCode", "73301");
            Assert.Contains("10 Pine Road", b.Page("/Account"));

            b.Get("/Cart/AddToSessionCart?prodID=4");
            b.Get("/Cart/AddToSessionCart?prodID=1");
            // With items in the cart, /Checkout redirects to the shipping step, which is prefilled
            // with the address just updated.
            Assert.Equal("/Checkout/ShippingInfo", Browser.Location(b.Get("/Checkout")));
            Assert.Contains("10 Pine Road", b.Page("/Checkout/ShippingInfo"));
            b.Post("/Checkout/ShippingInfo", "CustomerEmail", email, "ShippingFirstName", "Sam", "ShippingLastName", "Lee",
                "ShippingAddress1", "10 Pine Road", "ShippingCity", "Austin", "ShippingState", "TX", "ShippingZIPCode", "73301");
            b.Post("/Checkout/BillingInfo", Cobranca("5500000000000004"));
            Assert.Contains("ZV", b.Follow(b.Post("/Checkout/ProcessOrder", Cobranca("5500000000000004"))));
            // The card is stored with only its last four digits visible. The expected text shows
            // the two columns joined by a bar, with the CVC column coming back empty.
            Assert.Equal("************0004|", AppFixture.Sql("StoreB", "select CreditCard, CVC from BillingInformation order by BillingId desc limit 1"));
            string compras = b.Page("/Account/Purchases");
            Assert.Contains("Your purchases are listed below", compras);
            // Products 2 and 3 were removed earlier, so the purchase lists only products 4 and 1,
            // each once.
            Assert.Single(Regex.Matches(compras, "<td>Rain Jacket</td>"));
            Assert.Single(Regex.Matches(compras, "<td>Trail Backpack</td>"));
            // The closed cart holds exactly those two lines.
            Assert.Equal("2", AppFixture.Sql("StoreB", "select count(*) from CartProduct p join Cart c on c.CartId = p.CartId join User u on u.CustomerId = c.CustomerId where c.IsCurrent = 0 and u.EmailAddress = '" + email + "'"));

            Assert.Equal("/Home", Browser.Location(b.Get("/Logout")));
            // StartsWith lets the redirect carry anything after the sign-in path.
            Assert.StartsWith("/Login/Index", Browser.Location(b.Get("/Account")));
        }
    }
}
