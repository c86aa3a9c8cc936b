/*
 * Handles sign-in, sign-out, account activation and password changes, and several actions answer
 * with a Retorno JSON envelope carrying an error flag and a message. The session-based sign-in
 * paths (plain form, Facebook token, encrypted query token, post-activation) all go through
 * ValidarAcesso, which hands off to SRMSecurity.ValidarLogin. The POST Index is the exception: it
 * verifies hashed passwords against a separate commerce database context and sets a Forms
 * authentication cookie. Reset and activation links carry tokens decrypted with Crypto to find the
 * user. Data access and the current session use db and ssn, which this class does not declare.
 */
using Ecommerce.Classes;
using Ecommerce.Data;
using Ecommerce.Models;
using Ecommerce.Resources;
using Newtonsoft.Json;
using PelvofenUtil;
using System;
using System.Linq;
using System.IO;
using System.Web.Mvc;
using System.Net;
using System.Web.Routing;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Web.Security;
using Ecommerce.Data.Entities;

namespace Ecommerce.Controllers
{
    public class LoginController : BaseController
    {
        /// <summary>
        /// Sign-in of store B (Forms authentication's login URL); /Login itself stays store A's page.
        /// </summary>
        [HttpGet]
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Checks the posted credentials against the commerce users table, signs the user in for
        /// both the session and Forms authentication, and merges any anonymous session cart into
        /// the customer's stored cart. It then redirects to a local ReturnUrl or to Account/Index.
        /// </summary>
        [HttpPost]
        public ActionResult Index(string EmailAddress, string Password, string ReturnUrl)
        {
            using (var milera = new MileraCommerceDbContext())
            {
                // A null e-mail becomes empty, and the value is trimmed and lower-cased so the
                // lookup ignores case and surrounding spaces.
                string email = (EmailAddress ?? string.Empty).Trim().ToLower();
                // ToList loads every user with that e-mail before verification, because
                // VerifyHashedPassword cannot be translated into the database query. The first row
                // whose stored hash matches wins, and a null password matches none.
                var user = milera.Users.Where(u => u.EmailAddress.ToLower() == email).ToList()
                    .FirstOrDefault(u => Password != null && System.Web.Helpers.Crypto.VerifyHashedPassword(u.Password, Password));
                if (user == null)
                {
                    // The same message covers an unknown e-mail and a wrong password, and the form
                    // is shown again without a redirect.
                    ViewBag.Message = "The e-mail or password is incorrect.";
                    return View();
                }
                // The loggedIn and userId session keys hold the customer and user ids. The auth
                // cookie is not persistent, so it ends with the browser session.
                Session["loggedIn"] = user.CustomerId;
                Session["userId"] = user.UserId;
                FormsAuthentication.SetAuthCookie(user.EmailAddress, false);

                // The CartController is built by hand and given this request's context so its
                // Session refers to the same session as this controller; without a context it
                // would see no session.
                var cart = new CartController();
                cart.ControllerContext = new ControllerContext(ControllerContext.RequestContext, cart);
                // The session cart, or an empty list when there is none, is merged with the
                // customer's database cart. The merged list replaces the session copy before
                // UpdateSessionCartQuantity is called with it.
                var sessionCart = cart.CombineSessionWithDatabase(user.CustomerId, (List<CartProduct>)Session["cart"] ?? new List<CartProduct>());
                Session["cart"] = sessionCart;
                cart.UpdateSessionCartQuantity(sessionCart);
            }
            // Url.IsLocalUrl limits the redirect to paths on this site; any other or missing
            // ReturnUrl falls back to Account/Index.
            if (!string.IsNullOrEmpty(ReturnUrl) && Url.IsLocalUrl(ReturnUrl))
            {
                return Redirect(ReturnUrl);
            }
            return RedirectToAction("Index", "Account");
        }

        /// <summary>
        /// Closes any current session first, then shows the empty request form when there is no
        /// token. With a token, it shows the form bound to the user only if the token's id still
        /// has that exact stored password value. Any failure is logged with the token and falls
        /// through to the empty form.
        /// </summary>
        public ActionResult EsqueciMinhaSenha(string id)
        {
            Classes.Sessao.Fechar();
            if (string.IsNullOrEmpty(id))
                return View();
            try
            {
                Crypto c = new Crypto();
                // The decrypted token is expected as userId#storedPassword; a token with no '#'
                // makes dsDados[1] throw, which the catch logs.
                var dsDados = c.Decrypt(id).Split('#');
                var ID = dsDados[0];
                var senhaAtual = dsDados[1];
                System.Guid userID = Guid.Parse(ID);
                tb_Usuario user = db.tb_Usuario.Include("tb_Cliente").Where(u => u.UserID == userID && u.dsSenha == senhaAtual).FirstOrDefault();
                if (user != null)
                {
                    // The client row is set explicitly by cdCliente before the user goes to the
                    // view.
                    user.tb_Cliente = db.tb_Cliente.Where(p => p.cdCliente == user.cdCliente).FirstOrDefault();
                    return View(user);
                }
            }
            catch (Exception ex)
            {
                Logger.GravarLogErro(ex, id);
            }
            return View();
        }

        /// <summary>
        /// Finds an active user either by login equal to dsEmail or, when CI is given, by the
        /// client's nrIdentidade, then asks EmailService to send the reset e-mail. An unknown user
        /// ends as an error Retorno with the not-found message.
        /// </summary>
        public JsonResult SolicitarAlteracaoSenha(string dsEmail,string CI)
        {
            Retorno<object> ret = new Retorno<object>();
            try
            {
                tb_Usuario usr = db.tb_Usuario
                                     .Join(db.tb_Cliente,
                                     u => u.cdCliente,
                                     c => c.cdCliente,
                                     (u, c) => new { u, c })
                                     .Where(h => (h.u.dsLogin == dsEmail || (!string.IsNullOrEmpty(CI) && h.c.nrIdentidade == CI)) && h.u.idStatus == true)
                                     .Select(h => h.u)
                                     .FirstOrDefault();
                if (usr != null)
                {
                    usr.tb_Cliente = db.tb_Cliente.Where(p => p.cdCliente == usr.cdCliente).FirstOrDefault();

                    new EmailService().EnviarEsqueciMinhaSenha(usr, Settings.getNmServidor);
                    if (ret != null && !ret.Error)
                        ret.Message = "Enviamos um e-mail com as informações para a alteração de sua senha! Verifique sua caixa de e-mails.";
                    else
                        throw new Exception(ret.Message);
                }
                else
                    throw new Exception("O e-mail informado não consta em nossos registros de acesso. Verifique novamente ou entre em contato com nossa equipe de atendimento.");
            }
            catch (Exception ex)
            {
                // The log gets the exception plus the submitted e-mail, and the message becomes
                // the JSON error.
                Logger.GravarLogErro(ex, new
                {
                    dsEmail = dsEmail
                });
                ret.setErro(ex.Message);
            }
            return Json(ret, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Changes a password in one of two modes. With no reset token it changes the signed-in
        /// user's password after checking the current one; with a token it changes the password of
        /// the user named in the token. Both modes first require matching confirmation and the
        /// strength rule.
        /// </summary>
        public JsonResult AlterarSenhaAcesso(string dsSenha, string dsNovaSenha, string dsConfirmaSenha, string tokenEsqueciMinhaSenha)
        {
            Retorno<object> ret = new Retorno<object>();
            try
            {
                // A null dsNovaSenha throws here, and the exception's message is returned as the
                // error.
                if (!dsNovaSenha.Equals(dsConfirmaSenha))
                {
                    throw new Exception("As senhas digitadas não coincidem!");
                }

                // Strength rule: at least 8 characters with a digit, an upper-case and a
                // lower-case letter. 'Abcdefg1' passes and 'abcdefg1' fails on upper case; the
                // else-if chain stops at the first rule broken.
                bool senhaValida = true;
                if (dsNovaSenha.Length < 8)
                {
                    senhaValida = false;
                }
                else if (!dsNovaSenha.Any(c => char.IsDigit(c)))
                {
                    senhaValida = false;
                }
                else if (!dsNovaSenha.Any(c => char.IsUpper(c)))
                {
                    senhaValida = false;
                }
                else if (!dsNovaSenha.Any(c => char.IsLower(c)))
                {
                    senhaValida = false;
                }

                if (!senhaValida)
                {
                    throw new Exception("Informe uma senha com no mínimo 8 caracteres. Contendo maiúsculas, minúsculas e números.");
                }

                if (String.IsNullOrEmpty(tokenEsqueciMinhaSenha))
                {
                    // With no live session the signed-in mode cannot know whose password to
                    // change.
                    if (ssn == null)
                        throw new Exception("Sua sessão expirou!");
                    // Both passwords go through Util.EncodePassword so the current one can be
                    // compared with the stored dsSenha inside the query.
                    string hash = Util.EncodePassword(dsSenha);
                    string novaSenha = Util.EncodePassword(dsNovaSenha);

                    // Matching on ssn.UserID and the encoded current password together means a
                    // wrong current password finds no row.
                    tb_Usuario user = db.tb_Usuario.Where(u => u.UserID == ssn.UserID && u.dsSenha == hash).FirstOrDefault();
                    if (user != null)
                    {
                        user.dsSenha = novaSenha;
                        db.SaveChanges();

                        ret.setSucesso();
                    }
                    else
                        throw new Exception("A senha atual informada é inválida. Verifique e tente novamente.");
                }
                else
                {
                    Crypto c = new Crypto();
                    var descriptografada = c.Decrypt(tokenEsqueciMinhaSenha);
                    var dsDados = descriptografada.Split('#');
                    // The token carries the stored password value as it was when the link was
                    // made. Saving the new encoded password changes dsSenha, so the same link
                    // finds no user afterwards and gets the invalid-or-used message.
                    var ID = dsDados[0];
                    var senhaAtual = dsDados[1];
                    System.Guid userID = Guid.Parse(ID);
                    tb_Usuario user = db.tb_Usuario.Where(u => u.UserID == userID && u.dsSenha == senhaAtual).FirstOrDefault();
                    if (user != null)
                    {
                        string novaSenha = Util.EncodePassword(dsNovaSenha);
                        user.dsSenha = novaSenha;
                        db.SaveChanges();
                        ret.setSucesso();
                    }
                    else
                        throw new Exception("O link para alteração de senha é inválido ou já foi utilizado.");
                }
            }
            catch (Exception ex)
            {
                // Logged with no context object, so the passwords never reach the log.
                Logger.GravarLogErro(ex, null);
                ret.setErro(ex.Message);
            }
            return Json(ret, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Activates an account from an encrypted token holding just the user id. It sets the
        /// chosen password, marks the user active with the activation time, sends a welcome e-mail
        /// to consumer clients, and signs the user in. An empty token or unknown id skips all work
        /// and returns the fresh Retorno as it is.
        /// </summary>
        public JsonResult AtivarCadastro(string dsSenha, string dsConfirmaSenha, string tokenAtivacao)
        {
            Retorno<object> ret = new Retorno<object>();

            try
            {
                if (!String.IsNullOrEmpty(tokenAtivacao))
                {
                    if (!dsSenha.Equals(dsConfirmaSenha))
                    {
                        throw new Exception("As senhas digitadas não coincidem!");
                    }

                    // Same strength rule as in AlterarSenhaAcesso.
                    bool senhaValida = true;
                    if (dsSenha.Length < 8)
                    {
                        senhaValida = false;
                    }
                    else if (!dsSenha.Any(c => char.IsDigit(c)))
                    {
                        senhaValida = false;
                    }
                    else if (!dsSenha.Any(c => char.IsUpper(c)))
                    {
                        senhaValida = false;
                    }
                    else if (!dsSenha.Any(c => char.IsLower(c)))
                    {
                        senhaValida = false;
                    }

                    if (!senhaValida)
                    {
                        throw new Exception("Informe uma senha com no mínimo 8 caracteres. Contendo maiúsculas, minúsculas e números.");
                    }

                    Crypto c = new Crypto();
                    var dsDados = c.Decrypt(tokenAtivacao);
                    // Unlike the reset token, the whole decrypted text is the user id; Guid.Parse
                    // throws on anything else.
                    System.Guid userID = Guid.Parse(dsDados);
                    tb_Usuario user = db.tb_Usuario.Where(u => u.UserID == userID).FirstOrDefault();

                    if (user != null)
                    {
                        string novaSenha = Util.EncodePassword(dsSenha);
                        user.dsSenha = novaSenha;

                        user.idStatus = true;
                        user.dtAtivacaoEmail = Settings.DateTimeNow;
                        // Saved before the e-mail and sign-in, so if those throw the account stays
                        // active while the reply turns into an error.
                        db.SaveChanges();

                        ret.setSucesso();

                        tb_Cliente cliente = db.tb_Cliente.Where(u => u.cdCliente == user.cdCliente).FirstOrDefault();
                        // Only consumer-type clients get the welcome e-mail, which needs the
                        // sponsor's client row and login found through cdPatrocinador.
                        if (cliente.cdTipoCliente == (int)TipoCliente.consumidor)
                        {
                            var patrocinador = db.tb_Cliente.Where(u => u.cdCliente == cliente.cdPatrocinador).FirstOrDefault();
                            var patrocinadorLogin = db.tb_Usuario.Where(u => u.cdCliente == cliente.cdPatrocinador).Select(u => u.dsUsuario).FirstOrDefault();

                            EmailService service = new EmailService();
                            service.BemVindoClienteFeliz(cliente, patrocinador, user, patrocinadorLogin, Settings.getNmServidor);

                        }

                        // Signs in with the plain password just chosen. The returned Retorno is
                        // discarded, so the JSON reply reflects only the activation.
                        ValidarAcesso(null, user.dsLogin, dsSenha, false, false);

                    }

                }
            }
            catch (Exception ex)
            {
                Logger.GravarLogErro(ex, null);

                ret.setErro(ex.Message);
            }


            return Json(ret, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Ends the session cart for the current ssn before Sessao.Fechar closes the session, then
        /// goes to Site/Index.
        /// </summary>
        public ActionResult Sair()
        {
            CarrinhoModel carrinho = new CarrinhoModel();

            carrinho.EncerrarCarrinhoSessao(ssn);
            Classes.Sessao.Fechar();

            return RedirectToAction(nameof(SiteController.Index), "Site");
        }

        /// <summary>
        /// Sends distributor sessions (ssn.Distribuidor set) to the cart and all others to the site
        /// home. The controller name is the type name with "Controller" stripped, e.g.
        /// CarrinhoController gives Carrinho.
        /// </summary>
        public ActionResult CadastroConfirmado()
        {
            if (ssn.Distribuidor != null)
            {
                return RedirectToAction(nameof(CarrinhoController.Index), nameof(CarrinhoController).Replace("Controller", ""));
            }
            else
            {
                return RedirectToAction(nameof(SiteController.Index), nameof(SiteController).Replace("Controller", ""));
            }
        }

        /// <summary>
        /// JSON form login: validates through ValidarAcesso and on success sets URL to returnUrl,
        /// or to Site/Index when returnUrl is empty.
        /// </summary>
        public JsonResult autenticar(String Usuario, String Senha, String returnUrl)
        {
            Retorno<Sessao> ret = new Retorno<Sessao>();
            try
            {
                ret = ValidarAcesso(null, Usuario, Senha);
                if (ret != null && !ret.Error)
                {
                    if (String.IsNullOrEmpty(returnUrl))
                        ret.URL = Url.Action(nameof(SiteController.Index), "Site");
                    else
                        ret.URL = returnUrl;
                }
            }
            catch (Exception ex)
            {
                ret.setErro(ex.Message);
            }

            // The Sessao object is cleared before serialising so the session contents are not sent
            // back in the JSON.
            ret.Object = null;
            return Json(ret, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Asks the Graph endpoint from the FacebookGraphUrl setting for the profile behind
        /// accessToken, then signs in by the returned e-mail with a null password and isFacebook
        /// true.
        /// </summary>
        public JsonResult autenticarFB(String grantedScopes, String accessToken, String signedRequest, String userID, String returnUrl)
        {
            Retorno<Sessao> ret = new Retorno<Sessao>();
            try
            {
                HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(new Uri(System.Configuration.ConfigurationManager.AppSettings["FacebookGraphUrl"] + "/me?fields=first_name,last_name,gender,locale,link,email,birthday&access_token=" + accessToken));
                try
                {
                    using (Stream stream = request.GetResponse().GetResponseStream())
                    {
                        String dsRetorno = new StreamReader(stream).ReadToEnd();
                        dsRetorno = Regex.Replace(dsRetorno, @"\\u([\dA-Fa-f]{4})", v => ((char)Convert.ToInt32(v.Groups[1].Value, 16)).ToString());

                        FacebookModel fb = JsonConvert.DeserializeObject<FacebookModel>(dsRetorno);

                        ret = ValidarAcesso(null, fb.email, null, true);

                        if (ret != null && !ret.Error)
                        {
                            if (String.IsNullOrEmpty(returnUrl))
                                ret.URL = Url.Action(nameof(SiteController.Index), "Site");
                            else
                                ret.URL = returnUrl;
                        }
                    }

                }
                catch (WebException ex) when (ex.Response != null)
                {
                    using (WebResponse response = ex.Response)
                    {
                        using (Stream data = response.GetResponseStream())
                        {
                            String text = new StreamReader(data).ReadToEnd();                            
                        }
                    }
                    ret.setErro(ex.Message);
                }
            }
            catch (Exception ex)
            {
                ret.setErro(ex.Message);
            }

            return Json(ret, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Signs in from an encrypted JSON token in the query string. With userIDAdmin set, the
        /// admin's stored password must match and the session opens for the target user with the
        /// admin's login as master; otherwise the user's own stored password must match. Success
        /// goes to the cart for order or proposal-migration tokens and to the site home otherwise,
        /// and any error goes to Sair.
        /// </summary>
        public ActionResult autenticarSRM()
        {
            Retorno<Sessao> ret = new Retorno<Sessao>();
            LoginSRMModel model = new LoginSRMModel();

            try
            {
                String strToken = Request.QueryString["token"];
                model = JsonConvert.DeserializeObject<LoginSRMModel>(new Crypto().Decrypt(strToken));
                // The token is accepted up to 60 seconds after dtExpiracao: 10:00:00 still passes
                // at 10:01:00, but at 10:01:01 the whole block is skipped.
                if (model.dtExpiracao.AddSeconds(60) >= Settings.DateTimeNow)
                {
                    tb_Usuario user = db.tb_Usuario.Where(u => u.UserID == model.userID).FirstOrDefault();
                    if (model.userIDAdmin != Guid.Empty)
                    {
                        var userMaster = db.tb_Usuario.Where(u => u.UserID == model.userIDAdmin).FirstOrDefault();
                        // The token carries the stored password value, not a plain password, so it
                        // is compared directly and then passed on to ValidarAcesso as is.
                        if (userMaster.dsSenha == model.dsSenha)
                            ret = ValidarAcesso(userMaster.dsLogin, user.dsLogin, userMaster.dsSenha, true);
                        else
                            ret.setErro(Resources.Language.UsuarioOuSenhaInvalido);
                    }
                    else
                    {
                        if (user.dsSenha == model.dsSenha)
                        {
                            ret = ValidarAcesso(null, user.dsLogin, user.dsSenha, true, model.isMigracaoProposta);
                        }
                        else
                            ret.setErro(Resources.Language.UsuarioOuSenhaInvalido);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.GravarLogErro(ex, null);
                ret.setErro(ex.Message);
            }

            if (ret != null && !ret.Error)
            {
                if (!model.isPedido && !model.isMigracaoProposta)
                    return RedirectToAction(nameof(Controllers.SiteController.Index), nameof(Controllers.SiteController).Replace("Controller", ""));

                return RedirectToAction(nameof(Controllers.CarrinhoController.Index), nameof(Controllers.CarrinhoController).Replace("Controller", ""));
            }

            return RedirectToAction(nameof(Controllers.LoginController.Sair), nameof(Controllers.LoginController).Replace("Controller", ""));
        }

        /// <summary>
        /// NonAction keeps this public helper from being routed as an action. It delegates to
        /// SRMSecurity.ValidarLogin and turns any exception into an error Retorno instead of
        /// letting it propagate. Callers set isFacebook both for the Facebook path (null password)
        /// and for the token path (stored password value).
        /// </summary>
        [NonAction]
        public Retorno<Sessao> ValidarAcesso(String UsuarioMaster, String Usuario, String Senha, bool isFacebook = false, bool carrinhoMigracao = false)
        {
            Retorno<Sessao> ret = new Retorno<Sessao>();
            try
            {
                SRMSecurity s = new SRMSecurity();
                ret = s.ValidarLogin(UsuarioMaster, Usuario, Senha, isFacebook, carrinhoMigracao);
            }
            catch (Exception ex)
            {
                ret.setErro(ex.Message);
            }

            return ret;
        }
    }
}
