/*
 * Wraps the DBPelvofenParaguai data context with lazy loading and proxy creation turned off, so
 * related entities load only when a query joins or includes them explicitly.
 */
using Ecommerce.Data;

namespace Ecommerce
{
    public class DBContext : DBPelvofenParaguai
    {
        public DBContext()
            : base()
        {
            Configuration.LazyLoadingEnabled = false;
            Configuration.ProxyCreationEnabled = false;
        }
    }
}
