using System.Collections.Generic;

namespace Ecommerce.Data.Entities
{
    public class Cart
    {
        public Cart()
        {
            CartProducts = new HashSet<CartProduct>();
        }

        public int CartId { get; set; }

        public int CustomerId { get; set; }

        /// <summary>
        /// 1 for the customer's open cart, 0 once its order is processed.
        /// </summary>
        public int IsCurrent { get; set; }

        public virtual Customer Customer { get; set; }

        public virtual ICollection<CartProduct> CartProducts { get; set; }
    }
}
