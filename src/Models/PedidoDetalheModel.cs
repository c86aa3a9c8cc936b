/*
 * View models for an order detail: a header with customer, sponsor, status, invoice, shipping and
 * totals, a list of items that may expand into kit components, a list of payments, and a bank
 * deposit record. Many header fields are nullable, so the header can describe an order with no
 * invoice, shipment or delivery data.
 */
using System;
using System.Collections.Generic;

namespace Ecommerce.Models
{
    public class PedidoDetalheModel
    {
        public int cdPedido { get; set; }

        /// <summary>
        /// Nullable, unlike cdCentroDistribuicao, so an order can have no customer code.
        /// </summary>
        public int? cdCliente { get; set; }

        public string nmCliente { get; set; }

        public string EmailCliente { get; set; }

        public int? cdPatrocinador { get; set; }

        public string nmPatrocinador { get; set; }

        public int cdCentroDistribuicao { get; set; }

        public string nmCentroDistribuicao { get; set; }

        public int? cdProposta { get; set; }

        public string nmProposta { get; set; }

        public int cdTipoCliente { get; set; }

        public int cdTipoPagamento { get; set; }

        public int cdPedidoStatus { get; set; }

        public string dsPedidoStatus { get; set; }

        /// <summary>
        /// The invoice and shipment fields from here through dtEntrega are all nullable; a null
        /// value means nothing is recorded.
        /// </summary>
        public int? numFatura { get; set; }

        public DateTime? dtFatura { get; set; }

        public string nmTransportadora { get; set; }

        public DateTime? dtEmbarque { get; set; }

        public int? numGuiaEmbarque { get; set; }

        public string siteTransportadora { get; set; }

        public DateTime? dtEntrega { get; set; }

        public string dsObservacaoEntrega { get; set; }

        public DateTime dtRegistro { get; set; }

        /// <summary>
        /// Every monetary total and the points total are nullable, so displays must handle null
        /// rather than assume zero.
        /// </summary>
        public decimal? vlFrete { get; set; }

        public decimal? vlTaxas { get; set; }

        public decimal? vlSubTotal { get; set; }

        public decimal? vlTotalPedido { get; set; }

        public decimal? qtdePontosPedido { get; set; }

        public decimal? vlDesconto { get; set; }

        public string dsLogradouro { get; set; }

        public string nmDepartamento { get; set; }
        public string nmDistrito { get; set; }

        public string nmRegiao { get; set; }

        public bool autorizaRetirada { get; set; }
        public bool permiteEntregaVizinho { get; set; }
        public string pessoaAutorizada { get; set; }
        /// <summary>
        /// Neither list has an initializer, so both stay null until filled.
        /// </summary>
        public List<PedidoDetalhePagamentoModel> pagamentosPedido { get; set; }
        public List<PedidoDetalheItemModel> itensPedido { get; set; }
    }

    public class PedidoDetalheItemModel
    {
        /// <summary>
        /// Product codes are strings here, unlike the int codes in the header.
        /// </summary>
        public string cdProduto { get; set; }
        public string dsProduto { get; set; }
        public int? qtItemAtendido { get; set; }
        public decimal? vlRateio { get; set; }
        public decimal? vlTotalItens { get; set; }
        public decimal? qtPontos { get; set; }
        public bool isBrinde { get; set; }
        /// <summary>
        /// Kit components carry only code, description and quantity, with no price or points.
        /// </summary>
        public List<PedidoDetalheItemKitModel> listaItensKit { get; set; }
    }

    public class PedidoDetalheItemKitModel
    {
        public string cdProduto { get; set; }
        public string dsProduto { get; set; }
        public int? qtItemAtendido { get; set; }
    }

    public class PedidoDetalhePagamentoModel
    {
        public int cdTipoPagamento { get; set; }

        public string dsTipoPagamento { get; set; }

        public decimal? vlTaxa { get; set; }

        public decimal? vlPagamento { get; set; }

        public string dsObservacao { get; set; }

        /// <summary>
        /// These are two independent flags; this model does not stop a payment from being both
        /// cancelled and paid.
        /// </summary>
        public bool idFormaPgCancelado { get; set; }

        public bool idPago { get; set; }

        public DateTime? dtAlteracao { get; set; }
    }

    /// <summary>
    /// Every bank field is a string, so leading zeros in numbers are kept.
    /// </summary>
    public class DadosBancoDepositoModel
    {
        public string nrBanco { get; set; }

        public string nrAgencia { get; set; }

        public string nrConta { get; set; }

        public string nrContaDV { get; set; }

        public string nrCNPJ { get; set; }

        public string dsNome { get; set; }

        public string nmBanco { get; set; }
    }
}
