/*
 * Carries two user Guids, dsSenha, an expiry timestamp and two flags; nothing here validates them
 * or checks the expiry.
 */
using System;

namespace Ecommerce.Models
{
    public class LoginSRMModel
    {
        public Guid userIDAdmin { get; set; }
        public string dsSenha { get; set; }
        public Guid userID { get; set; }
        public DateTime dtExpiracao { get; set; }
        public bool isMigracaoProposta { get; set; }
        public bool isPedido { get; set; }
    }
}
