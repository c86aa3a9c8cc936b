/*
 * Holds a customer's email and shipping address and links the customer to its carts and users; the
 * annotations set the required fields and the column lengths.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Ecommerce.Data.Entities
{
    public class Customer
    {
        /// <summary>
        /// The navigation collections start as empty sets, so a new customer can take carts and
        /// users without null checks.
        /// </summary>
        public Customer()
        {
            Carts = new HashSet<Cart>();
            Users = new HashSet<User>();
        }

        public int CustomerId { get; set; }

        [Required, StringLength(100)]
        public string CustomerEmail { get; set; }

        [Required, StringLength(100)]
        public string Address1 { get; set; }

        [StringLength(100)]
        public string Address2 { get; set; }

        [Required, StringLength(100)]
        public string City { get; set; }

        /// <summary>
        /// State holds at most two characters and ZIPCode at most five, so full state names and
        /// ZIP+4 codes are rejected.
        /// </summary>
        [Required, StringLength(2)]
        public string State { get; set; }

        [Required, StringLength(5)]
        public string ZIPCode { get; set; }

        public virtual ICollection<Cart> Carts { get; set; }

        public virtual ICollection<User> Users { get; set; }
    
    }
}
