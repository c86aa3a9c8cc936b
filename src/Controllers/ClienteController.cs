/*
 * Handles customer registration and profile editing for consumers and distributors, and serves the
 * JSON lookups the registration form uses. CadastroClienteFeliz and CadastroDistribuidor open an
 * empty "Cadastro" view. MeusDadosCadastrais fills that view for an existing customer, found
 * either from the session or from a short-lived encrypted token that VerificarCadastro issues. The
 * form posts to Salvar, which checks its own encrypted token against the posted customer code,
 * validates the data, and inserts or updates the customer, address and user rows inside one
 * transaction before sending a confirmation e-mail. ObterDepartamentos, ListarDistritos, Pesquisar
 * and PesquisaAleatoriaPatrocinador supply location lists and sponsor searches. Every action works
 * through the inherited db context and the ssn session state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Ecommerce.Data;
using System.Data.Entity.Validation;
using System.Drawing.Imaging;
using Newtonsoft.Json;
using PelvofenUtil;
using Ecommerce.Classes;
using Ecommerce.Models;
using Ecommerce.Resources;
using System.Configuration;
using System.Linq.Expressions;

namespace Ecommerce.Controllers
{
    /// <summary>
    /// Each JSON action wraps its data in a Retorno and marks it with setSucesso or setErro, so the
    /// client reads the outcome from the payload rather than from the HTTP status.
    /// </summary>
    public class ClienteController : BaseController
    {

        /// <summary>
        /// Opens the registration form as a consumer. The token encrypts "0", and Salvar compares
        /// the decrypted token with the posted cdCliente, so a form opened here passes that check
        /// only when it posts cdCliente 0.
        /// </summary>
        public ActionResult CadastroClienteFeliz()
        {
            CadastroClienteModel model = new CadastroClienteModel();
            model.isCadastro = true;
            model.cdTipoCliente = (int)TipoCliente.consumidor;
            model.token = new Crypto().Encrypt("0");
            return View("Cadastro",model);
        }

        /// <summary>
        /// Same as the consumer form, except cdTipoCliente is distributor. That type makes Salvar
        /// require a user name that is not reserved and not taken, and gives the new login access
        /// group 4.
        /// </summary>
        public ActionResult CadastroDistribuidor()
        {
            CadastroClienteModel model = new CadastroClienteModel();
            model.isCadastro = true;
            model.cdTipoCliente = (int)TipoCliente.distribuidor;
            model.token = new Crypto().Encrypt("0");
            return View("Cadastro", model);
        }

        /// <summary>
        /// Shows an existing customer's data in the shared "Cadastro" view. The customer comes from
        /// a query-string token when one is present, otherwise from the session.
        /// </summary>
        public ActionResult MeusDadosCadastrais()
        {
            int cdCliente = 0;
            string sToken = Request.QueryString["token"];
            if (!string.IsNullOrEmpty(sToken))
            {
                // The token is the encrypted JSON of a LoginSRMModel as built by
                // VerificarCadastro, holding a user id and the time it was issued.
                var token = JsonConvert.DeserializeObject<LoginSRMModel>(new Crypto().Decrypt(sToken));
                // The token is accepted for 60 seconds past dtExpiracao, which VerificarCadastro
                // sets to the moment of issue. A token issued at 10:00:00 works until 10:01:00.
                // After that cdCliente stays 0 and the caller is sent to the login page.
                if (token.dtExpiracao.AddSeconds(60) >= Settings.DateTimeNow)
                {
                    // Maps the token's user to its customer code through tb_Usuario.
                    cdCliente = db.tb_Usuario.Where(u => u.UserID == token.userID).Select(u => u.cdCliente).FirstOrDefault().Value;
                }
            }
            else
            {
                // Without a token the session decides: a zero ssn.Codigo means no one is logged
                // in.
                if (ssn.Codigo == 0)
                { return RedirectToAction("Login", "Site"); }
                else
                { cdCliente = ssn.Codigo; }
            }

            if(cdCliente != 0)
            {
                // AsEnumerable: SQLite, SQL Server's stand-in, has no OUTER APPLY for the lookups below.
                var model = db.tb_Cliente.Where(u => u.cdCliente == cdCliente).AsEnumerable().Select(u => new CadastroClienteModel
                {
                    isCadastro = false,
                    cdCliente = u.cdCliente,
                    nmCliente = u.nmCliente,
                    nmPrimeiroNome = u.nmPrimeiroNome,
                    nmSobrenome = u.nmSobrenome,
                    cdPatrocinador = u.cdPatrocinador,
                    nmPatrocinador = db.tb_Cliente.Where(m => m.cdCliente == u.cdPatrocinador).Select(m => m.nmCliente).FirstOrDefault(),
                    dsUsuario = db.tb_Usuario.Where(m => m.cdCliente == u.cdCliente).Select(m => m.dsUsuario).FirstOrDefault(),
                    cdSexo = u.cdSexo,
                    cdCentroDistribuicao = u.cdCentroDistribuicao,
                    cdTipoCliente = u.cdTipoCliente,
                    cdTipoProposta = u.cdTipoProposta,
                    dsEmail = u.dsEmail,
                    nrFoneCel = u.nrFoneCel,
                    nrFoneRes = u.nrFoneRes,
                    nrFoneCom = u.nrFoneCom,
                    nrIdentidade = u.nrIdentidade,
                    nrRUC = u.nrRUC,
                    idEndCorr = u.idEndCorr,
                    idPendenteDocumento = u.idPendenteDocumento,
                    dtNascimento = u.dtNascimento,
                    Enderecos = db.tb_Endereco.Where(e => e.cdCliente == u.cdCliente).Select(e => new EnderecoModel
                    {
                        cdEndereco = e.cdEndereco,
                        cdDistrito = e.cdDistrito,
                        nmEndereco = e.nmEndereco,
                        dsEndereco = e.dsEndereco,
                        nmDistrito = e.nmDistrito,
                        nmDepartamento = e.nmDepartamento,
                        nmRegiao = e.nmRegiao,
                        latitude = e.latitude,
                        longitude = e.longitude,
                        dtCadastro = e.dtCadastro,
                        cdCliente = e.cdCliente,
                        cdCentroDistribuicao = e.cdCentroDistribuicao,
                        idPrincipal = e.idPrincipal,
                        idEnderecoEntrega = e.idEnderecoEntrega
                    }).ToList(),
                }).FirstOrDefault();

                // The new token carries this customer's own code, so a later Salvar from this form
                // passes the token check for this record only.
                model.token = new Crypto().Encrypt(model.cdCliente.ToString());

                return View("Cadastro", model);
            }
            else
            {
                return RedirectToAction("Login", "Site");
            }
        }

        /// <summary>
        /// Lists every department with its region name, sorted by department name. A failure
        /// returns the exception message through setErro instead of the list.
        /// </summary>
        public JsonResult ObterDepartamentos()
        {
            Retorno<List<object>> retorno = new Retorno<List<object>>();
            try
            {
                var model = (from p in db.tb_Departamento
                             join r in db.tb_Regiao on p.cdRegiao equals r.cdRegiao
                             orderby p.nmDepartamento
                             select new { p, r }).Select(h => new
                             {
                                 cdDepartamento = h.p.cdDepartamento,
                                 nmRegiao = h.r.nmRegiao,
                                 nmDepartamento = h.p.nmDepartamento
                             }).ToList<object>();

                // The success state is set before Object is filled. An exception thrown by the
                // query skips both lines.
                retorno.setSucesso();
                retorno.Object = model;
            }
            catch (Exception e)
            {
                retorno.setErro(e.Message);
            }

            return Json(retorno, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Lists districts, optionally filtered by department code, by department name, or by both.
        /// A null code together with an empty name returns every district. Ordering is by
        /// department name only, so districts within one department come back in whatever order the
        /// database returns them.
        /// </summary>
        public JsonResult ListarDistritos(string departamento, int? cdDepartamento)
        {
            Retorno<List<object>> retorno = new Retorno<List<object>>();
            try
            {
                var model = (from u in db.tb_Departamento
                            join e in db.tb_Distrito on u.cdDepartamento equals e.cdDepartamento
                            where (cdDepartamento == null || u.cdDepartamento == cdDepartamento) && (string.IsNullOrEmpty(departamento) || u.nmDepartamento == departamento)
                            orderby u.nmDepartamento
                            select new { u, e }).Select(h => new
                            {
                                cdDistrito = h.e.cdDistrito,
                                nmDistrito = h.e.nmDistrito
                            }).ToList<object>();

                retorno.setSucesso();
                retorno.Object = model;
            }
            catch (Exception e)
            {
                retorno.setErro(e.Message);
            }

            return Json(retorno, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Sponsor search over activated distributors only: the search text must equal the customer
        /// code as text, or appear inside the name. For example "12" matches customer 12 and any
        /// name containing "12". Errors are logged and an empty list is returned.
        /// </summary>
        public JsonResult Pesquisar(string search)
        {
            var model = new List<object>();

            try
            {
                var items = db.tb_Cliente.Where(u => u.cdTipoCliente == (int)TipoCliente.distribuidor && u.dtAtivacao != null && (u.cdCliente.ToString() == search || u.nmCliente.Contains(search)));

                model = items
                .Select(u => new { cdPatrocinador = u.cdCliente,
                    nmPatrocinador = u.nmCliente,
                    centroDist = u.cdCentroDistribuicao,
                }).ToList<object>();
            }
            catch (Exception e)
            {
                Logger.GravarLogErro(e, search);
            }

            return Json(model, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Picks one random activated distributor that also has a tb_CentroDistribuicao row keyed
        /// by its cdCliente. The join drops distributors without such a row.
        /// </summary>
        public JsonResult PesquisaAleatoriaPatrocinador()
        {
            object patrocinador = new object();
            try
            {
                var itens = db.tb_Cliente.Join(db.tb_CentroDistribuicao,
                u => u.cdCliente,
                c => c.cdCliente,
                (u, c) => new { u, c }).Where(h => h.u.dtAtivacao != null && h.u.cdTipoCliente == (int)TipoCliente.distribuidor);

                // Ordering by Guid.NewGuid() shuffles the rows so that First returns a random one.
                // When no distributor qualifies, First throws; the error is logged and an empty
                // object is returned.
                patrocinador = itens.Select(u => new
                {
                    cdPatrocinador = u.u.cdCliente,
                    nmPatrocinador = u.u.nmCliente,
                    centroDist = u.u.cdCentroDistribuicao,
                }).OrderBy(n => Guid.NewGuid()).First();
            }
            catch (Exception e)
            {
                Logger.GravarLogErro(e, null);
            }
            return Json(patrocinador, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Creates or updates a customer together with its addresses and its tb_Usuario login. The
        /// token, or else the session, fixes which customer code the posted model may carry. An
        /// existing tb_Cliente row with that code selects the update path; otherwise a new customer
        /// is inserted.
        /// </summary>
        public JsonResult Salvar(tb_Cliente model, List<tb_Endereco> modelEndereco, string dsUsuario, string token, string dsSenha, string origem)
        {
            Retorno<object> retorno = new Retorno<object>();

            // The transaction opens before the try block. Every path through the try either
            // commits it or throws into the catch, which rolls back whatever is still open.
            db.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            try
            {
                // Util.Trimzator is applied to the posted model before any comparison or lookup
                // uses it.
                Util.Trimzator(model);
                int cdCliente = 0;

                // The registration and profile views place their token in the form; when none is
                // posted, the logged-in session's code is used instead.
                if(!string.IsNullOrEmpty(token))
                {
                    cdCliente = int.Parse(new Crypto().Decrypt(token));
                }
                else
                {
                    cdCliente = ssn.Codigo;
                }

                // Rejects a post whose cdCliente differs from the code the token or session
                // allows. For example, a token holding "0" only accepts a new record, while a
                // token holding 57 only accepts edits to customer 57.
                if (model.cdCliente != cdCliente)
                {
                    throw new Exception("Token inválido! Atualize sua página no navegador e tente novamente.");
                }

                // Finds logins of other customers that already use this e-mail. The check itself
                // runs after the distributor checks, so a user-name error is reported before an
                // e-mail conflict.
                List<tb_Usuario> itensUsuario = db.tb_Usuario.Where(u =>
                u.dsLogin == model.dsEmail &&
                u.cdCliente != model.cdCliente
                ).ToList();

                // Distributors must supply a user name. VerificaIdentificadorSistema returning
                // true rejects the name, and so does any other customer already holding it.
                if(model.cdTipoCliente == (int)TipoCliente.distribuidor)
                {
                    if(string.IsNullOrEmpty(dsUsuario))
                    {
                        throw new Exception(Language.msgInformeNomeUsuario);
                    }
                    else if (new Classes.PelvofenRouteConstraint().VerificaIdentificadorSistema(dsUsuario))
                    {
                        throw new Exception(Language.msgUsuarioTendaSendoUsada);
                    }
                    else
                    {
                        int totalUsuario = db.tb_Usuario.Where(u =>
                        u.dsUsuario == dsUsuario &&
                        u.cdCliente != model.cdCliente
                        ).ToList().Count();

                        if (totalUsuario > 0)
                        {
                            throw new Exception(Language.msgUsuarioTendaSendoUsada);
                        }
                    }
                }

                if (itensUsuario.Count > 0)
                {
                    throw new Exception(Language.msgEmailSendoUsado);
                }

                // DateTime.MinValue is what an unset date holds, so it counts as an invalid birth
                // date.
                if (model.dtNascimento == DateTime.MinValue)
                {
                    throw new Exception(Language.msgDtNascInvalida);
                }

                DateTime dtNasc = DateTime.MinValue;
                if (!DateTime.TryParse(model.dtNascimento.ToString(), out dtNasc))
                {
                    throw new Exception(Language.msgDtNascInvalida);
                }

                var hoje = Settings.DateTimeNow;
                // Adds the elapsed time since birth to year 1, so Year minus 1 gives the completed
                // years. Years 1 to 18 hold 6574 days. A span of 6573 days therefore ends in year
                // 18, giving 17, which is rejected. A span of 6574 days reaches year 19, giving
                // 18, which passes.
                var idade = new DateTime(1, 1, 1) + (hoje - model.dtNascimento);
                if (idade.Year - 1 < 18)
                {
                    throw new Exception(Language.msgIdadeMinimaCadastro);
                }

                // An existing row for this code selects the update path; null selects the insert
                // path.
                tb_Cliente cliente = db.tb_Cliente.Where(u => u.cdCliente == model.cdCliente).FirstOrDefault();

                // The cédula is normalized before both duplicate checks, so stored values and
                // compared values have the same form.
                model.nrIdentidade = model.nrIdentidade.Remove(".-");
                model.nrIP = Util.IP();
                model.dtAtualizado = hoje;
                tb_Usuario modelUsuario = new tb_Usuario();

                // A new customer starts inactive, not migrated, pending documents and without an
                // activation date. The names are upper-cased, and "NaN" in the RUC or phone fields
                // becomes an empty string.
                if (cliente == null)
                { 
                    model.idStatus = false;
                    model.idMigrado = false;
                    model.idPendenteDocumento = true;
                    model.dtCadastro = hoje;
                    model.dtAtivacao = null;
                    model.nmPrimeiroNome = model.nmPrimeiroNome.ToUpper();
                    model.nmSobrenome = model.nmSobrenome.ToUpper();
                    model.nmCliente = model.nmPrimeiroNome.Trim().ToUpper() + " " + model.nmSobrenome.Trim().ToUpper();
                    model.nrRUC = model.nrRUC == "NaN" ? String.Empty : model.nrRUC.Remove(".-");
                    model.nrFoneCel = model.nrFoneCel == "NaN" ? String.Empty : model.nrFoneCel.Remove(".-");
                    model.nrFoneCom = model.nrFoneCom == "NaN" ? String.Empty : model.nrFoneCom.Remove(".-");
                    model.nrFoneRes = model.nrFoneRes == "NaN" ? String.Empty : model.nrFoneRes.Remove(".-");

                    // The cédula must be unique across all customers.
                    if (db.tb_Cliente.Where(u => u.nrIdentidade == model.nrIdentidade).FirstOrDefault() != null)
                    {
                        throw new Exception(Language.msgCedulaIdentidadeExistente);
                    }

                    // A referral code held in the session replaces the posted sponsor.
                    if (ssn.CodigoIndicacao > 0)
                    {
                        model.cdPatrocinador = ssn.CodigoIndicacao.Value;
                    }
                    
                    // The new customer inherits its sponsor's distribution centre. If no customer
                    // matches the sponsor code, it gets the default value.
                    model.cdCentroDistribuicao = db.tb_Cliente.Where(u => u.cdCliente == model.cdPatrocinador).Select(u => u.cdCentroDistribuicao).FirstOrDefault();

                    db.tb_Cliente.Add(model);
                    // Saving here, before the dependent rows, lets the status, address and user
                    // rows read the customer's cdCliente as stored.
                    db.SaveChanges();

                    cliente = model;

                    // Creates a monthly status row for the current month and year, marked
                    // inactive, but only when the customer has none yet.
                    var itImpPos = db.tb_ClienteStatusMes.Where(c => c.cdCliente == model.cdCliente).FirstOrDefault();
                    if (itImpPos == null)
                    {
                        itImpPos = new tb_ClienteStatusMes();
                        itImpPos.cdCliente = model.cdCliente;
                        itImpPos.idAtivo = false;
                        itImpPos.nrMes = hoje.Month;
                        itImpPos.nrAno = hoje.Year;
                        itImpPos.dtAtualizacao = hoje;

                        db.tb_ClienteStatusMes.Add(itImpPos);
                        db.SaveChanges();
                    }

                    foreach (var item in modelEndereco)
                    {
                        // Geocodes each address from its street text and department. The first two
                        // entries of the result are parsed as latitude and longitude; an empty or
                        // null result leaves both unset.
                        var l = Util.BuscaLatitude(item.dsEndereco + ", " + item.nmDepartamento);
                        if(l != null && l.Count > 0)
                        {
                            item.latitude = double.Parse(l[0]);
                            item.longitude = double.Parse(l[1]);
                        }
                        item.cdCliente = cliente.cdCliente;
                        item.dtCadastro = hoje;
                        
                        db.tb_Endereco.Add(item);
                        db.SaveChanges();
                    }

                    // The login uses the e-mail, an empty password and an inactive status.
                    // Distributors get access group 4, and every other type gets none.
                    modelUsuario.cdCliente = cliente.cdCliente;
                    modelUsuario.UserID = Guid.NewGuid();
                    modelUsuario.dsLogin = cliente.dsEmail;
                    modelUsuario.dsUsuario = dsUsuario;
                    modelUsuario.dsSenha = "";
                    modelUsuario.idStatus = false;
                    modelUsuario.cdGrupoAcesso = null;

                    if (cliente.cdTipoCliente == (int)TipoCliente.distribuidor)
                    {
                        modelUsuario.cdGrupoAcesso = 4;
                    }

                    db.tb_Usuario.Add(modelUsuario);
                    db.SaveChanges();

                    // The commit comes before the e-mail, so a failure while sending keeps the
                    // saved records but still returns an error to the client.
                    db.Database.CurrentTransaction.Commit();

                    new EmailService().ConfirmacaoCadastroCliente(model, modelUsuario, Settings.getNmServidor);

                    retorno.setSucesso(string.Format(Language.msgCadastroSucesso, model.nmCliente, model.dsEmail));
                    // After a successful registration the client is sent to the login page.
                    retorno.URL = "/Login";
                }
                else
                {
                    // On update, the cédula must not belong to any other customer.
                    if (db.tb_Cliente.Where(u => u.nrIdentidade == model.nrIdentidade && u.cdCliente != cliente.cdCliente).FirstOrDefault() != null)
                    {
                        throw new Exception(Language.msgCedulaIdentidadeExistente);
                    }

                    // Compared before the stored e-mail is lower-cased below, so a posted address
                    // that differs only in letter case also counts as a change and triggers the
                    // e-mail.
                    bool enviarEmail = cliente.dsEmail != model.dsEmail;
                    cliente.nrIP = Util.IP();
                    cliente.dtAtualizado = hoje;
                    cliente.nrIdentidade = model.nrIdentidade;
                    cliente.nmPrimeiroNome = model.nmPrimeiroNome;
                    cliente.nmSobrenome = model.nmSobrenome;
                    // The first name and surname are stored as posted, while nmCliente is rebuilt
                    // in upper case from them.
                    cliente.nmCliente = model.nmPrimeiroNome.Trim().ToUpper() + " " + model.nmSobrenome.Trim().ToUpper();
                    // The chained assignments write the normalized values back into model as well
                    // as cliente.
                    cliente.nrRUC = model.nrRUC = model.nrRUC == "NaN" ? String.Empty : model.nrRUC.Remove(".-");
                    cliente.dtNascimento = model.dtNascimento;
                    cliente.cdSexo = model.cdSexo;
                    cliente.dsEmail = model.dsEmail.ToLower();
                    cliente.nrFoneCel = model.nrFoneCel = model.nrFoneCel == "NaN" ? String.Empty : model.nrFoneCel.Remove(".-");
                    cliente.nrFoneCom = model.nrFoneCom = model.nrFoneCom == "NaN" ? String.Empty : model.nrFoneCom.Remove(".-");
                    cliente.nrFoneRes = model.nrFoneRes = model.nrFoneRes == "NaN" ? String.Empty : model.nrFoneRes.Remove(".-");
                    cliente.idEndCorr = model.idEndCorr;
                    
                    db.SaveChanges();
                    
                    // Each posted address is looked up by cdEndereco within this customer. A match
                    // is overwritten; any other id, including one that belongs to a different
                    // customer, takes the insert path as a new address.
                    foreach (var item in modelEndereco)
                    {
                        tb_Endereco endereco = db.tb_Endereco.Where(e => e.cdCliente == cliente.cdCliente && e.cdEndereco == item.cdEndereco).FirstOrDefault();

                        var l = Util.BuscaLatitude(item.dsEndereco + ", " + item.nmDepartamento);
                        if (l != null && l.Count > 0)
                        {
                            item.latitude = double.Parse(l[0]);
                            item.longitude = double.Parse(l[1]);
                        }

                        if (endereco != null)
                        {
                            item.cdCliente = cliente.cdCliente;
                            // Copies every scalar value of item onto the tracked row, including
                            // the cdCliente set just above.
                            db.Entry(endereco).CurrentValues.SetValues(item);
                        }
                        else
                        {
                            item.cdCliente = cliente.cdCliente;
                            item.dtCadastro = hoje;
                            
                            db.tb_Endereco.Add(item);
                        }

                        db.SaveChanges();
                    }

                    // With no session (ssn.Codigo 0), the edit came through a VerificarCadastro
                    // token. In that case the login is reset to an empty password, an inactive
                    // status and no e-mail activation date, or created if missing, and the e-mail
                    // is always sent. A logged-in edit only updates the login e-mail and user
                    // name.
                    modelUsuario = db.tb_Usuario.Where(u => u.cdCliente == model.cdCliente).FirstOrDefault();
                    if (ssn.Codigo == 0)
                    {
                        enviarEmail = true;
                        if (modelUsuario != null)
                        {
                            modelUsuario.dsLogin = cliente.dsEmail.ToLower();
                            modelUsuario.dsUsuario = dsUsuario;
                            modelUsuario.dsSenha = "";
                            modelUsuario.idStatus = false;
                            modelUsuario.dtAtivacaoEmail = null;
                            modelUsuario.cdGrupoAcesso = null;

                            if (cliente.cdTipoCliente == (int)TipoCliente.distribuidor)
                            {
                                modelUsuario.cdGrupoAcesso = 4;
                            }
                            db.SaveChanges();
                        }
                        else
                        {
                            modelUsuario = new tb_Usuario();
                            modelUsuario.UserID = Guid.NewGuid();
                            modelUsuario.cdCliente = cliente.cdCliente;
                            modelUsuario.dsLogin = cliente.dsEmail;
                            modelUsuario.dsUsuario = dsUsuario;
                            modelUsuario.dsSenha = "";
                            modelUsuario.idStatus = false;
                            modelUsuario.dtAtivacaoEmail = null;
                            modelUsuario.cdGrupoAcesso = null;

                            if (cliente.cdTipoCliente == (int)TipoCliente.distribuidor)
                            {
                                modelUsuario.cdGrupoAcesso = 4;
                            }

                            db.tb_Usuario.Add(modelUsuario);
                            db.SaveChanges();
                        }
                    }
                    else
                    {
                        if(modelUsuario != null)
                        {
                            modelUsuario.dsLogin = cliente.dsEmail.ToLower();
                            modelUsuario.dsUsuario = dsUsuario;
                            db.SaveChanges();
                        }
                    }

                    db.Database.CurrentTransaction.Commit();

                    // A logged-in consumer or distributor returns to the profile page. Anyone else
                    // gets a message and the login URL, which is absolute, built from UrlSiteSRM,
                    // when origem is "Backoffice".
                    if (ssn.Codigo > 0 && (ssn.Consumidor != null || ssn.Distribuidor != null))
                    {
                        retorno.setSucesso();
                        retorno.URL = "/Cliente/MeusDadosCadastrais";
                    }
                    else
                    {
                        retorno.setSucesso(Language.msgCadastroAtualizoSucesso);
                        if (origem == "Backoffice")
                        {
                            retorno.URL = ConfigurationManager.AppSettings["UrlSiteSRM"] + "/Login";
                        }
                        else
                        {
                            retorno.URL = "/Login";
                        }
                    }

                    // The e-mail is sent only after the commit, with the updated customer and its
                    // login.
                    if (enviarEmail)
                    {
                        new EmailService().ConfirmacaoCadastroCliente(cliente, modelUsuario, Settings.getNmServidor);
                    }
                }
            }
            catch (Exception e)
            {
                // Null once the transaction was committed, when only the e-mail failed.
                db.Database.CurrentTransaction?.Rollback();
                // Any validation message thrown above, such as Language.msgEmailSendoUsado,
                // reaches the client as it is.
                retorno.setErro(e.Message);
            }

            return Json(retorno, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Changes only an address owned by the session's customer, and only its district, street
        /// text, department and region fields. An unknown id, or one owned by someone else, changes
        /// nothing but still reports success.
        /// </summary>
        public JsonResult AlterarEndereco(tb_Endereco model)
        {
            Retorno<object> retorno = new Retorno<object>();
            try
            {
                tb_Endereco endereco = db.tb_Endereco.Where(e => e.cdEndereco == model.cdEndereco && e.cdCliente == ssn.Codigo).FirstOrDefault();

                if (endereco != null)
                {
                    endereco.cdDistrito = model.cdDistrito;
                    endereco.dsEndereco = model.dsEndereco;
                    endereco.nmDistrito = model.nmDistrito;
                    endereco.nmDepartamento = model.nmDepartamento;
                    endereco.nmRegiao = model.nmRegiao;
                    db.SaveChanges();
                }

                retorno.setSucesso();
            }
            catch (Exception e)
            {
                retorno.setErro(e.Message);
            }
            return Json(retorno, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Issues a short-lived access token for a customer whose login still has an empty
        /// password, provided the posted customer code, e-mail and cédula all match. An empty
        /// e-mail or cédula never matches. MeusDadosCadastrais accepts the resulting token for 60
        /// seconds.
        /// </summary>
        public JsonResult VerificarCadastro(tb_Cliente model)
        {
            var retorno = new Retorno<object>();

            try
            {
                var hoje = Settings.DateTimeNow;
                // The cédula is compared as Salvar stores it, without dots and dashes.
                string nrIdentidade = model.nrIdentidade?.Remove(".-");

                // The join requires the customer to have a tb_Usuario row. The token holds that
                // row's UserID and the current time.
                var token = (from c in db.tb_Cliente
                             join u in db.tb_Usuario on c.cdCliente equals u.cdCliente
                             select new { c, u }).Where(u => u.u.cdCliente == model.cdCliente && u.u.dsSenha == ""
                                 && !string.IsNullOrEmpty(model.dsEmail) && u.c.dsEmail == model.dsEmail
                                 && !string.IsNullOrEmpty(nrIdentidade) && u.c.nrIdentidade == nrIdentidade).Select(u => new LoginSRMModel
                             {
                                 userID = u.u.UserID,
                                 dtExpiracao = hoje
                             }).FirstOrDefault();

                if(token != null)
                {
                    // The token is serialized to JSON and then encrypted, which is the form
                    // MeusDadosCadastrais decrypts and deserializes.
                    var returnTk = new Crypto().Encrypt(JsonConvert.SerializeObject(token));
                    retorno.Object = returnTk;
                    retorno.setSucesso();
                }
                else
                {
                    retorno.setErro("Nenhum registro encontrado com os dados informados. Verifique e tente novamente ou entre em contato com a central de atendimento.");
                }

            }
            catch(Exception e)
            {
                // Exceptions are only logged here; retorno is returned without setSucesso or
                // setErro having been called.
                Logger.GravarLogErro(e, null);
            }

            return Json(retorno, JsonRequestBehavior.AllowGet);
        }
    }
}
