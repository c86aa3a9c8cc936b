/*
 * Link entity with cdFaqA, cdFaqB and two tb_Faq references; nothing here stops both keys being
 * equal or a pair repeating.
 */
namespace Ecommerce.Data
{
    public partial class tb_FaqRelacionamento
    {
        public int cdFaqRelacionamento { get; set; }
        public int cdFaqA { get; set; }
        public int cdFaqB { get; set; }
    
        public virtual tb_Faq tb_Faq { get; set; }
        public virtual tb_Faq tb_Faq1 { get; set; }
    }
}
