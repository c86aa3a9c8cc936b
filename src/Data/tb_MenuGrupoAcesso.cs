/*
 * Link row that pairs a menu code with an access group code.
 */
namespace Ecommerce.Data
{
    public partial class tb_MenuGrupoAcesso
    {
        public int cdMenuGrupoAcesso { get; set; }
        public int cdMenu { get; set; }
        public int cdGrupoAcesso { get; set; }
    }
}
