/*
 * Entity with tb_GrupoAcessoFuncionalidade and tb_Menu collections, both started empty, and a
 * nullable cdFuncionalidadeSuperior.
 */
namespace Ecommerce.Data
{
    using System;
    using System.Collections.Generic;
    
    public partial class tb_Funcionalidade
    {
        public tb_Funcionalidade()
        {
            this.tb_GrupoAcessoFuncionalidade = new HashSet<tb_GrupoAcessoFuncionalidade>();
            this.tb_Menu = new HashSet<tb_Menu>();
        }
    
        public int cdFuncionalidade { get; set; }
        /// <summary>
        /// cdFuncionalidadeSuperior has no navigation property, so reaching the row it names takes
        /// a separate query, and null leaves it unset.
        /// </summary>
        public Nullable<int> cdFuncionalidadeSuperior { get; set; }
        public string nmFuncionalidade { get; set; }
        public string dsFuncionalidade { get; set; }
        public bool idStatus { get; set; }
        public Nullable<int> cdSistema { get; set; }
    
        public virtual ICollection<tb_GrupoAcessoFuncionalidade> tb_GrupoAcessoFuncionalidade { get; set; }
        public virtual ICollection<tb_Menu> tb_Menu { get; set; }
    }
}
