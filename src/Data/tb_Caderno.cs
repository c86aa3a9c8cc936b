/*
 * Entity on the one side of three relationships, reached through its tb_Carrinho, tb_CadernoImagem
 * and tb_CadernoItem collections, alongside its own columns including a required dtInicio and
 * dtTermino pair.
 */
namespace Ecommerce.Data
{
    using System;
    using System.Collections.Generic;
    
    public partial class tb_Caderno
    {
        /// <summary>
        /// Each collection starts as an empty HashSet, so a new instance can take children through
        /// Add before it is saved, without a null check.
        /// </summary>
        public tb_Caderno()
        {
            this.tb_Carrinho = new HashSet<tb_Carrinho>();
            this.tb_CadernoImagem = new HashSet<tb_CadernoImagem>();
            this.tb_CadernoItem = new HashSet<tb_CadernoItem>();
        }
    
        public int cdCaderno { get; set; }
        public string nmCaderno { get; set; }
        public string dsImagem { get; set; }
        public string dsLink { get; set; }
        public System.DateTime dtInicio { get; set; }
        public System.DateTime dtTermino { get; set; }
        public bool idStatus { get; set; }
    
        /// <summary>
        /// Virtual navigation properties let Entity Framework proxies load the related rows on
        /// first access when lazy loading is enabled.
        /// </summary>
        public virtual ICollection<tb_Carrinho> tb_Carrinho { get; set; }
        public virtual ICollection<tb_CadernoImagem> tb_CadernoImagem { get; set; }
        public virtual ICollection<tb_CadernoItem> tb_CadernoItem { get; set; }
    }
}
