/*
 * Scalar-only entity keyed by a string cdProduto, with three required int quantities and a
 * qtAcessivel that may be null.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class tb_Estoque
    {
        public int cdEstoque { get; set; }
        public string cdProduto { get; set; }
        public int qtFisico { get; set; }
        public int qtSeguranca { get; set; }
        public int qtReservada { get; set; }
        public Nullable<int> qtAcessivel { get; set; }
    }
}
