using System.Collections.Generic;

namespace Ecommerce.Models
{
    /// <summary>
    /// Linha de produtos: item do menu de linhas e página de produtos de uma linha, com paginação.
    /// </summary>
    public class LinhaModel
    {
        public int Codigo { get; set; }
        public string Nome { get; set; }
        public string Descricao { get; set; }
        public string Imagem { get; set; }
        public List<ProdutoModel> ListaProdutos { get; set; }
        //Paginação dos produtos
        public int Pagina { get; set; }
        public int TotalPaginas { get; set; }
        public int TotalProdutos { get; set; }
    }
}
