/*
 * Promotion row with a name, description, status, formula text, an optional model code, and
 * required start and end dates. Its collections hold the cart items, tb_CadernoItem rows,
 * promotion items and client types tied to it, and the constructor starts all four collections
 * empty.
 */
namespace Ecommerce.Data
{
    using System;
    using System.Collections.Generic;
    
    public partial class tb_Promocao
    {
        public tb_Promocao()
        {
            this.tb_CadernoItem = new HashSet<tb_CadernoItem>();
            this.tb_CarrinhoItem = new HashSet<tb_CarrinhoItem>();
            this.tb_PromocaoItem = new HashSet<tb_PromocaoItem>();
            this.tb_PromocaoTipoCliente = new HashSet<tb_PromocaoTipoCliente>();
        }
    
        public int cdPromocao { get; set; }
        public string nmPromocao { get; set; }
        public string dsDescricao { get; set; }
        public bool idStatus { get; set; }
        /// <summary>
        /// Formula text exists both here and on tb_PromocaoModelo. Nothing in this class keeps the
        /// two in step.
        /// </summary>
        public string dsFormula { get; set; }
        public Nullable<int> cdPromocaoModelo { get; set; }
        /// <summary>
        /// Start and end are non-nullable DateTime values, so every promotion stores both ends of
        /// its window.
        /// </summary>
        public System.DateTime dtInicio { get; set; }
        public System.DateTime dtTermino { get; set; }
    
        public virtual ICollection<tb_CadernoItem> tb_CadernoItem { get; set; }
        public virtual ICollection<tb_CarrinhoItem> tb_CarrinhoItem { get; set; }
        public virtual tb_PromocaoModelo tb_PromocaoModelo { get; set; }
        public virtual ICollection<tb_PromocaoItem> tb_PromocaoItem { get; set; }
        public virtual ICollection<tb_PromocaoTipoCliente> tb_PromocaoTipoCliente { get; set; }
    }
}
