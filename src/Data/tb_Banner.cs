/*
 * Entity with scalar properties only. dtInicio and dtTermino are non-nullable, so an unset value
 * holds DateTime.MinValue rather than null.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class tb_Banner
    {
        public int cdBanner { get; set; }
        public string nmBanner { get; set; }
        public string dsImagem { get; set; }
        public System.DateTime dtInicio { get; set; }
        public System.DateTime dtTermino { get; set; }
        public int nrOrdem { get; set; }
        public string dsLink { get; set; }
        public bool idStatus { get; set; }
    }
}
