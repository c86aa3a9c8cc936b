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
        public void StartedApplicationServesTheProductList()
        {
            var browser = app.NewBrowser();
            var produtos = browser.Get("/Product");
            Assert.Equal(HttpStatusCode.OK, produtos.StatusCode);
            Assert.Contains("Trail Backpack", Browser.Text(produtos));
        }
    }
}
