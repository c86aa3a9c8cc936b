using System.Web;

namespace Ecommerce.Models {
    /// <summary>
    /// Modelo para exibir quantas páginas a consulta terá e a página atual que o usuário está no momento.
    /// </summary>
    public class PaginacaoModel {
        public int Pagina { get; set; }
        public int TotalPaginas { get; set; }

        /// <summary>
        /// Stores both values as given; nothing here checks that pg lies between one and total.
        /// </summary>
        public PaginacaoModel(int pg, int total) {
            Pagina = pg;
            TotalPaginas = total;
        }
    }
}
