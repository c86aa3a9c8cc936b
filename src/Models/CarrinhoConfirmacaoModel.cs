using PelvofenUtil;
using System.Collections.Generic;

namespace Ecommerce.Models
{
    public class CarrinhoConfirmacaoModel
    {
        public decimal vlTotalCarrinho { get; set; }

        public decimal qtTotalPontos { get; set; }

        public bool exibeColunaPontos { get; set; }

        public bool freteGratis { get; set; }

        public string tokenEntrega { get; set; }

        /// <summary>
        /// Uses the same CarrinhoFrete type as the entries of listaCentroDistribuicao.
        /// </summary>
        public CarrinhoModel.CarrinhoFrete formaEntrega { get; set; }

        public List<CarrinhoModel.CarrinhoFrete> listaCentroDistribuicao { get; set; }

        public List<CarrinhoModel.CarrinhoItemModel> listaItensCarrinho { get; set; }

        /// <summary>
        /// Shipping and payment options reuse CarrinhoItemModel rather than a type of their own.
        /// </summary>
        public List<CarrinhoModel.CarrinhoItemModel> listaFormasEnvio { get; set; }

        public List<CarrinhoModel.CarrinhoItemModel> listaFormasPagamento { get; set; }
    }
}
