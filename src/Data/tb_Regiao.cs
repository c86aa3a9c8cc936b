/*
 * Region row with a name, a required freight value and its departments. The constructor starts the
 * department collection empty.
 */
namespace Ecommerce.Data
{
    using System.Collections.Generic;
    
    public partial class tb_Regiao
    {
        public tb_Regiao()
        {
            this.tb_Departamento = new HashSet<tb_Departamento>();
        }
    
        public int cdRegiao { get; set; }
        public string nmRegiao { get; set; }
        public decimal vlFrete { get; set; }
    
        public virtual ICollection<tb_Departamento> tb_Departamento { get; set; }
    }
}
