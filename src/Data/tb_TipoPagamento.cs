/*
 * Payment type lookup with a description, a nullable active flag and the payments of that type.
 * The constructor starts the collection empty.
 */
namespace Ecommerce.Data
{
    using System;
    using System.Collections.Generic;
    
    public partial class tb_TipoPagamento
    {
        public tb_TipoPagamento()
        {
            this.tb_PedidoPagamento = new HashSet<tb_PedidoPagamento>();
        }
    
        public int cdTipoPagamento { get; set; }
        public string dsTipoPagamento { get; set; }
        /// <summary>
        /// This flag is nullable, so it has three states, and null is neither active nor inactive.
        /// </summary>
        public Nullable<bool> idAtivo { get; set; }
    
        public virtual ICollection<tb_PedidoPagamento> tb_PedidoPagamento { get; set; }
    }
}
