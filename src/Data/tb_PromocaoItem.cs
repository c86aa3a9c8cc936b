/*
 * Product entry of a promotion with an item type code, an optional quantity, a gift flag and
 * prices. cdTipoItem has no navigation here and shares its name with the tb_PromocaoTipoItem code.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class tb_PromocaoItem
    {
        public int cdPromocaoItem { get; set; }
        public int cdPromocao { get; set; }
        public string cdProduto { get; set; }
        public int cdTipoItem { get; set; }
        public Nullable<int> nrQuantidade { get; set; }
        public Nullable<bool> idBrinde { get; set; }
        public Nullable<decimal> vlPrecoInicial { get; set; }
        public Nullable<decimal> vlPrecoDistribuidor { get; set; }
    
        public virtual tb_Produto tb_Produto { get; set; }
        public virtual tb_Promocao tb_Promocao { get; set; }
    }
}
