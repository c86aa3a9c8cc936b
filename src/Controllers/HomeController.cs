using System.Web.Mvc;

namespace ecommerce.Controllers
{
    /// <summary>
    /// One class with src/ecommerce/Controllers/HomeController.cs, which holds Index and the shop's
    /// pages.
    /// </summary>
    public partial class HomeController : Controller
    {
    }
}
