/*
 * Kit component row of an order, with kit and product codes, a quantity, an optional share, and a
 * price and time that are required. In tb_PedidoItem those two fields are nullable.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class tb_PedidoItemKit
    {
        public int cdPedidoItemKit { get; set; }
        public int cdPedido { get; set; }
        public string cdKit { get; set; }
        public string cdProduto { get; set; }
        public int qtItemSolicitado { get; set; }
        public decimal vlPreco { get; set; }
        public System.DateTime dtRegistro { get; set; }
        public Nullable<decimal> vlRateio { get; set; }
    
        public virtual tb_Pedido tb_Pedido { get; set; }
    }
}
