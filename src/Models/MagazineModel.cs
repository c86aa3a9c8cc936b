/*
 * Holds a magazine's name, link and list of featured image strings.
 */
using System.Collections.Generic;
using System.Web;

namespace Ecommerce.Models {
    public class MagazineModel {
        public string Nome { get; set; }
        public string Link { get; set; }
        public List<string> ListaImagensDestaque { get; set; }
    }
}
