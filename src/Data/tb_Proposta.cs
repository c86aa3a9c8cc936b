/*
 * Proposal row with a name, two description texts, required start and end dates, a minimum value,
 * and free-freight and active flags. It holds its items, and the constructor starts the item
 * collection empty.
 */
namespace Ecommerce.Data
{
    using System;
    using System.Collections.Generic;
    
    public partial class tb_Proposta
    {
        public tb_Proposta()
        {
            this.tb_PropostaItem = new HashSet<tb_PropostaItem>();
        }
    
        public int cdProposta { get; set; }
        public string nmProposta { get; set; }
        public string dsProposta { get; set; }
        public string dsInfoProposta { get; set; }
        public System.DateTime dtInicio { get; set; }
        public System.DateTime dtFim { get; set; }
        public decimal vlMinimo { get; set; }
        public bool idFreteGratis { get; set; }
        public bool idAtivo { get; set; }
    
        public virtual ICollection<tb_PropostaItem> tb_PropostaItem { get; set; }
    }
}
