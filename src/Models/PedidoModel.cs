/*
 * Turns a shopping cart into a saved order, all through the given DBContext. It writes the order
 * header, then re-points the cart's reservations to the order and records a history entry. It then
 * writes grouped order lines, kit component lines, one payment row and one delivery address row.
 * Last, it deletes the cart items and the cart and records a second history entry. SaveChanges
 * runs after each step, so every later row can use the cdPedido that the first save generated.
 */
using Ecommerce.Classes;
using Ecommerce.Classes.Helper;
using Ecommerce.Data;
using Ecommerce.Models;
using PelvofenUtil;
using Ecommerce.Resources;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Ecommerce.Models
{
	public class PedidoModel
	{
		/// <summary>
		/// Requires carrinho.cdCliente to have a value, because .Value throws otherwise; valorTotal
		/// becomes both the order total and the single payment amount.
		/// </summary>
		public tb_Pedido SalvarPedido(DBContext db, decimal? valorTotal, tb_Carrinho carrinho,
			CarrinhoModel.CarrinhoFinalizaPedido model, CarrinhoModel.CarrinhoFrete frete,
			tb_Cliente cliente, List<tb_CarrinhoItem> carrinhoItens,
			List<CarrinhoModel.CarrinhoItemModel> listaItens, Sessao ssn)
		{
			// One timestamp is captured once and reused, so the header, history, item, payment and
			// kit rows all carry the same date.
			var hoje = Settings.DateTimeNow;

			try
			{
				var novoPedido = new tb_Pedido();
				novoPedido.cdCliente = carrinho.cdCliente.Value;
				novoPedido.cdTipoCliente = cliente.cdTipoCliente;
				novoPedido.dtPedido = hoje;
				// The header is stored directly as Faturado, while the history gets an
				// AguardandoAprovacao entry first and a Faturado entry at the end.
				novoPedido.cdPedidoStatus = (int)Enumeradores.PedidoStatus.Faturado;
				novoPedido.cdCaderno = carrinho.cdCaderno;
				novoPedido.idTipoPedido = carrinho.idTipoCarrinho;
				novoPedido.vlTotalEncargos = frete.vlFrete;
				novoPedido.cdProposta = carrinho.cdProposta;
				// Uses served rather than requested quantities, for example lines of 2 × 10 and 3
				// × 5 give 35.
				novoPedido.vlTotalItens = carrinhoItens.Sum(p => p.qtdItensAtendidos * p.vlProduto).IsNull(0);
				novoPedido.vlDesconto = Decimal.Zero;
				novoPedido.vlTotalPedido = valorTotal;
				novoPedido.cdCaderno = carrinho.cdCaderno;
				novoPedido.UserId = ssn.UserID;
				novoPedido.dsHost = Environment.MachineName;

				db.tb_Pedido.Add(novoPedido);
				// This save assigns novoPedido.cdPedido, which every row written below refers to.
				db.SaveChanges();


				// The reservations are moved from the cart to the order before the cart itself is
				// deleted further down.
				var reservas = db.tb_Reserva.Where(p => p.cdCarrinho == carrinho.cdCarrinho).ToList();
				if (reservas != null)
				{
					foreach (var rvs in reservas)
					{
						rvs.cdCarrinho = null;
						rvs.cdPedido = novoPedido.cdPedido;
						db.SaveChanges();
					}
				}
				else
					throw new Exception("Nenhuma reserva foi encontrada para o carrinho!");

				// incia histórico do pedido em aguard aprovação
				var ht = new tb_PedidoHistorico();
				ht.cdPedido = novoPedido.cdPedido;
				ht.cdPedidoStatus = (int)Enumeradores.PedidoStatus.AguardandoAprovacao;
				ht.dtGeracao = hoje;
				ht.userId = ssn.UserID;
				ht.dsHost = Environment.MachineName;

				db.tb_PedidoHistorico.Add(ht);
				db.SaveChanges();

				// Cart lines that match on product, name, flags, price and points merge into one,
				// with quantities summed; for example, two lines of product 7 at price 10 with
				// quantities 1 and 2 become one line of 3.
				var listaItensAgrupados = listaItens.GroupBy(u => new
				{
					u.cdProduto,
					u.nmProduto,
					u.isBrinde,
					u.isItemProposta,
					u.isKit,
					u.isPromocao,
					u.vlProduto,
					u.qtPontosProduto
				}).Select(g => new
				{
					novoPedido.cdPedido,
					g.Key.cdProduto,
					g.Key.nmProduto,
					qtProduto = g.Sum(i => i.qtProduto),
					g.Key.vlProduto,
					qtProdutoAtendidos = g.Sum(i => i.qtProdutoAtendidos).Value,
					g.Key.qtPontosProduto,
					g.Key.isBrinde,
					idKit = 0,
					g.Key.isKit,
					g.Key.isItemProposta,
					g.Key.isPromocao
				}).ToList();

				var itensPedido = listaItensAgrupados.Select(i => new tb_PedidoItem
				{
					cdPedido = i.cdPedido,
					cdProduto = i.cdProduto,
					qtItemSolicitado = i.qtProduto,
					vlPreco = i.vlProduto,
					qtItemAtendido = i.qtProdutoAtendidos,
					qtPontos = i.qtPontosProduto,
					idBrinde = i.isBrinde,
					vlRateio = Decimal.Zero,
					dtRegistro = hoje
				}).ToList();

				// An empty grouped list throws only after the header, reservations and first
				// history row have already gone through SaveChanges.
				if (itensPedido.Count() > 0)
				{
					db.tb_PedidoItem.AddRange(itensPedido);
					db.SaveChanges();
				}
				else
					throw new Exception("Nenhum item foi adicionado ao pedido!");

				//SALVA ITENS KIT
				foreach (var kit in listaItensAgrupados.Where(p => p.isKit).ToList())
				{
					// Kit contents come from the catalogue (cdCaderno) of the cart and not from
					// the cart lines. The price is the distributor price when the cart's customer
					// type is distributor and the initial price otherwise.
					var itensKit = (from u in db.tb_CadernoItem
									join i in db.tb_Produto on u.cdItemKit equals i.cdProduto
									where u.cdProdutoKit == kit.cdProduto && u.cdCaderno == carrinho.cdCaderno
									select new
									{
										novoPedido.cdPedido,
										cdKit = kit.cdProduto,
										i.cdProduto,
										qtItemSolicitado = u.nrQuantidade,
										vlPreco = carrinho.cdTipoCliente == (int)TipoCliente.distribuidor
											? u.vlPrecoDistribuidor.Value
											: u.vlPrecoInicial.Value,
										vlRateio = 0
									}).ToList();

					// A kit with no catalogue rows for this caderno gets no component rows and
					// raises no error.
					if (itensKit.Count() > 0)
					{
						var pedidoItensKit = itensKit.Select(
								u => new tb_PedidoItemKit
								{
									cdPedido = u.cdPedido,
									cdKit = u.cdKit,
									cdProduto = u.cdProduto,
									qtItemSolicitado = u.qtItemSolicitado,
									vlPreco = u.vlPreco,
									vlRateio = u.vlRateio,
									dtRegistro = hoje
								}
							).ToList();

						db.tb_PedidoItemKit.AddRange(pedidoItensKit);
						db.SaveChanges();
					}
				}


				// formas pagamento
				var pp = new tb_PedidoPagamento();
				// A single unpaid payment covers the whole valorTotal, with no fee.
				pp.cdPedido = novoPedido.cdPedido;
				pp.cdTipoPagamento = model.cdFormaPagamento;
				pp.vlPagamento = valorTotal;
				pp.dsObservacao = string.Empty;
				pp.dtRegistro = hoje;
				pp.idFormaPgCancelado = false;
				pp.vlTaxa = Decimal.Zero;
				pp.idPago = false;

				db.tb_PedidoPagamento.Add(pp);
				db.SaveChanges();

				// endereços
				var pe = new tb_PedidoEndereco();
				pe.cdPedido = novoPedido.cdPedido;
				pe.cdDistrito = frete.cdDistrito;
				pe.nmDistrito = frete.nmDistrito;
				pe.nmDepartamento = frete.nmDepartamento;
				pe.nmRegiao = frete.nmRegiao;
				pe.dsEndereco = frete.dsEndereco;
				pe.idRetirarCentroDist = frete.cdFormaEntrega == (int)Enumeradores.TipoEntrega.RetirarCentroDistribuicao;
				// Pickup authorisation takes priority over neighbour delivery, so both true gives
				// the pickup text; both false or null gives an empty string.
				pe.dsObservacao = model.autorizaRetirada == true
					? Language.autorizoRetirada + " " + model.nomeRetirada
					: model.permiteEntregaVizinho == true
						? Language.autorizoEntrega + " " + model.nomeEntregaVizinho
						: string.Empty;

				db.tb_PedidoEndereco.Add(pe);
				db.SaveChanges();



				// remove itens carrinho
				db.tb_CarrinhoItem.RemoveRange(carrinhoItens);
				db.SaveChanges();

				// The cart is reloaded by key so that the removed entity is one tracked here;
				// Single throws if no such row exists.
				carrinho = db.tb_Carrinho.Single(o => o.cdCarrinho == carrinho.cdCarrinho);
				db.tb_Carrinho.Remove(carrinho);
				db.SaveChanges();

				// atualiza historico pedido
				// pedido aprovado faturado
				ht = new tb_PedidoHistorico();
				ht.cdPedido = novoPedido.cdPedido;
				ht.cdPedidoStatus = (int)Enumeradores.PedidoStatus.Faturado;
				ht.dtGeracao = hoje;
				ht.userId = ssn.UserID;
				ht.dsHost = Environment.MachineName;

				db.tb_PedidoHistorico.Add(ht);
				db.SaveChanges();

				// The returned order carries its generated cdPedido.
				return novoPedido;
			}
			catch (Exception)
			{
				throw;
			}
		}
	}
}
