using System;
using System.ComponentModel;
using System.Reflection;

namespace PelvofenUtil
{
    public static class Enumeradores
    {
        /// <summary>
        /// cdFormaEntrega 2 é a retirada no centro de distribuição (PedidoModel).
        /// </summary>
        public enum TipoEntrega
        {
            [Description("Retiro en la tienda")]
            RetirarTenda = 1,
            [Description("Retiro en el centro de distribución")]
            RetirarCentroDistribuicao = 2
        }

        public enum formaPagamento
        {
            [Description("Efectivo")]
            Efectivo = 1,
            [Description("Transferencia bancaria")]
            Transferencia = 2,
            [Description("Depósito bancario")]
            Deposito = 3
        }

        /// <summary>
        /// 1 abre o histórico (aguardando aprovação) e 3 é o pedido aprovado e faturado (PedidoModel).
        /// </summary>
        public enum PedidoStatus
        {
            [Description("Aguardando aprobación")]
            AguardandoAprovacao = 1,
            [Description("Aprobado")]
            Aprovado = 2,
            [Description("Aprobado y facturado")]
            Faturado = 3,
            [Description("Cancelado")]
            Cancelado = 4
        }

        public enum EmailStatus
        {
            Criado = 1,
            NaoEnviado = 2,
            Enviado = 3
        }

        public static string GetEnumDescription(Enum valor)
        {
            FieldInfo campo = valor.GetType().GetField(valor.ToString());
            var atributo = campo?.GetCustomAttribute<DescriptionAttribute>();
            return atributo != null ? atributo.Description : valor.ToString();
        }
    }

    public enum TipoCliente
    {
        consumidor = 1,
        distribuidor = 2
    }

    /// <summary>
    /// Carrinho de ativação (distribuidor sem proposta) = 1, compra = 2, migração de proposta = 3.
    /// </summary>
    public enum TipoCarrinho
    {
        proposta = 1,
        compra = 2,
        land = 3
    }

    /// <summary>
    /// O tipo 3 é o serviço da proposta (CarrinhoModel.AtualizarServicoProposta).
    /// </summary>
    public enum TipoProduto
    {
        Produto = 1,
        Lote = 2,
        Servico = 3
    }
}
