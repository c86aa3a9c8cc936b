/*
 * Order line for one product, with requested and served quantities and optional price, stock,
 * share, points, gift and promotion values. It links to its order and its product.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class tb_PedidoItem
    {
        public int cdPedidoItem { get; set; }
        public int cdPedido { get; set; }
        /// <summary>
        /// The product code is a string, matching the string cdProduto of tb_Produto.
        /// </summary>
        public string cdProduto { get; set; }
        public int qtItemSolicitado { get; set; }
        public Nullable<decimal> vlPreco { get; set; }
        public Nullable<int> qtEstoqueAtual { get; set; }
        public int qtItemAtendido { get; set; }
        public string dsObservacao { get; set; }
        public Nullable<System.DateTime> dtRegistro { get; set; }
        public Nullable<decimal> vlRateio { get; set; }
        public Nullable<decimal> qtPontos { get; set; }
        public Nullable<bool> idBrinde { get; set; }
        public string cdProdutoPromocao { get; set; }
        public Nullable<int> cdPromocao { get; set; }
    
        public virtual tb_Pedido tb_Pedido { get; set; }
        public virtual tb_Produto tb_Produto { get; set; }
    }
}
