/*
 * Entity with scalar columns only; idStatus and idPrioridade are ints, unlike the bool idStatus on
 * other entities, so they can hold more than two states.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class tb_Email
    {
        public int cdEmail { get; set; }
        public string dsAssunto { get; set; }
        public string dsCorpo { get; set; }
        public string emailDestino { get; set; }
        public int idStatus { get; set; }
        public int idPrioridade { get; set; }
        public System.DateTime dtCadastro { get; set; }
        /// <summary>
        /// dtCadastro is required, while dtAgendado and dtEnviado are Nullable, so null in those
        /// two is distinct from any date.
        /// </summary>
        public Nullable<System.DateTime> dtAgendado { get; set; }
        public Nullable<System.DateTime> dtEnviado { get; set; }
        public string dsOcorrencia { get; set; }
        public System.Guid userId { get; set; }
        public string hostName { get; set; }
        public string emailDestinoCCo { get; set; }
    }
}
