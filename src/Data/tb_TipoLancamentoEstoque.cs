/*
 * Lookup row holding a cdTipoLancamentoEstoque code and its description.
 */
namespace Ecommerce.Data
{
    public partial class tb_TipoLancamentoEstoque
    {
        public int cdTipoLancamentoEstoque { get; set; }
        public string dsTipoLancamentoEstoque { get; set; }
    }
}
