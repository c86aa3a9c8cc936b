/*
 * Lookup of cdTipoItem codes and names.
 */
namespace Ecommerce.Data
{
    public partial class tb_PromocaoTipoItem
    {
        public int cdTipoItem { get; set; }
        public string nmTipoItem { get; set; }
    }
}
