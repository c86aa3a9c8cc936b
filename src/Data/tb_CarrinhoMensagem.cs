/*
 * Entity with no navigation properties: it holds an integer cdCarrinho, so loading a matching
 * tb_Carrinho takes a separate query on that value.
 */
namespace Ecommerce.Data
{
    using System;
    
    public partial class tb_CarrinhoMensagem
    {
        public int cdCarrinhoMensagem { get; set; }
        public int cdCarrinho { get; set; }
        public int idTipoErro { get; set; }
        public string dsErro { get; set; }
        public string dsMensagem { get; set; }
        public Nullable<System.DateTime> dtCadastro { get; set; }
    }
}
