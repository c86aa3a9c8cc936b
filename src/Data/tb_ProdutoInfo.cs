/*
 * Extra information line of a product, with a name, text, an nrOrdem number and an active flag.
 */
namespace Ecommerce.Data
{
    public partial class tb_ProdutoInfo
    {
        public int cdProdutoInfo { get; set; }
        public string cdProduto { get; set; }
        public string nmInfo { get; set; }
        public string dsInfo { get; set; }
        public int nrOrdem { get; set; }
        public bool idStatus { get; set; }
    
        public virtual tb_Produto tb_Produto { get; set; }
    }
}
