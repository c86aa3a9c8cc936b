/*
 * Log row with a type code, a creation time and text fields for service, method, message, stack
 * trace, inner exception, parameters, session and login. It has no navigation properties.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class tb_Log
    {
        public int cdLog { get; set; }
        public int idTipoLog { get; set; }
        public System.DateTime dtCadastro { get; set; }
        public string dsServico { get; set; }
        public string dsMetodo { get; set; }
        public string dsStackTrace { get; set; }
        public string dsMensagem { get; set; }
        public string dsInnerException { get; set; }
        public string dsParametros { get; set; }
        public string dsSessao { get; set; }
        public string dsLogin { get; set; }
    }
}
