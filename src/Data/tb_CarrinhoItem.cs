/*
 * Entity under tb_Carrinho that also references tb_Produto and tb_Promocao. It relates to rows of
 * its own type through tb_CarrinhoItem1, a collection, and tb_CarrinhoItem2, a single reference.
 */
namespace Ecommerce.Data
{
    using System;
    using System.Collections.Generic;
    
    public partial class tb_CarrinhoItem
    {
        public tb_CarrinhoItem()
        {
            this.tb_CarrinhoItem1 = new HashSet<tb_CarrinhoItem>();
        }
    
        public int cdCarrinhoItem { get; set; }
        public int cdCarrinho { get; set; }
        public string cdProduto { get; set; }
        public Nullable<int> cdCarrinhoItemPromocao { get; set; }
        public Nullable<int> cdPromocao { get; set; }
        /// <summary>
        /// qtdItensSolicitados is required, while the two other quantities are Nullable, so null
        /// there is a separate state from zero.
        /// </summary>
        public int qtdItensSolicitados { get; set; }
        public Nullable<int> qtdItensAtendidos { get; set; }
        public Nullable<int> qtdItensEstoque { get; set; }
        public Nullable<bool> itemPCD { get; set; }
        /// <summary>
        /// isItemProposta and idBrinde are plain bools and start as false on a new instance,
        /// whereas itemPCD is Nullable and starts as null.
        /// </summary>
        public bool isItemProposta { get; set; }
        public bool idBrinde { get; set; }
        public Nullable<decimal> vlProduto { get; set; }
        public Nullable<decimal> qtPontos { get; set; }
    
        public virtual tb_Carrinho tb_Carrinho { get; set; }
        public virtual ICollection<tb_CarrinhoItem> tb_CarrinhoItem1 { get; set; }
        public virtual tb_CarrinhoItem tb_CarrinhoItem2 { get; set; }
        public virtual tb_Produto tb_Produto { get; set; }
        public virtual tb_Promocao tb_Promocao { get; set; }
    }
}
