/*
 * Keeps the shopper's session in a single browser cookie and signs users into the store. A Sessao
 * is serialized to JSON and passed through Crypto.Compress. It is then protected with the machine
 * key and URL-token encoded into the cookie, and Buscar reverses those steps. ValidarLogin checks
 * the credentials and status of a tb_Usuario. It then has CriarSessaoModel merge that user into
 * whatever session the cookie already holds. CriarSessaoCliente fills in client, distributor or
 * consumer data and the cart before the result is written back with Salvar.
 */
using Ecommerce.Data;
using Ecommerce.Models;
using Newtonsoft.Json;
using PelvofenUtil;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;

namespace Ecommerce.Classes
{
    #region Classe Sessao

    /// <summary>
    /// Whole session state carried between requests inside the cookie; every property must survive
    /// a JSON round trip, because Buscar rebuilds the object only from the deserialized text.
    /// </summary>
    [Serializable]
    public class Sessao
    {
        public Guid ID { get; set; }

        public Guid UserID { get; set; }

        /// <summary>
        /// Client code of the signed-in user; 0 means no client is attached yet, and
        /// CriarSessaoModel relies on that to tell an anonymous session from another user's.
        /// </summary>
        public int Codigo { get; set; }

        public string PrimeiroNome { get; set; }

        public string Nome { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// Cleared to null when a distributor signs in; consumer sign-ins leave it as it was.
        /// </summary>
        public int? CodigoIndicacao { get; set; }

        public string NomeIndicacao { get; set; }

        public int? CodigoCarrinho { get; set; }

        public int? CodigoCaderno { get; set; }

        public DateTime? DataSessao { get; set; }

        public Guid? UserIDAdmin { get; set; }

        public string UsuarioAdmin { get; set; }

        public string Cultura { get; set; }

        /// <summary>
        /// Filled by CriarSessaoCliente only for clients that are not distributors.
        /// </summary>
        public SessaoConsumidor Consumidor { get; set; }

        /// <summary>
        /// Filled by CriarSessaoCliente only for clients whose cdTipoCliente is the distributor
        /// type.
        /// </summary>
        public SessaoDistribuidor Distribuidor { get; set; }

        [Serializable]
        public class SessaoConsumidor
        {
            public int cdCliente { get; set; }

            public int cdPatrocinador { get; set; }

            public string nmPatrocinador { get; set; }

        }

        [Serializable]
        public class SessaoDistribuidor
        {
            public int cdRegional { get; set; }

            public int cdLoja { get; set; }

            public int? cdProposta { get; set; }

            public string nmProposta { get; set; }

            public bool idStatus { get; set; }

            public bool idPendenteDocumento { get; set; }
        }

        /// <summary>
        /// Parameterless constructor used by JsonConvert when Buscar deserializes the cookie; it
        /// leaves every property at its default.
        /// </summary>
        public Sessao()
        {

        }

        /// <summary>
        /// Starts a new session with a fresh ID and the current UI culture. Only when cliente is
        /// null is the cart looked up for it; a non-null cliente fills nothing else.
        /// </summary>
        public Sessao(tb_Cliente cliente)
        {
            ID = Guid.NewGuid();
            Cultura = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;

            if (cliente == null)
            {
                //busca carrinho
                var carrinhoModel = new CarrinhoModel();
                carrinhoModel.BuscaCarrinhoSessao(this);
            }
        }

        /// <summary>
        /// Buscar already rewrites the cookie with a 30 minute lifetime, so the second Salvar here
        /// is what applies the requested number of minutes.
        /// </summary>
        public static void Manter(int minutes = 30)
        {
            Sessao model = Buscar(true);
            Salvar(model, minutes, true);
        }

        /// <summary>
        /// Setting the expiry a month in the past and sending the cookie back makes the browser
        /// discard it; with no cookie in the request, nothing is sent.
        /// </summary>
        public static void Fechar()
        {
            HttpCookie cookie = HttpContext.Current.Request.Cookies["PelsabexEcommercePY"];
            if (cookie != null)
            {
                cookie.Expires = DateTime.Now.AddMonths(-1);
                HttpContext.Current.Response.Cookies.Add(cookie);
            }
        }

        /// <summary>
        /// Pipeline is JSON, then Crypto.Compress, then UTF-8 bytes, then MachineKey.Protect, then
        /// a URL-safe token. Buscar must undo exactly these steps in reverse order.
        /// </summary>
        public static void Salvar(Sessao objeto, int minutes = 30, bool encript = true)
        {
            string objetoJson = Crypto.Compress(JsonConvert.SerializeObject(objeto));
            HttpCookie cookie = new HttpCookie("PelsabexEcommercePY");
            // Expiry is absolute from now, so each save restarts the lifetime.
            cookie.Expires = DateTime.Now.AddMinutes(minutes);
            cookie.Value = HttpServerUtility.UrlTokenEncode(MachineKey.Protect(Encoding.UTF8.GetBytes(objetoJson)));
            HttpContext.Current.Response.Cookies.Add(cookie);
        }

        /// <summary>
        /// Never returns null. A missing cookie, a token that fails to decode or unprotect, or bad
        /// JSON all yield a new empty session, which is then saved.
        /// </summary>
        public static Sessao Buscar(bool encript = true)
        {
            Sessao ssn = null;

            try
            {
                var cookie = HttpContext.Current.Request.Cookies.Get("PelsabexEcommercePY");
                if (cookie != null)
                {
                    byte[] conteudo = MachineKey.Unprotect(HttpServerUtility.UrlTokenDecode(cookie.Value));
                    ssn = JsonConvert.DeserializeObject<Sessao>(Crypto.Decompress(Encoding.UTF8.GetString(conteudo)));
                }
                else
                {
                    // First visit: a new session with a new ID and a cart lookup.
                    ssn = new Sessao(null);
                }
            }
            catch (Exception)
            {
                // Any failure while reading, including a cookie protected with a different machine
                // key, silently replaces the session with a new one.
                ssn = new Sessao(null);
            }

            // Saving on every read slides the cookie's 30 minute expiry forward, so any request
            // that calls Buscar keeps the session alive.
            Salvar(ssn, 30, true);

            return ssn;
        }
    }
    #endregion

    public class SRMSecurity
    {
        /// <summary>
        /// Returns a Retorno instead of throwing. Every failure is raised as an Exception inside
        /// the try and turned into setErro with its message, so the message strings reach the
        /// caller as they are.
        /// </summary>
        public Retorno<Sessao> ValidarLogin(string loginMaster, string login, string password, bool ignorarValidacaoHash, bool isMigracaoProposta)
        {
            Retorno<Sessao> rt = new Retorno<Sessao>();
            tb_Usuario usr = null;
            using var db = new DBPelvofenParaguai();
            db.Configuration.LazyLoadingEnabled = false;

            try
            {
                tb_Usuario usrMaster = null;
                //se for diferente de null trouxe pelo login master

                if (!string.IsNullOrEmpty(loginMaster))
                {
                    // Master path: the master account is matched on its login and on the stored
                    // dsSenha being equal to the password exactly as passed, with no hashing.
                    usrMaster = db.tb_Usuario.Where(u => u.dsLogin == loginMaster && u.dsSenha == password).FirstOrDefault();

                    if (usrMaster != null)//se encontrou login master
                    {
                        // Once the master is found, the target user is looked up by login alone,
                        // and its own password is never checked.
                        usr = db.tb_Usuario.Where(u => u.dsLogin == login).FirstOrDefault();

                        //caso não encontre o usuário informa essa msg
                        if (usr == null)
                        {
                            throw new Exception(Resources.Language.UsuarioNaoEncontrado);
                        }
                    }
                    else
                    {
                        throw new Exception(Resources.Language.UsuarioOuSenhaInvalido);
                    }
                }
                else//txtMasterLogin == null(login normal)
                {
                    usr = db.tb_Usuario.Where(u => u.dsLogin == login).FirstOrDefault();
                }

                if (usr != null)//tratamento para usuario comum da loja,validando hash que foi passado
                {
                    // The hash check runs only for a normal login that did not ask to skip it.
                    // Master logins and calls with ignorarValidacaoHash reach the status checks
                    // without it.
                    if (string.IsNullOrEmpty(loginMaster) && ignorarValidacaoHash == false)
                    {
                        string passwordHash = EncodePassword(password);

                        //trata senha atual
                        if (usr.dsSenha != passwordHash)
                        {
                            throw new Exception(Resources.Language.UsuarioOuSenhaInvalido);
                        }
                    }

                    // Inactive users are refused even after a valid password or master login.
                    if (usr.idStatus == false)
                    {
                        throw new Exception("Seu usuário não esta ativo.<br/>Em caso de dúvidas, entre em contato com nossa central de atendimento.");
                    }

                    // Users linked to an employee record cannot sign in through this method.
                    if (usr.cdFuncionario != null)
                    {
                        throw new Exception("Seu usuário não possui acesso a esta funcionalidade.<br/>Verifique com o administrador do sistema.");
                    }

                    // The session is built and written to the response cookie before success is
                    // reported, so the caller gets the same object that was saved.
                    Sessao objetoSessao = CriarSessaoModel(usr, usrMaster, isMigracaoProposta);
                    Sessao.Salvar(objetoSessao, 30, true);

                    Logger.GravarLogInfo("Usuário autenticado!", objetoSessao);

                    rt.setSucesso();
                    rt.Object = objetoSessao;
                }
                else
                {
                    throw new Exception(Resources.Language.UsuarioOuSenhaInvalido);
                }
            }
            catch (Exception ex)
            {
                Logger.GravarLogInfo(ex.Message, null);

                rt.setErro(ex.Message);
            }

            return rt;
        }

        /// <summary>
        /// Produces the stored password form: HMAC-SHA1 keyed with the machineKey validation key,
        /// over the UTF-16 bytes of the password, then Base64. The 20-byte digest always becomes a
        /// 28-character string. Web.config is reopened on each call.
        /// </summary>
        public string EncodePassword(string password)
        {
            MachineKeySection machineKey = WebConfigurationManager.OpenWebConfiguration(System.Web.Hosting.HostingEnvironment.ApplicationVirtualPath).GetSection("system.web/machineKey") as MachineKeySection;
            return Convert.ToBase64String(new HMACSHA1() { Key = HexToByte(machineKey.ValidationKey) }.ComputeHash(Encoding.Unicode.GetBytes(password)));
        }

        /// <summary>
        /// Reads two hex digits per byte, for example "0A1F" gives {0x0A, 0x1F}. An odd trailing
        /// character is ignored, and non-hex digits make Convert.ToByte throw.
        /// </summary>
        private static byte[] HexToByte(string hexString)
        {
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            return returnBytes;
        }

        /// <summary>
        /// Starts from the cookie's current session, so an anonymous visitor's ID and cart carry
        /// over into the signed-in session. Calling Buscar here also rewrites the cookie.
        /// </summary>
        public Sessao CriarSessaoModel(tb_Usuario user, tb_Usuario userAdmin = null, bool isMigracaoProposta = false)
        {
            if (user != null)
            {
                Sessao ssnModel = Sessao.Buscar();
                // A session of another signed-in user is not carried over: a new one, with its own
                // id and cart, takes its place.
                if (ssnModel.Codigo != 0 && ssnModel.UserID != user.UserID)
                {
                    ssnModel = new Sessao(null);
                }

                // Culture is refreshed even when the earlier session is reused.
                ssnModel.Cultura = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;

                // Users without a client code keep a session with no client, distributor or
                // consumer data.
                if (user.cdCliente != null)
                {
                    CriarSessaoCliente(ssnModel, user, isMigracaoProposta);
                }

                // Records the master account on a login made through it, so the session can tell
                // who acted for the user.
                if (userAdmin != null)
                {
                    ssnModel.UserIDAdmin = userAdmin.UserID;
                    ssnModel.UsuarioAdmin = userAdmin.dsLogin;
                }

                return ssnModel;
            }
            else
            {
                throw new Exception("Usuário não informado.");
            }
        }

        /// <summary>
        /// Copies the client record into the session. Only the listed columns are projected, which
        /// keeps the query to one row of selected fields.
        /// </summary>
        private void CriarSessaoCliente(Sessao ssnModel, tb_Usuario usr, bool isMigracaoProposta)
        {
            using var db = new DBPelvofenParaguai();
            var cliente = db.tb_Cliente.Where(u => u.cdCliente == usr.cdCliente).Select(u => new
            {
                u.cdCliente,
                u.cdPatrocinador,
                u.nmPrimeiroNome,
                u.nmCliente,
                u.idStatus,
                u.idPendenteDocumento,
                u.cdTipoCliente,
                u.cdTipoProposta,
                u.cdCentroDistribuicao
            }).FirstOrDefault();

            ssnModel.UserID = usr.UserID;
            ssnModel.PrimeiroNome = cliente.nmPrimeiroNome;
            ssnModel.Nome = cliente.nmCliente;
            ssnModel.Codigo = cliente.cdCliente;
            ssnModel.Email = usr.dsLogin;

            // Distributors get the name of their proposal looked up by cdTipoProposta. A missing
            // proposal leaves nmProposta null.
            if (cliente.cdTipoCliente == (int)TipoCliente.distribuidor)
            {
                ssnModel.Distribuidor = new Sessao.SessaoDistribuidor();
                ssnModel.Distribuidor.cdProposta = cliente.cdTipoProposta;
                ssnModel.Distribuidor.nmProposta = db.tb_Proposta.Where(u => u.cdProposta == cliente.cdTipoProposta).Select(u => u.nmProposta).FirstOrDefault();
                ssnModel.Distribuidor.idPendenteDocumento = cliente.idPendenteDocumento;
                ssnModel.Distribuidor.idStatus = cliente.idStatus;

                ssnModel.CodigoIndicacao = null;
            }
            else
            {
                // Consumers get their sponsor's first name looked up from tb_Client, or null if
                // that sponsor row is absent.
                ssnModel.Consumidor = new Sessao.SessaoConsumidor();
                ssnModel.Consumidor.cdCliente = cliente.cdCliente;
                ssnModel.Consumidor.cdPatrocinador = cliente.cdPatrocinador;
                ssnModel.Consumidor.nmPatrocinador = db.tb_Cliente.Where(c => c.cdCliente == cliente.cdPatrocinador).Select(c => c.nmPrimeiroNome).FirstOrDefault();
            }

            //busca carrinho
            var carrinhoModel = new CarrinhoModel();
            carrinhoModel.BuscaCarrinhoSessao(ssnModel);
            carrinhoModel.ValidarTipoPrecoCarrinho(ssnModel);

            // Proposal migration runs only for distributors when the caller asked for it, after
            // the cart has been loaded and its price type checked.
            if ((cliente.cdTipoCliente == (int)TipoCliente.distribuidor) && isMigracaoProposta)
            {
                carrinhoModel.AtivarMigracaoProposta(ssnModel);
            }
        }
    }
}
