/*
 * Runs once when the application starts and sets up areas, Web API routes, global MVC filters and
 * MVC routes. Route order decides which route matches a URL, so the MVC attribute routes are
 * mapped before the conventional Default route.
 */
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace ecommerce
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();
            WebApiConfig.Register(GlobalConfiguration.Configuration);
            // Finishes the Web API configuration after its routes are mapped, so it must follow
            // Register.
            GlobalConfiguration.Configuration.EnsureInitialized();
            Ecommerce.FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            // ProductController's attribute routes (Product/Clearance, product/{name}) come first.
            RouteTable.Routes.MapMvcAttributeRoutes();
            Ecommerce.RouteConfig.RegisterRoutes(RouteTable.Routes);
        }
    }
}
