/*
 * Kit composition row. cdKit and cdItem are both product codes, with tb_Produto and tb_Produto1 as
 * their two navigations, plus a quantity and optional prices.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class tb_ProdutoKitItem
    {
        public int cdProdutoKitItem { get; set; }
        public string cdKit { get; set; }
        public string cdItem { get; set; }
        public int nrQuantidade { get; set; }
        public Nullable<decimal> vlPrecoInicial { get; set; }
        public Nullable<decimal> vlPrecoDistribuidor { get; set; }
    
        public virtual tb_Produto tb_Produto { get; set; }
        public virtual tb_Produto tb_Produto1 { get; set; }
    }
}
