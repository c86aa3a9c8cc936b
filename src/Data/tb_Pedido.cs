/*
 * Order row holding the customer, status, date, money totals, delivery and invoice details, plus
 * its addresses, history, items, kit items, reservations and payments. The constructor fills each
 * of the six collections with an empty HashSet, so children can be added to a new order before it
 * is saved. The virtual references let Entity Framework proxies load related rows when they are
 * first accessed.
 */
namespace Ecommerce.Data
{
    using System;
    using System.Collections.Generic;
    
    public partial class tb_Pedido
    {
        /// <summary>
        /// A collection that is not set here would start as null on a new object.
        /// </summary>
        public tb_Pedido()
        {
            this.tb_PedidoEndereco = new HashSet<tb_PedidoEndereco>();
            this.tb_PedidoHistorico = new HashSet<tb_PedidoHistorico>();
            this.tb_PedidoItem = new HashSet<tb_PedidoItem>();
            this.tb_PedidoItemKit = new HashSet<tb_PedidoItemKit>();
            this.tb_Reserva = new HashSet<tb_Reserva>();
            this.tb_PedidoPagamento = new HashSet<tb_PedidoPagamento>();
        }
    
        public int cdPedido { get; set; }
        public int cdCliente { get; set; }
        public Nullable<int> cdTipoCliente { get; set; }
        public int cdPedidoStatus { get; set; }
        public System.DateTime dtPedido { get; set; }
        public Nullable<int> idTipoPedido { get; set; }
        /// <summary>
        /// The totals and discount amounts are nullable decimals, so arithmetic on them gives null
        /// whenever one operand is null. For example, 100m + null yields null, not 100.
        /// </summary>
        public Nullable<decimal> vlTotalEncargos { get; set; }
        public Nullable<decimal> vlTotalItens { get; set; }
        public Nullable<decimal> vlDesconto { get; set; }
        public Nullable<decimal> prDesconto { get; set; }
        public Nullable<decimal> vlTotalPedido { get; set; }
        public int cdCaderno { get; set; }
        public string dsObservacao { get; set; }
        public System.Guid UserId { get; set; }
        public string dsHost { get; set; }
        public Nullable<int> cdProposta { get; set; }
        /// <summary>
        /// These invoice, carrier, shipment and delivery fields, all optional, are the same set
        /// that tb_PedidoHistorico records at each step.
        /// </summary>
        public Nullable<int> numFatura { get; set; }
        public Nullable<System.DateTime> dtFatura { get; set; }
        public string nmTransportadora { get; set; }
        public string siteTransportadora { get; set; }
        public Nullable<System.DateTime> dtEmbarque { get; set; }
        public Nullable<int> numGuiaEmbarque { get; set; }
        public Nullable<System.DateTime> dtEntrega { get; set; }
        public string dsObservacaoEntrega { get; set; }
    
        public virtual tb_Cliente tb_Cliente { get; set; }
        public virtual tb_PedidoStatus tb_PedidoStatus { get; set; }
        public virtual ICollection<tb_PedidoEndereco> tb_PedidoEndereco { get; set; }
        public virtual ICollection<tb_PedidoHistorico> tb_PedidoHistorico { get; set; }
        public virtual ICollection<tb_PedidoItem> tb_PedidoItem { get; set; }
        public virtual ICollection<tb_PedidoItemKit> tb_PedidoItemKit { get; set; }
        /// <summary>
        /// A reservation points back through tb_Reserva.cdPedido. That field is nullable because
        /// the reservation row also has an optional cart code.
        /// </summary>
        public virtual ICollection<tb_Reserva> tb_Reserva { get; set; }
        public virtual ICollection<tb_PedidoPagamento> tb_PedidoPagamento { get; set; }
    }
}
