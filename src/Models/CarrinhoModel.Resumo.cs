/*
 * Builds the cart summary shown to the shopper and stores the delivery choice. The session
 * constructor finds or creates the session cart and loads its lines. It totals value and points
 * over served quantities and works out the free-freight percentage. For proposal or migration
 * carts it also loads today's proposals and the suggested activation kits, then splits
 * PromocaoModel's list into offers and gifts. setFormaEntrega writes the delivery method and
 * freight onto the cart. getListaItensEItensKIT breaks kit lines into their components for the
 * whole-cart stock check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ecommerce.Classes;
using Ecommerce.Data;
using PelvofenUtil;

namespace Ecommerce.Models
{
    public partial class CarrinhoModel
    {
        /// <summary>
        /// Leaves every property at its default and every list null; only the (DBContext, Sessao)
        /// constructor fills the summary.
        /// </summary>
        public CarrinhoModel()
        {
        }

        /// <summary>
        /// Resumo do carrinho da sessão: itens, totais, frete grátis, propostas e kits de ativação
        /// (distribuidor que ainda escolhe a ativação), promoções e brindes.
        /// </summary>
        public CarrinhoModel(DBContext db, Sessao ssn)
        {
            // Creates and saves a cart when the session has none, so the summary always has a cart
            // to read.
            tb_Carrinho carrinho = BuscaCarrinhoSessao(ssn);
            cdCarrinho = carrinho.cdCarrinho;
            cdCaderno = carrinho.cdCaderno;
            cdProposta = carrinho.cdProposta;
            isMigracao = carrinho.idTipoCarrinho == (int)TipoCarrinho.land;
            permiteManipularItens = true;
            exibeColunaPontos = carrinho.cdTipoCliente == (int)TipoCliente.distribuidor;
            // The activation choice is offered for proposal carts and for land (migration) carts.
            exibeSelecaoAtivao = carrinho.idTipoCarrinho == (int)TipoCarrinho.proposta || isMigracao;

            listaItensCarrinho = getItensCarrinho(db, carrinho);
            vlTotalCarrinho = TotalValor(listaItensCarrinho);
            qtTotalPontos = TotalPontos(listaItensCarrinho);
            // Counts served units, not requested ones; a line with a null served count adds 0.
            qtTotalProdutos = listaItensCarrinho.Sum(i => i.qtProdutoAtendidos ?? 0);

            var proposta = db.tb_Proposta.Where(p => p.cdProposta == carrinho.cdProposta).FirstOrDefault();
            prFreteGratis = getFreteGratis(db, carrinho.cdCarrinho);
            // Free freight applies when the cart value reaches 100% of the configured minimum, or
            // when the chosen proposal grants it whatever the value.
            freteGratis = prFreteGratis >= 100 || (proposta != null && proposta.idFreteGratis);
            // The freight progress bar shows only for a cart that has value and has not reached
            // free freight.
            idExibeBarraFrete = !freteGratis && vlTotalCarrinho > 0;
            if (proposta != null)
            {
                // The proposal minimum is checked against requested quantities, net of discount,
                // leaving out Lote products. For example, a 300 minimum with 220 of such lines
                // leaves 80 pending; at 300 or more it is 0.
                decimal somaSemLote = listaItensCarrinho.Where(i => i.idTipoProduto != (int)TipoProduto.Lote)
                    .Sum(i => ((i.vlProduto ?? 0) - (i.vlDesconto ?? 0)) * i.qtProduto);
                vlCompraPendente = Math.Max(0, proposta.vlMinimo - somaSemLote);
            }

            if (exibeSelecaoAtivao)
            {
                DateTime hoje = Settings.DateTimeNow;
                // Proposals active today, cheapest minimum first. Because ToList runs before
                // Select, each proposal's item query runs separately in memory.
                listaPropostas = db.tb_Proposta.Where(p => p.idAtivo && p.dtInicio <= hoje && p.dtFim >= hoje)
                    .OrderBy(p => p.vlMinimo).ToList()
                    .Select(p => new CarrinhoProposta
                    {
                        cdProposta = p.cdProposta,
                        nmProposta = p.nmProposta,
                        dsProposta = p.dsProposta,
                        dsInfoProposta = p.dsInfoProposta,
                        vlMinimo = p.vlMinimo,
                        vlServico = 0,
                        listaProdutos = (from i in db.tb_PropostaItem
                                         join pr in db.tb_Produto on i.cdProduto equals pr.cdProduto
                                         where i.cdProposta == p.cdProposta
                                         select new CarrinhoPropostaItem
                                         {
                                             cdProduto = i.cdProduto,
                                             nmProduto = pr.nmProduto,
                                             qtProduto = i.qtProduto,
                                             vlProduto = i.vlProduto,
                                             isBrinde = i.idBrinde,
                                             idTipo = pr.idTipo
                                         }).ToList()
                    }).ToList();
                // Relies on isMigracao being set above: migration carts get no service name or
                // value.
                listaPropostas.ForEach(AtualizarServicoProposta);

                // Suggested kits are active products flagged for activation in the cart's
                // notebook. Each is one unit, at the distributor price for distributor carts and
                // the initial price otherwise.
                listaSugestaoKitAtivacao = (from ci in db.tb_CadernoItem
                                            join pr in db.tb_Produto on ci.cdProduto equals pr.cdProduto
                                            where ci.cdCaderno == carrinho.cdCaderno && pr.idSugestaoAtivacao && pr.idStatus
                                            select new CarrinhoPropostaKitSugestao
                                            {
                                                cdCaderno = ci.cdCaderno,
                                                cdCadernoItem = ci.cdCadernoItem,
                                                cdProduto = pr.cdProduto,
                                                nmProduto = pr.nmProduto,
                                                dsImagem = pr.dsImagem,
                                                qtProduto = 1,
                                                vlProduto = carrinho.cdTipoCliente == (int)TipoCliente.distribuidor ? ci.vlPrecoDistribuidor : ci.vlPrecoInicial,
                                                idTipo = pr.idTipo
                                            }).ToList();
            }

            // Offers and gifts come from one promotion list, split on isBrinde.
            var promocoes = new PromocaoModel().GerenciaPromocoes(db, carrinho);
            listaPromocoes = promocoes.Where(p => !p.isBrinde).ToList();
            listaBrindes = promocoes.Where(p => p.isBrinde).ToList();
        }

        /// <summary>
        /// Valor das quantidades atendidas, com desconto.
        /// </summary>
        public static decimal TotalValor(List<CarrinhoItemModel> itens) =>
            itens.Sum(i => ((i.vlProduto ?? 0) - (i.vlDesconto ?? 0)) * (i.qtProdutoAtendidos ?? 0));

        /// <summary>
        /// Pontos das quantidades atendidas.
        /// </summary>
        public static decimal TotalPontos(List<CarrinhoItemModel> itens) =>
            itens.Sum(i => (i.qtPontosProduto ?? 0) * (i.qtProdutoAtendidos ?? 0));

        /// <summary>
        /// Grava no carrinho a forma de entrega e o frete. Forma 2 é a retirada no centro de
        /// distribuição (sem frete, endereço principal do centro); as outras usam o endereço do
        /// cliente e o frete da sua região, zerado quando o carrinho alcança o frete grátis.
        /// </summary>
        public CarrinhoFrete setFormaEntrega(DBContext db, int cdCarrinho, int cdFormaEntrega, int? cdEndereco, int? cdCentroDistribuicao)
        {
            // Throws instead of returning null, so a caller always receives freight data for a
            // saved cart.
            tb_Carrinho carrinho = db.tb_Carrinho.Where(u => u.cdCarrinho == cdCarrinho).FirstOrDefault();
            if (carrinho == null)
            {
                throw new Exception("Carrinho não encontrado.");
            }
            // For pickup, the address is the centre's principal one and cdEndereco is ignored.
            // Otherwise the address must belong to the cart's client, so another client's
            // cdEndereco finds nothing and throws below.
            bool retirarCentro = cdFormaEntrega == (int)Enumeradores.TipoEntrega.RetirarCentroDistribuicao;
            var endereco = retirarCentro
                ? db.tb_Endereco.Where(e => e.cdCentroDistribuicao == cdCentroDistribuicao && e.idPrincipal).FirstOrDefault()
                : db.tb_Endereco.Where(e => e.cdEndereco == cdEndereco && e.cdCliente == carrinho.cdCliente).FirstOrDefault();
            if (endereco == null)
            {
                throw new Exception("Endereço de entrega não encontrado.");
            }
            // Follows the address district to its department and region. When no region matches,
            // the names fall back to those on the address, and the region code and freight become
            // 0.
            var regiao = (from d in db.tb_Distrito
                          join de in db.tb_Departamento on d.cdDepartamento equals de.cdDepartamento
                          join r in db.tb_Regiao on de.cdRegiao equals r.cdRegiao
                          where d.cdDistrito == endereco.cdDistrito
                          select new { d.nmDistrito, de.nmDepartamento, r.cdRegiao, r.nmRegiao, r.vlFrete }).FirstOrDefault();

            // Freight is 0 for pickup or when getFreteGratis reaches 100. For example, a 150 cart
            // against a 200 minimum gives 75, so the region's freight applies.
            var frete = new CarrinhoFrete
            {
                cdCarrinho = cdCarrinho,
                cdCentroDistribuicao = retirarCentro ? cdCentroDistribuicao ?? 0 : 0,
                cdEndereco = endereco.cdEndereco,
                cdFormaEntrega = cdFormaEntrega,
                cdDistrito = endereco.cdDistrito,
                cdRegiao = regiao?.cdRegiao ?? 0,
                nmEndereco = endereco.nmEndereco,
                dsEndereco = endereco.dsEndereco,
                nmDistrito = regiao?.nmDistrito ?? endereco.nmDistrito,
                nmDepartamento = regiao?.nmDepartamento ?? endereco.nmDepartamento,
                nmRegiao = regiao?.nmRegiao ?? endereco.nmRegiao,
                vlFrete = retirarCentro || getFreteGratis(db, cdCarrinho) >= 100 ? 0 : regiao?.vlFrete ?? 0
            };

            // Only the delivery method, freight and update time are written to the cart; the
            // address and centre are returned, not stored.
            carrinho.idFormaEntrega = cdFormaEntrega;
            carrinho.vlFrete = frete.vlFrete;
            carrinho.dtAtualizacao = Settings.DateTimeNow;
            db.SaveChanges();
            return frete;
        }

        /// <summary>
        /// Linhas do carrinho com os kits abertos em seus componentes (quantidade por kit vezes os
        /// kits pedidos); um produto comum dá uma linha sem cdKit.
        /// </summary>
        public List<CarrinhoItemEstoque> getListaItensEItensKIT(DBContext db, int cdCarrinho)
        {
            // Reads the lines and, in one more query, every kit component of their product codes,
            // then matches them in memory.
            var linhas = db.tb_CarrinhoItem.Where(ci => ci.cdCarrinho == cdCarrinho).ToList();
            var codigos = linhas.Select(l => l.cdProduto).Distinct().ToList();
            var componentes = db.tb_ProdutoKitItem.Where(k => codigos.Contains(k.cdKit)).ToList();
            var lista = new List<CarrinhoItemEstoque>();
            foreach (var linha in linhas)
            {
                // A code with no tb_ProdutoKitItem rows is a plain product and gives a single row.
                var doKit = componentes.Where(k => k.cdKit == linha.cdProduto).ToList();
                if (doKit.Count == 0)
                {
                    lista.Add(new CarrinhoItemEstoque { cdCarrinhoItem = linha.cdCarrinhoItem, cdProduto = linha.cdProduto, qtSolicitado = linha.qtdItensSolicitados });
                    continue;
                }
                // Example: a line asking 3 kits of a kit with 2 units of component A gives an A
                // row with qtPorKit 2, qtKitsSolicitado 3 and qtSolicitado 6. qtAtendido stays 0
                // for the stock check to fill.
                lista.AddRange(doKit.Select(k => new CarrinhoItemEstoque
                {
                    cdCarrinhoItem = linha.cdCarrinhoItem,
                    cdProduto = k.cdItem,
                    cdKit = linha.cdProduto,
                    qtPorKit = k.nrQuantidade,
                    qtKitsSolicitado = linha.qtdItensSolicitados,
                    qtSolicitado = k.nrQuantidade * linha.qtdItensSolicitados
                }));
            }
            return lista;
        }
    }
}
