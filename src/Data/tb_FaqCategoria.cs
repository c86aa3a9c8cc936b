/*
 * Scalar-only entity pairing an int key with its dsFaqCategoria text.
 */
namespace Ecommerce.Data
{
    public partial class tb_FaqCategoria
    {
        public int cdFaqCategoria { get; set; }
        public string dsFaqCategoria { get; set; }
    }
}
