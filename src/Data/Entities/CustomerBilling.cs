/*
 * Link row pairing a customer id with a billing id, keyed by CustomerBillingId.
 */
using System.ComponentModel.DataAnnotations;

namespace Ecommerce.Data.Entities
{
    public class CustomerBilling
    {
        [Key]
        public int CustomerBillingId { get; set; }
        public int CustomerId { get; set; }
        public int BillingId { get; set; }

    }
}
