/*
 * Delivery address of an order. It holds the district code and the district, department and region
 * names as text, the address, a pickup flag and a note, with navigations to the order and the
 * district.
 */
namespace Ecommerce.Data
{
    public partial class tb_PedidoEndereco
    {
        public int cdPedidoEndereco { get; set; }
        public int cdPedido { get; set; }
        public int cdDistrito { get; set; }
        public string nmDistrito { get; set; }
        public string nmDepartamento { get; set; }
        public string nmRegiao { get; set; }
        public string dsEndereco { get; set; }
        public bool idRetirarCentroDist { get; set; }
        public string dsObservacao { get; set; }
    
        public virtual tb_Pedido tb_Pedido { get; set; }
        public virtual tb_Distrito tb_Distrito { get; set; }
    }
}
