/*
 * Entity holding tb_GrupoAcessoFuncionalidade and tb_Menu collections, like tb_Funcionalidade, so
 * rows of those two types can relate to both classes.
 */
namespace Ecommerce.Data
{
    using System;
    using System.Collections.Generic;
    
    public partial class tb_GrupoAcesso
    {
        public tb_GrupoAcesso()
        {
            this.tb_GrupoAcessoFuncionalidade = new HashSet<tb_GrupoAcessoFuncionalidade>();
            this.tb_Menu = new HashSet<tb_Menu>();
        }
    
        public int cdGrupoAcesso { get; set; }
        public string nmGrupoAcesso { get; set; }
        public string dsGrupoAcesso { get; set; }
        public bool idStatus { get; set; }
        /// <summary>
        /// cdCliente is Nullable while cdTipoGrupoAcesso is required, and neither has a navigation
        /// property here.
        /// </summary>
        public Nullable<int> cdCliente { get; set; }
        public int cdTipoGrupoAcesso { get; set; }
    
        public virtual ICollection<tb_GrupoAcessoFuncionalidade> tb_GrupoAcessoFuncionalidade { get; set; }
        public virtual ICollection<tb_Menu> tb_Menu { get; set; }
    }
}
