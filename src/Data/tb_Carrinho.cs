/*
 * Entity with a tb_Caderno reference, a tb_Cliente reference and a tb_CarrinhoItem collection;
 * ssnID is a Guid and dtAtualizacao a required timestamp.
 */
namespace Ecommerce.Data
{
    using System;
    using System.Collections.Generic;
    
    public partial class tb_Carrinho
    {
        /// <summary>
        /// The item collection starts empty, so items can be added before the first save.
        /// </summary>
        public tb_Carrinho()
        {
            this.tb_CarrinhoItem = new HashSet<tb_CarrinhoItem>();
        }
    
        public int cdCarrinho { get; set; }
        public System.Guid ssnID { get; set; }
        /// <summary>
        /// cdCliente and cdProposta are Nullable, so a row can be saved with neither set, while
        /// cdCaderno and cdTipoCliente always need a value.
        /// </summary>
        public Nullable<int> cdCliente { get; set; }
        public int cdCaderno { get; set; }
        public Nullable<int> cdProposta { get; set; }
        public int idTipoCarrinho { get; set; }
        public int cdTipoCliente { get; set; }
        public Nullable<int> idFormaEntrega { get; set; }
        public Nullable<decimal> vlFrete { get; set; }
        public Nullable<int> idFormaPagamento { get; set; }
        public System.DateTime dtAtualizacao { get; set; }
    
        public virtual tb_Caderno tb_Caderno { get; set; }
        public virtual ICollection<tb_CarrinhoItem> tb_CarrinhoItem { get; set; }
        public virtual tb_Cliente tb_Cliente { get; set; }
    }
}
