/*
 * Evaluates promotion formulas against a shopping cart and lists the offers the cart qualifies
 * for. GerenciaPromocoes sums the cart per product, loads the active promotions for the cart's
 * customer type and caderno, and passes each formula to ValidarPromocao along with the per-product
 * list and the cart's value and point totals. ValidarPromocao checks each rule with the matching
 * VerificaRegra method and replaces the rule's text in the formula by a key. ProcessarFormula then
 * folds the AND/OR expression, with its parentheses, into one combined PromocaoRegra. For each
 * promotion met, the promotion's items are returned with prices, the times still available and an
 * encrypted token. BuscaListaProdutosAtendidos separately totals, by product code, the products of
 * a list of met promotions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

using Ecommerce.Classes;
using Ecommerce.Data;
using Newtonsoft.Json;
using PelvofenUtil;

namespace Ecommerce.Models
{
    /// <summary>
    /// Holds no state between calls: each method works only on its arguments and the DBContext it
    /// is given, so one instance can evaluate any number of carts.
    /// </summary>
    public class PromocaoModel
    {
        #region [Objetos]

        /// <summary>
        /// Payload behind ItemPromocaoRelacionada.tokenPromocao: GerenciaPromocoes serializes it to
        /// JSON and encrypts it with Crypto, and the reader on the other side gets back exactly
        /// these six values.
        /// </summary>
        public class TokenAdicionarPromocao
        {
            public int cdCarrinho { get; set; }
            public int cdPromocao { get; set; }
            /// <summary>
            /// The full number of times the cart meets the promotion, not the amount left after
            /// units already in the cart, which only the page row carries.
            /// </summary>
            public int qtAtendida { get; set; }

            public string cdProduto { get; set; }
            public int qtProduto { get; set; }
            /// <summary>
            /// The price per offer item that GerenciaPromocoes computed: zero for a gift, otherwise
            /// the distributor or initial price chosen by the customer type.
            /// </summary>
            public decimal vlProduto { get; set; }
        }

        /// <summary>
        /// One product of the cart after grouping, with quantity, line, value and points summed
        /// over every cart line of that product.
        /// </summary>
        public class Produtos
        {
            public string cdProduto { get; set; }
            public int qtProduto { get; set; }
            public int cdLinhaProduto { get; set; }
            /// <summary>
            /// Total value of the product in the cart, price times quantity summed over its lines,
            /// not a unit price; BuscaListaProdutosAtendidos sets it to zero.
            /// </summary>
            public decimal vlProduto { get; set; }
            /// <summary>
            /// Total points of the product, points per unit times quantity summed over its lines;
            /// the FPT and CPT rules use the sum of this field over the cart.
            /// </summary>
            public decimal qtPontos { get; set; }
        }

        /// <summary>
        /// One row shown to the customer for each item of a promotion the cart meets and can still
        /// take.
        /// </summary>
        public class ItemPromocaoRelacionada
        {
            public string dsImagem { get; set; }
            public string nmPromocao { get; set; }
            public string nmProduto { get; set; }
            public string cdProduto { get; set; }
            public int qtProduto { get; set; }
            public bool isBrinde { get; set; }
            /// <summary>
            /// The caderno price for the cart's customer type, or precoPor when the caderno has no
            /// price for the product.
            /// </summary>
            public decimal precoDe { get; set; }
            public decimal precoPor { get; set; }
            public string tokenPromocao { get; set; }
            /// <summary>
            /// Times still left to add, which is the token's qtAtendida minus the times this offer
            /// is already in the cart; rows with nothing left are never built.
            /// </summary>
            public int qtAtendida { get; set; }
        }

        /// <summary>
        /// Values stored in PromocaoRegraItem.idTipo by the VerificaRegra methods.
        /// </summary>
        public enum TipoRegraAtendida
        {
            PRODUTO = 1,
            VALOR = 2,
            PONTOS = 3
        }

        public class PromocaoAtendida
        {
            public int cdPromocao { get; set; }
            public List<PromocaoRegra> listaItens { get; set; }
        }

        /// <summary>
        /// Result of one rule or of one AND/OR combination of rules; nmRegra is the key, "A" plus
        /// the rule index or "R" plus a counter, that stands for it in the rewritten formula.
        /// </summary>
        public class PromocaoRegra
        {
            public int qtMaxInteracao { get; set; }
            public bool isAtendido { get; set; }
            public string nmRegra { get; set; }
            /// <summary>
            /// What satisfied the rule: required products, or one entry for a value or point
            /// threshold; a rule that failed can still hold the parts that were met.
            /// </summary>
            public List<PromocaoRegraItem> listaItens { get; set; }
        }

        public class PromocaoRegraItem
        {
            public int idTipo { get; set; } //idTipo (1 = Produto, 2 = Valor, 3 = Pontos)
            public int qtProduto { get; set; }
            public string cdProduto { get; set; }
            /// <summary>
            /// For value rules, the cart total (FVL) or the minimum (CVL); the point rules FPT and
            /// CPT also store their points here, not in qtPontos.
            /// </summary>
            public decimal vlCarrinho { get; set; }
            public decimal qtPontos { get; set; }
        }
        #endregion

        /// <summary>
        /// Flattens every item of every rule of every listed promotion into one list and adds up
        /// quantities per product code. A null or empty list gives an empty result, and all values
        /// are zero. Example: two promotions each holding 2 of P1 give a single P1 with quantity 4.
        /// </summary>
        public List<Produtos> BuscaListaProdutosAtendidos(List<PromocaoAtendida> listaPromocoes)
        {
            List<Produtos> listaProdutosAtendidos = new List<Produtos>();

            if (listaPromocoes != null && listaPromocoes.Count > 0)
            {
                foreach (PromocaoAtendida atendidas in listaPromocoes)
                {
                    if (atendidas.listaItens != null && atendidas.listaItens.Count > 0)
                    {
                        foreach (PromocaoRegra regra in atendidas.listaItens)
                        {
                            if (regra.listaItens != null && regra.listaItens.Count > 0)
                            {
                                foreach (PromocaoRegraItem item in regra.listaItens)
                                {
                                    listaProdutosAtendidos.Add(
                                        new Produtos
                                        {
                                            cdProduto = item.cdProduto,
                                            qtProduto = item.qtProduto,
                                            vlProduto = 0
                                        });
                                }
                            }
                        }
                    }
                }
            }

            // Value and point items have no product code and quantity 1, so they all land in one
            // group whose key is null.
            List<Produtos> listaProdutosAtendidosConsolidada = (from u in listaProdutosAtendidos
                                                                group u by u.cdProduto into g
                                                                select new Produtos()
                                                                {
                                                                    cdProduto = g.Key,
                                                                    qtProduto = g.Sum(i => i.qtProduto),
                                                                    vlProduto = 0
                                                                }).ToList();

            return listaProdutosAtendidosConsolidada;
        }

        /// <summary>
        /// Promoções ativas hoje para o tipo de cliente e o caderno do carrinho cuja fórmula os
        /// produtos, o valor e os pontos do carrinho atendem, com seus itens (produtos em oferta e
        /// brindes) e o token que addCarrinhoPromocao lê. Linhas de promoção e brindes já no
        /// carrinho não contam para a fórmula.
        /// </summary>
        public List<ItemPromocaoRelacionada> GerenciaPromocoes(DBContext db, tb_Carrinho carrinho)
        {
            var retorno = new List<ItemPromocaoRelacionada>();
            DateTime hoje = Settings.DateTimeNow;
            // Promotion and gift lines are dropped in memory, after getItensCarrinho has loaded
            // every line of the cart.
            var itens = new CarrinhoModel().getItensCarrinho(db, carrinho).Where(i => !i.isPromocao && !i.isBrinde).ToList();
            var codigos = itens.Select(i => i.cdProduto).Distinct().ToList();
            // A single query fetches the line of every distinct product, so the grouping below can
            // look lines up in memory instead of querying once per product.
            var linhas = db.tb_Produto.Where(p => codigos.Contains(p.cdProduto)).Select(p => new { p.cdProduto, p.cdLinhaProduto }).ToList();
            // Null quantities and prices count as zero. Example: P1 on two lines, 2 units at 10
            // and 1 unit at 12, gives quantity 3 and value 32.
            List<Produtos> listaProdutos = itens.GroupBy(i => i.cdProduto).Select(g => new Produtos
            {
                cdProduto = g.Key,
                qtProduto = g.Sum(i => i.qtProdutoAtendidos ?? 0),
                cdLinhaProduto = linhas.Where(l => l.cdProduto == g.Key).Select(l => l.cdLinhaProduto ?? 0).FirstOrDefault(),
                vlProduto = g.Sum(i => (i.vlProduto ?? 0) * (i.qtProdutoAtendidos ?? 0)),
                qtPontos = g.Sum(i => (i.qtPontosProduto ?? 0) * (i.qtProdutoAtendidos ?? 0))
            }).ToList();
            // The VALOR and PONTOS rules compare against these totals, while the product and line
            // rules use the per-product list.
            decimal vlTotalCarrinho = listaProdutos.Sum(p => p.vlProduto);
            decimal qtTotalPontos = listaProdutos.Sum(p => p.qtPontos);

            // Date limits are inclusive on both ends, and a promotion must be linked both to the
            // cart's customer type and to its caderno.
            var promocoes = (from p in db.tb_Promocao
                             where p.idStatus && p.dtInicio <= hoje && p.dtTermino >= hoje
                             && db.tb_PromocaoTipoCliente.Any(t => t.cdPromocao == p.cdPromocao && t.cdTipoCliente == carrinho.cdTipoCliente)
                             && db.tb_CadernoItem.Any(ci => ci.cdPromocao == p.cdPromocao && ci.cdCaderno == carrinho.cdCaderno)
                             select new
                             {
                                 // A promotion without its own formula uses the formula of its
                                 // model; with neither, the formula is null.
                                 p.cdPromocao,
                                 p.nmPromocao,
                                 formula = p.dsFormula ?? db.tb_PromocaoModelo.Where(m => m.cdPromocaoModelo == p.cdPromocaoModelo).Select(m => m.dsFormula).FirstOrDefault()
                             }).ToList();

            foreach (var promocao in promocoes)
            {
                // Null when the formula as a whole is not met; otherwise it holds the combined
                // rule whose items say which products were required.
                PromocaoRegra regra = ValidarPromocao(promocao.formula, listaProdutos, vlTotalCarrinho, qtTotalPontos);
                if (regra == null)
                {
                    continue;
                }
                // Quantas vezes o carrinho atende a promoção: cada produto exigido limita pelo
                // múltiplo que o carrinho tem; regras só de valor ou pontos atendem uma vez.
                var exigidos = regra.listaItens.Where(i => i.idTipo == (int)TipoRegraAtendida.PRODUTO && i.qtProduto > 0).ToList();
                // Integer division rounds down. Example: required 2 of P1 and 3 of P2 with 5 P1
                // and 7 P2 in the cart gives min(2, 2) = 2; with only 1 P1 it gives 0 and the
                // promotion is skipped below.
                int qtAtendida = exigidos.Count == 0 ? 1 : exigidos.Min(i => listaProdutos.Where(p => p.cdProduto == i.cdProduto).Sum(p => p.qtProduto) / i.qtProduto);
                if (qtAtendida <= 0)
                {
                    continue;
                }

                // The inner join drops promotion items whose product is not in tb_Produto.
                var itensPromocao = (from i in db.tb_PromocaoItem
                                     join pr in db.tb_Produto on i.cdProduto equals pr.cdProduto
                                     where i.cdPromocao == promocao.cdPromocao
                                     select new
                                     {
                                         i.cdProduto,
                                         pr.nmProduto,
                                         pr.dsImagem,
                                         i.nrQuantidade,
                                         i.idBrinde,
                                         i.vlPrecoInicial,
                                         i.vlPrecoDistribuidor,
                                         precoDe = db.tb_CadernoItem.Where(ci => ci.cdCaderno == carrinho.cdCaderno && ci.cdProduto == i.cdProduto)
                                             .Select(ci => carrinho.cdTipoCliente == (int)TipoCliente.distribuidor ? ci.vlPrecoDistribuidor : ci.vlPrecoInicial).FirstOrDefault()
                                     }).ToList();

                foreach (var item in itensPromocao)
                {
                    // A null gift flag counts as a regular offered item.
                    bool isBrinde = item.idBrinde ?? false;
                    // The conditional and the null fallback combine as isBrinde ? 0 : (price ??
                    // 0), so a gift is always zero and a missing price also becomes zero.
                    decimal precoPor = isBrinde ? 0 : (carrinho.cdTipoCliente == (int)TipoCliente.distribuidor ? item.vlPrecoDistribuidor : item.vlPrecoInicial) ?? 0;
                    // A null quantity means the offer is one unit.
                    int qtProduto = item.nrQuantidade ?? 1;
                    // O token leva as vezes que o carrinho atende a promoção; a página mostra o
                    // que resta depois das unidades desta oferta já no carrinho.
                    int qtRestante = qtAtendida - QuantidadeNoCarrinho(db, carrinho.cdCarrinho, promocao.cdPromocao, item.cdProduto, qtProduto);
                    if (qtRestante <= 0)
                    {
                        continue;
                    }
                    // The token carries the full qtAtendida rather than qtRestante, and the price
                    // computed here.
                    var token = new TokenAdicionarPromocao
                    {
                        cdCarrinho = carrinho.cdCarrinho,
                        cdPromocao = promocao.cdPromocao,
                        qtAtendida = qtAtendida,
                        cdProduto = item.cdProduto,
                        qtProduto = qtProduto,
                        vlProduto = precoPor
                    };
                    // Items come out in promotion order and then in the order of the item query;
                    // the result is empty when no promotion applies.
                    retorno.Add(new ItemPromocaoRelacionada
                    {
                        dsImagem = item.dsImagem,
                        nmPromocao = promocao.nmPromocao,
                        nmProduto = item.nmProduto,
                        cdProduto = item.cdProduto,
                        qtProduto = qtProduto,
                        isBrinde = isBrinde,
                        precoDe = item.precoDe ?? precoPor,
                        precoPor = precoPor,
                        qtAtendida = qtRestante,
                        tokenPromocao = new Crypto().Encrypt(JsonConvert.SerializeObject(token))
                    });
                }
            }
            return retorno;
        }

        /// <summary>
        /// Vezes que o carrinho já leva a oferta: as unidades do produto com esta promoção no
        /// carrinho, divididas pela quantidade da oferta e arredondadas para cima.
        /// </summary>
        public static int QuantidadeNoCarrinho(DBContext db, int cdCarrinho, int cdPromocao, string cdProduto, int qtProduto)
        {
            // Only cart lines tagged with this promotion and product count. The cast to int? makes
            // an empty set sum to null, which becomes 0 instead of failing in the query.
            int unidades = db.tb_CarrinhoItem.Where(ci => ci.cdCarrinho == cdCarrinho && ci.cdPromocao == cdPromocao && ci.cdProduto == cdProduto)
                .Sum(ci => (int?)ci.qtdItensSolicitados) ?? 0;
            // Guards the division below against a quantity of zero or less, which is treated as
            // one unit.
            qtProduto = Math.Max(qtProduto, 1);
            // Ceiling division: 4 units for an offer of 3 give (4 + 2) / 3 = 2, and 0 units give
            // 0.
            return (unidades + qtProduto - 1) / qtProduto;
        }

        /// <summary>
        /// Rules come from PelvofenUtil.Util.getRegrasPromocao in formula order, and each one is
        /// checked according to its sigla. Every rule's text is then replaced in the formula by its
        /// key, so the formula ends up holding only keys, AND/OR and parentheses for
        /// ProcessarFormula to fold into one key.
        /// </summary>
        public PromocaoRegra ValidarPromocao(string formula, List<Produtos> listaProdutos, decimal vlTotalCarrinho, decimal qtTotalPontos)
        {
            try
            {
                List<PromocaoRegra> listaPromocaoVerificada = new List<PromocaoRegra>();

                List<regrasPromocao> listaRegras = PelvofenUtil.Util.getRegrasPromocao(formula);
                for (int i = 0; i < listaRegras.Count; i++)
                {
                    regrasPromocao regra = listaRegras[i];
                    string regraChave = "A" + i;

                    PromocaoRegra promocao = null;
                    // An unknown sigla leaves promocao null, so no entry is recorded for that key,
                    // although its text is still replaced below.
                    switch (regra.siglaRegra)
                    {
                        case "POB":
                            promocao = VerificaRegraPOB(regra.listaParametros, listaProdutos);
                            break;
                        case "POP":
                            promocao = VerificaRegraPOP(regra.listaParametros, listaProdutos);
                            break;
                        case "FVL":
                            promocao = VerificaRegraFVL(regra.listaParametros, vlTotalCarrinho);
                            break;
                        case "FPT":
                            promocao = VerificaRegraFPT(regra.listaParametros, qtTotalPontos);
                            break;
                        case "CVL":
                            promocao = VerificaRegraCVL(regra.listaParametros, vlTotalCarrinho);
                            break;
                        case "CPT":
                            promocao = VerificaRegraCPT(regra.listaParametros, qtTotalPontos);
                            break;
                        case "LIN":
                            promocao = VerificaRegraLinha(regra.listaParametros, listaProdutos);
                            break;
                        default:
                            break;
                    }

                    if (promocao != null)
                    {
                        promocao.nmRegra = regraChave;
                        listaPromocaoVerificada.Add(promocao);
                    }

                    // The rule text is escaped because it is matched literally, and only the first
                    // occurrence is replaced, so the same rule written twice gets two keys, A0 and
                    // A1.
                    Regex rgx = new Regex(Regex.Escape(regra.regraCompleta));
                    formula = rgx.Replace(formula, regraChave, 1);
                }

                // Shares listaPromocaoVerificada with ProcessarFormula, which appends the combined
                // R entries to it; the returned formula should be one key.
                formula = ProcessarFormula(formula, ref listaPromocaoVerificada);
                // With a single rule and no operator, the formula is just "A0", and that rule is
                // the result.
                PromocaoRegra promocaoPrincipal = listaPromocaoVerificada.Where(u => u.nmRegra == formula).FirstOrDefault();
                if (promocaoPrincipal != null && promocaoPrincipal.isAtendido)
                {
                    return promocaoPrincipal;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as a parameter that does not parse, are logged and thrown again
                // to the caller.
                Classes.Logger.GravarLogErro(ex);
                throw ex;
            }
        }

#region ProcessarFormula

        /// <summary>
        /// Takes the first group from Nested, removes its parentheses and folds it left to right,
        /// then puts the result back and recurses while the formula still has three or more tokens.
        /// Example: "(A0 AND A1) OR A2" becomes "R1 OR A2" and then "R2". The count parameter
        /// carries on across calls so every R key is unique.
        /// </summary>
        private string ProcessarFormula(string formula, ref List<PromocaoRegra> listaRegrasVerificadas, int count = 0)
        {
            // Distinct drops repeated identical groups; the first entry is always the innermost
            // group to close first, or the whole formula when there are no parentheses.
            List<string> valoresAgrupados = Nested(formula).Distinct().ToList();

            if (valoresAgrupados.Count > 0)
            {
                string formulaNested = valoresAgrupados[0];
                // Remove here is the PelvofenUtil overload taking a set of characters, given "()",
                // not the string index overload.
                string formulaNestedSemParenteses = formulaNested.Remove("()");

                string[] arrayNested = formulaNestedSemParenteses.Split(' ');
                // AND and OR have no precedence: "A0 OR A1 AND A2" is evaluated as (A0 OR A1) AND
                // A2.
                while (arrayNested.Length >= 3)
                {
                    string[] operacao = arrayNested.Take(3).ToArray();

                    count += 1;
                    string promocaoChave = ProcessarOperacaoFormula(operacao, ref listaRegrasVerificadas, count);

                    // Only the first three tokens become the new key; the rest of the group stays
                    // and is combined on the next turn, so "A0 AND A1 OR A2" becomes "R1 OR A2".
                    formulaNestedSemParenteses = string.Join(" ", new[] { promocaoChave }.Concat(arrayNested.Skip(3)));
                    arrayNested = formulaNestedSemParenteses.Split(' ');
                }

                Regex rgx = new Regex(Regex.Escape(formulaNested));
                // Only the first occurrence of the group is replaced, so identical groups
                // elsewhere are left for later turns.
                formula = rgx.Replace(formula, formulaNestedSemParenteses, 1);

                // Fewer than three tokens means the formula has become a single key, which ends
                // the recursion.
                arrayNested = formula.Split(' ');
                if (arrayNested.Length >= 3)
                {
                    formula = ProcessarFormula(formula, ref listaRegrasVerificadas, count);
                }
            }

            return formula;
        }

        /// <summary>
        /// Combines the two operand keys into a new rule "R" plus count. AND is met only when both
        /// are met and keeps the items of both. OR is met when either is met and keeps the items of
        /// only one: the first operand's when both are met. The new rule is appended to the shared
        /// list so later steps and ValidarPromocao can find it by its key. Any other shape returns
        /// an empty key.
        /// </summary>
        private string ProcessarOperacaoFormula(string[] operacao, ref List<PromocaoRegra> listaRegrasVerificadas, int count)
        {
            string[] conjuncoesFormula = { "OR", "AND" };

            if (operacao.Length == 3 && conjuncoesFormula.Contains(operacao[1]))
            {
                PromocaoRegra promocao1 = listaRegrasVerificadas.Where(u => u.nmRegra == operacao[0]).FirstOrDefault();
                PromocaoRegra promocao2 = listaRegrasVerificadas.Where(u => u.nmRegra == operacao[2]).FirstOrDefault();
                string conjuncao = operacao[1];

                PromocaoRegra promocao = new PromocaoRegra();
                promocao.listaItens = new List<PromocaoRegraItem>();
                promocao.nmRegra = "R" + count;

                if (conjuncao == "AND")
                {
                    if (promocao1.isAtendido && promocao2.isAtendido)
                    {
                        promocao.isAtendido = true;
                        promocao.listaItens.AddRange(promocao1.listaItens);
                        promocao.listaItens.AddRange(promocao2.listaItens);
                    }
                    else
                    {
                        promocao.isAtendido = false;
                    }
                }
                else if (conjuncao == "OR")
                {
                    if (promocao1.isAtendido && promocao2.isAtendido)
                    {
                        promocao.isAtendido = true;
                        promocao.listaItens.AddRange(promocao1.listaItens);
                    }
                    else if (promocao1.isAtendido || promocao2.isAtendido)
                    {
                        promocao.isAtendido = true;
                        promocao.listaItens.AddRange(promocao1.isAtendido ? promocao1.listaItens : promocao2.listaItens);
                    }
                    else
                    {
                        promocao.isAtendido = false;
                    }
                }

                listaRegrasVerificadas.Add(promocao);
                return promocao.nmRegra;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Yields each parenthesised group when its ')' is reached, using a stack of '(' positions,
        /// so inner groups come before the outer ones that contain them. The whole formula comes
        /// last. Example: "((A0 AND A1) OR A2) AND A3" yields "(A0 AND A1)", then "((A0 AND A1) OR
        /// A2)", then the full string. A ')' with no open '(' makes Pop throw
        /// InvalidOperationException.
        /// </summary>
        private static IEnumerable<string> Nested(string formula)
        {
            if (string.IsNullOrEmpty(formula))
            {
                yield break;
            }

            var brackets = new System.Collections.Generic.Stack<int>();
            for( var i = 0; i < formula.Length; ++i)
            {
                var c = formula[i];               

                if (c == '(')
                    brackets.Push(i);
                else if (c == ')')
                {
                    var pos = brackets.Pop();
                    yield return formula.Substring(pos, i - pos + 1);
                }
            }

            yield return formula;
        }

#endregion

#region [VerificaRegra]

        #region [Cumulativo]

        /// <summary>
        /// Each parameter reads "QTYxCODE", and every one must be met: the summed cart quantity of
        /// CODE must reach QTY. Met parameters are recorded even when another fails. Example:
        /// "2xP1" and "1xP2" with only 3 P1 in the cart record P1 and return not met. An empty
        /// parameter list is met and has no items.
        /// </summary>
        public PromocaoRegra VerificaRegraPOB
            (List<string> listaParametros, List<Produtos> listaCarrinhoItens)
        {
            PromocaoRegra regra = new PromocaoRegra();
            regra.listaItens = new List<PromocaoRegraItem>();

            bool promocaoAtendida = true;

            listaParametros.ForEach(p =>
            {
                string[] parametro = p.Split('x');

                // int.Parse throws on a malformed quantity, and the exception reaches
                // ValidarPromocao's catch.
                int qtde = int.Parse(parametro[0]);
                string cdProduto = parametro[1];

                // listaCarrinhoItens holds one entry per product, so this matches at most one
                // entry.
                var itensCarrinhoQueAtendem = listaCarrinhoItens.Where(c => c.cdProduto == cdProduto && c.qtProduto >= qtde);
                if (itensCarrinhoQueAtendem.Any())
                {
                    regra.listaItens.Add(new PromocaoRegraItem()
                        {
                            cdProduto = cdProduto,
                            qtProduto = qtde,
                            idTipo = (int)TipoRegraAtendida.PRODUTO
                        });
                }
                else
                {
                    promocaoAtendida = false;
                }
            });

            regra.isAtendido = promocaoAtendida;
            return regra;
        }

        /// <summary>
        /// Same parameter form as POB, but met when any one parameter is met, and every met
        /// parameter is recorded. An empty parameter list is not met.
        /// </summary>
        public PromocaoRegra VerificaRegraPOP
            (List<string> listaParametros, List<Produtos> listaCarrinhoItens)
        {
            PromocaoRegra regra = new PromocaoRegra();
            regra.listaItens = new List<PromocaoRegraItem>();

            bool promocaoAtendida = false;

            listaParametros.ForEach(p =>
            {
                string[] parametro = p.Split('x');

                int qtde = int.Parse(parametro[0]);
                string cdProduto = parametro[1];

                var itensCarrinhoQueAtendem = listaCarrinhoItens.Where(c => c.cdProduto == cdProduto && c.qtProduto >= qtde);
                if (itensCarrinhoQueAtendem.Any())
                {
                    promocaoAtendida = true;
                    regra.listaItens.Add(new PromocaoRegraItem()
                    {
                        cdProduto = cdProduto,
                        qtProduto = qtde,
                        idTipo = (int)TipoRegraAtendida.PRODUTO
                    });
                }
            });

            regra.isAtendido = promocaoAtendida;
            return regra;
        }
        
        /// <summary>
        /// Parameters are the minimum and maximum cart value. The minimum is inclusive and the
        /// maximum exclusive, and a maximum of zero means no upper limit. Example: min 100 and max
        /// 200 accept 150 but not 200. The item recorded holds the cart total.
        /// </summary>
        public PromocaoRegra VerificaRegraFVL
            (List<string> listaParametros, decimal vlTotalCarrinho)
        {
            PromocaoRegra promocao = new PromocaoRegra();
            promocao.listaItens = new List<PromocaoRegraItem>();

            bool promocaoAtendida = false;

            decimal vlMinimo = decimal.Parse(listaParametros[0]);
            decimal vlMaximo = decimal.Parse(listaParametros[1]);

            //Verificar se o valor mínimo é zero, caso seja, transformar para 1
            vlMinimo = vlMinimo == 0M ? 1M : vlMinimo;

            if (vlTotalCarrinho >= vlMinimo)
            {
                if (vlMaximo == 0M || (vlTotalCarrinho < vlMaximo))
                {
                    promocaoAtendida = true;
                    promocao.listaItens.Add(new PromocaoRegraItem()
                    {
                        vlCarrinho = vlTotalCarrinho,
                        qtProduto = 1,
                        idTipo = (int)TipoRegraAtendida.VALOR
                    });
                }
            }

            promocao.isAtendido = promocaoAtendida;
            return promocao;
        }

        /// <summary>
        /// Same checks as FVL applied to the cart's point total: minimum inclusive and raised from
        /// 0 to 1, maximum exclusive, and zero meaning no limit; the points are stored in
        /// vlCarrinho.
        /// </summary>
        public PromocaoRegra VerificaRegraFPT
            (List<string> listaParametros, decimal qtPontosCarrinho)
        {
            PromocaoRegra promocao = new PromocaoRegra();
            promocao.listaItens = new List<PromocaoRegraItem>();

            bool promocaoAtendida = false;

            decimal pontosMinimo = decimal.Parse(listaParametros[0]);
            decimal pontosMaximo = decimal.Parse(listaParametros[1]);

            //Verificar se o valor mínimo é zero, caso seja, transformar para 1
            pontosMinimo = pontosMinimo == 0M ? 1M : pontosMinimo;

            if (qtPontosCarrinho >= pontosMinimo)
            {
                if (pontosMaximo == 0M || (qtPontosCarrinho < pontosMaximo))
                {
                    promocaoAtendida = true;
                    promocao.listaItens.Add(new PromocaoRegraItem()
                    {
                        vlCarrinho = qtPontosCarrinho,
                        qtProduto = 1,
                        idTipo = (int)TipoRegraAtendida.PONTOS
                    });
                }
            }

            promocao.isAtendido = promocaoAtendida;
            return promocao;
        }

        #endregion
        #region [NãoCumulativo]

        /// <summary>
        /// Only a minimum value, inclusive and without the zero adjustment of FVL, so a minimum of
        /// 0 is met even by an empty cart. The item recorded holds the minimum, not the cart total.
        /// </summary>
        public PromocaoRegra VerificaRegraCVL
            (List<string> listaParametros, decimal vlTotalCarrinho)
        {
            PromocaoRegra promocao = new PromocaoRegra();
            promocao.listaItens = new List<PromocaoRegraItem>();

            bool promocaoAtendida = false;

            decimal vlMinimo = decimal.Parse(listaParametros[0]);

            if (vlTotalCarrinho >= vlMinimo)
            {
                promocaoAtendida = true;
                promocao.listaItens.Add(new PromocaoRegraItem()
                {
                    vlCarrinho = vlMinimo,
                    qtProduto = 1,
                    idTipo = (int)TipoRegraAtendida.VALOR
                });
            }

            promocao.isAtendido = promocaoAtendida;
            return promocao;
        }

        /// <summary>
        /// Point version of CVL: met when the point total reaches the minimum, which is stored in
        /// vlCarrinho; a minimum of 0 is always met.
        /// </summary>
        public PromocaoRegra VerificaRegraCPT
            (List<string> listaParametros, decimal qtPontosCarrinho)
        {
            PromocaoRegra promocao = new PromocaoRegra();
            promocao.listaItens = new List<PromocaoRegraItem>();

            bool promocaoAtendida = false;

            decimal qtPontos = decimal.Parse(listaParametros[0]);

            if (qtPontosCarrinho >= qtPontos)
            {
                promocaoAtendida = true;
                promocao.listaItens.Add(new PromocaoRegraItem()
                {
                    vlCarrinho = qtPontos,
                    qtProduto = 1,
                    idTipo = (int)TipoRegraAtendida.PONTOS
                });
            }

            promocao.isAtendido = promocaoAtendida;
            return promocao;
        }
        /// <summary>
        /// Line rule "QTYxLINE": the summed quantity of the line's cart items must be at least
        /// QTY. Items are then taken in cart order, each capped at QTY, until their
        /// total reaches QTY. With QTY 3 and items of 2 and 5, the sum 7 passes and the items
        /// recorded are 2 and 3.
        /// </summary>
        public PromocaoRegra VerificaRegraLinha
            (List<string> listaParametros, List<Produtos> listaCarrinhoItens)
        {
            PromocaoRegra regra = new PromocaoRegra();
            regra.listaItens = new List<PromocaoRegraItem>();
            bool promocaoAtendida = false;

            // Only the first parameter is read; any further parameters are ignored.
            string[] parametro = listaParametros[0].Split('x');

            int qtde = int.Parse(parametro[0]);
            int cdLinhaProduto = int.Parse(parametro[1]);

            int sumQtItensCarrinho = listaCarrinhoItens.Where(c => c.cdLinhaProduto == cdLinhaProduto).Sum(i => i.qtProduto);
            // A line total exactly equal to QTY meets the rule, as POB counts its minimum.
            if (sumQtItensCarrinho >= qtde)
            {
                IEnumerable<Produtos> itensCarrinhoQueAtendem = listaCarrinhoItens.Where(c => c.cdLinhaProduto == cdLinhaProduto);

                promocaoAtendida = true;
                // Items are taken in the order of listaCarrinhoItens, which in GerenciaPromocoes
                // is the order of the grouping.
                foreach (var produto in itensCarrinhoQueAtendem)
                {
                    regra.listaItens.Add(new PromocaoRegraItem()
                    {
                        cdProduto = produto.cdProduto,
                        qtProduto = (produto.qtProduto <= qtde ? produto.qtProduto : qtde),
                        idTipo = (int)TipoRegraAtendida.PRODUTO
                    });

                    //Verificar se a quantidade mínima da regra foi atingida
                    if (regra.listaItens.Sum(i => i.qtProduto) >= qtde)
                    {
                        break;
                    }
                }
            }

            regra.isAtendido = promocaoAtendida;
            return regra;
        }
        #endregion

#endregion
    }
}
