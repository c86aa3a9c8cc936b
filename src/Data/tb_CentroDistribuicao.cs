/*
 * Entity in two relationships with tb_Cliente, as the single tb_Cliente reference and the
 * tb_Cliente1 collection, plus tb_Endereco and tb_Usuario collections.
 */
namespace Ecommerce.Data
{
    using System;
    using System.Collections.Generic;
    
    public partial class tb_CentroDistribuicao
    {
        /// <summary>
        /// All three collections start empty, so related rows can be attached before saving.
        /// </summary>
        public tb_CentroDistribuicao()
        {
            this.tb_Cliente1 = new HashSet<tb_Cliente>();
            this.tb_Endereco = new HashSet<tb_Endereco>();
            this.tb_Usuario = new HashSet<tb_Usuario>();
        }
    
        public int cdCentroDistribuicao { get; set; }
        public int cdCliente { get; set; }
        public string nmCentroDistribuicao { get; set; }
        /// <summary>
        /// Phones here are Nullable&lt;long&gt;, while tb_Cliente stores phones as strings. Copying
        /// between them needs conversion, and a long cannot keep leading zeros or a plus sign.
        /// </summary>
        public Nullable<long> nrFoneRes { get; set; }
        public Nullable<long> nrFoneCom { get; set; }
        public Nullable<long> nrFoneCel { get; set; }
        public string dsEmail { get; set; }
        public bool idStatus { get; set; }
    
        public virtual tb_Cliente tb_Cliente { get; set; }
        public virtual ICollection<tb_Cliente> tb_Cliente1 { get; set; }
        public virtual ICollection<tb_Endereco> tb_Endereco { get; set; }
        public virtual ICollection<tb_Usuario> tb_Usuario { get; set; }
    }
}
