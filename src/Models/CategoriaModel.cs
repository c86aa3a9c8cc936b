/*
 * Holds one category's breadcrumb trail, nullable id, name, product list and paging figures, with
 * a nested Migalha type for breadcrumb entries.
 */
using System.Collections.Generic;
using System.Web;

namespace Ecommerce.Models {
    public class CategoriaModel {
        public List<Migalha> ListaMigalha { get; set; }
        public int? IDCategoria { get; set; }
        public string Nome { get; set; }
        public List<ProdutoModel> ListaProdutos { get; set; }

        //Paginação dos produtos
        public int Pagina { get; set; }
        public int TotalPaginas { get; set; }
        public int TotalProdutos { get; set; }
        /// <summary>
        /// This type has the same shape as ProdutoModel.Migalha but is a separate type, so the two
        /// are not interchangeable.
        /// </summary>
        public class Migalha {
            public int? ID { get; set; }
            public string Nome { get; set; }
        }
    }
}
