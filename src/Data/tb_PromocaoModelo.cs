/*
 * Promotion model with a name, description and formula text, plus the promotions that refer to it
 * through cdPromocaoModelo. The collection starts empty.
 */
namespace Ecommerce.Data
{
    using System.Collections.Generic;
    
    public partial class tb_PromocaoModelo
    {
        public tb_PromocaoModelo()
        {
            this.tb_Promocao = new HashSet<tb_Promocao>();
        }
    
        public int cdPromocaoModelo { get; set; }
        public string nmPromocaoModelo { get; set; }
        public string dsPromocaoModelo { get; set; }
        public string dsFormula { get; set; }
    
        public virtual ICollection<tb_Promocao> tb_Promocao { get; set; }
    }
}
