/*
 * Product comment row with the product code, author name and email, message, IP, status, an
 * optional user and review time, and a required creation time.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class tb_ProdutoComentario
    {
        public int cdProdutoComentario { get; set; }
        public string cdProduto { get; set; }
        public string Nome { get; set; }
        public string Email { get; set; }
        public string Mensagem { get; set; }
        public string nrIP { get; set; }
        /// <summary>
        /// This is an int, unlike the bool idStatus in most other tables, so it can hold more than
        /// two states.
        /// </summary>
        public int idStatus { get; set; }
        public Nullable<System.Guid> userID { get; set; }
        public Nullable<System.DateTime> dtAvaliacao { get; set; }
        public System.DateTime dtCriacao { get; set; }
    
        public virtual tb_Produto tb_Produto { get; set; }
    }
}
