/*
 * Holds one billing record: the cardholder's name and billing address, the card number with its
 * security code and expiry, and the user, customer and optional cart it belongs to. The
 * annotations set the key, the required fields and each text field's maximum length.
 */
using System.ComponentModel.DataAnnotations;

namespace Ecommerce.Data.Entities
{
    public class BillingInformation
    {
        [Key]
        public int BillingId { get; set; }
        [Required, StringLength(100)]
        public string FirstName { get; set; }
        [Required, StringLength(100)]
        public string LastName { get; set; }
        [Required, StringLength(100)]
        public string Address1 { get; set; }
        [StringLength(100)]
        public string Address2 { get; set; }
        [Required, StringLength(100)]
        public string City { get; set; }
        [Required, StringLength(2)]
        public string State { get; set; }
        [Required, StringLength(5)]
        public string ZIPCode { get; set; }
        [Required, StringLength(16)]
        public string CreditCard { get; set; }
        [StringLength(4)]
        public string CVC { get; set; }
        public int ExpMonth { get; set; }
        public int ExpYear { get; set; }
        public int UserId { get; set; }
        public int CustomerId { get; set; }
        /// <summary>
        /// The cart link is nullable, so a billing record can exist without a cart.
        /// </summary>
        public int? CartId { get; set; }
    }
}
