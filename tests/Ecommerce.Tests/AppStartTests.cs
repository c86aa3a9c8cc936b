/*
 * Smoke test that the started application answers both the root page and /Product with 200 and
 * shows a seed product name on each. The class shares the xUnit "app" collection and its injected
 * AppFixture with the other web test classes.
 */
using System.Net;
using Xunit;

namespace Ecommerce.Tests
{
    [Collection("app")]
    public class AppStartTests
    {
        private readonly AppFixture app;

        public AppStartTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void StartedApplicationServesTheHomePageAndTheProductList()
        {
            var browser = app.NewBrowser();
            var home = browser.Get("/");
            Assert.Equal(HttpStatusCode.OK, home.StatusCode);
            Assert.Contains("Shampoo Nutritivo", Browser.Text(home));
            var produtos = browser.Get("/Product");
            Assert.Equal(HttpStatusCode.OK, produtos.StatusCode);
            Assert.Contains("Trail Backpack", Browser.Text(produtos));
        }
    }
}
