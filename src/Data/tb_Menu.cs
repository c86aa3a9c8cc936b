/*
 * Menu entry with a label, identifier, URL, order number, status, icon and translation text, plus
 * optional functionality, access group and system codes. Only functionality and access group have
 * navigations.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class tb_Menu
    {
        public int cdMenu { get; set; }
        public string dsMenu { get; set; }
        public string dsIdentificador { get; set; }
        public string urlMenu { get; set; }
        /// <summary>
        /// Nullable code of another menu row. This class has no navigation for it, so the related
        /// row is reached only through this value.
        /// </summary>
        public Nullable<int> cdMenuSuperior { get; set; }
        public bool idStatus { get; set; }
        public int nrOrdem { get; set; }
        public Nullable<int> cdFuncionalidade { get; set; }
        public Nullable<int> cdGrupoAcesso { get; set; }
        public Nullable<int> cdSistema { get; set; }
        public string dsMenuTraducao { get; set; }
        public string dsIconeMenu { get; set; }
    
        public virtual tb_Funcionalidade tb_Funcionalidade { get; set; }
        public virtual tb_GrupoAcesso tb_GrupoAcesso { get; set; }
    }
}
