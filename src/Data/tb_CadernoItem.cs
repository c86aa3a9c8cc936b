/*
 * Entity linking a tb_Caderno to product, promotion and price data, with two separate tb_Produto
 * navigation properties and optional price and point fields.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class tb_CadernoItem
    {
        public int cdCadernoItem { get; set; }
        public int cdCaderno { get; set; }
        public string cdKit { get; set; }
        public string cdProduto { get; set; }
        public Nullable<int> cdPromocao { get; set; }
        public int nrQuantidade { get; set; }
        public string cdItemKit { get; set; }
        public string cdProdutoKit { get; set; }
        /// <summary>
        /// Prices and points are Nullable&lt;decimal&gt;, so a missing value is null, not zero;
        /// code that sums them must decide how to treat null.
        /// </summary>
        public Nullable<decimal> vlPrecoInicial { get; set; }
        public Nullable<decimal> vlPrecoDistribuidor { get; set; }
        public Nullable<decimal> qtPontos { get; set; }
        public Nullable<bool> idOferta { get; set; }
    
        public virtual tb_Caderno tb_Caderno { get; set; }
        public virtual tb_Produto tb_Produto { get; set; }
        /// <summary>
        /// tb_Produto1 is a second, distinct relationship to tb_Produto; the numeric suffix only
        /// separates the two navigation names.
        /// </summary>
        public virtual tb_Produto tb_Produto1 { get; set; }
        public virtual tb_Promocao tb_Promocao { get; set; }
    }
}
