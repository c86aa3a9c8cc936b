/*
 * Sign-in record tied to one customer through CustomerId; when set on the account page, Password
 * stores the output of Crypto.HashPassword.
 */
using System.ComponentModel.DataAnnotations;

namespace Ecommerce.Data.Entities
{
    public class User
    {
        public int UserId { get; set; }
        [Required, StringLength(100)]
        public string FirstName { get; set; }
        [Required, StringLength(100)]
        public string LastName { get; set; }
        [Required, StringLength(200)]
        public string EmailAddress { get; set; }
        /// <summary>
        /// MinLength(8) applies to the stored value, which after hashing is the hash string rather
        /// than the typed password.
        /// </summary>
        [Required, MinLength(8)]
        public string Password { get; set; }

        public int CustomerId { get; set; }
        public virtual Customer Customer { get; set; }
    }
}
