/*
 * Order status lookup with a code and a description, plus the orders and history rows that use it.
 * The constructor starts both collections empty instead of null.
 */
namespace Ecommerce.Data
{
    using System.Collections.Generic;
    
    public partial class tb_PedidoStatus
    {
        public tb_PedidoStatus()
        {
            this.tb_PedidoHistorico = new HashSet<tb_PedidoHistorico>();
            this.tb_Pedido = new HashSet<tb_Pedido>();
        }
    
        public int cdPedidoStatus { get; set; }
        public string dsPedidoStatus { get; set; }
    
        public virtual ICollection<tb_PedidoHistorico> tb_PedidoHistorico { get; set; }
        public virtual ICollection<tb_Pedido> tb_Pedido { get; set; }
    }
}
