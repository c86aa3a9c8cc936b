/*
 * End-to-end tests of the store-A site, driven through AppFixture's Browser. They check rendered
 * HTML, JSON answers and redirect targets, and they read and change the StoreA database directly
 * through AppFixture.Sql. Tests sign in with Entrar, take activation and reset tokens out of
 * e-mails queued in tb_Email, and rebuild form posts from page HTML with Formulario and Pares.
 * Several tests change seed rows inside try blocks and write fixed values back in finally. Others
 * cancel the carts they filled or change a password back, because later tests sign in with the
 * same accounts and read the same rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Ecommerce.Tests
{
    /// <summary>
    /// Being in the "app" xUnit collection keeps these tests from running in parallel with the
    /// other classes in that collection, which matters because they edit rows that other tests
    /// read.
    /// </summary>
    [Collection("app")]
    public class StoreATests
    {
        private readonly AppFixture app;

        public StoreATests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Signs in on a fresh browser through the JSON login action. The calling test fails at
        /// once unless the answer reports no error, so the browser that is returned already carries
        /// the signed-in session.
        /// </summary>
        private static Browser Entrar(AppFixture app, string usuario, string senha)
        {
            var b = app.NewBrowser();
            Assert.Contains("\"Error\":false", Browser.Text(b.Post("/Login/autenticar", "Usuario", usuario, "Senha", senha)));
            return b;
        }

        /// <summary>
        /// Returns the body of the newest queued e-mail (the highest cdEmail) for the given address
        /// whose subject starts with assunto. The LIKE prefix lets callers pass only the start of a
        /// subject. Both arguments are pasted into the SQL text, so they must not contain a single
        /// quote.
        /// </summary>
        private static string Email(string destino, string assunto) =>
            AppFixture.Sql("StoreA", "select dsCorpo from tb_Email where emailDestino = '" + destino + "' and dsAssunto like '" + assunto + "%' order by cdEmail desc limit 1");

        /// <summary>
        /// Takes the text after caminho plus a slash, up to the next double quote or '&lt;', which
        /// is where a link ends inside an href or in element text. When the body holds no such
        /// link, the failed match gives an empty string.
        /// </summary>
        private static string Token(string corpo, string caminho) => Regex.Match(corpo, caminho + "/([^\"<]+)").Groups[1].Value;

        /// <summary>What a form of the page posts: each named input's value and each select's chosen option.</summary>
        private static Dictionary<string, string> Formulario(string html, string id)
        {
            // The lazy match stops at the first </form> after the opening tag. An id that is not
            // on the page yields an empty string, and so an empty dictionary.
            string form = Regex.Match(html, "<form id=\"" + id + "\"[\\s\\S]*?</form>").Value;
            var campos = new Dictionary<string, string>();
            // Only inputs whose name attribute comes right before their value attribute are read,
            // so an input with value written before name is skipped. When two inputs share a name,
            // the later one overwrites the earlier.
            foreach (Match m in Regex.Matches(form, "<input[^>]* name=\"([^\"]+)\" value=\"([^\"]*)\""))
            {
                campos[m.Groups[1].Value] = m.Groups[2].Value;
            }
            foreach (Match m in Regex.Matches(form, "<select[^>]* name=\"([^\"]+)\"[^>]*>([\\s\\S]*?)</select>"))
            {
                // The option's value attribute is optional in the pattern. Group 1 holds the value
                // when present, group 2 holds the remaining attributes that are searched for
                // selected, and group 3 holds the option text.
                var opcoes = Regex.Matches(m.Groups[2].Value, "<option(?: value=\"([^\"]*)\")?([^>]*)>([^<]*)<").Cast<Match>().ToList();
                // When no option is marked selected, the first one is used, as a browser would
                // post it. A select with no options at all makes First throw.
                var opcao = opcoes.FirstOrDefault(o => o.Groups[2].Value.Contains("selected")) ?? opcoes.First();
                campos[m.Groups[1].Value] = opcao.Groups[1].Success ? opcao.Groups[1].Value : opcao.Groups[3].Value;
            }
            return campos;
        }

        /// <summary>
        /// Flattens the fields into alternating name and value entries, the argument shape
        /// Browser.Post takes after the path. For example, {a: 1, b: 2} becomes a, 1, b, 2.
        /// </summary>
        private static string[] Pares(Dictionary<string, string> campos) => campos.SelectMany(c => new[] { c.Key, c.Value }).ToArray();

        [Fact]
        public void HomeShowsBannersProductListsLinesAndTheCategoryMenu()
        {
            string home = app.NewBrowser().Page("/");
            Assert.Contains("Nueva Línea Capilar", home);
            Assert.Contains("Shampoo Nutritivo", home);
            Assert.Contains("Acondicionador Reparador", home);
            Assert.Contains("Crema Facial Hidratante", home);
            Assert.Contains("caderno-2026.jpg", home);
            // Menu: the tree in order with its levels; the inactive category is left out.
            int raiz = home.IndexOf("class=\"nivel-1\"><a href=\"/Categoria/1/"), cabelo = home.IndexOf("class=\"nivel-2\"><a href=\"/Categoria/2/"),
                shampoo = home.IndexOf("class=\"nivel-3\"><a href=\"/Categoria/3/"), pele = home.IndexOf("class=\"nivel-2\"><a href=\"/Categoria/5/");
            // IndexOf gives -1 for a missing entry. Requiring raiz >= 0 and then each later
            // position to be larger than the one before also requires every deeper level to be
            // present.
            Assert.True(raiz >= 0 && raiz < cabelo && cabelo < shampoo && shampoo < pele, "category menu order");
            Assert.DoesNotContain("Colonias", home);
            Assert.Contains("href=\"/Linha/2/", home);
            Assert.DoesNotContain("Línea Antigua", home);

            // Best sellers take the catalogue's price rule (no initial price: the distributor's),
            // and specials come newest special first.
            try
            {
                // Zeroing the initial price of catalogue item 2 and opening special and
                // best-seller windows around today for P001 sets up both checks below.
                AppFixture.Sql("StoreA", "update tb_CadernoItem set vlPrecoInicial = 0 where cdCadernoItem = 2; update tb_Produto set dtInicioEspecial = '2019-06-01', dtTerminoEspecial = '2099-12-31', dtInicioMaisVendidos = '2019-01-01' where cdProduto = 'P001'");
                home = app.NewBrowser().Page("/");
                // Each section is cut from its heading to the end of the page, and the best-seller
                // one is cut further at its first </ul>, so the price check sees only that list.
                string maisVendidos = home.Substring(home.IndexOf("<h2>Más vendidos</h2>")), especiais = home.Substring(home.IndexOf("<h2>Especiales</h2>"));
                Assert.Contains("Gs. 48.000", maisVendidos.Substring(0, maisVendidos.IndexOf("</ul>")));
                Assert.True(especiais.IndexOf("Crema Facial") < especiais.IndexOf("Shampoo Nutritivo"), "specials order");
            }
            finally
            {
                // Runs even when an assertion fails, writing fixed values back so that the
                // homepage rows other tests render are not left changed.
                AppFixture.Sql("StoreA", "update tb_CadernoItem set vlPrecoInicial = 65000 where cdCadernoItem = 2; update tb_Produto set dtInicioEspecial = NULL, dtTerminoEspecial = NULL, dtInicioMaisVendidos = NULL where cdProduto = 'P001'");
            }
        }

        [Fact]
        public void ProductListsPageAndFilter()
        {
            var b = app.NewBrowser();
            // Category 1 must list the products of its deeper categories too, such as the shampoo
            // and the face cream, and must leave out the perfume, which belongs to another
            // category.
            string categoria = b.Page("/Categoria/1/cuidado-personal");
            Assert.Contains("Shampoo Nutritivo", categoria);
            Assert.Contains("Crema Facial Hidratante", categoria);
            Assert.DoesNotContain("Perfume Floral", categoria);
            Assert.Contains("Kit Capilar", b.Page("/Linha/1/linea-capilar"));
            Assert.Contains("Shampoo Nutritivo", b.Page("/Site/Lancamentos"));
            Assert.DoesNotContain("Perfume Floral", b.Page("/Site/Lancamentos"));
            Assert.Contains("Acondicionador Reparador", b.Page("/Site/MaisVendidos"));
            Assert.Contains("Crema Facial Hidratante", b.Page("/Site/Especiais"));
            Assert.Contains("Perfume Floral", b.Page("/Site/Busca/Perfume"));
            Assert.Contains("Línea Facial", b.Page("/Site/Linhas?pg=1"));
            // A search with no match still renders the page, with a count of zero.
            Assert.Contains("0 producto(s)", b.Page("/Site/Busca/Nada"));
            Assert.Contains("Promociones", b.Page("/Promocoes"));
        }

        [Fact]
        public void ProductPageShowsBreadcrumbsInfoCommentsAndTakesAComment()
        {
            var b = app.NewBrowser();
            string produto = b.Page("/Produto/P001/shampoo");
            // Each IndexOf starts at the position of the previous find, so the breadcrumb must
            // name the root, then hair, then shampoo, in that order.
            int raiz = produto.IndexOf(">Cuidado Personal<"), cabelo = produto.IndexOf(">Cabello<", raiz), shampoo = produto.IndexOf(">Shampoo<", cabelo);
            Assert.True(raiz >= 0 && cabelo > raiz && shampoo > cabelo, "breadcrumb order");
            Assert.Contains("Modo de uso", produto);
            Assert.Contains("Me dejó el cabello muy suave.", produto);
            Assert.Contains("Acondicionador Reparador", produto);

            var ret = b.Post("/Site/SalvarComentario", "cdProduto", "P003", "Nome", "Rosa", "Email", "rosa@example.com", "Mensagem", "Muy buena crema");
            Assert.Contains("\"Error\":false", Browser.Text(ret));
            string hoje = DateTime.Now.ToString("dd/MM/yyyy");
            // The new comment must show at once on the product page, with the posting date written
            // as dd/MM/yyyy.
            Assert.Contains("<strong>Rosa</strong> (" + hoje + "): Muy buena crema", b.Page("/Produto/P003/crema"));

            // An unknown product code renders the not-found message instead of failing.
            Assert.Contains("Producto no encontrado", b.Page("/Produto/NO-EXISTE/nada"));
            try
            {
                // A product whose category is set to NULL must still render, and the finally block
                // puts category 6 back.
                AppFixture.Sql("StoreA", "update tb_Produto set cdCategoria = NULL where cdProduto = 'P004'");
                Assert.Contains("Perfume Floral", b.Page("/Produto/P004/perfume"));
            }
            finally
            {
                AppFixture.Sql("StoreA", "update tb_Produto set cdCategoria = 6 where cdProduto = 'P004'");
            }
        }

        [Fact]
        public void CataloguesStoreFinderAndIcons()
        {
            var b = app.NewBrowser();
            Assert.Contains("Pelvofen Manía 2026", b.Page("/Site/Catalogos"));
            Assert.Contains("Pelvofen Manía 2026", b.Page("/Site/PelvofenMania"));
            Assert.Contains("buscarPromotores", b.Page("/Lojas"));
            // The given coordinates must return one distribution centre and leave the other out,
            // so the answer is filtered by location and is not the full list.
            string perto = Browser.Json(b.Get("/Site/BuscaPromotores?latitude=-25.30&longitude=-57.60"));
            Assert.Contains("Centro de Distribución Asunción", perto);
            Assert.DoesNotContain("Ciudad del Este", perto);
            // Without coordinates, the JSON carries the could-not-locate message instead of a
            // list.
            Assert.Contains("Não foi possível identificar sua localização.", Browser.Json(b.Get("/Site/BuscaPromotores")));

            // The icon comes back as a PNG recoloured to the requested hex colour. The pixel at
            // (8,8) must be opaque FF0000, and the corner pixel must keep alpha 0, so transparent
            // areas stay transparent.
            var icone = b.Get("/Site/IconColor?image=icone-carrinho.png&color=FF0000");
            Assert.Equal("image/png", icone.Content.Headers.ContentType.MediaType);
            using (var bmp = new Bitmap(new MemoryStream(icone.Content.ReadAsByteArrayAsync().Result)))
            {
                Assert.Equal(Color.FromArgb(255, 255, 0, 0), bmp.GetPixel(8, 8));
                Assert.Equal(0, bmp.GetPixel(0, 0).A);
            }
            // A name that climbs out of the image folder must get 404, never the file's content.
            Assert.Equal(HttpStatusCode.NotFound, b.Get("/Site/IconColor?image=../Web.config").StatusCode);
        }

        [Fact]
        public void ReferralLinkSetsTheStoreAndUnknownUserIsRefused()
        {
            var b = app.NewBrowser();
            // A path that matches a known user sets the referring store in the session and
            // redirects to the home page, which then shows that store's banner. An unknown path
            // goes to the invalid-referral page.
            Assert.Equal("/", Browser.Location(b.Get("/tiendamaria")));
            Assert.Contains("Tienda de María González", b.Page("/"));
            Assert.Equal("/Site/IndicacaoInvalida", Browser.Location(b.Get("/quiennoexiste")));
            Assert.Contains("Usuario no encontrado.", b.Page("/Site/IndicacaoInvalida"));
            // Sair drops the referral from the session, and keepsession answers with the literal
            // text true.
            Assert.DoesNotContain("Tienda de", b.Page("/Site/Sair"));
            Assert.Equal("true", Browser.Text(b.Get("/Site/keepsession")));

            // Signed-in customers who follow the link each get a session and a cart of their own.
            var carlos = Entrar(app, "cliente@pelvofen.example", "Cliente123");
            var maria = Entrar(app, "distribuidor@pelvofen.example", "Distribuidor1");
            carlos.Get("/tiendamaria");
            maria.Get("/tiendamaria");
            // The counts 1 and 0 show that the item went only into the first customer's cart, even
            // though both followed the same store link.
            carlos.Get("/Carrinho/addCarrinhoItem?cdCadernoItem=2&qtItem=1&kitSugestao=false");
            Assert.Equal("1", Browser.Text(carlos.Get("/Carrinho/BuscaQuantidadeItensCarrinho")));
            Assert.Equal("0", Browser.Text(maria.Get("/Carrinho/BuscaQuantidadeItensCarrinho")));
            // Cancelling empties that cart, so later tests that sign in with this account start
            // without its item.
            carlos.Get("/Carrinho/Cancelar");
        }

        [Fact]
        public void SignInChecksThePasswordAndSignOutEndsTheSession()
        {
            var b = app.NewBrowser();
            // A wrong password is answered with the invalid-credentials message inside the JSON.
            Assert.Contains("Usuario o contraseña inválidos.", Browser.Json(b.Post("/Login/autenticar", "Usuario", "distribuidor@pelvofen.example", "Senha", "errada")));
            b = Entrar(app, "distribuidor@pelvofen.example", "Distribuidor1");
            Assert.Contains("Hola, María", b.Page("/"));
            // Once the user is signed in, the registration-confirmed page sends them on to the
            // cart.
            Assert.Equal("/Carrinho", Browser.Location(b.Get("/Login/CadastroConfirmado")));
            Assert.Contains("Ingresar", b.Page("/Login/Sair"));
            Assert.Contains("Ingresar", b.Page("/Login"));

            // The sign-in check is no action of its own: without a password it signs in no one.
            var sem = app.NewBrowser();
            // ValidarAcesso is called with isFacebook=true and no password. The greeting check on
            // the home page confirms that no session was opened.
            sem.Get("/Login/ValidarAcesso?Usuario=cliente@pelvofen.example&isFacebook=true");
            Assert.DoesNotContain("Hola, Carlos", sem.Page("/"));

            // Another user signing in on the same browser takes neither the session nor the cart.
            b = Entrar(app, "distribuidor@pelvofen.example", "Distribuidor1");
            // The item is added while the first account holds the session. After the second
            // account signs in on the same cookies, the count must read 0, not 1.
            b.Get("/Carrinho/addCarrinhoItem?cdCadernoItem=2&qtItem=1&kitSugestao=false");
            Assert.Contains("\"Error\":false", Browser.Text(b.Post("/Login/autenticar", "Usuario", "cliente@pelvofen.example", "Senha", "Cliente123")));
            Assert.Equal("0", Browser.Text(b.Get("/Carrinho/BuscaQuantidadeItensCarrinho")));
        }

        [Fact]
        public void FacebookAndBackOfficeSignIn()
        {
            var b = app.NewBrowser();
            // An unknown Facebook token puts the 400 Bad Request text into the JSON answer, and a
            // known token signs the user in just as the password form does.
            Assert.Contains("(400) Bad Request", Browser.Json(b.Get("/Login/autenticarFB?accessToken=desconocido")));
            Assert.Contains("\"Error\":false", Browser.Text(b.Get("/Login/autenticarFB?accessToken=token-carlos")));
            Assert.Contains("Hola, Carlos", b.Page("/"));

            // The back-office token is the same Crypto encryption applied to a JSON object. The
            // object holds the user id, the password value read straight from tb_Usuario, and an
            // expiry of now, and the test expects that token to be accepted at once.
            string senha = AppFixture.Sql("StoreA", "select dsSenha from tb_Usuario where dsLogin = 'distribuidor@pelvofen.example'");
            string token = new PelvofenUtil.Crypto().Encrypt(Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                userID = "a1b2c3d4-0001-4000-8000-000000000001", userIDAdmin = Guid.Empty, dsSenha = senha,
                dtExpiracao = DateTime.Now, isPedido = false, isMigracaoProposta = false
            }));
            var srm = app.NewBrowser();
            Assert.Equal("/", Browser.Location(srm.Get("/Login/autenticarSRM?token=" + token)));
            Assert.Contains("Hola, María", srm.Page("/"));
            // A token that does not decrypt sends the browser to the sign-out action.
            Assert.Equal("/Login/Sair", Browser.Location(app.NewBrowser().Get("/Login/autenticarSRM?token=invalido")));
        }

        [Fact]
        public void RegistrationActivationAndFirstSignIn()
        {
            var b = app.NewBrowser();
            // The form's own inputs and default select choices are read first, so the post carries
            // every hidden field the page adds, and only the fields set below are overwritten.
            var formulario = Formulario(b.Page("/Cadastro/ClienteFeliz"), "cadastro");
            // These are the lookup calls the registration page relies on. The district list for
            // Central must hold code 2, which is the district posted below.
            Assert.Contains("Gran Asunción", Browser.Json(b.Get("/Cliente/ObterDepartamentos")));
            Assert.Contains("\"cdDistrito\":2,\"nmDistrito\":\"San Lorenzo\"", Browser.Json(b.Get("/Cliente/ListarDistritos?departamento=Central")));
            Assert.Contains("María González", Browser.Json(b.Get("/Cliente/Pesquisar?search=Mar")));
            string sufixo = Guid.NewGuid().ToString("N").Substring(0, 6);
            string email = "ana" + sufixo + "@example.com";
            // Next(100000, 999999) gives six digits, for example 9.123456. With the random e-mail
            // suffix, this keeps the new row clear of rows left by earlier runs, since a repeated
            // registration is refused.
            string cedula = "9." + new Random().Next(100000, 999999);
            // No sponsor chosen: the page takes the random one instead of posting 0.
            string patrocinador = Regex.Match(Browser.Text(b.Get("/Cliente/PesquisaAleatoriaPatrocinador")), "\"cdPatrocinador\":(\\d+)").Groups[1].Value;
            foreach (var campo in new Dictionary<string, string>
            {
                ["model.cdPatrocinador"] = patrocinador, ["model.nmPrimeiroNome"] = "Ana", ["model.nmSobrenome"] = "Sosa",
                ["model.nrIdentidade"] = cedula, ["model.nrRUC"] = "NaN", ["model.dtNascimento"] = "1991-04-05", ["model.cdSexo"] = "2",
                ["model.dsEmail"] = email, ["model.nrFoneCel"] = "0981-222", ["model.nrFoneRes"] = "NaN",
                ["modelEndereco[0].nmDepartamento"] = "Central", ["modelEndereco[0].cdDistrito"] = "2", ["modelEndereco[0].nmDistrito"] = "San Lorenzo",
                ["modelEndereco[0].nmRegiao"] = "Gran Asunción", ["modelEndereco[0].dsEndereco"] = "Calle Sol 5"
            })
            {
                formulario[campo.Key] = campo.Value;
            }
            string[] campos = Pares(formulario);
            // The save answers with the name in upper case, and the identity number is stored
            // without its dot, so 9.123456 becomes 9123456. Posting the same fields a second time
            // must fail.
            Assert.Contains("ANA SOSA", Browser.Json(b.Post("/Cliente/Salvar", campos)));
            Assert.Equal(cedula.Replace(".", ""), AppFixture.Sql("StoreA", "select nrIdentidade from tb_Cliente where dsEmail = '" + email + "'"));
            Assert.Contains("\"Error\":true", Browser.Text(b.Post("/Cliente/Salvar", campos)));
            // A registration still without a password is handed on only to who gives its e-mail and cédula.
            string cliente = AppFixture.Sql("StoreA", "select cdCliente from tb_Cliente where dsEmail = '" + email + "'");
            // The client code alone is refused. With the matching e-mail and identity number
            // added, the check passes.
            Assert.Contains("\"Error\":true", Browser.Text(b.Post("/Cliente/VerificarCadastro", "cdCliente", cliente)));
            Assert.Contains("\"Error\":false", Browser.Text(b.Post("/Cliente/VerificarCadastro", "cdCliente", cliente, "dsEmail", email, "nrIdentidade", cedula)));

            // The activation token is the path segment after AtivacaoCadastro/ in the newest
            // e-mail to the new address whose subject starts with Verifica.
            string ativacao = Token(Email(email, "Verifica"), "AtivacaoCadastro");
            Assert.Contains(email, b.Page("/Site/AtivacaoCadastro/" + ativacao));
            // A five-character password is refused with the eight-character message. The next
            // post, with a longer matching pair, activates the account and queues a welcome e-mail
            // that contains the referral store's path.
            Assert.Contains("8 caracteres", Browser.Json(b.Post("/Login/AtivarCadastro", "dsSenha", "curta", "dsConfirmaSenha", "curta", "tokenAtivacao", ativacao)));
            Assert.Contains("\"Error\":false", Browser.Text(b.Post("/Login/AtivarCadastro", "dsSenha", "Segura123", "dsConfirmaSenha", "Segura123", "tokenAtivacao", ativacao)));
            Assert.Contains("tiendamaria", Email(email, "Bienvenido"));

            var nova = Entrar(app, email, "Segura123");
            Assert.Contains("Hola, ANA", nova.Page("/"));
            // "Mis datos" posts back the address it was given: its date and district name stay.
            string dados = nova.Page("/Cliente/MeusDadosCadastrais");
            Assert.Contains("Calle Sol 5", dados);
            // Posting the page's form back unchanged must succeed. The expected text joins three
            // columns with '|', and the final 1 is the dtCadastro > '2000' test, so the address
            // keeps its registration date.
            Assert.Contains("\"Error\":false", Browser.Text(nova.Post("/Cliente/Salvar", Pares(Formulario(dados, "cadastro")))));
            Assert.Equal("San Lorenzo|Gran Asunción|1", AppFixture.Sql("StoreA", "select e.nmDistrito, e.nmRegiao, e.dtCadastro > '2000' from tb_Endereco e join tb_Cliente c on c.cdCliente = e.cdCliente where c.dsEmail = '" + email + "'"));
        }

        [Fact]
        public void ForgottenPasswordMailLinkAndNewPassword()
        {
            var b = app.NewBrowser();
            // Counting tb_Email before and after the request shows that an unknown address queues
            // no message.
            string correios = AppFixture.Sql("StoreA", "select count(*) from tb_Email");
            Assert.Contains("O e-mail informado não consta em nossos registros", Browser.Json(b.Post("/Login/SolicitarAlteracaoSenha", "dsEmail", "quien@desconocido.example")));
            Assert.Equal(correios, AppFixture.Sql("StoreA", "select count(*) from tb_Email"));
            // With the e-mail left empty, the identity number sent as CI picks the account, and
            // the reset mail goes to that account's address, which is read just below.
            Assert.Contains("Enviamos um e-mail", Browser.Json(b.Post("/Login/SolicitarAlteracaoSenha", "dsEmail", "", "CI", "2345678")));
            string corpo = Email("cliente@pelvofen.example", "Restablecer");
            Assert.Contains("Hola, Carlos", corpo);
            // The reset token is the path segment after EsqueciMinhaSenha/. The first post uses
            // two different passwords and must be refused; the second, with a matching pair, sets
            // the new password.
            string token = Token(corpo, "EsqueciMinhaSenha");
            Assert.Contains("Hola, Carlos", b.Page("/Login/EsqueciMinhaSenha/" + token));
            Assert.Contains("As senhas digitadas não coincidem!", Browser.Json(b.Post("/Login/AlterarSenhaAcesso", "dsNovaSenha", "Nueva1234", "dsConfirmaSenha", "Otra1234", "tokenEsqueciMinhaSenha", token)));
            Assert.Contains("\"Error\":false", Browser.Text(b.Post("/Login/AlterarSenhaAcesso", "dsNovaSenha", "Nueva1234", "dsConfirmaSenha", "Nueva1234", "tokenEsqueciMinhaSenha", token)));

            // Once the user is signed in, the change form requires the current password. The last
            // steps set the original password back and sign in with it, because other tests use
            // that password for this account.
            var c = Entrar(app, "cliente@pelvofen.example", "Nueva1234");
            Assert.Contains("A senha atual informada é inválida", Browser.Json(c.Post("/Login/AlterarSenhaAcesso", "dsSenha", "errada", "dsNovaSenha", "Cliente123", "dsConfirmaSenha", "Cliente123")));
            Assert.Contains("\"Error\":false", Browser.Text(c.Post("/Login/AlterarSenhaAcesso", "dsSenha", "Nueva1234", "dsNovaSenha", "Cliente123", "dsConfirmaSenha", "Cliente123")));
            Entrar(app, "cliente@pelvofen.example", "Cliente123");
        }

        [Fact]
        public void ContactFormQueuesTheMessageAndHelpPagesAnswer()
        {
            var b = app.NewBrowser();
            // The ampersand in the sender's name must be HTML-encoded in the queued body, and the
            // mail goes to the contact address under a subject starting with Contato Site.
            Assert.Contains("\"Error\":false", Browser.Text(b.Post("/Ayuda/EnviarContato", "Nome", "Pedro & Hijos", "Email", "pedro@example.com", "Telefone", "0981 333", "Mensagem", "Quiero ser distribuidor")));
            string corpo = Email("contacto@pelvofen.example", "Contato Site");
            Assert.Contains("Pedro &amp; Hijos", corpo);
            Assert.Contains("Quiero ser distribuidor", corpo);
            string faq = b.Page("/Ayuda/PerguntasFrecuentes");
            // The FAQ links each question to an anchor of the form #faq-N.
            Assert.Contains("href=\"#faq-2\">¿Cuánto cuesta el envío?", faq);
            foreach (var pagina in new[] { "/Ayuda/Contacto", "/Ayuda/Chat", "/Ayuda/Politicas", "/Ayuda/TerminosUso", "/Oportunidad/Ventaja", "/Pelvofen/Principio" })
            {
                Assert.Equal(HttpStatusCode.OK, b.Get(pagina).StatusCode);
            }
        }

        [Fact]
        public void CartAddsTrimsToStockRefusesZeroAndListsMetPromotions()
        {
            var b = Entrar(app, "distribuidor@pelvofen.example", "Distribuidor1");
            // A zero quantity is refused. Asking for 5 of item 3 is trimmed to the 3 that are in
            // stock, and item 4, which has no accessible stock, answers with code 900.
            Assert.Contains("Informe una cantidad válida.", Browser.Json(b.Get("/Carrinho/addCarrinhoItem?cdCadernoItem=1&qtItem=0&kitSugestao=false")));
            Assert.Contains("\"Error\":false", Browser.Text(b.Get("/Carrinho/addCarrinhoItem?cdCadernoItem=1&qtItem=2&kitSugestao=false")));
            Assert.Contains("ajustado en el carrito para: 3", Browser.Json(b.Get("/Carrinho/addCarrinhoItem?cdCadernoItem=3&qtItem=5&kitSugestao=false")));
            Assert.Contains("\"Code\":900", Browser.Text(b.Get("/Carrinho/addCarrinhoItem?cdCadernoItem=4&qtItem=1&kitSugestao=false")));
            try
            {
                // Stock with no accessible quantity serves nothing, as none does.
                AppFixture.Sql("StoreA", "update tb_Estoque set qtAcessivel = NULL where cdProduto = 'P004'");
                Assert.Contains("\"Code\":900", Browser.Text(b.Get("/Carrinho/addCarrinhoItem?cdCadernoItem=4&qtItem=1&kitSugestao=false")));
            }
            finally
            {
                // Puts the zero accessible quantity back, even when the assertion above fails.
                AppFixture.Sql("StoreA", "update tb_Estoque set qtAcessivel = 0 where cdProduto = 'P004'");
            }

            string resumo = Browser.Json(b.Get("/Carrinho/getCarrinhoResumo"));
            // The 2 units of item 1 plus the 3 trimmed units of item 3 give the 5 products counted
            // here. The cart then meets the two-shampoo promotion but not the perfume one.
            Assert.Contains("\"qtTotalProdutos\":5", resumo);
            Assert.Contains("\"vlTotalCarrinho\":300000", resumo);
            Assert.Contains("Lleve 2 shampoos", resumo);
            Assert.DoesNotContain("Perfume con descuento", resumo);
            Assert.Equal("5", Browser.Text(b.Get("/Carrinho/BuscaQuantidadeItensCarrinho")));
            Assert.Contains("Shampoo Nutritivo", Browser.Json(b.Get("/Carrinho/getProdutosSuggest?search=Sham")));

            string promocoes = b.Page("/Site/PromocoesAtivas");
            // The promotion token is read from the first token=...' found on the active-promotions
            // page.
            string token = Regex.Match(promocoes, "token=([^']+)'").Groups[1].Value;
            // The met promotion allows 1 unit, so asking for 2 is refused and 1 is added. After
            // that, the promotion leaves the active list and its allowance drops to 0.
            Assert.Contains("permite apenas 1", Browser.Json(b.Get("/Carrinho/addCarrinhoPromocao?qtPromocao=2&token=" + token)));
            Assert.Contains("\"Error\":false", Browser.Text(b.Get("/Carrinho/addCarrinhoPromocao?qtPromocao=1&token=" + token)));
            Assert.DoesNotContain("Lleve 2 shampoos", b.Page("/Site/PromocoesAtivas"));
            Assert.Contains("permite apenas 0", Browser.Json(b.Get("/Carrinho/addCarrinhoPromocao?qtPromocao=1&token=" + token)));

            string itens = b.Page("/Carrinho/CarrinhoItens");
            Assert.Contains("Acondicionador Reparador", itens);
            // The cart-line id for P003 is taken from the items JSON, and the regex matches only
            // when cdCarrinhoItem comes right before cdProduto.
            string item = Regex.Match(Browser.Text(b.Get("/Carrinho/getCarrinhoItens")), "\"cdCarrinhoItem\":(\\d+),\"cdProduto\":\"P003\"").Groups[1].Value;
            Assert.Contains("\"Error\":false", Browser.Text(b.Get("/Carrinho/removeCarrinhoItem?cdCarrinhoItem=" + item)));
            Assert.DoesNotContain("Crema Facial", b.Page("/Carrinho"));

            // After P003 is removed the cart validates. Cancelling then redirects to the cart and
            // leaves the count at 0 for the later tests on this account.
            Assert.Contains("\"Error\":false", Browser.Text(b.Get("/Carrinho/ValidarCarrinho")));
            Assert.Equal("/Carrinho", Browser.Location(b.Get("/Carrinho/Cancelar")));
            Assert.Equal("0", Browser.Text(b.Get("/Carrinho/BuscaQuantidadeItensCarrinho")));
        }

        [Fact]
        public void DistributorChoosesAnActivationProposal()
        {
            var b = Entrar(app, "activacion@pelvofen.example", "Activar123");
            // Validation fails until a proposal is chosen. Choosing proposal 1 adds the service
            // product SRV01 to the cart, and validation then fails on the proposal's minimum
            // purchase instead.
            Assert.Contains("No se ha seleccionado ningún tipo de activación.", Browser.Json(b.Get("/Carrinho/ValidarCarrinho")));
            Assert.Contains("Activación Básica + Servicio de Activación", b.Page("/Carrinho"));
            Assert.Contains("\"Error\":false", Browser.Text(b.Get("/Carrinho/setProposta?cdProposta=1")));
            Assert.Contains("\"cdProduto\":\"SRV01\"", Browser.Text(b.Get("/Carrinho/getCarrinhoItens")));
            Assert.Contains("requiere una compra mínima de", Browser.Json(b.Get("/Carrinho/ValidarCarrinho")));
            // Cancels the cart so this account starts the next run without the proposal's items.
            b.Get("/Carrinho/Cancelar");
        }

        [Fact]
        public void ConfirmationDeliveryAndPayment()
        {
            // A user who is not signed in is sent to the login page, with the cart as the return
            // path.
            Assert.Equal("/Login?url=Carrinho", Browser.Location(app.NewBrowser().Get("/Carrinho/Confirmar")));
            var b = Entrar(app, "cliente@pelvofen.example", "Cliente123");
            b.Get("/Carrinho/addCarrinhoItem?cdCadernoItem=2&qtItem=1&kitSugestao=false");
            string confirmar = b.Page("/Carrinho/Confirmar");
            Assert.Contains("Calle España 321", confirmar);
            Assert.Contains("Retirar en Centro de Distribución Asunción", confirmar);
            Assert.Contains("Transferencia bancaria", confirmar);
            // Home delivery to address 3 costs 20000 in freight and pickup at centre 2 costs
            // nothing. The payment answer echoes the chosen form, and address 1 is not found.
            string casa = Browser.Text(b.Get("/Carrinho/setFormaEntrega?cdFormaEntrega=1&cdEndereco=3"));
            Assert.Contains("\"vlFrete\":20000", casa);
            Assert.Contains("\"vlFrete\":0", Browser.Text(b.Get("/Carrinho/setFormaEntrega?cdFormaEntrega=2&cdCentroDistribuicao=2")));
            Assert.Contains("\"idFormaPagamento\":2", Browser.Text(b.Get("/Carrinho/setFormaPagamento?cdFormaPagamento=2")));
            Assert.Contains("Endereço de entrega não encontrado.", Browser.Json(b.Get("/Carrinho/setFormaEntrega?cdFormaEntrega=1&cdEndereco=1")));

            // Finishing: without a delivery token nothing is saved; with it the order takes the
            // items, reserves their stock, queues the e-mail and empties the cart.
            b.Get("/Carrinho/addCarrinhoItem?cdCadernoItem=1&qtItem=2&kitSugestao=false");
            string pedidos = AppFixture.Sql("StoreA", "select count(*) from tb_Pedido");
            // A post without tokenFrete must be refused and must leave the count of tb_Pedido as
            // it was.
            Assert.Contains("Token inválido.", Browser.Json(b.Post("/Carrinho/FinalizaPedido", "cdFormaPagamento", "2")));
            Assert.Equal(pedidos, AppFixture.Sql("StoreA", "select count(*) from tb_Pedido"));
            // The delivery token comes from the tk field of the setFormaEntrega answer, so
            // delivery is set again right before finishing.
            string tk = Regex.Match(Browser.Text(b.Get("/Carrinho/setFormaEntrega?cdFormaEntrega=1&cdEndereco=3")), "\"tk\":\"([^\"]+)\"").Groups[1].Value;
            string fim = Browser.Text(b.Post("/Carrinho/FinalizaPedido", "tokenFrete", tk, "cdFormaPagamento", "2", "permiteEntregaVizinho", "true", "nomeEntregaVizinho", "Rosa"));
            string pedido = Regex.Match(fim, "\"cdPedido\":(\\d+)").Groups[1].Value;
            Assert.NotEqual("", pedido);
            // The order holds the two lines, items worth 185000 and a total of 205000. The
            // difference of 20000 is the home-delivery freight chosen with address 3.
            Assert.Equal("2|185000|205000", AppFixture.Sql("StoreA", "select (select count(*) from tb_PedidoItem where cdPedido = p.cdPedido), cast(vlTotalItens as int), cast(vlTotalPedido as int) from tb_Pedido p where cdPedido = " + pedido));
            // group_concat over the reservations sorted by product gives one product:quantity
            // entry per line: 2 of P001 from the second add and 1 of P002 from the first.
            Assert.Equal("P001:2|P002:1", AppFixture.Sql("StoreA", "select group_concat(cdProduto || ':' || qtEmpenho, '|') from (select * from tb_Reserva where cdPedido = " + pedido + " order by cdProduto)"));
            // The neighbour's name, posted together with permiteEntregaVizinho, must end up in the
            // order address's observation.
            Assert.Contains("Rosa", AppFixture.Sql("StoreA", "select dsObservacao from tb_PedidoEndereco where cdPedido = " + pedido));
            Assert.Contains(pedido, Email("cliente@pelvofen.example", "Confirmación de Pedido"));
            Assert.Equal("0", Browser.Text(b.Get("/Carrinho/BuscaQuantidadeItensCarrinho")));
        }

        [Fact]
        public void OrdersPageAndPaymentReceipt()
        {
            // Without a session, the orders page redirects to /Login.
            Assert.Equal("/Login", Browser.Location(app.NewBrowser().Get("/Pedido/MeusPedidos")));
            var b = Entrar(app, "cliente@pelvofen.example", "Cliente123");
            Assert.Contains("comprobante", b.Page("/Pedido/MeusPedidos"));
            var form = new MultipartFormDataContent();
            form.Add(new StringContent("1"), "cdPedido");
            var imagem = new ByteArrayContent(File.ReadAllBytes(Path.Combine(AppFixture.Root, "src", "Content", "IMG", "icone-carrinho.png")));
            form.Add(imagem, "arquivo", "recibo.png");
            var pedido = new HttpRequestMessage(HttpMethod.Post, "/Pedido/SalvarComprovantePagamento") { Content = form };
            // The receipt is saved under a name built from the order number and the uploaded
            // file's extension: recibo.png for order 1 becomes Comprovante_1.png, both in
            // tb_PedidoPagamento and under App_Data/Upload/ComprovantePagamentos.
            Assert.Contains("\"Error\":false", Browser.Text(b.Send(pedido)));
            Assert.Equal("Comprovante_1.png", AppFixture.Sql("StoreA", "select dsComprovantePagamento from tb_PedidoPagamento where cdPedido = 1"));
            Assert.True(File.Exists(Path.Combine(AppFixture.Root, "src", "App_Data", "Upload", "ComprovantePagamentos", "Comprovante_1.png")));

            // Another client's order does not take the receipt.
            var outra = new MultipartFormDataContent { { new StringContent("1"), "cdPedido" }, { new ByteArrayContent(File.ReadAllBytes(Path.Combine(AppFixture.Root, "src", "Content", "IMG", "icone-carrinho.png"))), "arquivo", "outro.jpg" } };
            // Sent by another account for the same order, the upload is refused. The stored name
            // stays the .png one, so the .jpg file replaced nothing.
            Assert.Contains("Pedido não encontrado.", Browser.Json(Entrar(app, "distribuidor@pelvofen.example", "Distribuidor1").Send(new HttpRequestMessage(HttpMethod.Post, "/Pedido/SalvarComprovantePagamento") { Content = outra })));
            Assert.Equal("Comprovante_1.png", AppFixture.Sql("StoreA", "select dsComprovantePagamento from tb_PedidoPagamento where cdPedido = 1"));
        }
    }
}
