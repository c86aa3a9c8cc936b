/*
 * Declares an empty controller with no actions beyond what BaseController provides.
 */
using Ecommerce.Data;
using Ecommerce.Classes;
using Ecommerce.Models;
using Ecommerce.Resources;
using PelvofenUtil;
using System.Web.Mvc;

namespace Ecommerce.Controllers
{
    public class FAQController : BaseController
    {

    }
}
