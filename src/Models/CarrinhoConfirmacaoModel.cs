/*
 * Assembles the cart confirmation step from one tb_Carrinho and the session. The constructor opens
 * its own DBContext, fills the item list through CarrinhoModel and derives the totals and the
 * free-shipping flag from it. Next it builds one deferred address join and queries it twice: once
 * for the delivery option and once for the pickup options. It encrypts the delivery option into
 * tokenEntrega and lists the shipping and payment choices as code and label pairs.
 */
using Ecommerce.Classes;
using Ecommerce.Data;
using Newtonsoft.Json;
using PelvofenUtil;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ecommerce.Models
{
    public class CarrinhoConfirmacaoModel
    {
        /// <summary>
        /// Leaves every list, formaEntrega and tokenEntrega null, and the totals at zero.
        /// </summary>
        public CarrinhoConfirmacaoModel()
        {
        }

        /// <summary>
        /// Dados da confirmação: itens e totais do carrinho, endereço de entrega do cliente com o
        /// frete da região, centros de distribuição para retirada, formas de envio e de pagamento.
        /// </summary>
        public CarrinhoConfirmacaoModel(tb_Carrinho carrinho, Sessao ssn)
        {
            // Every query below shares this one context.
            var db = new DBContext();
            var carrinhoModel = new CarrinhoModel();
            // This must run first, because both totals below are computed from this list.
            listaItensCarrinho = carrinhoModel.getItensCarrinho(db, carrinho);
            vlTotalCarrinho = CarrinhoModel.TotalValor(listaItensCarrinho);
            qtTotalPontos = CarrinhoModel.TotalPontos(listaItensCarrinho);
            // The points column shows only for distributor carts.
            exibeColunaPontos = carrinho.cdTipoCliente == (int)TipoCliente.distribuidor;
            // Free shipping applies when getFreteGratis returns 100 or more: 100 qualifies, 99
            // does not. This flag must be set before formaEntrega is built, because the freight
            // value there reads it.
            freteGratis = carrinhoModel.getFreteGratis(db, carrinho.cdCarrinho) >= 100;

            // This deferred query runs only when it is used below. Its inner joins drop any
            // address whose district, department or region row is missing.
            var enderecos = from e in db.tb_Endereco
                            join d in db.tb_Distrito on e.cdDistrito equals d.cdDistrito
                            join de in db.tb_Departamento on d.cdDepartamento equals de.cdDepartamento
                            join r in db.tb_Regiao on de.cdRegiao equals r.cdRegiao
                            select new { e, d.nmDistrito, de.nmDepartamento, r.cdRegiao, r.nmRegiao, r.vlFrete };

            // Keeps the session customer's addresses and sorts them idEnderecoEntrega first, then
            // idPrincipal. For example, address B (delivery true, main false) beats address A
            // (delivery false, main true). FirstOrDefault leaves formaEntrega null when the
            // customer has no address. ToList runs the SQL before the projection, so the enum cast
            // and freteGratis are evaluated in memory.
            formaEntrega = enderecos.Where(x => x.e.cdCliente == ssn.Codigo)
                .OrderByDescending(x => x.e.idEnderecoEntrega).ThenByDescending(x => x.e.idPrincipal).ToList()
                .Select(x => new CarrinhoModel.CarrinhoFrete
                {
                    cdCarrinho = carrinho.cdCarrinho,
                    cdEndereco = x.e.cdEndereco,
                    cdFormaEntrega = (int)Enumeradores.TipoEntrega.RetirarTenda,
                    cdDistrito = x.e.cdDistrito,
                    cdRegiao = x.cdRegiao,
                    nmEndereco = x.e.nmEndereco,
                    dsEndereco = x.e.dsEndereco,
                    nmDistrito = x.nmDistrito,
                    nmDepartamento = x.nmDepartamento,
                    nmRegiao = x.nmRegiao,
                    vlFrete = freteGratis ? 0 : x.vlFrete
                }).FirstOrDefault();

            // Yields one row per address with idPrincipal set whose centre matches a
            // tb_CentroDistribuicao row with idStatus true. Rows are ordered by the centre name,
            // which also replaces nmEndereco. Addresses with no matching centre drop out of the
            // inner join.
            listaCentroDistribuicao = (from x in enderecos
                                       join c in db.tb_CentroDistribuicao on x.e.cdCentroDistribuicao equals c.cdCentroDistribuicao
                                       where c.idStatus && x.e.idPrincipal
                                       orderby c.nmCentroDistribuicao
                                       select new CarrinhoModel.CarrinhoFrete
                                       {
                                           cdCarrinho = carrinho.cdCarrinho,
                                           cdCentroDistribuicao = c.cdCentroDistribuicao,
                                           cdEndereco = x.e.cdEndereco,
                                           cdFormaEntrega = (int)Enumeradores.TipoEntrega.RetirarCentroDistribuicao,
                                           cdDistrito = x.e.cdDistrito,
                                           cdRegiao = x.cdRegiao,
                                           nmEndereco = c.nmCentroDistribuicao,
                                           dsEndereco = x.e.dsEndereco,
                                           nmDistrito = x.nmDistrito,
                                           nmDepartamento = x.nmDepartamento,
                                           nmRegiao = x.nmRegiao,
                                           vlFrete = 0
                                       }).ToList();

            // Without a delivery address, tokenEntrega stays null.
            if (formaEntrega != null)
            {
                // The encrypted string carries every field of formaEntrega, freight included, as
                // serialized JSON.
                tokenEntrega = new Crypto().Encrypt(JsonConvert.SerializeObject(formaEntrega));
            }

            // Adds one entry per TipoEntrega value, ordered by numeric value. cdCarrinhoItem holds
            // the value and nmProduto its description, so CarrinhoItemModel serves here as a code
            // and label pair.
            listaFormasEnvio = Enum.GetValues(typeof(Enumeradores.TipoEntrega)).Cast<Enumeradores.TipoEntrega>()
                .Select(t => new CarrinhoModel.CarrinhoItemModel { cdCarrinhoItem = (int)t, nmProduto = Enumeradores.GetEnumDescription(t) }).ToList();
            // Takes only payment types with idAtivo true, ordered by code. ToList runs the query
            // before the in-memory projection.
            listaFormasPagamento = db.tb_TipoPagamento.Where(t => t.idAtivo == true).OrderBy(t => t.cdTipoPagamento).ToList()
                .Select(t => new CarrinhoModel.CarrinhoItemModel { cdCarrinhoItem = t.cdTipoPagamento, nmProduto = t.dsTipoPagamento }).ToList();
        }

        public decimal vlTotalCarrinho { get; set; }

        public decimal qtTotalPontos { get; set; }

        public bool exibeColunaPontos { get; set; }

        public bool freteGratis { get; set; }

        public string tokenEntrega { get; set; }

        public CarrinhoModel.CarrinhoFrete formaEntrega { get; set; }

        public List<CarrinhoModel.CarrinhoFrete> listaCentroDistribuicao { get; set; }

        public List<CarrinhoModel.CarrinhoItemModel> listaItensCarrinho { get; set; }

        public List<CarrinhoModel.CarrinhoItemModel> listaFormasEnvio { get; set; }

        public List<CarrinhoModel.CarrinhoItemModel> listaFormasPagamento { get; set; }
    }
}
