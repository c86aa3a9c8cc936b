/*
 * Manages the session's cart rows: it finds or creates the cart, adds catalogue items, promotion
 * units and proposal items, and removes lines or whole carts. It also switches the cart type when
 * the session's client changes. Stock is checked two ways. ValidarEstoqueItem gives how many units
 * of one product or kit can be served now. ValidarEstoqueConfirmaCompra shares stock across the
 * whole cart, rewrites served counts and can reserve stock through atualizaCarrinhoBD.
 * getFreteGratis turns the cart value into a percentage of the free-freight minimum. Some methods
 * use the caller's DBContext and others create their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Ecommerce.Data;
using Ecommerce.Classes;
using Newtonsoft.Json;
using PelvofenUtil;
using System.Data.Entity.Validation;
using System.Security.Cryptography;
using Ecommerce.Resources;
using System.Data.Entity;
namespace Ecommerce.Models
{

    public partial class CarrinhoModel
    {
        public int cdCarrinho { get; set; }
        public int cdCaderno { get; set; }
        public int? cdProposta { get; set; }
        public List<CarrinhoItemModel> listaItensCarrinho { get; set; }
        /// <summary>
        /// Percentage from getFreteGratis, truncated; it can exceed 100.
        /// </summary>
        public int prFreteGratis { get; set; }
        public bool idExibeBarraFrete { get; set; }
        public bool freteGratis { get; set; }
        public bool permiteManipularItens { get; set; }
        /// <summary>
        /// Sum of (price minus discount) times served units, as TotalValor computes it.
        /// </summary>
        public decimal vlTotalCarrinho { get; set; }
        public decimal qtTotalPontos { get; set; }
        /// <summary>
        /// Amount the proposal minimum still needs, counting requested units and leaving out Lote
        /// products; 0 without a proposal or once the minimum is met.
        /// </summary>
        public decimal vlCompraPendente { get; set; }
        public int qtTotalProdutos { get; set; }
        /// <summary>
        /// True when the cart's idTipoCarrinho is TipoCarrinho.land.
        /// </summary>
        public bool isMigracao { get; set; }
        public bool exibeColunaPontos { get; set; }
        public bool exibeSelecaoAtivao { get; set; }
        public List<CarrinhoProposta> listaPropostas { get; set; }
        public List<CarrinhoPropostaKitSugestao> listaSugestaoKitAtivacao { get; set; }
        public List<PromocaoModel.ItemPromocaoRelacionada> listaPromocoes { get; set; }
        public List<PromocaoModel.ItemPromocaoRelacionada> listaBrindes { get; set; }

        /// <summary>
        /// One cart line as displayed; kit lines carry their components in listaItensKit.
        /// </summary>
        public class CarrinhoItemModel
        {
            public int cdCarrinhoItem;
            public string cdProduto;
            public string nmProduto;
            /// <summary>
            /// Solicitados
            /// </summary>
            public int qtProduto;
            /// <summary>
            /// Atendidos
            /// </summary>
            public int? qtProdutoAtendidos;
            /// <summary>
            /// Unit price stored on the line; getItensCarrinho sets it to 0 for gifts.
            /// </summary>
            public decimal? vlProduto;
            public decimal? vlDesconto;
            public bool isKit;
            public List<CarrinhoItemModel> listaItensKit;
            public int idTipoProduto;
            public bool isBrinde;
            public bool isPromocao;
            public bool isItemProposta;
            /// <summary>
            /// False for gift lines and for proposal lines that are not suggested activation kits.
            /// </summary>
            public bool permiteRemocao;
            /// <summary>
            /// Id of a promotion line tied to this one; removeItemCarrinho deletes that line too,
            /// and atualizaCarrinhoBD drops it when this line is cut.
            /// </summary>
            public int? cdCarrinhoItemPromocao;
            public decimal? qtPontosProduto;
            /// <summary>
            /// Set only on kit components: units per kit times the kit line's served units.
            /// </summary>
            public int nrQuantidade;
            public bool isKitSugestao;
        }
        /// <summary>
        /// A proposal offered for activation, with its items. AtualizarServicoProposta fills
        /// nmServico and vlServico from its first service item.
        /// </summary>
        public class CarrinhoProposta
        {
            public int cdProposta { get; set; }
            public string nmProposta { get; set; }
            public string nmServico { get; set; }
            public string dsProposta { get; set; }
            public string dsInfoProposta { get; set; }
            public decimal vlMinimo { get; set; }
            public decimal vlServico { get; set; }
            public List<CarrinhoPropostaItem> listaProdutos { get; set; }
        }
        public class CarrinhoPropostaItem
        {
            public string cdProduto { get; set; }
            public string nmProduto { get; set; }
            public int qtProduto { get; set; }
            public decimal? vlProduto { get; set; }
            public bool isBrinde { get; set; }
            public int idTipo { get; set; }
        }
        public class CarrinhoPropostaKitSugestao
        {
            public int cdCaderno { get; set; }
            public int cdCadernoItem { get; set; }
            public string cdProduto { get; set; }
            public string nmProduto { get; set; }
            public string dsImagem { get; set; }
            public int qtProduto { get; set; }
            public decimal? vlProduto { get; set; }
            public int idTipo { get; set; }
        }
        /// <summary>
        /// One product row of a stock check. For a kit component, cdKit is the kit code, qtPorKit
        /// the units per kit and qtSolicitado the units needed for all requested kits.
        /// </summary>
        public class CarrinhoItemEstoque
        {
            public int cdCarrinhoItem;
            public string cdProduto;
            public string cdKit;
            public int qtSolicitado;
            /// <summary>
            /// Units stock can serve. In ValidarEstoqueItem, kit rows turn this into whole kits.
            /// </summary>
            public int qtAtendido;
            public int? qtPorKit;
            public int? qtKitsSolicitado;
        }
        /// <summary>
        /// Result of setFormaEntrega; cdCentroDistribuicao is 0 unless the method is pickup.
        /// </summary>
        public class CarrinhoFrete
        {
            public int cdCarrinho { get; set; }
            public int cdCentroDistribuicao { get; set; }
            public int cdEndereco { get; set; }
            public int cdFormaEntrega { get; set; }
            public int cdRegiao { get; set; }
            public int cdDistrito { get; set; }
            public string nmEndereco { get; set; }
            public string dsEndereco { get; set; }
            public string nmDistrito { get; set; }
            public string nmDepartamento { get; set; }
            public string nmRegiao { get; set; }
            public decimal vlFrete { get; set; }
        }
        public class CarrinhoFinalizaPedido
        {
            public string tokenFrete { get; set; }
            public string tokenPagamento { get; set; }
            //EntregaVizinho
            public bool? permiteEntregaVizinho { get; set; }
            public string nomeEntregaVizinho { get; set; }
            //Retirada
            public bool? autorizaRetirada { get; set; }
            public string nomeRetirada { get; set; }
            //FormaPagamento
            public int cdFormaPagamento { get; set; }
        }
        /// <summary>
        /// Requested and served units, per product in the consolidated list and per cart line in
        /// the returned list; cdCarrinhoItem is 0 in the per-product entries.
        /// </summary>
        public class ItemConsultaEstoque
        {
            public int cdCarrinhoItem;
            public string cdProduto;
            public int qtdSolicitado;
            public int qtAtendido;
        }

        /// <summary>
        /// Returns the cart tied to the session id, or creates one. A new cart is saved at once so
        /// it gets its cdCarrinho, then its codes go into the session. An existing cart is returned
        /// without touching the session.
        /// </summary>
        public tb_Carrinho BuscaCarrinhoSessao(Sessao ssn)
        {
            DateTime dtAgora = Settings.DateTimeNow;
            DBContext db = new DBContext();
            tb_Carrinho carrinho = db.tb_Carrinho.Where(u => u.ssnID == ssn.ID).FirstOrDefault();
            if (carrinho == null)
            {
                carrinho = new tb_Carrinho();
                carrinho.ssnID = ssn.ID;
                carrinho.dtAtualizacao = dtAgora;
                DateTime dtHoje = dtAgora.Date;
                // Picks the active notebook whose period includes today, latest start first; 0
                // when none matches.
                carrinho.cdCaderno = db.tb_Caderno.Where(u => u.idStatus == true && u.dtInicio <= dtHoje && u.dtTermino >= dtHoje).OrderByDescending(u => u.dtInicio).Select(u => u.cdCaderno).FirstOrDefault();

                #region "[Trata Tipo de Cliente]"
                // Codigo 0 means no identified client: a consumer purchase cart with no cdCliente.
                if (ssn.Codigo == 0)
                {
                    carrinho.cdTipoCliente = (int)TipoCliente.consumidor;
                    carrinho.idTipoCarrinho = (int)TipoCarrinho.compra;
                }
                else
                {
                    if (ssn.Distribuidor != null)
                    {
                        // A distributor with a proposal gets a distributor purchase cart, which
                        // uses distributor prices in adicionarItemCarrinho. A distributor without
                        // one gets a consumer proposal cart, where the activation choice is shown.
                        if (ssn.Distribuidor.cdProposta != null)
                        {
                            carrinho.cdTipoCliente = (int)TipoCliente.distribuidor;
                            carrinho.idTipoCarrinho = (int)TipoCarrinho.compra;
                        }
                        else
                        {
                            carrinho.cdTipoCliente = (int)TipoCliente.consumidor;
                            carrinho.idTipoCarrinho = (int)TipoCarrinho.proposta;
                        }
                    }
                    else
                    {
                        carrinho.cdTipoCliente = (int)TipoCliente.consumidor;
                        carrinho.idTipoCarrinho = (int)TipoCarrinho.compra;
                    }
                    carrinho.cdCliente = ssn.Codigo;
                }
                #endregion

                db.tb_Carrinho.Add(carrinho);
                db.SaveChanges();
                // Session codes are written only for a newly created cart.
                ssn.CodigoCarrinho = carrinho.cdCarrinho;
                ssn.CodigoCaderno = carrinho.cdCaderno;
                Sessao.Salvar(ssn);
            }
            return carrinho;
        }
        /// <summary>
        /// Deletes the session's cart and its lines. Line removals are saved first so the cart row
        /// goes after its children. Nothing happens when the session has no cart.
        /// </summary>
        public void EncerrarCarrinhoSessao(Sessao ssn)
        {
            DBContext db = new DBContext();
            tb_Carrinho carrinho = db.tb_Carrinho.Where(u => u.ssnID == ssn.ID).FirstOrDefault();
            if (carrinho != null)
            {
                List<tb_CarrinhoItem> carrinhoItem = db.tb_CarrinhoItem.Where(u => u.cdCarrinho == carrinho.cdCarrinho).ToList();
                if (carrinhoItem != null && carrinhoItem.Count > 0) { db.tb_CarrinhoItem.RemoveRange(carrinhoItem); }
                db.SaveChanges();
                db.tb_Carrinho.Remove(carrinho);
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Same deletion as EncerrarCarrinhoSessao, but on the caller's context and by session id.
        /// Errors are logged with this model's cdCarrinho and rethrown.
        /// </summary>
        public void ExcluirCarrinho(DBContext db, Guid ssnID)
        {
            try
            {
                tb_Carrinho carrinho = db.tb_Carrinho.Where(u => u.ssnID == ssnID).FirstOrDefault();
                if (carrinho != null)
                {
                    List<tb_CarrinhoItem> carrinhoItem = db.tb_CarrinhoItem.Where(u => u.cdCarrinho == carrinho.cdCarrinho).ToList();
                    if (carrinhoItem != null && carrinhoItem.Count > 0)
                    {
                        db.tb_CarrinhoItem.RemoveRange(carrinhoItem);
                        db.SaveChanges();
                    }
                    db.tb_Carrinho.Remove(carrinho);
                    db.SaveChanges();
                }
            }
            catch (Exception e)
            {
                Logger.GravarLogErro(e, cdCarrinho);
                throw e;
            }
        }

        /// <summary>
        /// Loads the cart's lines with their products. The inner join drops lines whose product has
        /// no tb_Produto row.
        /// </summary>
        public List<CarrinhoItemModel> getItensCarrinho(DBContext db, tb_Carrinho carrinho)
        {
            try
            {
                // The join runs in the database. The mapping after ToList runs in memory, and each
                // kit line runs its own component query.
                var itensCarrinho =
                (
                    from ci in db.tb_CarrinhoItem
                    join pr in db.tb_Produto on ci.cdProduto equals pr.cdProduto
                    where ci.cdCarrinho == carrinho.cdCarrinho
                    select new
                    {
                        ci,
                        pr
                    }
                ).ToList()
                .Select(p => new CarrinhoItemModel()
                {
                    cdCarrinhoItem = p.ci.cdCarrinhoItem,
                    cdProduto = p.ci.cdProduto,
                    nmProduto = p.pr.nmProduto,
                    qtProduto = p.ci.qtdItensSolicitados,
                    permiteRemocao = ((p.ci.isItemProposta == true && p.pr.idSugestaoAtivacao == false) || (p.ci.idBrinde == true)) ? false : true,
                    cdCarrinhoItemPromocao = p.ci.cdCarrinhoItemPromocao,
                    qtProdutoAtendidos = p.ci.qtdItensAtendidos,
                    idTipoProduto = p.pr.idTipo,
                    isPromocao = p.ci.cdPromocao != null ? true : false,
                    isBrinde = p.ci.idBrinde,
                    isKitSugestao = p.pr.idSugestaoAtivacao,
                    isKit = p.pr.idKit,
                    isItemProposta = p.ci.isItemProposta,
                    vlProduto = p.ci.vlProduto,
                    qtPontosProduto = p.ci.qtPontos != null ? p.ci.qtPontos : 0,
                    listaItensKit = !p.pr.idKit ? null : (
                    from u in db.tb_CadernoItem
                    join i in db.tb_Produto
                        on u.cdItemKit equals i.cdProduto
                    where
                    u.cdProdutoKit == p.pr.cdProduto &&
                    u.cdCaderno == carrinho.cdCaderno
                    select new CarrinhoItemModel
                    {
                        // Components come from the cart's notebook. nrQuantidade is units per kit
                        // times the kit line's served units: 2 per kit and 3 served give 6, or 0
                        // when served is null.
                        cdProduto = i.cdProduto,
                        nmProduto = i.nmProduto,
                        nrQuantidade = u.nrQuantidade * (p.ci.qtdItensAtendidos ?? 0),
                        vlProduto = carrinho.cdTipoCliente == (int)TipoCliente.distribuidor ? u.vlPrecoDistribuidor : u.vlPrecoInicial
                    }
                    ).ToList()
                }).ToList();

                // Gifts show at 0 whatever price the line stores, so they add nothing to
                // TotalValor; only the model changes, not the row.
                itensCarrinho.Where(p => p.isBrinde).ToList().ForEach(p => p.vlProduto = 0);

                return itensCarrinho;
            }
            catch (Exception e)
            {
                Logger.GravarLogErro(e, new { carrinho });
                throw;
            }
        }

        /// <summary>
        /// Saves the payment method; returns null and saves nothing when no cart has that code.
        /// </summary>
        public tb_Carrinho setFormaPagamento(DBContext db, int cdCarrinho, int cdFormaPagamento)
        {
            tb_Carrinho carrinho = db.tb_Carrinho.Where(u => u.cdCarrinho == cdCarrinho).FirstOrDefault();
            if (carrinho != null)
            {
                carrinho.idFormaPagamento = cdFormaPagamento;
                db.SaveChanges();
            }
            return carrinho;
        }
        /// <summary>
        /// Replaces the cart's proposal. It removes existing proposal lines and stores the new
        /// code. For a non-null code it adds one line per proposal item that is not a suggested
        /// activation product. Errors are logged and not rethrown.
        /// </summary>
        public void setProposta(DBContext db, int cdCarrinho, int? cdProposta)
        {
            try
            {
                tb_Carrinho carrinho = db.tb_Carrinho.Where(u => u.cdCarrinho == cdCarrinho).FirstOrDefault();
                // A missing cart throws here and ends in the catch.
                List<tb_CarrinhoItem> plist = db.tb_CarrinhoItem.Where(u => u.cdCarrinho == carrinho.cdCarrinho && u.isItemProposta == true).ToList();
                if (plist != null && plist.Count > 0) { db.tb_CarrinhoItem.RemoveRange(plist); }
                carrinho.cdProposta = cdProposta;
                // The removals and the new code are saved before the items are added, so a failure
                // while adding leaves the proposal set with fewer items.
                db.SaveChanges();
                if (cdProposta != null)
                {
                    var proposta =
                    (
                        from u in db.tb_Proposta
                        where u.cdProposta == cdProposta
                        select new
                        {
                            u.cdProposta,
                            listaProdutos =
                            (
                                from i in u.tb_PropostaItem
                                join p in db.tb_Produto
                                on i.cdProduto equals p.cdProduto
                                where p.idSugestaoAtivacao == false
                                select new
                                {
                                    cdProduto = i.cdProduto,
                                    vlProduto = i.vlProduto,
                                    idBrinde = i.idBrinde,
                                    idTipo = p.idTipo
                                }
                            ).ToList()
                        }
                     )
                     .FirstOrDefault();
                    if (proposta != null && proposta.listaProdutos != null && proposta.listaProdutos.Count > 0)
                    {
                        foreach (var item in proposta.listaProdutos)
                        {
                            // A migration cart does not receive the proposal's service products.
                            if (carrinho.idTipoCarrinho == (int)TipoCarrinho.land && item.idTipo == (int)TipoProduto.Servico) { continue; }
                            // Each item becomes one requested and served unit at the proposal's
                            // price, with no points. It is marked isItemProposta, so it cannot be
                            // removed and is cleared on the next proposal change.
                            tb_CarrinhoItem caritem = new tb_CarrinhoItem()
                            {
                                cdCarrinho = carrinho.cdCarrinho,
                                cdProduto = item.cdProduto,
                                qtdItensSolicitados = 1,
                                qtdItensAtendidos = 1,
                                idBrinde = item.idBrinde,
                                isItemProposta = true,
                                vlProduto = item.vlProduto,
                                qtPontos = 0
                            };
                            db.tb_CarrinhoItem.Add(caritem);
                        }
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.GravarLogErro(e);
            }
        }
        /// <summary>
        /// Adds qtItem units of a notebook item and returns how many units stock can serve. When
        /// the result is 0, this call saves nothing.
        /// </summary>
        public int adicionarItemCarrinho(DBContext db, tb_Carrinho carrinho, int cdCadernoItem, int qtItem, bool kitSugestao)
        {
            try
            {
                int itensAtendidos = 0;
                if (carrinho == null)
                {
                    throw new Exception("Carrinho não informado.");
                }
                tb_CadernoItem itemCaderno = db.tb_CadernoItem.Where(itemcaderno => itemcaderno.cdCadernoItem == cdCadernoItem).FirstOrDefault();
                // Finds the latest ordinary line (no promotion, not a gift) for the same product
                // or kit, so repeated adds raise its quantity instead of adding lines.
                tb_CarrinhoItem carItem = db.tb_CarrinhoItem
                        .Where(itemcarrinho =>
                            itemcarrinho.cdCarrinho == carrinho.cdCarrinho &&
                           (itemcarrinho.cdProduto == itemCaderno.cdProduto || itemcarrinho.cdProduto == itemCaderno.cdKit) &&
                           itemcarrinho.cdPromocao == null &&
                           itemcarrinho.idBrinde == false)
                        .OrderByDescending(x => x.cdCarrinhoItem).Take(1).FirstOrDefault();


                if (carItem != null)
                {
                    // A line holds at most 50 requested units; for example, 45 already there plus
                    // 10 throws.
                    if (carItem.qtdItensSolicitados + qtItem > 50)
                    {
                        throw new Exception(Resources.Language.Msg_QuantidadeMaxima50);
                    }
                    carItem.qtdItensSolicitados += qtItem;

                    // Served units are rechecked for the new total, so the line can end up served
                    // below what it requests.
                    itensAtendidos = ValidarEstoqueItem(db, itemCaderno.cdProduto ?? itemCaderno.cdKit, carItem.qtdItensSolicitados);
                    carItem.qtdItensAtendidos = itensAtendidos;
                }
                else if (itemCaderno != null)
                {
                    // A new line has the same 50-unit limit.
                    if (qtItem > 50)
                    {
                        throw new Exception(Resources.Language.Msg_QuantidadeMaxima50);
                    }
                    itensAtendidos = ValidarEstoqueItem(db, itemCaderno.cdProduto ?? itemCaderno.cdKit, qtItem);
                    // A new line is added only when stock serves at least one unit.
                    if (itensAtendidos > 0)
                    {
                        // The distributor price applies only to a distributor cart without a
                        // proposal; otherwise the initial price is used. kitSugestao marks the
                        // line as a proposal line.
                        tb_CarrinhoItem caritem = new tb_CarrinhoItem()
                        {
                            cdCarrinho = carrinho.cdCarrinho,
                            cdProduto = itemCaderno.cdProduto ?? itemCaderno.cdKit,
                            qtdItensSolicitados = qtItem,
                            qtdItensAtendidos = itensAtendidos,
                            idBrinde = false,
                            isItemProposta = kitSugestao,
                            vlProduto = carrinho.cdTipoCliente == (int)TipoCliente.distribuidor && carrinho.cdProposta == null ? itemCaderno.vlPrecoDistribuidor.Value : itemCaderno.vlPrecoInicial.Value,
                            qtPontos = itemCaderno.qtPontos
                        };
                        db.tb_CarrinhoItem.Add(caritem);
                    }
                }


                // This save also commits the raised quantity of an existing line.
                if (itensAtendidos > 0)
                {
                    carrinho.dtAtualizacao = Settings.DateTimeNow;
                    db.SaveChanges();
                }
                return itensAtendidos;
            }
            catch (Exception)
            {
                throw;
            }
        }
        public void adicionarPromocaoCarrinho(DBContext db, tb_Carrinho carrinho, string tokenPromocao, int qtPromocao)
        {
            try
            {
                if (carrinho == null)
                {
                    throw new Exception("Carrinho não informado.");
                }
                if (string.IsNullOrEmpty(tokenPromocao))
                {
                    throw new Exception("Token de promoção não informado.");
                }

                // The promotion token arrives encrypted and is decrypted and deserialized here
                // before use. qtAtendida, less the offer's units already in the cart, sets the
                // limit on how many units of the offer may be added.
                PromocaoModel.TokenAdicionarPromocao promocao = JsonConvert.DeserializeObject<PromocaoModel.TokenAdicionarPromocao>(new Crypto().Decrypt(tokenPromocao));
                if (promocao == null)
                {
                    throw new Exception("Promoção inválida.");
                }

                // Example: the token allows 5 and the cart already has 3 of the offer, so
                // qtPermitida is 2. Asking for 3 throws, and the message shows 2; a negative value
                // shows 0.
                int qtPermitida = promocao.qtAtendida - PromocaoModel.QuantidadeNoCarrinho(db, carrinho.cdCarrinho, promocao.cdPromocao, promocao.cdProduto, promocao.qtProduto);
                if (qtPermitida < qtPromocao)
                {
                    throw new Exception("Seu carrinho permite apenas " + Math.Max(qtPermitida, 0) + " unidade(s) desta oferta. Verifique e tente novamente.");
                }

                //Busca Itemcaderno 
                tb_CadernoItem itemCaderno = db.tb_CadernoItem.Where(itemcaderno => itemcaderno.cdCaderno == carrinho.cdCaderno && itemcaderno.cdProduto == promocao.cdProduto).FirstOrDefault();
                if (itemCaderno == null)
                {
                    throw new Exception("Produto de promoção não encontrado na RM.");
                }

                //qtPromocao * Quantidade de Item

                int qtItensPromocao = (qtPromocao * promocao.qtProduto);

                // Each promotion unit is stored as its own one-unit line: qtPromocao times the
                // offer's units. For example, 2 offers of 3 units add 6 lines at the offer's
                // price.
                for (int i = 1; i <= qtItensPromocao; i++)
                {
                    tb_CarrinhoItem caritem = new tb_CarrinhoItem()
                    {
                        cdCarrinho = carrinho.cdCarrinho,
                        cdProduto = promocao.cdProduto,
                        qtdItensSolicitados = 1,
                        qtdItensAtendidos = 1,
                        cdPromocao = promocao.cdPromocao,
                        idBrinde = false,
                        isItemProposta = false,
                        vlProduto = promocao.vlProduto,
                        qtPontos = itemCaderno.qtPontos
                    };

                    db.tb_CarrinhoItem.Add(caritem);

                }
                carrinho.dtAtualizacao = Settings.DateTimeNow;
                db.SaveChanges();

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes a line from the cart together with the line named by its cdCarrinhoItemPromocao.
        /// Errors are logged only.
        /// </summary>
        public void removeItemCarrinho(tb_Carrinho carrinho, int cdCarrinhoItem)
        {
            try
            {
                using DBContext db = new DBContext();
                tb_CarrinhoItem carrinhoItem = db.tb_CarrinhoItem
                                                  .Where(ci =>
                                                         ci.cdCarrinho == carrinho.cdCarrinho &&
                                                         ci.cdCarrinhoItem == cdCarrinhoItem)
                                                   .FirstOrDefault();

                //Kit relacionado a promoção
                List<tb_CarrinhoItem> ltCarrinhoItem = db.tb_CarrinhoItem
                                                  .Where(ci =>
                                                         ci.cdCarrinho == carrinho.cdCarrinho &&
                                                         ci.cdCarrinhoItem == carrinhoItem.cdCarrinhoItemPromocao).ToList();

                if (ltCarrinhoItem != null && ltCarrinhoItem.Count > 0)
                {
                    db.tb_CarrinhoItem.RemoveRange(ltCarrinhoItem);
                }

                db.tb_CarrinhoItem.Remove(carrinhoItem);
                carrinho.dtAtualizacao = Settings.DateTimeNow;
                db.SaveChanges();
            }
            catch (Exception e)
            {
                Logger.GravarLogErro(e, new { carrinho, cdCarrinhoItem });
            }
        }

        /// <summary>
        /// Returns the cart value as a truncated percentage of the minimum in tb_Parametro code 3:
        /// value 150 and minimum 200 give (150*100)/200 = 75. Returns 0 with no minimum or on any
        /// error, which is logged.
        /// </summary>
        public int getFreteGratis(DBContext db, int cdCarrinho)
        {
            int retorno = 0;
            int pcFreteGratis = 100; //Porcentagem para mostrar o desconto no frete.
            decimal minimo = 0;
            try
            {
                // Served units at the stored price, with no discount. Lines with a null served
                // count add nothing, and an empty cart sums to null, which is handled below.
                decimal? valorCompra = db.tb_CarrinhoItem
                                         .Where(ci => ci.cdCarrinho == cdCarrinho)
                                         .Sum(ci => ci.vlProduto * ci.qtdItensAtendidos);
                string vlMinimo = db.tb_Parametro.Where(p => p.cdParametro == 3).Select(p => p.vlParametro).FirstOrDefault();
                // Parsed with the current culture; text that does not parse throws, and the method
                // returns 0.
                minimo = vlMinimo != null ? decimal.Parse(vlMinimo) : 0;
                if (valorCompra == null)
                {
                    valorCompra = 0;
                }

                if (minimo > 0)
                {
                    retorno = (int)((valorCompra * pcFreteGratis) / minimo);
                }
            }
            catch (Exception e)
            {
                Logger.GravarLogErro(e, null);
            }
            return retorno;
        }
        /// <summary>
        /// Returns how many units of a product, or how many whole kits, stock can serve for
        /// qtdItensSolicitados. A kit is split into its components, and the result is the smallest
        /// amount any row can serve.
        /// </summary>
        public int ValidarEstoqueItem(DBContext db, string cdProduto, int qtdItensSolicitados)
        {
            try
            {
                // Both queries are deferred and run when added to the list. The product query
                // yields a row only when the code has no kit components.
                var kits =
                (
                    from itemkit in db.tb_ProdutoKitItem
                    join prod in db.tb_Produto
                        on itemkit.cdItem equals prod.cdProduto
                    where itemkit.cdKit == cdProduto
                    select new CarrinhoItemEstoque
                    {
                        qtSolicitado = itemkit.nrQuantidade * qtdItensSolicitados,
                        cdProduto = prod.cdProduto,
                        qtPorKit = itemkit.nrQuantidade,
                        qtKitsSolicitado = qtdItensSolicitados,
                        cdKit = cdProduto
                    }
                );
                var produtos =
                (
                    from prod in db.tb_Produto
                    where prod.cdProduto == cdProduto &&
                    !kits.Any(w => w.cdKit == cdProduto)
                    select new CarrinhoItemEstoque
                    {
                        qtSolicitado = qtdItensSolicitados,
                        cdProduto = cdProduto,
                        qtPorKit = null,
                        qtKitsSolicitado = null,
                        cdKit = null
                    }
                );


                var listaItensExplodida = new List<CarrinhoItemEstoque>();
                listaItensExplodida.AddRange(kits);
                listaItensExplodida.AddRange(produtos);

                var lstItensConsulta = listaItensExplodida.Select(p => p.cdProduto).ToList();

                var lstEstoque =
                (
                    from e in db.tb_Estoque
                    where lstItensConsulta.Contains(e.cdProduto)
                    select e
                ).ToList();

                listaItensExplodida.OrderByDescending(o => o.cdKit).ToList().ForEach(f =>
                {
                    var estoque = lstEstoque.Where(r => r.cdProduto == f.cdProduto).FirstOrDefault();
                    if (estoque == null)
                    {
                        f.qtAtendido = 0;
                    }
                    else
                    {
                        // Capped at the stock's qtAcessivel, so a product with no tb_Estoque row,
                        // no qtAcessivel, or whose only remaining stock is reserved, counts as
                        // nothing served.
                        f.qtAtendido = f.qtSolicitado < (estoque.qtAcessivel ?? 0) ? f.qtSolicitado : (estoque.qtAcessivel ?? 0);
                    }
                    //Calcula Consumo Kit
                    if (f.cdKit != null)
                    {
                        // Kit rows turn units into whole kits: 2 per kit, 3 kits requested and 5
                        // accessible give 5 served, 5/2 = 2 kits, min(6, 2) = 2.
                        int qtConsumida = (int)(f.qtAtendido / f.qtPorKit);
                        f.qtAtendido = Math.Min(f.qtSolicitado, qtConsumida);
                    }
                });

                // A kit is limited by its scarcest component. A code that is neither a product nor
                // a kit leaves the list empty, and Min throws InvalidOperationException.
                return listaItensExplodida.Min(p => p.qtAtendido);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Shares stock across the whole cart. It totals requested units per product, kit
        /// components included, and caps each total at accessible stock. It then hands stock out
        /// row by row, sets each line's served count and, when asked, saves the cart and reserves
        /// stock. Returns one entry per cart line.
        /// </summary>
        public List<ItemConsultaEstoque> ValidarEstoqueConfirmaCompra(DBContext db, tb_Carrinho carrinho, bool reservarEstoque, bool atualizaCarrinho)
        {
            List<ItemConsultaEstoque> listaFinal = new List<ItemConsultaEstoque>();
            try
            {
                //Coleta produtos dos carrinhos e explode itens dos kits
                List<CarrinhoItemEstoque> listaItensExplodida = getListaItensEItensKIT(db, carrinho.cdCarrinho);
                List<ItemConsultaEstoque> listaConsolidada = new List<ItemConsultaEstoque>();

                // Totals per product, so a product bought loose and inside a kit competes for the
                // same stock: 4 loose plus 2 kits of 3 gives 10 requested.
                listaConsolidada = (from lx in listaItensExplodida
                                    group lx by lx.cdProduto into g
                                    select new ItemConsultaEstoque
                                    {
                                        cdProduto = g.Key,
                                        qtdSolicitado = g.Sum(i => i.qtSolicitado)
                                    }).ToList();


                listaConsolidada.ForEach(p =>
                {
                    tb_Estoque est = db.tb_Estoque.Where(i => p.cdProduto == i.cdProduto).FirstOrDefault();
                    // A missing stock row or null qtAcessivel counts as 0, and negative stock
                    // becomes 0.
                    p.qtAtendido = Math.Min(est == null ? 0 : est.qtAcessivel ?? 0, p.qtdSolicitado);
                    if (p.qtAtendido < 0) p.qtAtendido = 0;
                });


                // Descending cdKit puts kit component rows before loose rows, since nulls sort
                // last, so kits take stock first. Each row takes what remains: with 7 available, a
                // kit row needing 6 takes 6 and a loose row needing 4 gets 1.
                listaItensExplodida.OrderByDescending(o => o.cdKit).ToList().ForEach(f =>
                {
                    var item = listaConsolidada.Where(r => r.cdProduto == f.cdProduto).FirstOrDefault();
                    f.qtAtendido = f.qtSolicitado > item.qtAtendido ? item.qtAtendido : f.qtSolicitado;
                    item.qtAtendido -= f.qtAtendido;
                });

                // Reloads the cart lines as tracked entities; the join with tb_Produto drops lines
                // whose product is missing.
                var listaCarrinhoDB =
                (
                    from ic in db.tb_CarrinhoItem
                    join p in db.tb_Produto
                        on ic.cdProduto equals p.cdProduto
                    where ic.cdCarrinho == carrinho.cdCarrinho
                    select ic
                ).ToList();

                //Kits Produto + Brinde <- Kit inteiro
                listaCarrinhoDB.Where(p => listaItensExplodida.Where(k => k.cdKit != null).Select(k => k.cdKit).Distinct().Contains(p.cdProduto)).ToList().ForEach(kit =>
                {
                    // A kit line is served the fewest whole kits its components allow, never more
                    // than requested. Components served 5 and 4 at 2 per kit give min(3, 2, 2) = 2
                    // for 3 requested.
                    int qtAtendida = kit.qtdItensSolicitados;

                    listaItensExplodida.Where(p => p.cdKit == kit.cdProduto).ToList().ForEach(p =>
                    {
                        int atend = p.qtAtendido;
                        qtAtendida = Math.Min(qtAtendida, atend / (int)p.qtPorKit);
                    });

                    kit.qtdItensAtendidos = qtAtendida;
                });

                //Itens de não kit.
                (
                    from li in listaCarrinhoDB
                    join lx in listaItensExplodida
                        on li.cdCarrinhoItem equals lx.cdCarrinhoItem
                    where lx.cdKit == null
                    select new
                    {
                        li,
                        lx
                    }
                )
                .Select(c => new
                {
                    li = c.li,
                    lx = c.lx
                })
                .ToList().ForEach(it => { it.li.qtdItensAtendidos = it.lx.qtAtendido; });


                // Built before atualizaCarrinhoBD, so each entry keeps the requested count from
                // before lines are cut or removed.
                listaFinal = listaCarrinhoDB.Select(ci => new ItemConsultaEstoque()
                            {
                                cdCarrinhoItem = ci.cdCarrinhoItem,
                                cdProduto = ci.cdProduto,
                                qtdSolicitado = ci.qtdItensSolicitados,
                                qtAtendido = ci.qtdItensAtendidos.Value
                            }).ToList();

                // Without atualizaCarrinho nothing is saved here, though the tracked lines already
                // carry the new served counts.
                if (atualizaCarrinho)
                {
                    atualizaCarrinhoBD(listaCarrinhoDB, db, carrinho.cdCaderno, reservarEstoque);
                }
            }
            catch (Exception)
            {
                throw;
            }

            return listaFinal;
        }

        /// <summary>
        /// Applies the served counts: it cuts requests down and removes lines served 0 or less.
        /// When reservarEstoque is set, it raises qtReservada and writes one tb_Reserva per product
        /// reserved. Errors are logged and rethrown.
        /// </summary>
        private bool atualizaCarrinhoBD(List<tb_CarrinhoItem> listaCarrinho, DBContext db, int cdCaderno, bool reservarEstoque)
        {
            try
            {
                // A line served less than it asked for is cut down to what was served. Its linked
                // promotion line is removed too, from the cart and from this list, so that no
                // promotion stays tied to an item that changed and no stock is reserved for it.
                listaCarrinho.Where(p => p.qtdItensAtendidos != p.qtdItensSolicitados || p.qtdItensAtendidos == null).ToList().ForEach(p =>
                {
                    // A line with a null served count throws InvalidOperationException here.
                    p.qtdItensSolicitados = p.qtdItensAtendidos.Value;
                    if (p.cdCarrinhoItemPromocao != null)
                    {
                        db.tb_CarrinhoItem.RemoveRange(listaCarrinho.Where(i => i.cdCarrinhoItem == p.cdCarrinhoItemPromocao.Value).ToList());
                        listaCarrinho.RemoveAll(i => i.cdCarrinhoItem == p.cdCarrinhoItemPromocao.Value);
                    }
                });

                db.tb_CarrinhoItem.RemoveRange(listaCarrinho.Where(p => p.qtdItensAtendidos <= 0).ToList());

                if (reservarEstoque)
                {
                    listaCarrinho.ForEach(x =>
                    {
                        // A kit reserves each component listed for it in the notebook: per-kit
                        // quantity times served kits, so 2 kits with 3 of A reserve 6 of A.
                        var lista = (
                                        from ci in db.tb_CadernoItem
                                        join p in db.tb_Produto
                                            on ci.cdItemKit equals p.cdProduto
                                        where ci.cdCaderno == cdCaderno &&
                                               ci.cdProdutoKit == x.cdProduto
                                        select new { cdCarrinho = x.cdCarrinho, cdProduto = p.cdProduto, qtdReservar = (int?)ci.nrQuantidade * x.qtdItensAtendidos }
                                    ).ToList();

                        // When the notebook lists no components, the product reserves its own
                        // served units.
                        if (lista.Count == 0)
                            lista.Add(new { cdCarrinho = x.cdCarrinho, cdProduto = x.cdProduto, qtdReservar = x.qtdItensAtendidos });

                        lista.ForEach(reserva =>
                        {
                            var estoque = db.tb_Estoque.Where(e => e.cdProduto == reserva.cdProduto).FirstOrDefault();
                            // Products with no stock row get no reservation. Each reservation is
                            // saved at once, so a later failure leaves earlier reservations saved.
                            if (estoque != null)
                            {
                                estoque.qtReservada += (int)reserva.qtdReservar;
                                db.SaveChanges();
                                // dtReserva uses the machine clock, while the rest of this model
                                // uses Settings.DateTimeNow.
                                var novaReserva = new Ecommerce.Data.tb_Reserva
                                {
                                    cdCarrinho = x.cdCarrinho
                                    ,
                                    cdProduto = reserva.cdProduto
                                    ,
                                    qtEmpenho = reserva.qtdReservar ?? 0
                                    ,
                                    dtReserva = System.DateTime.Now
                                };
                                db.tb_Reserva.Add(novaReserva);
                                db.SaveChanges();
                            }
                        });
                    });
                }


                // Commits the reduced quantities and line removals.
                db.SaveChanges();
                return true;
            }
            catch (Exception e)
            {
                Logger.GravarLogErro(e, new { listaCarrinho });
                throw;
            }
        }

        /// <summary>
        /// Brings the session cart in line with the session's client. A distributor with a proposal
        /// gets a fresh cart. A distributor without one keeps the cart as a consumer proposal cart:
        /// every line is dropped if it was not a consumer cart, otherwise only proposal lines. A
        /// consumer keeps a consumer purchase cart, which is emptied first if it was not a consumer
        /// cart.
        /// </summary>
        public void ValidarTipoPrecoCarrinho(Sessao ssn)
        {
            DBContext db = new DBContext();
            tb_Carrinho carrinho = db.tb_Carrinho.Where(u => u.ssnID == ssn.ID).FirstOrDefault();
            if (carrinho != null)
            {
                DateTime dtAgora = Settings.DateTimeNow;
                if (ssn.Distribuidor != null)
                {
                    if (ssn.Distribuidor.cdProposta != null)
                    {
                        List<tb_CarrinhoItem> plist = db.tb_CarrinhoItem.Where(u => u.cdCarrinho == carrinho.cdCarrinho).ToList();
                        if (plist != null && plist.Count > 0) { db.tb_CarrinhoItem.RemoveRange(plist); db.SaveChanges(); }
                        db.tb_Carrinho.Remove(carrinho);
                        db.SaveChanges();
                        // The old cart is deleted first, so BuscaCarrinhoSessao finds none for the
                        // session id and creates a distributor purchase cart.
                        carrinho = this.BuscaCarrinhoSessao(ssn);
                        ssn.CodigoCarrinho = carrinho.cdCarrinho;
                        ssn.CodigoCaderno = carrinho.cdCaderno;
                        Sessao.Salvar(ssn);
                    }
                    else
                    {
                        // Lines priced for another client type cannot stay in a consumer cart, so
                        // every line is dropped.
                        if (carrinho.cdTipoCliente != (int)TipoCliente.consumidor)
                        {
                            List<tb_CarrinhoItem> plist = db.tb_CarrinhoItem.Where(u => u.cdCarrinho == carrinho.cdCarrinho).ToList();
                            if (plist != null && plist.Count > 0) { db.tb_CarrinhoItem.RemoveRange(plist); db.SaveChanges(); }
                        }
                        else
                        {
                            List<tb_CarrinhoItem> plist = db.tb_CarrinhoItem.Where(u => u.cdCarrinho == carrinho.cdCarrinho && u.isItemProposta == true).ToList();
                            if (plist != null && plist.Count > 0) { db.tb_CarrinhoItem.RemoveRange(plist); db.SaveChanges(); }
                        }
                        carrinho.cdCliente = ssn.Codigo;
                        carrinho.cdProposta = null;
                        carrinho.cdTipoCliente = (int)TipoCliente.consumidor;
                        carrinho.idTipoCarrinho = (int)TipoCarrinho.proposta;
                        carrinho.dtAtualizacao = dtAgora;
                        db.SaveChanges();
                    }
                }
                // Not an else: this runs after the distributor branch whenever the session also
                // has a consumer.
                if (ssn.Consumidor != null)
                {
                    if (carrinho.cdTipoCliente != (int)TipoCliente.consumidor)
                    {
                        List<tb_CarrinhoItem> plist = db.tb_CarrinhoItem.Where(u => u.cdCarrinho == carrinho.cdCarrinho).ToList();
                        if (plist != null && plist.Count > 0) { db.tb_CarrinhoItem.RemoveRange(plist); db.SaveChanges(); }
                    }
                    carrinho.cdCliente = ssn.Codigo;
                    carrinho.cdProposta = null;
                    carrinho.cdTipoCliente = (int)TipoCliente.consumidor;
                    carrinho.idTipoCarrinho = (int)TipoCarrinho.compra;
                    carrinho.dtAtualizacao = dtAgora;
                    db.SaveChanges();
                }
            }
        }
        /// <summary>
        /// Turns a distributor-with-proposal cart into a migration cart. It empties the
        /// cart and clears delivery, payment, proposal and freight so they must be chosen again.
        /// </summary>
        public void AtivarMigracaoProposta(Sessao ssn)
        {
            DBContext db = new DBContext();
            tb_Carrinho carrinho = db.tb_Carrinho.Where(u => u.ssnID == ssn.ID).FirstOrDefault();
            if (carrinho != null && ssn.Distribuidor != null)
            {
                if (ssn.Distribuidor.cdProposta != null)
                {
                    List<tb_CarrinhoItem> itens = db.tb_CarrinhoItem.Where(u => u.cdCarrinho == carrinho.cdCarrinho).ToList();
                    if (itens != null && itens.Count > 0) { db.tb_CarrinhoItem.RemoveRange(itens); db.SaveChanges(); }
                    // A land cart shows the activation choice, and setProposta later gives it
                    // proposal items without service products.
                    carrinho.idTipoCarrinho = (int)TipoCarrinho.land;
                    carrinho.idFormaEntrega = null;
                    carrinho.idFormaPagamento = null;
                    carrinho.cdProposta = null;
                    carrinho.vlFrete = null;
                    db.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Adds the first service product of the proposal to the service name and value. Migration
        /// carts leave the value unchanged and get an empty service name.
        /// </summary>
        private void AtualizarServicoProposta(CarrinhoProposta x)
        {
            // Example: a service item priced 30 gives nmServico " + " plus its name and vlServico
            // 0 + 30 = 30, since the constructor starts vlServico at 0.
            var itemproposta = x.listaProdutos.Where(p => p.idTipo == (int)TipoProduto.Servico).FirstOrDefault();
            x.nmServico = !isMigracao && itemproposta != null ? " + " + itemproposta.nmProduto : string.Empty;
            x.vlServico += !isMigracao && itemproposta != null && itemproposta.vlProduto != null ? itemproposta.vlProduto.GetValueOrDefault() : 0;
        }
    }
}
