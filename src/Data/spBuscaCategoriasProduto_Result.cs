/*
 * Row type materialized by the context's spBuscaCategoriasProduto call, which returns an
 * ObjectResult of these objects. Every value property is Nullable and every string may be null, so
 * callers check each field before use.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class spBuscaCategoriasProduto_Result
    {
        public Nullable<int> cdCategoria { get; set; }
        public Nullable<int> nrNivel { get; set; }
        public string dsCaminho { get; set; }
        public string nmCategoria { get; set; }
        public Nullable<bool> idStatus { get; set; }
        public Nullable<int> cdCategoriaMae { get; set; }
        public string NomeCategoriaSuperior { get; set; }
        public Nullable<int> nrOrdem { get; set; }
        public string dsCaminhoOrdem { get; set; }
    }
}
