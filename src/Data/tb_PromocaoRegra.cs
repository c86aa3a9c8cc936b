/*
 * Promotion rule lookup keyed by id, holding a name and dsSiglaPromocaoRegra text.
 */
namespace Ecommerce.Data
{
    public partial class tb_PromocaoRegra
    {
        public int id { get; set; }
        public string nmPromocaoRegra { get; set; }
        public string dsSiglaPromocaoRegra { get; set; }
    }
}
