/*
 * Item of a proposal: a product code, a quantity, a gift flag and a required value, linked back to
 * the proposal.
 */
namespace Ecommerce.Data
{
    public partial class tb_PropostaItem
    {
        public int cdPropostaItem { get; set; }
        public int cdProposta { get; set; }
        public string cdProduto { get; set; }
        public int qtProduto { get; set; }
        public bool idBrinde { get; set; }
        public decimal vlProduto { get; set; }
    
        public virtual tb_Proposta tb_Proposta { get; set; }
    }
}
