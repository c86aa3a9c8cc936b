/*
 * Payment row of an order. It holds a payment type, an optional amount and fee, a note,
 * registration and change times, receipt text, and cancelled and paid flags. Both flags are plain
 * bool, so each starts false until it is set.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class tb_PedidoPagamento
    {
        public int cdPedidoPagamento { get; set; }
        public int cdPedido { get; set; }
        public int cdTipoPagamento { get; set; }
        public Nullable<decimal> vlPagamento { get; set; }
        public string dsObservacao { get; set; }
        public System.DateTime dtRegistro { get; set; }
        public bool idFormaPgCancelado { get; set; }
        public Nullable<decimal> vlTaxa { get; set; }
        public bool idPago { get; set; }
        public Nullable<System.DateTime> dtAlteracao { get; set; }
        public string dsComprovantePagamento { get; set; }
    
        public virtual tb_Pedido tb_Pedido { get; set; }
        public virtual tb_TipoPagamento tb_TipoPagamento { get; set; }
    }
}
