/*
 * tb_Faq holds two tb_FaqRelacionamento collections, while tb_FaqRelacionamento holds two tb_Faq
 * references plus cdFaqA and cdFaqB, so a tb_FaqRelacionamento row connects two tb_Faq rows.
 */
namespace Ecommerce.Data
{
    using System;
    using System.Collections.Generic;
    
    public partial class tb_Faq
    {
        public tb_Faq()
        {
            this.tb_FaqRelacionamento = new HashSet<tb_FaqRelacionamento>();
            this.tb_FaqRelacionamento1 = new HashSet<tb_FaqRelacionamento>();
        }
    
        public int cdFaq { get; set; }
        public string dsPergunta { get; set; }
        public string dsResposta { get; set; }
        /// <summary>
        /// cdFaqCategoria is a plain int with no navigation property, so the tb_FaqCategoria row is
        /// found by a separate query.
        /// </summary>
        public int cdFaqCategoria { get; set; }
        public System.DateTime dtCadastro { get; set; }
        public System.Guid userId { get; set; }
    
        public virtual ICollection<tb_FaqRelacionamento> tb_FaqRelacionamento { get; set; }
        public virtual ICollection<tb_FaqRelacionamento> tb_FaqRelacionamento1 { get; set; }
    }
}
