/*
 * Product line row with a description, an image, an active flag and its products. The constructor
 * starts tb_Produto as an empty HashSet, so products can be added before any load.
 */
namespace Ecommerce.Data
{
    using System.Collections.Generic;
    
    public partial class tb_LinhaProduto
    {
        public tb_LinhaProduto()
        {
            this.tb_Produto = new HashSet<tb_Produto>();
        }
    
        public int cdLinhaProduto { get; set; }
        public string dsLinhaProduto { get; set; }
        public string dsImagem { get; set; }
        public bool idStatus { get; set; }
    
        public virtual ICollection<tb_Produto> tb_Produto { get; set; }
    }
}
