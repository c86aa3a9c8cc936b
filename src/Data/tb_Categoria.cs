/*
 * Flat entity with no navigation properties; cdCategoriaMae is its only nullable key field.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class tb_Categoria
    {
        public int cdCategoria { get; set; }
        public Nullable<int> cdCategoriaMae { get; set; }
        public int nrOrdem { get; set; }
        public string nmCategoria { get; set; }
        public bool idStatus { get; set; }
    }
}
