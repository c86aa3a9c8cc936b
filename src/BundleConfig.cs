/*
 * Registers no script or style bundles, because RegisterBundles leaves the collection unchanged.
 */
namespace Ecommerce
{
    using System.Web.Optimization;
    public class BundleConfig
    {
        public static void RegisterBundles(BundleCollection bundles)
        {
        }
    }
}
