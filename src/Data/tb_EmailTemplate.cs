/*
 * Scalar-only entity with a dsHtml string, a required dtCadastro and a Guid userId that, as a
 * value type, is never null.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class tb_EmailTemplate
    {
        public int cdEmailTemplate { get; set; }
        public string dsNome { get; set; }
        public string dsHtml { get; set; }
        public System.DateTime dtCadastro { get; set; }
        public System.Guid userId { get; set; }
    }
}
