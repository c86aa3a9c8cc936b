/*
 * Entity with a tb_Usuario collection that starts empty, so tb_Usuario rows can be attached to a
 * new tb_Funcionario before the first save.
 */
namespace Ecommerce.Data
{
    using System.Collections.Generic;
    
    public partial class tb_Funcionario
    {
        public tb_Funcionario()
        {
            this.tb_Usuario = new HashSet<tb_Usuario>();
        }
    
        public int cdFuncionario { get; set; }
        public string nmFuncionario { get; set; }
        public bool idStatus { get; set; }
    
        public virtual ICollection<tb_Usuario> tb_Usuario { get; set; }
    }
}
