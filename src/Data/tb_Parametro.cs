/*
 * Parameter row with a name, a string value and an optional access group code.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class tb_Parametro
    {
        public int cdParametro { get; set; }
        public string dsParametro { get; set; }
        public string vlParametro { get; set; }
        public Nullable<int> cdGrupoAcesso { get; set; }
    }
}
