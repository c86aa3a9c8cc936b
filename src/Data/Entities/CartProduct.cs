/*
 * One cart line: a product and how many units the cart holds.
 */
namespace Ecommerce.Data.Entities
{
    public class CartProduct
    {
        public int CartProductId { get; set; }

        public int CartId { get; set; }

        public int ProductId { get; set; }

        public int Quantity { get; set; }
    }
}
