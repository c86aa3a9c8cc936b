/*
 * Groups one CadernoModel and one MagazineModel into a single view model.
 */
using System.Web;

namespace Ecommerce.Models {
    public class CatalogoModel {
        public CadernoModel Caderno { get; set; }
        public MagazineModel Magazine { get; set; }
    }
}
