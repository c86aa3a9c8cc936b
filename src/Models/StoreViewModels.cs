/*
 * View models for cart display, the two-step checkout, account pages and signup, with
 * data-annotation rules for lengths and formats. Shipping and billing posts bind the same
 * ShippingAndBillingViewModel, and its BillingStep flag decides whether fields marked
 * RequiredForBilling are enforced. ProcessCheckoutViewModel pairs that model with the cart lines.
 * Regular-expression attributes accept null or empty values, so the Required-style attributes are
 * what make a field mandatory.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Ecommerce.Models
{
    /// <summary>
    /// One cart line as shown to the shopper, pairing the cart and product ids with the display
    /// name, unit price, image and link.
    /// </summary>
    public class CartViewModel
    {
        public int cartId { get; set; }
        public int productId { get; set; }
        public int quantity { get; set; }
        public string name { get; set; }
        public decimal price { get; set; }
        public string imagePath { get; set; }
        public string productURL { get; set; }
    }

    /// <summary>
    /// Required only on the billing step's post, which sends BillingStep=true: the shipping step
    /// posts the same model without billing fields.
    /// </summary>
    public class RequiredForBillingAttribute : RequiredAttribute
    {
        /// <summary>
        /// Finds the object under validation through ObjectInstance; for any other type, or when
        /// BillingStep is false, it returns Success so blank billing fields pass. Otherwise the
        /// inherited Required check runs, which rejects null and, by default, empty or whitespace
        /// strings. Example: BillingCity null passes with BillingStep=false but fails with
        /// BillingStep=true.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var model = validationContext.ObjectInstance as ShippingAndBillingViewModel;
            if (model == null || !model.BillingStep)
            {
                return ValidationResult.Success;
            }
            return base.IsValid(value, validationContext);
        }
    }

    public class ShippingAndBillingViewModel
    {
        public int? CustomerId { get; set; }
        public int UserId { get; set; }
        public int? CartId { get; set; }
        /// <summary>
        /// Must bind true for the billing fields to be required; a post that omits it binds the
        /// default false.
        /// </summary>
        public bool BillingStep { get; set; }

        [Required, EmailAddress, StringLength(100)]
        public string CustomerEmail { get; set; }
        [Required, StringLength(100)]
        public string ShippingFirstName { get; set; }
        [Required, StringLength(100)]
        public string ShippingLastName { get; set; }
        [Required, StringLength(100)]
        public string ShippingAddress1 { get; set; }
        [StringLength(100)]
        public string ShippingAddress2 { get; set; }
        [Required, StringLength(100)]
        public string ShippingCity { get; set; }
        /// <summary>
        /// Exactly two letters in either case: "tx" passes, "Tex" fails.
        /// </summary>
        [Required, RegularExpression("^[A-Za-z]{2}$", ErrorMessage = "Use the two-letter state code.")]
        public string ShippingState { get; set; }
        /// <summary>
        /// Exactly five digits: "12345-6789" fails.
        /// </summary>
        [Required, RegularExpression("^[0-9]{5}$", ErrorMessage = "The ZIP code has 5 digits.")]
        public string ShippingZIPCode { get; set; }

        [RequiredForBilling, StringLength(100)]
        public string BillingFirstName { get; set; }
        [RequiredForBilling, StringLength(100)]
        public string BillingLastName { get; set; }
        [RequiredForBilling, StringLength(100)]
        public string BillingAddress1 { get; set; }
        [StringLength(100)]
        public string BillingAddress2 { get; set; }
        [RequiredForBilling, StringLength(100)]
        public string BillingCity { get; set; }
        [RequiredForBilling, RegularExpression("^[A-Za-z]{2}$", ErrorMessage = "Use the two-letter state code.")]
        public string BillingState { get; set; }
        [RequiredForBilling, RegularExpression("^[0-9]{5}$", ErrorMessage = "The ZIP code has 5 digits.")]
        public string BillingZIPCode { get; set; }
        /// <summary>
        /// Exactly sixteen digits with no spaces or dashes, so "4111 1111 1111 1111" fails. An
        /// empty value passes this pattern, so on the shipping step only RequiredForBilling
        /// decides.
        /// </summary>
        [RequiredForBilling, RegularExpression("^[0-9]{16}$", ErrorMessage = "The card number has 16 digits.")]
        public string BillingCreditCard { get; set; }
        [RequiredForBilling, RegularExpression("^[0-9]{3,4}$", ErrorMessage = "The CVC has 3 or 4 digits.")]
        public string BillingCVC { get; set; }
        /// <summary>
        /// The expiry month and year carry no attributes, so any integer binds, and a missing value
        /// becomes 0.
        /// </summary>
        public int BillingExpMonth { get; set; }
        public int BillingExpYear { get; set; }
    }

    /// <summary>
    /// Pairs the shipping and billing data with the cart lines.
    /// </summary>
    public class ProcessCheckoutViewModel
    {
        public ShippingAndBillingViewModel ShippingAndBilling { get; set; }
        public IEnumerable<CartViewModel> Cart { get; set; }
    }

    public class AccountViewModel
    {
        public int CustomerId { get; set; }
        public int UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string CustomerEmail { get; set; }
        public string Password { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZIPCode { get; set; }
    }

    public class UpdateShipping
    {
        public int CustomerId { get; set; }
        public int UserId { get; set; }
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
        [Required, RegularExpression("^[A-Za-z]{2}$", ErrorMessage = "Use the two-letter state code.")]
        public string State { get; set; }
        [Required, RegularExpression("^[0-9]{5}$", ErrorMessage = "The ZIP code has 5 digits.")]
        public string ZIPCode { get; set; }
    }

    public class UpdateLogin
    {
        public int UserId { get; set; }
        public string CurrentEmailAddress { get; set; }
        /// <summary>
        /// Not Required, and EmailAddress accepts null, so a blank new address passes these
        /// annotations.
        /// </summary>
        [EmailAddress, StringLength(200)]
        public string NewEmailAddress { get; set; }
        public string ConfirmNewEmailAddress { get; set; }
        /// <summary>
        /// At least eight characters with no upper limit: "abc12345" passes, "abc1234" fails.
        /// </summary>
        [Required, MinLength(8)]
        public string NewPassword { get; set; }
        public string ConfirmNewPassword { get; set; }
    }

    public class Signup
    {
        [Required, StringLength(100)]
        public string FirstName { get; set; }
        [Required, StringLength(100)]
        public string LastName { get; set; }
        [Required, EmailAddress, StringLength(100)]
        public string Email { get; set; }
        [Required, MinLength(8)]
        public string Password { get; set; }
        [Required, StringLength(100)]
        public string Address1 { get; set; }
        [StringLength(100)]
        public string Address2 { get; set; }
        [Required, StringLength(100)]
        public string City { get; set; }
        [Required, RegularExpression("^[A-Za-z]{2}$", ErrorMessage = "Use the two-letter state code.")]
        public string State { get; set; }
        [Required, RegularExpression("^[0-9]{5}$", ErrorMessage = "The ZIP code has 5 digits.")]
        public string ZIPCode { get; set; }
    }
}
