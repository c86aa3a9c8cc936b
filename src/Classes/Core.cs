/*
 * Empty public class in this namespace; it declares no members.
 */
using System.Web;

namespace Ecommerce.Classes
{
    public class Core
    {
    }
}
