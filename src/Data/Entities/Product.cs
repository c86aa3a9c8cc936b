/*
 * Catalog item holding a name, full and current prices, discount percentage, image path, star
 * rating, link and description; purchase history reads the name, CurrentPrice, image and link.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Ecommerce.Data.Entities
{
    public class Product
    {
        /// <summary>
        /// Starting with an empty set lets cart lines be added to a new product without a null
        /// check.
        /// </summary>
        public Product()
        {
            CartProducts = new HashSet<CartProduct>();
        }

        public int ProductId { get; set; }

        [Required, StringLength(100)]
        public string Name { get; set; }

        /// <summary>
        /// Both prices map to the SQL Server money column type instead of the default decimal
        /// precision.
        /// </summary>
        [Column(TypeName = "money")]
        public decimal FullPrice { get; set; }

        [Column(TypeName = "money")]
        public decimal CurrentPrice { get; set; }

        public int PercentOff { get; set; }

        [Required, StringLength(300)]
        public string ImagePath { get; set; }

        public int StarRating { get; set; }

        [StringLength(300)]
        public string ProductURL { get; set; }

        public string Description { get; set; }

        public virtual ICollection<CartProduct> CartProducts { get; set; }

    }
}
