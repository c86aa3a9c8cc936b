/*
 * Stock reservation of a product quantity at a given time, tied to an optional cart code and an
 * optional order code. Only the order has a navigation.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class tb_Reserva
    {
        public int cdReserva { get; set; }
        public Nullable<int> cdCarrinho { get; set; }
        public Nullable<int> cdPedido { get; set; }
        public string cdProduto { get; set; }
        public int qtEmpenho { get; set; }
        public System.DateTime dtReserva { get; set; }
    
        public virtual tb_Pedido tb_Pedido { get; set; }
        public virtual tb_Produto tb_Produto { get; set; }
    }
}
