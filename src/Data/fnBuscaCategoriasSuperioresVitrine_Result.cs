/*
 * Row type for the IQueryable returned by the context's fnBuscaCategoriasSuperioresVitrine; every
 * property is nullable, so readers check each value before use.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class fnBuscaCategoriasSuperioresVitrine_Result
    {
        public Nullable<int> cdCategoriaMae { get; set; }
        public Nullable<int> cdCategoria { get; set; }
        public string nmCategoria { get; set; }
        public Nullable<bool> idStatus { get; set; }
        public Nullable<int> Ordem { get; set; }
    }
}
