/*
 * Serves the storefront pages of the shop: account activation, referral capture, login and logout
 * entry points, the home page, product listings, product detail, search, and the AJAX calls for
 * nearby promoters and product comments. Most product pages build one query through BuscaProdutos,
 * which limits products to the catalogue (caderno) held in the session cart and prices them by
 * client type. Each listing page then applies its own filter and the same 12-per-page paging. The
 * session object ssn and the context db belong to the base controller and are shared by every
 * action here. Some actions open their own DBContext instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Ecommerce.Classes;
using Ecommerce.Data;
using Ecommerce.Models;
using PelvofenUtil;

namespace Ecommerce.Controllers
{
    /// <summary>
    /// Actions read and write the per-request session ssn, which carries the referral, the
    /// catalogue code and the login code.
    /// </summary>
    public class SiteController : BaseController
    {
        /// <summary>
        /// The id is an encrypted user Guid. Decryption or lookup failures, and an id that matches
        /// no user, all end in the model-less view.
        /// </summary>
        public ActionResult AtivacaoCadastro(string id)
        {
            // Any current session is closed before the activation page is shown, whether or not id
            // is given.
            Sessao.Fechar();
            if (string.IsNullOrEmpty(id))
            {
                return View();
            }
            else
            {
                try
                {
                    Guid userID = Guid.Empty;
                    // If the decrypted text is not a Guid, TryParse leaves userID as Guid.Empty,
                    // and the lookup below simply finds no row.
                    Guid.TryParse(new Crypto().Decrypt(id), out userID);
                    // A null result falls through to the plain View() after the try block.
                    var cli = db.tb_Usuario.Where(u => u.UserID == userID).FirstOrDefault();
                    if (cli != null)
                    {
                        return View(cli);
                    }
                }
                catch (Exception e)
                {
                    // The raw id is logged with the exception. No exception reaches the caller.
                    Logger.GravarLogErro(e, id);
                }
                return View();
            }
        }

        /// <summary>
        /// Records the referring client from a username (identificador), then redirects. redirect
        /// is treated as a route name, not a URL.
        /// </summary>
        public ActionResult ValidarIndicacao(string identificador, string redirect)
        {
            using (DBContext db = new DBContext())
            {
                // The username match ignores case, rows with an empty dsUsuario are skipped, and
                // only clients with an activation date count. For example, "Maria" matches a
                // stored "maria" if that client's dtAtivacao is set.
                var cli = (from u in db.tb_Usuario
                            join c in db.tb_Cliente on u.cdCliente equals c.cdCliente
                            where !string.IsNullOrEmpty(u.dsUsuario) && u.dsUsuario.ToLower() == identificador.ToLower()
                            && c.dtAtivacao != null
                           select new { 
                               c.cdCliente,
                               c.nmCliente,
                               c.idStatus
                           }).FirstOrDefault();
                if (cli != null)
                {
                    // A session with a login code above zero is replaced by a fresh one before the
                    // referral is stored in it.
                    if (ssn.Codigo > 0)
                    {
                        // This reassigns the shared ssn, so the Salvar call below persists the new
                        // session.
                        ssn = new Sessao(null);
                    }
                    ssn.CodigoIndicacao = cli.cdCliente;
                    ssn.NomeIndicacao = cli.nmCliente;
                }
                else
                {
                    ssn.CodigoIndicacao = null;
                    ssn.NomeIndicacao = null;
                }
                // The session is saved in both branches, so a failed lookup also clears any
                // earlier referral.
                Sessao.Salvar(ssn);
                // An invalid referral redirects only when an identifier was actually given. An
                // empty identifier clears the referral and continues to the normal redirect.
                if (!string.IsNullOrEmpty(identificador) && ssn.CodigoIndicacao == null)
                {
                    return Redirect("/Site/IndicacaoInvalida");
                }
            }
            // The optional route name wins over the default redirect to Index.
            if (!string.IsNullOrEmpty(redirect))
            {
                return RedirectToRoute(redirect);
            }
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Reuses the home page model and the Index view, adding an error code and the
        /// user-not-found message.
        /// </summary>
        public ActionResult IndicacaoInvalida()
        {
            var model = BuscaModelInicial();
            // Codigo 1 together with Mensagem marks the model as carrying an error for the Index
            // view.
            model.Codigo = 1;
            model.Mensagem = Ecommerce.Resources.Language.UsuarioNaoEncontrado;
            return View("Index", model);
        }

        /// <summary>
        /// Only anonymous visitors see the first-access page. A logged-in session is sent to a
        /// login page with pa=erro.
        /// </summary>
        public ActionResult PrimeiroAcesso()
        {
            string origem = Request.QueryString["Origem"];
            if (ssn.Codigo > 0)
            {
                // Origem=Backoffice picks the UrlSiteSRM base address. Any other value, including
                // a missing one, picks UrlSite.
                if (origem == "Backoffice")
                {
                    return Redirect(System.Configuration.ConfigurationManager.AppSettings["UrlSiteSRM"] + "/Login?pa=erro");
                }
                else
                {
                    return Redirect(System.Configuration.ConfigurationManager.AppSettings["UrlSite"] + "/Login?pa=erro");
                }
            }
            return View();
        }

        public ActionResult Registro()
        {
            return View();
        }

        /// <summary>
        /// Clears the referral and saves the session before closing it, so the stored session no
        /// longer carries the referrer.
        /// </summary>
        public ActionResult Sair()
        {
            // These fields must be cleared before Salvar, because Fechar alone does not touch
            // them.
            ssn.NomeIndicacao = null;
            ssn.CodigoIndicacao = null;
            Sessao.Salvar(ssn);
            Sessao.Fechar();
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Unlike Sair, this closes the session without first clearing and saving the referral
        /// fields.
        /// </summary>
        public ActionResult Reset()
        {
            Sessao.Fechar();
            return RedirectToAction("Index");
        }

        public ActionResult Index()
        {
            var model = BuscaModelInicial();
            return View(model);
        }

        public ActionResult Login()
        {
            return View();
        }

        public ActionResult Cadastro()
        {
            return View("Login");
        }

        public ActionResult Localizar()
        {
            return View();
        }

        /// <summary>
        /// Builds the catalogue page from the caderno in ssn.CodigoCaderno, plus one magazine row.
        /// It uses its own DBContext rather than the shared db.
        /// </summary>
        public ActionResult Catalogos()
        {
            CatalogoModel model = new CatalogoModel();
            DBContext db = new DBContext();
            // Featured images are ordered by nrOrdem. If no caderno matches the session code,
            // Caderno stays null.
            model.Caderno = db.tb_Caderno.Where(u => u.cdCaderno == ssn.CodigoCaderno)
                .Select(u => new CadernoModel()
                {
                    ID = u.cdCaderno,
                    DataInicio = u.dtInicio,
                    DataTermino = u.dtTermino,
                    Link = u.dsLink,
                    Nome = u.nmCaderno,
                    Imagem = u.dsImagem,
                    ListaImagensDestaque = u.tb_CadernoImagem.OrderBy(i => i.nrOrdem).Select(i => i.dsImagem).ToList()
                }).FirstOrDefault();
            // There is no filter or ordering here, so this takes whichever magazine row the
            // database returns first, or null when the table is empty.
            model.Magazine = db.tb_Magazine
                .Select(u => new MagazineModel()
                {
                    Link = u.dsLink,
                    Nome = u.nmMagazine
                }).FirstOrDefault();
            return View(model);
        }

        /// <summary>
        /// Projects only the dates, link and name of the session's caderno. The model is null when
        /// no caderno matches.
        /// </summary>
        public ActionResult PelvofenMania()
        {
            var model = new DBContext().tb_Caderno.Where(u => u.cdCaderno == ssn.CodigoCaderno)
                .Select(u => new CadernoModel()
                {
                    DataInicio = u.dtInicio,
                    DataTermino = u.dtTermino,
                    Link = u.dsLink,
                    Nome = u.nmCaderno
                }).FirstOrDefault();
            return View(model);
        }

        /// <summary>
        /// Lists active product lines as product cards, 12 per page, ordered by name.
        /// </summary>
        public ActionResult Linhas()
        {
            var model = new LinhaModel();
            DBContext db = new DBContext();
            // Codigo receives the line code as a string, and both Nome and Descricao take the line
            // description.
            model.Nome = Resources.Language.LinhasPelvofen;
            // AsEnumerable: SQLite, SQL Server's stand-in, returns int.ToString() as a number.
            var query = db.tb_LinhaProduto.Where(p => p.idStatus == true).AsEnumerable()
                    .Select(p => new ProdutoModel()
                    {
                        Codigo = p.cdLinhaProduto.ToString(),
                        Nome = p.dsLinhaProduto,
                        Descricao = p.dsLinhaProduto,
                        Imagem = p.dsImagem
                    }).AsQueryable();
            // Paging is the same in every listing below: pg selects the page (default 1), and Skip
            // uses (page - 1) * 12.
            const int TAMANHO_PAGINA = 12;

            model.Pagina = 1;
            if (!string.IsNullOrEmpty(Request.QueryString["pg"]))
            {
                // pg must parse as an int. int.Parse throws on a non-numeric value.
                model.Pagina = int.Parse(Request.QueryString["pg"]);
            }
            model.TotalProdutos = query.Count();
            // This is ceiling division. With 25 items, (25 + 11) / 12 = 3 pages, and 0 items give
            // 0 pages.
            model.TotalPaginas = (model.TotalProdutos + TAMANHO_PAGINA - 1) / TAMANHO_PAGINA;
            // The query is enumerated twice, once for Count and once here. After AsEnumerable both
            // passes run in memory, and each one re-reads the lines from the database.
            model.ListaProdutos = query.OrderBy(u => u.Nome)
                .Skip((model.Pagina - 1) * TAMANHO_PAGINA)
                .Take(TAMANHO_PAGINA).ToList();

            return View(model);
        }

        /// <summary>
        /// Lists the products of one product line. The line's code and name come from
        /// tb_LinhaProduto when the id exists.
        /// </summary>
        public ActionResult Linha(int id)
        {
            LinhaModel model = new LinhaModel();
            // If no line matches, model.Codigo keeps its default value, and that value is what
            // filters the products below.
            var linha = db.tb_LinhaProduto.Where(u => u.cdLinhaProduto == id).FirstOrDefault();
            if (linha != null)
            {
                model.Codigo = linha.cdLinhaProduto;
                model.Nome = linha.dsLinhaProduto;
            }
            // Only the line filter is set. The caderno and status filters inside BuscaProdutos
            // still apply.
            var query = BuscaProdutos(null, null, model.Codigo, null, null);

            const int TAMANHO_PAGINA = 12;

            model.Pagina = 1;
            if (!string.IsNullOrEmpty(Request.QueryString["pg"]))
            {
                model.Pagina = int.Parse(Request.QueryString["pg"]);
            }
            model.TotalProdutos = query.Count();
            model.TotalPaginas = (model.TotalProdutos + TAMANHO_PAGINA - 1) / TAMANHO_PAGINA;
            model.ListaProdutos = query.OrderBy(u => u.Nome)
                .Skip((model.Pagina - 1) * TAMANHO_PAGINA)
                .Take(TAMANHO_PAGINA).ToList();

            return View(model);
        }

        /// <summary>
        /// Lists the products of an active category. The category filter is expanded to
        /// sub-categories inside BuscaProdutos.
        /// </summary>
        public ActionResult Categoria(int id)
        {
            CategoriaModel model = new CategoriaModel();
            // Inactive or missing categories leave IDCategoria and Nome at their defaults.
            var cat = db.tb_Categoria.Where(u => u.cdCategoria == id && u.idStatus == true).FirstOrDefault();
            if (cat != null)
            {
                model.IDCategoria = cat.cdCategoria;
                model.Nome = cat.nmCategoria;
            }
            // For example, with page 2 and 30 matching products, the view receives products 13 to
            // 24 by name and TotalPaginas is 3.
            var query = BuscaProdutos(null, model.IDCategoria, null, null, null);

            const int TAMANHO_PAGINA = 12;

            model.Pagina = 1;
            if (!string.IsNullOrEmpty(Request.QueryString["pg"]))
            {
                model.Pagina = int.Parse(Request.QueryString["pg"]);
            }
            model.TotalProdutos = query.Count();
            model.TotalPaginas = (model.TotalProdutos + TAMANHO_PAGINA - 1) / TAMANHO_PAGINA;
            model.ListaProdutos = query.OrderBy(u => u.Nome)
                .Skip((model.Pagina - 1) * TAMANHO_PAGINA)
                .Take(TAMANHO_PAGINA).ToList();

            return View(model);
        }

        /// <summary>
        /// Lists products whose catalogue price differs from their own base price. The list uses
        /// the shared ListaProdutos view.
        /// </summary>
        public ActionResult Promocoes()
        {
            CategoriaModel model = new CategoriaModel();
            model.Nome = Ecommerce.Resources.Language.Promocoes;
            // model.IDCategoria is never set here, so whatever default it has is passed as the
            // category. For example, a product with ValorProduto 50 and ValorRM 40 is kept, while
            // 40 and 40 is dropped.
            var query = BuscaProdutos(null, model.IDCategoria, null, null, null)
                .Where(u => u.ValorProduto != u.ValorRM);

            const int TAMANHO_PAGINA = 12;

            model.Pagina = 1;
            if (!string.IsNullOrEmpty(Request.QueryString["pg"]))
            {
                model.Pagina = int.Parse(Request.QueryString["pg"]);
            }
            model.TotalProdutos = query.Count();
            model.TotalPaginas = (model.TotalProdutos + TAMANHO_PAGINA - 1) / TAMANHO_PAGINA;
            model.ListaProdutos = query.OrderBy(u => u.Nome)
                .Skip((model.Pagina - 1) * TAMANHO_PAGINA)
                .Take(TAMANHO_PAGINA).ToList();

            return View("ListaProdutos", model);
        }

        /// <summary>
        /// Renders the promotions that GerenciaPromocoes computes for the session cart.
        /// </summary>
        public PartialViewResult PromocoesAtivas()
        {
            try
            {
                var car = new CarrinhoModel();
                var carrinho = car.BuscaCarrinhoSessao(ssn);
                var model = new PromocaoModel().GerenciaPromocoes(db, carrinho);
                return PartialView("PromocoesAtivas", model);
            }
            catch (Exception e)
            {
                Classes.Logger.GravarLogErro(e);
                // The error is logged, then rethrown unchanged, so the partial request still
                // fails.
                throw;
            }
        }

        /// <summary>
        /// Lists products whose launch window contains the current time. The same pattern is used
        /// by MaisVendidos and Especiais with their own date pairs.
        /// </summary>
        public ActionResult Lancamentos()
        {
            CategoriaModel model = new CategoriaModel();
            model.Nome = Ecommerce.Resources.Language.Lancamentos;
            // The current time is read once, so both bounds are compared against the same instant.
            DateTime hoje = Settings.DateTimeNow;
            // Both bounds are inclusive. A product whose start or end date is null fails the
            // comparison and is left out.
            var query = BuscaProdutos(null, model.IDCategoria, null, null, null)
                .Where(u => u.DataInicioLancamento <= hoje && u.DataTerminoLancamento >= hoje);

            const int TAMANHO_PAGINA = 12;

            model.Pagina = 1;
            if (!string.IsNullOrEmpty(Request.QueryString["pg"]))
            {
                model.Pagina = int.Parse(Request.QueryString["pg"]);
            }
            model.TotalProdutos = query.Count();
            model.TotalPaginas = (model.TotalProdutos + TAMANHO_PAGINA - 1) / TAMANHO_PAGINA;
            model.ListaProdutos = query.OrderBy(u => u.Nome)
                .Skip((model.Pagina - 1) * TAMANHO_PAGINA)
                .Take(TAMANHO_PAGINA).ToList();

            return View("ListaProdutos", model);
        }

        /// <summary>
        /// Lists products inside their best-seller date window, inclusive at both ends, paged 12 at
        /// a time.
        /// </summary>
        public ActionResult MaisVendidos()
        {
            CategoriaModel model = new CategoriaModel();
            model.Nome = Ecommerce.Resources.Language.MaisVendidos;
            DateTime hoje = Settings.DateTimeNow;
            // The time comes from Settings.DateTimeNow rather than DateTime.Now.
            var query = BuscaProdutos(null, model.IDCategoria, null, null, null)
                .Where(u => u.DataInicioMaisVendidos <= hoje && u.DataTerminoMaisVendidos >= hoje);

            const int TAMANHO_PAGINA = 12;

            model.Pagina = 1;
            if (!string.IsNullOrEmpty(Request.QueryString["pg"]))
            {
                model.Pagina = int.Parse(Request.QueryString["pg"]);
            }
            model.TotalProdutos = query.Count();
            model.TotalPaginas = (model.TotalProdutos + TAMANHO_PAGINA - 1) / TAMANHO_PAGINA;
            model.ListaProdutos = query.OrderBy(u => u.Nome)
                .Skip((model.Pagina - 1) * TAMANHO_PAGINA)
                .Take(TAMANHO_PAGINA).ToList();

            return View("ListaProdutos", model);
        }

        /// <summary>
        /// Lists products inside their "especial" date window, inclusive at both ends, paged 12 at
        /// a time.
        /// </summary>
        public ActionResult Especiais()
        {
            CategoriaModel model = new CategoriaModel();
            model.Nome = Ecommerce.Resources.Language.Especial;
            DateTime hoje = Settings.DateTimeNow;
            // The filter is the same as in Lancamentos, but uses dtInicioEspecial and
            // dtTerminoEspecial.
            var query = BuscaProdutos(null, model.IDCategoria, null, null, null)
                .Where(u => u.DataInicioEspecial <= hoje && u.DataTerminoEspecial >= hoje);

            const int TAMANHO_PAGINA = 12;

            model.Pagina = 1;
            if (!string.IsNullOrEmpty(Request.QueryString["pg"]))
            {
                model.Pagina = int.Parse(Request.QueryString["pg"]);
            }
            model.TotalProdutos = query.Count();
            model.TotalPaginas = (model.TotalProdutos + TAMANHO_PAGINA - 1) / TAMANHO_PAGINA;
            model.ListaProdutos = query.OrderBy(u => u.Nome)
                .Skip((model.Pagina - 1) * TAMANHO_PAGINA)
                .Take(TAMANHO_PAGINA).ToList();

            return View("ListaProdutos", model);
        }

        /// <summary>
        /// Shows one product with its breadcrumb, approved comments, similar products and active
        /// promotions. When the code is not in the session's caderno, the view gets no model.
        /// </summary>
        public ActionResult Produto(string id)
        {
            // This local context serves the breadcrumb, comments and promotions, while
            // BuscaProdutos uses the shared db.
            DBContext db = new DBContext();
            ProdutoModel model = BuscaProdutos(id, null, null, null, null).FirstOrDefault();
            if (model != null)
            {
                int cat = 0;
                // A cat query parameter overrides the product's own category for the breadcrumb.
                // It must parse as an int.
                if (!string.IsNullOrEmpty(Request.QueryString["cat"]))
                {
                    cat = int.Parse(Request.QueryString["cat"]);
                }
                else
                {
                    // A product with no category gives 0, which skips the breadcrumb entirely.
                    cat = model.IDCategoria ?? 0;
                }
                if (cat > 0)
                {
                    // ToList never returns null, so the null check below always passes.
                    var categorias = db.fnBuscaCategoriasSuperioresVitrine(cat).ToList();
                    if (categorias != null)
                    {
                        model.ListaMigalha = new List<ProdutoModel.Migalha>();
                        // The parent categories are sorted by descending Ordem to give the
                        // breadcrumb order.
                        foreach (var item in categorias.OrderByDescending(u => u.Ordem))
                        {
                            ProdutoModel.Migalha mig = new ProdutoModel.Migalha();
                            mig.ID = item.cdCategoria;
                            mig.Nome = item.nmCategoria;
                            model.ListaMigalha.Add(mig);
                        }
                    }
                }
                // Only comments with idStatus 1 are listed. SalvarComentario stores new comments
                // with that same status.
                model.ListaComentarios = db.tb_ProdutoComentario
                    .Where(c => c.cdProduto == model.Codigo && c.idStatus == 1)
                    .Select(c => new ProdutoModel.Comentario()
                    {
                        Nome = c.Nome,
                        Email = c.Email,
                        Mensagem = c.Mensagem,
                        Data = c.dtCriacao
                    }).ToList();
                // Tags holds ';'-separated product codes. At most 8 of those products, within the
                // same caderno, are shown as similar.
                if (!string.IsNullOrEmpty(model.Tags))
                {
                    model.ListaSimilares = BuscaProdutos(null, null, null, null, model.Tags).Take(8).ToList();
                }
                // Promotions are computed against the current session cart, as in PromocoesAtivas.
                var carrinho = new CarrinhoModel().BuscaCarrinhoSessao(ssn);
                model.ListaPromocoes = new PromocaoModel().GerenciaPromocoes(db, carrinho);
                return View(model);
            }
            else
            {
                return View();
            }
        }

        /// <summary>
        /// Searches by text across product code, name and description, and shows a single
        /// breadcrumb entry holding the search text.
        /// </summary>
        public ActionResult Busca(string id)
        {
            CategoriaModel model = new CategoriaModel();
            model.IDCategoria = 0;
            model.Nome = "Pesquisa";
            if (!string.IsNullOrEmpty(id))
            {
                // URL-safe markers are restored: "_" becomes "/" and "@" becomes "+". For example,
                // "AB_12@X" becomes "AB/12+X".
                id = id.Replace("_", "/").Replace("@", "+");
            }
            // This passes through busca, not cdProduto, so BuscaProdutos does not repeat the
            // underscore replacement.
            var query = BuscaProdutos(null, null, null, id, null);

            const int TAMANHO_PAGINA = 12;

            model.Pagina = 1;
            if (!string.IsNullOrEmpty(Request.QueryString["pg"]))
            {
                model.Pagina = int.Parse(Request.QueryString["pg"]);
            }
            model.TotalProdutos = query.Count();
            model.TotalPaginas = (model.TotalProdutos + TAMANHO_PAGINA - 1) / TAMANHO_PAGINA;
            model.ListaProdutos = query.OrderBy(u => u.Nome)
                .Skip((model.Pagina - 1) * TAMANHO_PAGINA)
                .Take(TAMANHO_PAGINA).ToList();
            // ID 0 marks the breadcrumb entry as the search term rather than a category.
            model.ListaMigalha = new List<CategoriaModel.Migalha>();
            model.ListaMigalha.Add(new CategoriaModel.Migalha()
            {
                ID = 0,
                Nome = id
            });
            return View("ListaProdutos", model);
        }

        /// <summary>
        /// Returns a deferred query over active, non-suggestion products that belong to the session
        /// cart's caderno. Every non-null or non-empty argument adds an AND filter. Nothing runs
        /// until the caller counts or lists the result, and each enumeration queries the database
        /// again.
        /// </summary>
        public IQueryable<ProdutoModel> BuscaProdutos(string cdProduto, int? cdCategoria, int? cdLinhaProduto, string busca, string tags)
        {
            // The cart supplies the caderno and the client type, which the query captures for
            // filtering and pricing.
            var carrinho = new CarrinhoModel().BuscaCarrinhoSessao(ssn);
            List<ProdutoModel> produtos = new List<ProdutoModel>();
            List<int> subCategorias = new List<int>();
            List<string> codigosSimilares = new List<string>();
            if (cdCategoria != null)
            {
                // These codes replace the single category, so products in any returned category
                // match. The list is sent to SQL as an IN filter.
                subCategorias = db.fnBuscaCategoriasInferioresVitrine(cdCategoria)
                    .Select(u => (int)u.cdCategoria).ToList();
            }
            if (!string.IsNullOrEmpty(tags)){
                // For example, "A1;B2" gives ["A1", "B2"], and only those product codes pass the
                // tags filter.
                codigosSimilares = tags.Split(';').ToList();
            }
            if (!string.IsNullOrEmpty(cdProduto))
            {
                // Product codes carry "/" as "_" in URLs, so the code is restored before the exact
                // match.
                cdProduto = cdProduto.Replace("_", "/");
            }

            // A product matches a catalogue item either as its product or as its kit. The result
            // has one row per matching item, so a product can appear more than once.
            return (from p in db.tb_Produto
                    from pc in db.tb_CadernoItem
                    where p.cdProduto == pc.cdProduto || p.cdProduto == pc.cdKit
                    where p.idStatus == true
                    && p.idSugestaoAtivacao == false
                    && pc.cdCaderno == carrinho.cdCaderno
                    && (string.IsNullOrEmpty(busca)
                        || p.cdProduto.Contains(busca) 
                        || p.dsProduto.Contains(busca) 
                        || p.nmProduto.Contains(busca))
                    && (cdCategoria == null 
                        || (cdCategoria != null && subCategorias.Contains((int)p.cdCategoria)))
                    && (string.IsNullOrEmpty(cdProduto) || p.cdProduto == cdProduto)
                    && (cdLinhaProduto == null || p.cdLinhaProduto == cdLinhaProduto)
                    && (codigosSimilares.Count == 0 || codigosSimilares.Contains(p.cdProduto))
                    select new ProdutoModel
                    {
                        // ValorRM is the distributor price for distributor clients. Other clients
                        // get the item's initial price, or the distributor price when that initial
                        // price is 0. For example, initial 50 and distributor 40 give 50 for a
                        // retail client and 40 for a distributor, while initial 0 gives 40 to
                        // both. Unidade, Desconto and MediaRating (5 * 10 = 50) are fixed values.
                        ID = pc.cdCadernoItem,
                        IDCategoria = p.cdCategoria,
                        Codigo = p.cdProduto,
                        Nome = p.nmProduto,
                        Descricao = p.dsProduto,
                        Imagem = p.dsImagem,
                        Linha = p.tb_LinhaProduto.dsLinhaProduto,
                        Peso = p.nrPeso,
                        ValorRM = (carrinho.cdTipoCliente == (int)TipoCliente.distribuidor ? pc.vlPrecoDistribuidor : (pc.vlPrecoInicial == 0 ? pc.vlPrecoDistribuidor : pc.vlPrecoInicial)),
                        ValorProduto = p.vlPrecoInicial,
                        Pontos = pc.qtPontos,
                        DataInicioEspecial = p.dtInicioEspecial,
                        DataTerminoEspecial = p.dtTerminoEspecial,
                        DataInicioLancamento = p.dtInicioLancamento,
                        DataTerminoLancamento = p.dtTerminoLancamento,
                        DataInicioMaisVendidos = p.dtInicioMaisVendidos,
                        DataTerminoMaisVendidos = p.dtTerminoMaisVendidos,
                        Tags = p.dsIDRelacionados,
                        ListaInfo = p.tb_ProdutoInfo.Where(i => i.idStatus == true).OrderBy(i => i.nrOrdem).Select(i => new ProdutoModel.Info
                        {
                            ID = i.cdProdutoInfo,
                            Nome = i.nmInfo,
                            Descricao = i.dsInfo
                        }).ToList(),
                        Unidade = "UN",
                        Desconto = 0,
                        MediaRating = 5 * 10
                    });
        }

        /// <summary>
        /// Returns active categories up to the given level, in path order. A failure is logged and
        /// yields an empty list.
        /// </summary>
        public List<MenuVerticalModel> BuscaCategorias(int? nivel = 99)
        {
            List<MenuVerticalModel> retorno = new List<MenuVerticalModel>();
            try
            {
                // The stored procedure runs on a separate DBPelvofenParaguai context with root "/"
                // and the requested level. dsCaminhoOrdem gives parents before their children.
                retorno = (from u in new DBPelvofenParaguai().spBuscaCategoriasProduto("/", nivel, null)
                            where u.idStatus == true
                            orderby u.dsCaminhoOrdem
                            select new MenuVerticalModel()
                            {
                                ID = (int)u.cdCategoria,
                                Nivel = (int)u.nrNivel,
                                IDCategoriaSuperior = u.cdCategoriaMae,
                                Nome = u.nmCategoria,
                                Caminho = u.dsCaminho
                            }).ToList();
            }
            catch (Exception e) { 
                // The exception is swallowed here, so callers cannot tell a failure from having no
                // categories.
                Logger.GravarLogErro(e, null);
            }
            return retorno;
        }

        /// <summary>
        /// Returns active product lines sorted by description, with no image. Errors are logged and
        /// an empty list is returned.
        /// </summary>
        public List<LinhaModel> BuscaLinhas()
        {
            List<LinhaModel> retorno = new List<LinhaModel>();
            try
            {
                var db = new DBPelvofenParaguai();
                retorno = (from u in db.tb_LinhaProduto
                           where u.idStatus == true
                           orderby u.dsLinhaProduto
                           select new LinhaModel()
                           {
                               Codigo = u.cdLinhaProduto,
                               Nome = u.dsLinhaProduto,
                               Imagem = null
                           }).ToList();
            }
            catch (Exception e)
            {
                Logger.GravarLogErro(e, null);
            }
            return retorno;
        }

        /// <summary>
        /// Builds the home page model from the session cart's caderno: banners, three top-10
        /// product strips, product lines, and the current catalogue image with its banners.
        /// </summary>
        public HomeModel BuscaModelInicial()
        {
            var carrinho = new CarrinhoModel().BuscaCarrinhoSessao(ssn);
            HomeModel model = new HomeModel();

            // Only active banners are included, ordered by nrOrdem.
            model.listaBanners = db.tb_Banner.Where(u => u.idStatus == true).OrderBy(u => u.nrOrdem).ToList();

            var hoje = Classes.Settings.DateTimeNow;
            // Up to 10 launches are listed, newest start date first. Unlike BuscaProdutos, items
            // match on cdProduto only (not kits), and ValorProduto is taken from the catalogue
            // item's initial price.
            model.listaLancamentos = (from u in db.tb_Produto
                                          from c in db.tb_CadernoItem
                                          where u.cdProduto == c.cdProduto
                                          && c.cdCaderno == carrinho.cdCaderno
                                          && u.idStatus == true
                                          && (u.idSugestaoAtivacao == false)
                                          && (u.dtInicioLancamento <= hoje && u.dtTerminoLancamento >= hoje)
                                          orderby u.dtInicioLancamento descending
                                          select new ProdutoModel()
                                          {
                                              Codigo = u.cdProduto,
                                              Nome = u.nmProduto,
                                              Imagem = u.dsImagem,
                                              Linha = u.tb_LinhaProduto.dsLinhaProduto,
                                              ValorRM = (carrinho.cdTipoCliente == (int)TipoCliente.distribuidor
                                                            ? c.vlPrecoDistribuidor
                                                            : (c.vlPrecoInicial == 0
                                                               ? c.vlPrecoDistribuidor
                                                               : c.vlPrecoInicial)),
                                              ValorProduto = c.vlPrecoInicial,
                                              Pontos = c.qtPontos,
                                              Desconto = 0,
                                              DataInicioEspecial = u.dtInicioEspecial,
                                              DataTerminoEspecial = u.dtTerminoEspecial,
                                              DataInicioLancamento = u.dtInicioLancamento,
                                              DataTerminoLancamento = u.dtTerminoLancamento,
                                              DataInicioMaisVendidos = u.dtInicioMaisVendidos,
                                              DataTerminoMaisVendidos = u.dtTerminoMaisVendidos
                                          }).Take(10).ToList();

            // This has the same shape as the launches list, using the best-seller window and
            // ordered by the latest best-seller start date.
            model.listaMaisVendidos = (from u in db.tb_Produto
                                            from c in db.tb_CadernoItem
                                            where u.cdProduto == c.cdProduto
                                            && c.cdCaderno == carrinho.cdCaderno
                                            && u.idStatus == true
                                            && (u.idSugestaoAtivacao == false)
                                            && (u.dtInicioMaisVendidos <= hoje && u.dtTerminoMaisVendidos >= hoje)
                                            orderby u.dtInicioMaisVendidos descending
                                            select new ProdutoModel()
                                            {
                                                Codigo = u.cdProduto,
                                                Nome = u.nmProduto,
                                                Imagem = u.dsImagem,
                                                Linha = u.tb_LinhaProduto.dsLinhaProduto,
                                                ValorRM = (carrinho.cdTipoCliente == (int)TipoCliente.distribuidor
                                                            ? c.vlPrecoDistribuidor
                                                            : (c.vlPrecoInicial == 0
                                                               ? c.vlPrecoDistribuidor
                                                               : c.vlPrecoInicial)),
                                                ValorProduto = c.vlPrecoInicial,
                                                Pontos = c.qtPontos,
                                                Desconto = 0,
                                                DataInicioEspecial = u.dtInicioEspecial,
                                                DataTerminoEspecial = u.dtTerminoEspecial,
                                                DataInicioLancamento = u.dtInicioLancamento,
                                                DataTerminoLancamento = u.dtTerminoLancamento,
                                                DataInicioMaisVendidos = u.dtInicioMaisVendidos,
                                                DataTerminoMaisVendidos = u.dtTerminoMaisVendidos
                                            }).Take(10).ToList();

            // This has the same shape again, using the especial window and ordered by the latest
            // especial start date.
            model.listaEspeciais = (from u in db.tb_Produto
                                         from c in db.tb_CadernoItem
                                         where u.cdProduto == c.cdProduto
                                         && c.cdCaderno == carrinho.cdCaderno
                                         && u.idStatus == true
                                         && (u.idSugestaoAtivacao == false)
                                         && (u.dtInicioEspecial <= hoje && u.dtTerminoEspecial >= hoje)
                                         orderby u.dtInicioEspecial descending
                                         select new ProdutoModel()
                                         {
                                             Codigo = u.cdProduto,
                                             Nome = u.nmProduto,
                                             Imagem = u.dsImagem,
                                             Linha = u.tb_LinhaProduto.dsLinhaProduto,
                                             ValorRM = (carrinho.cdTipoCliente == (int)TipoCliente.distribuidor
                                                            ? c.vlPrecoDistribuidor
                                                            : (c.vlPrecoInicial == 0
                                                               ? c.vlPrecoDistribuidor
                                                               : c.vlPrecoInicial)),
                                             ValorProduto = c.vlPrecoInicial,                                             
                                             Pontos = c.qtPontos,
                                             Desconto = 0,
                                             DataInicioEspecial = u.dtInicioEspecial,
                                             DataTerminoEspecial = u.dtTerminoEspecial,
                                             DataInicioLancamento = u.dtInicioLancamento,
                                             DataTerminoLancamento = u.dtTerminoLancamento,
                                             DataInicioMaisVendidos = u.dtInicioMaisVendidos,
                                             DataTerminoMaisVendidos = u.dtTerminoMaisVendidos
                                         }).Take(10).ToList();

            // All active product lines are listed, with an empty description.
            model.listaLinhas = (from u in db.tb_LinhaProduto
                                 where u.idStatus == true
                                 orderby u.dsLinhaProduto
                                 select new LinhaModel()
                                 {
                                     Codigo = u.cdLinhaProduto,
                                     Nome = u.dsLinhaProduto,
                                     Descricao = "",
                                     Imagem = u.dsImagem
                                 }).ToList();

            // Returns null when the cart's caderno has no row.
            model.PelvofenManiaAtual = db.tb_Caderno.Where(u => u.cdCaderno == carrinho.cdCaderno).Select(u => u.dsImagem).FirstOrDefault();
            // Each path is built as "<caderno code>/<image>". For example, caderno 7 with image
            // "a.jpg" gives "7/a.jpg".
            model.listaPelvofenManiaBanners = db.tb_CadernoImagem.Where(u => u.cdCaderno == carrinho.cdCaderno).OrderBy(u => u.nrOrdem).Select(u => u.cdCaderno + "/" + u.dsImagem).ToList();

            return model;
        }

        /// <summary>
        /// Refreshes the stored session so it does not expire. It returns JSON true on success, or
        /// false after logging an error.
        /// </summary>
        public JsonResult keepsession()
        {
            try
            {
                // Buscar(true) is read and saved back at once, so the session is rewritten.
                Sessao.Salvar(Sessao.Buscar(true));
                return Json(true, JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                Classes.Logger.GravarLogErro(e);
                return Json(false, JsonRequestBehavior.AllowGet);
            }
        }

        #region [ Funções AJAX ]
        /// <summary>
        /// Returns active distribution centres whose main address falls inside the area around the
        /// given point. The result is wrapped in Retorno, and any error becomes setErro with the
        /// exception message.
        /// </summary>
        public JsonResult BuscaPromotores(double? latitude, double? longitude)
        {
            Retorno<object> retorno = new Retorno<object>();

            try
            {
                // Both coordinates are required. The thrown message reaches the client through the
                // catch below.
                if (!latitude.HasValue || !longitude.HasValue)
                {
                    throw new Exception("Não foi possível identificar sua localização.");
                }

                var pontoBuscado = new Classes.Maps.Ponto
                {
                    Latitude = (double)latitude,
                    Longitude = (double)longitude
                };

                // Only the PontoMin/PontoMax corners of the area are used. Both comparisons are
                // strict, so an address exactly on the edge is excluded.
                var area = Classes.Maps.DefinirAreaLimitada(pontoBuscado);

                // The shared db field is replaced by this new context, which is disposed at the
                // end of the block. Both tables are loaded whole and joined in memory.
                using (db = new DBContext())
                {
                    // AsEnumerable: SQLite, SQL Server's stand-in, has no OUTER APPLY for the address lookup.
                    var promotores = (from u in db.tb_CentroDistribuicao.AsEnumerable()
                                      join e in db.tb_Endereco.AsEnumerable() on u.cdCentroDistribuicao equals e.cdCentroDistribuicao
                                      where u.idStatus == true
                                      && e.idPrincipal == true
                                      && (e.latitude > area.PontoMin.Latitude && e.latitude < area.PontoMax.Latitude)
                                      && (e.longitude > area.PontoMin.Longitude && e.longitude < area.PontoMax.Longitude)
                                      select new
                                      {
                                          // Endereco runs one district and department lookup per
                                          // matched centre. It is null when the address's district
                                          // has no row.
                                          Codigo = u.cdCentroDistribuicao,
                                          Nome = u.nmCentroDistribuicao,
                                          FoneRes = u.nrFoneRes,
                                          FoneCom = u.nrFoneCom,
                                          FoneCel = u.nrFoneCel,
                                          Endereco = (from d in db.tb_Distrito
                                                      join de in db.tb_Departamento on d.cdDepartamento equals de.cdDepartamento
                                                      where d.cdDistrito == e.cdDistrito
                                                      select new
                                                      {
                                                          Endereco = e.dsEndereco,
                                                          Distrito = d.nmDistrito,
                                                          Departamento = de.nmDepartamento,
                                                          Latitude = e.latitude,
                                                          Longitude = e.longitude
                                                      }).FirstOrDefault()
                                      }
                                 ).ToList();

                    // Success is set before the list is attached, and only when the query
                    // completed.
                    retorno.setSucesso();
                    retorno.Object = promotores;
                }
            }
            catch (Exception e)
            {
                retorno.setErro(e.Message);
            }

            return Json(retorno, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Stores a visitor comment for a product with the caller's IP and the current time. The
        /// JSON result reports success, or the exception message.
        /// </summary>
        public JsonResult SalvarComentario(Ecommerce.Models.ProdutoModel.Comentario model)
        {
            Retorno<object> retorno = new Retorno<object>();
            try
            {
                tb_ProdutoComentario c = new tb_ProdutoComentario();
                c.cdProduto = model.cdProduto;
                c.Nome = model.Nome;
                c.Email = model.Email;
                c.Mensagem = model.Mensagem;
                c.nrIP = Util.IP();
                // Status 1 is the value Produto filters on, so the comment is listed immediately.
                c.idStatus = 1;
                c.dtCriacao = Settings.DateTimeNow;

                // SaveChanges on the shared db persists only this insert, plus any other pending
                // changes tracked by the same context.
                db.tb_ProdutoComentario.Add(c);
                db.SaveChanges();
                retorno.setSucesso();
            }
            catch (Exception e)
            {
                retorno.setErro(e.Message);
            }
            return Json(retorno, JsonRequestBehavior.AllowGet);
        }
        #endregion
    }
}
