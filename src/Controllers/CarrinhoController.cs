/*
 * Serves the shopping cart pages and the AJAX calls behind them for the current session. It
 * renders the cart views, adds, removes and adjusts items, records the chosen proposal, delivery
 * and payment options, validates the cart and turns it into an order. Almost every action first
 * resolves the session's cart with CarrinhoModel.BuscaCarrinhoSessao(ssn) and then works on it
 * through the shared db context. The JSON actions wrap their result in Retorno<object>; any
 * exception is logged with Logger.GravarLogErro and its message is returned through setErro rather
 * than rethrown. Checkout depends on call order: setFormaEntrega returns an encrypted freight
 * token that FinalizaPedido later decrypts to price the order.
 */
using Newtonsoft.Json;
using PelvofenUtil;
using Ecommerce.Classes;
using Ecommerce.Data;
using Ecommerce.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Security.Cryptography;


namespace Ecommerce.Controllers
{
    /// <summary>
    /// db and ssn are used throughout but not declared in this class, so they come through
    /// BaseController; every action reads the cart of the session they describe.
    /// </summary>
    public class CarrinhoController : BaseController
    {
        //----------------------------------------------------Ações----------------------------------------------------//
        public ActionResult Index()
        {
            // Index uses the constructor that takes db and the session, so the model arrives
            // already loaded; the AJAX summary and partial view use the same model.
            var model = new CarrinhoModel(db, ssn);
            return View(model);
        }

        public ActionResult Confirmar()
        {
            // A Codigo of 0 means no customer is attached to the session, so confirmation is
            // refused and the login page is opened with Carrinho as its url parameter.
            if (ssn.Codigo == 0)
            {
                return Redirect("/Login?url=Carrinho");
            }

            //buscar e verificar se existe carrinho aberto
            CarrinhoModel modelCarrinho = new CarrinhoModel();

            // The confirmation model gets the session's cart record and the session itself, not
            // the db context.
            var model = new CarrinhoConfirmacaoModel(modelCarrinho.BuscaCarrinhoSessao(ssn), ssn);
            return View(model);
        }

        public ActionResult Cancelar()
        {
            CarrinhoModel modelCarrinho = new CarrinhoModel();
            // The cart is deleted by the session ID rather than by a cart code; the redirect then
            // lets Index rebuild the page from whatever cart the session has afterwards.
            modelCarrinho.ExcluirCarrinho(db, ssn.ID);
            return RedirectToAction("Index");
        }

        //----------------------------------------------------Partial View Render----------------------------------------------------//
        //Partial view - Itens do carrinho
        public PartialViewResult CarrinhoItens()
        {
            try
            {
                var model = new CarrinhoModel(db, ssn);
                // Only the item list reaches the partial view, not the whole model.
                return PartialView("CarrinhoItens", model.listaItensCarrinho);
            }
            catch (Exception ex)
            {
                Logger.GravarLogErro(ex);
                // A bare throw rethrows after logging and keeps the original stack trace, so the
                // caller sees the real failure point.
                throw;
            }
        }

        //----------------------------------------------------AJAX----------------------------------------------------//
        //Busca itens do carrinho, valor total do carrinho e quantidade total de itens
        public JsonResult getCarrinhoResumo()
        {
            Retorno<object> ret = new Retorno<object>();

            try
            {
                // Success is set before the model is built; if the constructor throws, the catch
                // block then calls setErro with the exception message.
                ret.setSucesso();
                // The whole cart model is serialized as the summary, so its items, total value and
                // item count all reach the client in one response.
                ret.Object = new CarrinhoModel(db, ssn);
            }
            catch (Exception ex)
            {
                Logger.GravarLogErro(ex);
                ret.setErro(ex.Message);
            }

            // MVC refuses to return JSON to GET requests unless AllowGet is given, and these
            // actions are called over GET.
            return Json(ret, JsonRequestBehavior.AllowGet);
        }

        //......busca itens de acordo com o filtro da busca, apenas para exibir os itens que estão disponíveis na caderneta
        public JsonResult getProdutosSuggest(string search)
        {
            // Starts empty, so when the query fails the error is only logged and the client
            // receives an empty list.
            var lstItens = new List<object>();
            try
            {
                CarrinhoModel modelCarrinho = new CarrinhoModel();
                tb_Carrinho carrinho = modelCarrinho.BuscaCarrinhoSessao(ssn);

                //........consulta de itens de acordo com o caderno do cliente
                lstItens = (from produto in db.tb_Produto
                            from itemCaderno in db.tb_CadernoItem
                            where produto.cdProduto == itemCaderno.cdProduto || produto.cdProduto == itemCaderno.cdKit
                            where (itemCaderno.cdCaderno == carrinho.cdCaderno) &&
                                  (produto.idStatus == true) &&
                                  (produto.idSugestaoAtivacao == false)
                            select new
                            {
                                // The cross join keeps products that are either the notebook
                                // item's product or its kit, are active (idStatus true) and have
                                // idSugestaoAtivacao false, limited to the cart's cdCaderno. Each
                                // row pairs cdCadernoItem, which is the code addCarrinhoItem
                                // expects, with a "code - name" label.
                                cdCadernoItem = itemCaderno.cdCadernoItem,
                                dsProduto = produto.cdProduto + " - " + produto.nmProduto
                            }).ToList<object>();

            }
            catch (Exception ex)
            {
                Logger.GravarLogErro(ex);
            }

            return Json(lstItens, JsonRequestBehavior.AllowGet);
        }

        //......busca itens do carrinho
        public JsonResult getCarrinhoItens()
        {
            var ret = new Retorno<object>();
            try
            {
                CarrinhoModel modelCarrinho = new CarrinhoModel();
                tb_Carrinho carrinho = modelCarrinho.BuscaCarrinhoSessao(ssn);
                // getItensCarrinho returns the enriched item list for this cart, the same list
                // used for totals and validation elsewhere.
                ret.Object = modelCarrinho.getItensCarrinho(db, carrinho);
                ret.setSucesso();
            }
            catch (Exception ex)
            {
                Logger.GravarLogErro(ex);
                ret.setErro(ex.Message);
            }

            return Json(ret, JsonRequestBehavior.AllowGet);
        }

        //......adiciona novo item no carrinho
        public JsonResult addCarrinhoItem(int cdCadernoItem, int qtItem, Boolean kitSugestao)
        {
            var ret = new Retorno<object>();
            CarrinhoModel modelCarrinho = new CarrinhoModel();
            // The cart is looked up before the try block, so a failure here is neither logged nor
            // wrapped in Retorno.
            tb_Carrinho carrinho = modelCarrinho.BuscaCarrinhoSessao(ssn);

            try
            {
                if (qtItem <= 0)
                {
                    // Zero or negative quantities are rejected before the model is called, and the
                    // message goes back through setErro.
                    throw new Exception(Resources.Language.Msg_InformeUmaQuantidadeValida);
                }

                //envia o código do item da caderneta do cliente, assim consegue-se controlar o estoque da permissão do cliente, consequentemente a permissão no depósito que ele está vinculado
                int qtd = modelCarrinho.adicionarItemCarrinho(db, carrinho, cdCadernoItem, qtItem, kitSugestao);
                // adicionarItemCarrinho returns the quantity actually placed. Asking for 10 with 4
                // in stock gives qtd 4, which takes the second branch: the cart holds 4 and the
                // alert reports 4. A return of 0 means nothing could be added.
                if (qtd == 0)
                {
                    ret.Alerts.AddAlerta("¡Producto sin stock!");
                    ret.Error = true;
                    // Code 900 sets the out-of-stock case apart from the partial-stock case, which
                    // sets Error but no code.
                    ret.Code = 900;
                }
                else if (qtItem > qtd)
                {
                    ret.Alerts.AddAlerta("Cantidad indisponible en stock, item ajustado en el carrito para: " + qtd + " Cantidad");
                    ret.Error = true;
                }
                else
                {
                    ret.setSucesso();
                }
            }
            catch (Exception ex)
            {
                // The request parameters are logged with the exception so the failing item and
                // quantity can be traced.
                Logger.GravarLogErro(ex, new { cdCadernoItem, qtItem });
                ret.setErro(ex.Message);
            }

            return Json(ret, JsonRequestBehavior.AllowGet);
        }

        //......remove item do carrinho
        public JsonResult removeCarrinhoItem(int cdCarrinhoItem)
        {
            var ret = new Retorno<object>();
            CarrinhoModel modelCarrinho = new CarrinhoModel();
            tb_Carrinho carrinho = modelCarrinho.BuscaCarrinhoSessao(ssn);

            try
            {
                // Removal receives the cart and the cart item code but not the db context.
                modelCarrinho.removeItemCarrinho(carrinho, cdCarrinhoItem);
                ret.setSucesso();
            }
            catch (Exception ex)
            {
                Logger.GravarLogErro(ex, new { cdCarrinhoItem });
                ret.setErro(ex.Message);
            }

            return Json(ret, JsonRequestBehavior.AllowGet);
        }

        //......seleciona a proposta
        public JsonResult setProposta(int cdProposta)
        {
            var ret = new Retorno<object>();
            CarrinhoModel modelCarrinho = new CarrinhoModel();
            tb_Carrinho carrinho = modelCarrinho.BuscaCarrinhoSessao(ssn);

            try
            {
                //........atualizar cdProposta carrinho
                modelCarrinho.setProposta(db, carrinho.cdCarrinho, cdProposta);
                // Success is set only after setProposta returns; any failure inside it skips this
                // line and goes through the catch block.
                ret.setSucesso();
            }
            catch (Exception ex)
            {
                Logger.GravarLogErro(ex, new { cdProposta });
                ret.setErro(ex.Message);
            }

            return Json(ret, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Adds a promotion to the session's cart: the token identifies the promotion for
        /// adicionarPromocaoCarrinho, and quantities of zero or less are rejected before it is
        /// called.
        /// </summary>
        public JsonResult addCarrinhoPromocao(string token, int qtPromocao)
        {
            var ret = new Retorno<object>();
            CarrinhoModel modelCarrinho = new CarrinhoModel();
            tb_Carrinho carrinho = modelCarrinho.BuscaCarrinhoSessao(ssn);
            try
            {
                if (qtPromocao <= 0)
                {
                    throw new Exception("Quantidade inválida.");
                }
                modelCarrinho.adicionarPromocaoCarrinho(db, carrinho, token, qtPromocao);
                ret.setSucesso();
            }
            catch (Exception ex)
            {
                Logger.GravarLogErro(ex, new { token, qtPromocao });
                ret.setErro(ex.Message);
            }
            return Json(ret, JsonRequestBehavior.AllowGet);
        }

        //......seleciona a forma de entrega
        public JsonResult setFormaEntrega(int cdFormaEntrega, int? cdEndereco, int? cdCentroDistribuicao)
        {
            var ret = new Retorno<object>();

            try
            {
                CarrinhoModel modelCarrinho = new CarrinhoModel();
                tb_Carrinho carrinho = modelCarrinho.BuscaCarrinhoSessao(ssn);

                //Salvar no carrinho a forma de entrega escolhida
                var frete = modelCarrinho.setFormaEntrega(db, carrinho.cdCarrinho, cdFormaEntrega, cdEndereco, cdCentroDistribuicao);
                // tk carries the whole freight object, serialized and encrypted, and
                // FinalizaPedido reads its price and delivery type back from it. The plain fields
                // beside it give the client the address, delivery form and freight value to
                // display.
                ret.Object = new
                {
                    tk = new Crypto().Encrypt(JsonConvert.SerializeObject(frete)),
                    endereco = frete.cdEndereco,
                    entrega = frete.cdFormaEntrega,
                    vlFrete = frete.vlFrete
                };
                ret.setSucesso();
            }
            catch (Exception ex)
            {
                Logger.GravarLogErro(ex);
                ret.setErro(ex.Message);
            }

            return Json(ret, JsonRequestBehavior.AllowGet);
        }

        public JsonResult setFormaPagamento(int cdFormaPagamento)
        {
            var ret = new Retorno<object>();

            try
            {
                CarrinhoModel modelCarrinho = new CarrinhoModel();
                tb_Carrinho carrinho = modelCarrinho.BuscaCarrinhoSessao(ssn);

                //Salvar no carrinho a forma de pagamento escolhida
                ret.Object = modelCarrinho.setFormaPagamento(db, carrinho.cdCarrinho, cdFormaPagamento); 

                // Whatever setFormaPagamento returns is sent to the client as the response object.
                ret.setSucesso();
            }
            catch (Exception ex)
            {
                Logger.GravarLogErro(ex);
                ret.setErro(ex.Message);
            }

            return Json(ret, JsonRequestBehavior.AllowGet);
        }

        //......finaliza o pedido: reserva o estoque, grava o pedido e envia a confirmação
        public JsonResult FinalizaPedido(CarrinhoModel.CarrinhoFinalizaPedido model)
        {
            var ret = new Retorno<object>();

            try
            {
                // Checked first so that a session without a customer never reaches stock
                // validation or order creation.
                if (ssn.Codigo == 0)
                {
                    throw new Exception("O carrinho atual esta em um formato inválido. Código 1003");
                }
                CarrinhoModel modelCarrinho = new CarrinhoModel();
                tb_Carrinho carrinho = modelCarrinho.BuscaCarrinhoSessao(ssn);
                // O frete volta do token que setFormaEntrega respondeu.
                var frete = JsonConvert.DeserializeObject<CarrinhoModel.CarrinhoFrete>(new Crypto().Decrypt(model.tokenFrete));

                // Runs before the item lists are loaded, so the order is built from the cart as it
                // stands after this stock check.
                modelCarrinho.ValidarEstoqueConfirmaCompra(db, carrinho, true, true);
                // The raw cart rows and the enriched item list are both loaded because
                // SalvarPedido takes both.
                var carrinhoItens = db.tb_CarrinhoItem.Where(i => i.cdCarrinho == carrinho.cdCarrinho).ToList();
                var listaItens = modelCarrinho.getItensCarrinho(db, carrinho);
                // Single throws when the session's customer code matches no customer or more than
                // one, and that ends the checkout through the catch block.
                tb_Cliente cliente = db.tb_Cliente.Single(c => c.cdCliente == ssn.Codigo);

                // The order total is the item total plus the freight from the token. With items at
                // 150.00 and freight at 20.00, SalvarPedido receives 170.00.
                tb_Pedido pedido = new PedidoModel().SalvarPedido(db, CarrinhoModel.TotalValor(listaItens) + frete.vlFrete, carrinho, model, frete, cliente, carrinhoItens, listaItens, ssn);
                // The confirmation e-mail gets a flag that is true only when the delivery type is
                // pickup at a distribution center, along with the saved order's code, date, status
                // and total.
                new EmailService().ConfirmacaoPedido(ssn.Email, cliente.nmCliente, pedido.cdPedido, pedido.dtPedido, model.cdFormaPagamento,
                    frete.cdFormaEntrega == (int)Enumeradores.TipoEntrega.RetirarCentroDistribuicao, pedido.cdPedidoStatus, pedido.vlTotalPedido, Settings.getNmServidor);

                // Only the new order code is returned to the client.
                ret.Object = new { pedido.cdPedido };
                ret.setSucesso();
            }
            catch (Exception ex)
            {
                // The whole posted model is logged with the error.
                Logger.GravarLogErro(ex, model);
                ret.setErro(ex.Message);
            }

            return Json(ret, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Counts served quantities (qtProdutoAtendidos), not requested ones; on any error it logs
        /// and returns 0.
        /// </summary>
        public int BuscaQuantidadeItensCarrinho()
        {
            int ret = 0;
            try
            {
                CarrinhoModel modelCarrinho = new CarrinhoModel();
                tb_Carrinho carrinho = modelCarrinho.BuscaCarrinhoSessao(ssn);

                ret = (from u in modelCarrinho.getItensCarrinho(db, carrinho)
                       select u.qtProdutoAtendidos).Sum() ?? 0;

            }
            catch (Exception ex)
            {
                Logger.GravarLogErro(ex);
            }

            return ret;
        }

        public JsonResult ValidarCarrinho()
        {
            var ret = new Retorno<object>();
            try
            {
                // A session with no customer passes validation at once, without loading the cart.
                if (ssn.Codigo == 0)
                {
                    ret.setSucesso();
                    return Json(ret, JsonRequestBehavior.AllowGet);
                }
                var model = new CarrinhoModel();
                var carrinho = model.BuscaCarrinhoSessao(ssn);
                var listaItensCarrinho=model.getItensCarrinho(db, carrinho);

                //.....validações 

                //*** cliente distribuidor
                if (ssn.Distribuidor != null)
                {
                    // A distributor session with a proposal needs a distributor cart whose type is
                    // compra or land; anything else fails with code 1001.
                    if (ssn.Distribuidor.cdProposta.HasValue)
                    {
                        if (carrinho.cdTipoCliente != (int)TipoCliente.distribuidor
                            || (carrinho.idTipoCarrinho != (int)TipoCarrinho.compra && carrinho.idTipoCarrinho != (int)TipoCarrinho.land))
                        {
                            throw new Exception("O carrinho atual esta em um formato inválido. Código 1001");
                        }
                    }
                }
                //*** consumidor
                if (ssn.Consumidor != null)
                {
                    // A consumer session needs a consumer cart of type compra; anything else fails
                    // with code 1002.
                    if ( carrinho.cdTipoCliente != (int)TipoCliente.consumidor || carrinho.idTipoCarrinho != (int)TipoCarrinho.compra )
                    {
                        throw new Exception("O carrinho atual esta em um formato inválido. Código 1002");
                    }
                }
                 if ( ssn.Codigo == 0 ) {
                    throw new Exception("O carrinho atual esta em um formato inválido. Código 1003");
                }
                 //................Verificar seleção de proposta
                 if ( carrinho.idTipoCarrinho == (int)TipoCarrinho.proposta || carrinho.idTipoCarrinho == (int)TipoCarrinho.land)
                 {
                    // Proposal and land carts must have a proposal chosen before the minimum value
                    // can be checked.
                    if (!carrinho.cdProposta.HasValue)
                    {
                        ret.setErro("No se ha seleccionado ningún tipo de activación.");
                        return Json(ret, JsonRequestBehavior.AllowGet);
                    }
                    var p = db.tb_Proposta.Where(u => u.cdProposta == carrinho.cdProposta).FirstOrDefault();
                
                    if (p != null)
                    {
                        // The sum leaves out Lote products and uses requested quantities at price
                        // minus discount. An item at 50 with a discount of 10 and quantity 3 adds
                        // 120; against a minimum of 200, the message reports a shortfall of 80.
                        decimal somaItensCarrinho = listaItensCarrinho
                            .Where(i => i.idTipoProduto != (int)TipoProduto.Lote)
                            .Sum(i => ((i.vlProduto ?? 0) - (i.vlDesconto ?? 0)) * i.qtProduto);

                        if (p.vlMinimo > somaItensCarrinho)
                        {
                            // C0 formats currency with no decimals in the culture ci, which is not
                            // declared in this class.
                            ret.setErro(String.Format(Resources.Language.msgValidacaoCompraPendente, p.dsProposta.ToUpper(), p.vlMinimo.ToString("C0", ci), (p.vlMinimo - somaItensCarrinho).ToString("C0", ci)));
                            return Json(ret, JsonRequestBehavior.AllowGet);
                        }
                    }
                
                 
                 
                 }
                //........................Verificar seleção de estoque
                var alerta = new RetornoAlerta("Cantidad indisponible en stock, los siguientes items se han ajustado en el carrito:");
                // Only lines where the served quantity is below the requested one produce a
                // message: a served quantity of 0 is reported as removed, any other as reduced to
                // that quantity.
                model.ValidarEstoqueConfirmaCompra(db, carrinho,false, true).Where(p => p.qtAtendido < p.qtdSolicitado).ToList().ForEach( p => {
                    if (p.qtAtendido != 0){
                        alerta.SubMensagens.Add(String.Format("{0} - {1} reduzido a {2}", p.cdProduto, "", p.qtAtendido));
                    }
                    else{
                        alerta.SubMensagens.Add(String.Format("{0} - {1} eliminado", p.cdProduto, "" ));
                    }
                });

                // The stock alert is attached only when at least one item was affected, so a cart
                // with full stock returns no alert.
                if (alerta.SubMensagens != null && alerta.SubMensagens.Count > 0)
                {
                    ret.Alerts.Add(alerta);
                }
                // Error is set whenever the response carries any alert, so the client treats stock
                // adjustments as a failed validation.
                if (ret.Alerts.Count() > 0)
                {
                    ret.Error = true;
                }
            }
            catch (Exception ex)
            {
                Logger.GravarLogErro(ex);
                // A format exception from the checks above ends up here, and its message, with the
                // code number, goes back to the client.
                ret.setErro(ex.Message);
            }

            return Json(ret, JsonRequestBehavior.AllowGet);
        }

    }
}
