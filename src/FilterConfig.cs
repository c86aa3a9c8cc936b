/*
 * Adds HandleErrorAttribute as a global filter, so unhandled exceptions from any MVC action can be
 * rendered through the error view.
 */
namespace Ecommerce
{
    using System.Web.Mvc;
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
