/*
 * Entity with one tb_Regiao reference and a tb_Distrito collection that starts empty, so
 * tb_Distrito rows can be added before saving.
 */
namespace Ecommerce.Data
{
    using System.Collections.Generic;
    
    public partial class tb_Departamento
    {
        public tb_Departamento()
        {
            this.tb_Distrito = new HashSet<tb_Distrito>();
        }
    
        public int cdDepartamento { get; set; }
        public int cdRegiao { get; set; }
        public string nmDepartamento { get; set; }
    
        public virtual tb_Regiao tb_Regiao { get; set; }
        public virtual ICollection<tb_Distrito> tb_Distrito { get; set; }
    }
}
