/*
 * Product row identified by the text code cdProduto. It holds barcode, name, description, type,
 * kit flag, image, status, weight, size, prices, points, safety stock, category and line codes,
 * related-ids text, a suggestion flag and three optional start/end date windows. Its ten
 * collections reach rows in eight tables that point at the product. The constructor sets all ten
 * to empty HashSets, so children can be added to a new product at once.
 */
namespace Ecommerce.Data
{
    using System;
    using System.Collections.Generic;
    
    public partial class tb_Produto
    {
        public tb_Produto()
        {
            this.tb_CadernoItem = new HashSet<tb_CadernoItem>();
            this.tb_CadernoItem1 = new HashSet<tb_CadernoItem>();
            this.tb_CarrinhoItem = new HashSet<tb_CarrinhoItem>();
            this.tb_PedidoItem = new HashSet<tb_PedidoItem>();
            this.tb_PromocaoItem = new HashSet<tb_PromocaoItem>();
            this.tb_ProdutoComentario = new HashSet<tb_ProdutoComentario>();
            this.tb_ProdutoInfo = new HashSet<tb_ProdutoInfo>();
            this.tb_ProdutoKitItem = new HashSet<tb_ProdutoKitItem>();
            this.tb_ProdutoKitItem1 = new HashSet<tb_ProdutoKitItem>();
            this.tb_Reserva = new HashSet<tb_Reserva>();
        }
    
        /// <summary>
        /// The identifying code is text, and tb_PedidoItem, tb_PromocaoItem, tb_Reserva and
        /// tb_ProdutoKitItem also hold product codes as strings.
        /// </summary>
        public string cdProduto { get; set; }
        public Nullable<int> cdLinhaProduto { get; set; }
        public string nrCodigoBarra { get; set; }
        public string nmProduto { get; set; }
        public string dsProduto { get; set; }
        public int idTipo { get; set; }
        public bool idKit { get; set; }
        public string dsImagem { get; set; }
        public bool idStatus { get; set; }
        public decimal nrPeso { get; set; }
        public bool idCadernoPadrao { get; set; }
        public Nullable<int> cdCategoria { get; set; }
        /// <summary>
        /// Both base prices are required decimals. tb_ProdutoKitItem and tb_PromocaoItem carry
        /// nullable prices with the same names.
        /// </summary>
        public decimal vlPrecoInicial { get; set; }
        public decimal vlPrecoDistribuidor { get; set; }
        /// <summary>
        /// The dimensions are optional but nrPeso is required, so code that reads size must handle
        /// null.
        /// </summary>
        public Nullable<decimal> Largura { get; set; }
        public Nullable<decimal> Altura { get; set; }
        public Nullable<decimal> Profundidade { get; set; }
        public Nullable<decimal> qtPontos { get; set; }
        public Nullable<int> qtEstoqueSeguranca { get; set; }
        public string dsIDRelacionados { get; set; }
        public Nullable<System.DateTime> dtInicioLancamento { get; set; }
        public Nullable<System.DateTime> dtTerminoLancamento { get; set; }
        public Nullable<System.DateTime> dtInicioEspecial { get; set; }
        public Nullable<System.DateTime> dtTerminoEspecial { get; set; }
        public Nullable<System.DateTime> dtInicioMaisVendidos { get; set; }
        public Nullable<System.DateTime> dtTerminoMaisVendidos { get; set; }
        public bool idSugestaoAtivacao { get; set; }
    
        /// <summary>
        /// There are two collections of tb_CadernoItem because that table refers to products in two
        /// ways. Each collection follows one of those references.
        /// </summary>
        public virtual ICollection<tb_CadernoItem> tb_CadernoItem { get; set; }
        public virtual ICollection<tb_CadernoItem> tb_CadernoItem1 { get; set; }
        public virtual ICollection<tb_CarrinhoItem> tb_CarrinhoItem { get; set; }
        public virtual tb_LinhaProduto tb_LinhaProduto { get; set; }
        public virtual ICollection<tb_PedidoItem> tb_PedidoItem { get; set; }
        public virtual ICollection<tb_PromocaoItem> tb_PromocaoItem { get; set; }
        public virtual ICollection<tb_ProdutoComentario> tb_ProdutoComentario { get; set; }
        public virtual ICollection<tb_ProdutoInfo> tb_ProdutoInfo { get; set; }
        /// <summary>
        /// The same holds here: tb_ProdutoKitItem has two product codes, cdKit and cdItem, and each
        /// of these collections follows one of them.
        /// </summary>
        public virtual ICollection<tb_ProdutoKitItem> tb_ProdutoKitItem { get; set; }
        public virtual ICollection<tb_ProdutoKitItem> tb_ProdutoKitItem1 { get; set; }
        public virtual ICollection<tb_Reserva> tb_Reserva { get; set; }
    }
}
