/*
 * Lookup of access group type codes and names.
 */
namespace Ecommerce.Data
{
    public partial class tb_TipoGrupoAcesso
    {
        public int cdTipoGrupoAcesso { get; set; }
        public string nmTipoGrupoAcesso { get; set; }
    }
}
