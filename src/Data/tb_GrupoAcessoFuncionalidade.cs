/*
 * Links one access group to one functionality through two foreign key codes, with a navigation
 * property for each side.
 */
namespace Ecommerce.Data
{
    public partial class tb_GrupoAcessoFuncionalidade
    {
        public int cdGrupoAcessoFuncionalidade { get; set; }
        public int cdGrupoAcesso { get; set; }
        public int cdFuncionalidade { get; set; }
    
        public virtual tb_Funcionalidade tb_Funcionalidade { get; set; }
        public virtual tb_GrupoAcesso tb_GrupoAcesso { get; set; }
    }
}
