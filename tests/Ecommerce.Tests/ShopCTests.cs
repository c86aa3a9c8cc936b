/*
 * End-to-end tests of the shop-C pages, driven through AppFixture's Browser. They cover the
 * catalogue pages and search, sign-up with the session basket, the password-reset and contact mail
 * forms, and the admin product pages. Results are checked through status codes, redirect targets
 * and page text, through ShopC rows read with AppFixture.Sql, and through files written under the
 * application root. Mail is read from the run/mail folder by MailWith, which keeps polling so that
 * a message written a moment after the response is still found.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Xunit;

namespace Ecommerce.Tests
{
    [Collection("app")]
    public class ShopCTests
    {
        private readonly AppFixture app;

        public ShopCTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Polls run/mail under the fixture root up to 50 times, 100 ms apart, which is about five
        /// seconds in all. It returns the text of the first file that contains texto, or null when
        /// no such file appears in that time.
        /// </summary>
        private static string MailWith(string texto)
        {
            string pasta = Path.Combine(AppFixture.Root, "run", "mail");
            for (int i = 0; i < 50; i++)
            {
                // Files are read in descending name order, so among several matches the one whose
                // name sorts last wins. A folder that does not exist yet counts as no match for
                // that round.
                var achado = Directory.Exists(pasta) ? Directory.GetFiles(pasta).OrderByDescending(f => f).Select(File.ReadAllText).FirstOrDefault(t => t.Contains(texto)) : null;
                if (achado != null)
                {
                    return achado;
                }
                Thread.Sleep(100);
            }
            return null;
        }

        [Fact]
        public void PagesSearchAndUnknownProduct()
        {
            var b = app.NewBrowser();
            foreach (var pagina in new[] { "/Home/Mens", "/Home/Womens", "/Home/Codes", "/Home/Purchase", "/Home/Register", "/Home/ForgetPassword" })
            {
                Assert.Equal(HttpStatusCode.OK, b.Get(pagina).StatusCode);
            }
            Assert.Contains("Smart Watch", b.Page("/Home/Electronics"));
            Assert.Contains("Summer Dress", b.Page("/Home/Single/2"));
            // A product id with no row behind it must answer 404.
            Assert.Equal(HttpStatusCode.NotFound, b.Get("/Home/Single/999").StatusCode);
            // Searching for an exact product name redirects to that product's page, which for this
            // name is id 1.
            Assert.Equal("/Home/Single/1", Browser.Location(b.Post("/Home/Search", "search", "Denim Shirt")));
        }

        [Fact]
        public void RegisterLogInAndBasketSlots()
        {
            var b = app.NewBrowser();
            // The random eight-character hex prefix gives every run a fresh address, so the
            // sign-up below creates a new account each time.
            string email = "c" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@mail.example";
            // Create1 compares Password with pass2: a mismatch sends the browser back to the
            // register page, and a match sends it on to /Home.
            Assert.Equal("/Home/Register", Browser.Location(b.Post("/Home/Create1", "Email", email, "Password", "pw1", "pass2", "other")));
            Assert.Equal("/Home", Browser.Location(b.Post("/Home/Create1", "Email", email, "Password", "pw1", "pass2", "pw1")));
            Assert.Equal("/Home", Browser.Location(b.Post("/Home/Login", "Email", email, "Pass", "pw1")));
            // Each Checkout/{id} visit puts that product in the basket, and the page numbers the
            // slots in the order the products were added.
            b.Get("/Home/Checkout/2");
            b.Get("/Home/Checkout/3");
            string cesta = b.Page("/Home/Checkout");
            Assert.Contains("data-slot=\"1\">Summer Dress", cesta);
            Assert.Contains("data-slot=\"2\">Leather Belt", cesta);
            // Delete takes the product id, not the slot number: Delete/2 removes Summer Dress
            // (product 2, slot 1) and keeps Leather Belt, which was in slot 2.
            Assert.Equal("/Home/Checkout", Browser.Location(b.Get("/Home/Delete/2")));
            cesta = b.Page("/Home/Checkout");
            Assert.DoesNotContain("Summer Dress", cesta);
            b.Get("/Home/Checkout/1");
            // The product added after the delete is expected in slot 1.
            Assert.Contains("data-slot=\"1\">Denim Shirt", b.Page("/Home/Checkout"));
            Assert.Equal(HttpStatusCode.OK, b.Post("/Home/Checkout").StatusCode);
            b.Get("/Home/Logout");
            // After logout, the basket page asks the user to sign in instead of listing items.
            Assert.Contains("Log in to use the basket.", b.Page("/Home/Checkout"));
        }

        [Fact]
        public void MailFormsReachTheReceiverAndStoreTheNewPassword()
        {
            var b = app.NewBrowser();
            // The new password is stored only when the link mailed to the account is opened, and hashed.
            Assert.Equal("/Home", Browser.Location(b.Post("/Home/ForgetPassword1", "Email", "buyer@mail.example", "Pass1", "fresh789", "Pass2", "fresh789")));
            // Right after the reset form is posted, the new password must not sign in yet.
            b.Post("/Home/Login", "Email", "buyer@mail.example", "Pass", "fresh789");
            Assert.DoesNotContain("Signed in as", b.Page("/Home"));
            // The reset link is cut out of the newest mail that contains it. The ?? "" turns a
            // missing mail into an empty link, so the next assertion fails instead of Regex.Match
            // throwing on null.
            string link = System.Text.RegularExpressions.Regex.Match(MailWith("ForgetPassword1?token=") ?? "", "/Home/ForgetPassword1\\?token=\\S+").Value;
            Assert.Equal("/Home", Browser.Location(b.Get(link)));
            // The stored Password column must not contain the new password as plain text.
            Assert.DoesNotContain("fresh789", AppFixture.Sql("ShopC", "select Password from signups where Email = 'buyer@mail.example'"));
            Assert.Equal("/Home", Browser.Location(b.Post("/Home/Login", "Email", "buyer@mail.example", "Pass", "fresh789")));
            Assert.Contains("Signed in as buyer@mail.example", b.Page("/Home"));
            Assert.Equal("/Home", Browser.Location(b.Post("/Home/Contact", "Email", "fan@mail.example", "Message", "Do you ship abroad?")));
            // The contact mail is found by its message text and must carry the sender's address.
            Assert.Contains("fan@mail.example", MailWith("Do you ship abroad?"));
        }

        [Fact]
        public void AdminAddsDeletesRestoresAndEditsProducts()
        {
            var b = app.NewBrowser();
            // Without a session, the admin user list sends the browser to /Home.
            Assert.Equal("/Home", Browser.Location(b.Get("/Home1/Users")));
            Assert.Equal("/Home1", Browser.Location(b.Post("/Home/Login", "Email", "admin@mail.example", "Pass", "<admin-password>")));
            // Reads the antiforgery token from the hidden __RequestVerificationToken input on
            // /Home1, for the later admin posts.
            string token = System.Text.RegularExpressions.Regex.Match(b.Page("/Home1"), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            // An edit posted without the token must fail: the answer is not a redirect, and
            // product 1 still costs 35 afterwards.
            Assert.NotEqual(HttpStatusCode.Redirect, b.Post("/Home1/Edit", "Id", "1", "Name", "Denim Shirt", "Price", "1", "Image", "shirt.png").StatusCode);
            Assert.Equal("35", AppFixture.Sql("ShopC", "select Price from Products where Id = 1"));
            // A .aspx upload must be refused with the .jpg-only message, and no file of that name
            // may appear under Content/files.
            var script = new MultipartFormDataContent { { new StringContent(token), "__RequestVerificationToken" }, { new StringContent("Script"), "Name" }, { new StringContent("1"), "Price" }, { new StringContent("<%@ Page %>"), "file", "page.aspx" } };
            Assert.Contains("Only a new .jpg", Browser.Text(b.Send(new HttpRequestMessage(HttpMethod.Post, "/Home1") { Content = script })));
            Assert.False(File.Exists(Path.Combine(AppFixture.Root, "src", "Content", "files", "page.aspx")));
            // A random product name, with its spaces turned into dashes for the file name, keeps
            // this product and its file apart from those of earlier runs.
            string nome = "Lamp " + Guid.NewGuid().ToString("N").Substring(0, 6);
            string arquivo = nome.Replace(" ", "-") + ".png";
            var form = new MultipartFormDataContent();
            form.Add(new StringContent(token), "__RequestVerificationToken");
            form.Add(new StringContent(nome), "Name");
            form.Add(new StringContent("25"), "Price");
            // The upload reuses a PNG from Content/IMG as its file content.
            form.Add(new ByteArrayContent(File.ReadAllBytes(Path.Combine(AppFixture.Root, "src", "Content", "IMG", "icone-carrinho.png"))), "file", arquivo);
            Assert.Contains("File uploaded successfully", Browser.Text(b.Send(new HttpRequestMessage(HttpMethod.Post, "/Home1") { Content = form })));
            Assert.True(File.Exists(Path.Combine(AppFixture.Root, "src", "Content", "files", arquivo)));
            // The lookup requires name, image and IsDeleted 'No' together, and the next line
            // treats an empty answer as no such row.
            string id = AppFixture.Sql("ShopC", "select Id from Products where Name = '" + nome + "' and Image = '" + arquivo + "' and IsDeleted = 'No'");
            Assert.NotEqual("", id);

            // Deleting must move the product to the Delstock list. Posting the same name and price
            // again, without a file, must then set IsDeleted back to No on the same id.
            b.Post("/Home1/Delete/" + id, "__RequestVerificationToken", token);
            Assert.Contains(nome, b.Page("/Home1/Delstock"));
            var deNovo = new MultipartFormDataContent { { new StringContent(token), "__RequestVerificationToken" }, { new StringContent(nome), "Name" }, { new StringContent("25"), "Price" } };
            b.Send(new HttpRequestMessage(HttpMethod.Post, "/Home1") { Content = deNovo });
            Assert.Equal("No", AppFixture.Sql("ShopC", "select IsDeleted from Products where Id = " + id));

            // An edit to price 30 must show in the Display list as the name followed by $30.
            b.Post("/Home1/Edit", "__RequestVerificationToken", token, "Id", id, "Name", nome, "Price", "30", "Image", arquivo);
            Assert.Contains(nome + " $30", b.Page("/Home1/Display"));
            Assert.Contains("admin@mail.example", b.Page("/Home1/Users"));
            // The electronics edit posts Color and Quality as well, and the electronics list must
            // show the new name, price and colour together.
            b.Post("/Home1/EditForElectro", "__RequestVerificationToken", token, "Id", "1", "Name", "Headphones", "Price", "49", "Color", "Red", "Quality", "High", "Image", "headphones.png");
            Assert.Contains("Headphones $49 Red", b.Page("/Home1/DisplayForElectro"));
            // Editing an id with no product behind it answers 404.
            Assert.Equal(HttpStatusCode.NotFound, b.Get("/Home1/Edit/999").StatusCode);
        }
    }
}
