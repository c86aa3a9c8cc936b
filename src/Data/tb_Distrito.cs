/*
 * Entity with a tb_Departamento reference and tb_Endereco and tb_PedidoEndereco collections, both
 * started empty so rows can be attached before the first save.
 */
namespace Ecommerce.Data
{
    using System;
    using System.Collections.Generic;
    
    public partial class tb_Distrito
    {
        public tb_Distrito()
        {
            this.tb_Endereco = new HashSet<tb_Endereco>();
            this.tb_PedidoEndereco = new HashSet<tb_PedidoEndereco>();
        }
    
        public int cdDistrito { get; set; }
        /// <summary>
        /// cdDepartamento is Nullable, so a tb_Distrito row can be saved with no value in it.
        /// </summary>
        public Nullable<int> cdDepartamento { get; set; }
        public string nmDistrito { get; set; }
    
        public virtual tb_Departamento tb_Departamento { get; set; }
        public virtual ICollection<tb_Endereco> tb_Endereco { get; set; }
        public virtual ICollection<tb_PedidoEndereco> tb_PedidoEndereco { get; set; }
    }
}
