/*
 * Links a promotion to a client type code, one row per pair, with navigation only to the
 * promotion.
 */
namespace Ecommerce.Data
{
    public partial class tb_PromocaoTipoCliente
    {
        public int cdPromocaoTipoCliente { get; set; }
        public int cdPromocao { get; set; }
        public int cdTipoCliente { get; set; }
    
        public virtual tb_Promocao tb_Promocao { get; set; }
    }
}
