/*
 * Order history row recording one status for an order, with the invoice, carrier, shipment and
 * delivery details at that step, an optional generation time, and the user and host.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class tb_PedidoHistorico
    {
        public int cdPedidoHistorico { get; set; }
        public int cdPedido { get; set; }
        public int cdPedidoStatus { get; set; }
        public string dsObservacao { get; set; }
        public Nullable<int> numFatura { get; set; }
        public Nullable<System.DateTime> dtFatura { get; set; }
        public string nmTransportadora { get; set; }
        public string siteTransportadora { get; set; }
        public Nullable<System.DateTime> dtEmbarque { get; set; }
        public Nullable<int> numGuiaEmbarque { get; set; }
        public Nullable<System.DateTime> dtEntrega { get; set; }
        public string dsObservacaoEntrega { get; set; }
        public Nullable<System.DateTime> dtGeracao { get; set; }
        /// <summary>
        /// This property is named userId here but UserId on tb_Pedido. C# property names are
        /// case-sensitive, so code copying between them must use each spelling.
        /// </summary>
        public System.Guid userId { get; set; }
        public string dsHost { get; set; }
    
        public virtual tb_PedidoStatus tb_PedidoStatus { get; set; }
        public virtual tb_Pedido tb_Pedido { get; set; }
    }
}
