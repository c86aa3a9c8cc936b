/*
 * Renders customer emails (registration confirmation, welcome, order confirmation, password reset)
 * and a contact-form message from embedded templates, and queues them as tb_Email rows in the
 * database instead of contacting a mail server. Each public method loads a template with
 * GetFromResources, replaces bracketed placeholders, then calls Enviar, which stamps the row with
 * the database clock from Settings.DateTimeNow and a status of Criado or NaoEnviado. Results
 * travel back in a Retorno: exceptions are logged through Logger and turned into an error Retorno,
 * so callers must inspect it rather than catch.
 */
using Ecommerce.Data;
using PelvofenUtil;
using System;
using System.Configuration;
using System.Data.Entity.Validation;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace Ecommerce.Classes
{
    public class EmailService
    {
        public dynamic WebHelpers { get; private set; }

        /// <summary>
        /// Builds the registration confirmation with a token made from the user's UserID, and
        /// queues it for the user's login address.
        /// </summary>
        public Retorno ConfirmacaoCadastroCliente(tb_Cliente cliente, tb_Usuario usuario, string Servidor)
        {
            Retorno ret = new Retorno();
            try
            {
                //Enviar o email de confirmação do usuario
                string token = usuario.UserID.ToString();
                Crypto cr = new Crypto();
                // The token is the UserID string passed through Crypto.Encrypt, then inserted
                // as-is into the template.
                token = cr.Encrypt(token);

                // Trata o conteudo do arquivo de email
                string get_htm = GetFromResources(@"Ecommerce.Content.Emails.ConfirmacaoCadastroCliente.htm");
                get_htm = get_htm.Replace("[URLSITE]", ConfigurationManager.AppSettings["UrlSite"]);
                // A null nmCliente or dsLogin makes ToString throw; the catch turns that into an
                // error Retorno and nothing is queued.
                get_htm = get_htm.Replace("[NMCLIENTE]", cliente.nmCliente.ToString());
                get_htm = get_htm.Replace("[EMAIL]", usuario.dsLogin.ToString());
                get_htm = get_htm.Replace("[TOKEN]", token);
                get_htm = get_htm.Replace("[SERVIDOR]", Servidor);

                // Priority 8 with somenteCriarEmail false, so the row is saved with status
                // NaoEnviado.
                ret = this.Enviar(usuario.dsLogin, "Verifica tu correo electrónico", get_htm, false, 8);
            }
            catch (Exception ex)
            {
                // DadosUsuarioLog keeps only UserID and dsLogin, so the password field never
                // reaches the log.
                Logger.GravarLogErro(ex, DadosUsuarioLog(usuario));
                ret.setErro(ex.Message);
            }
            return ret;
        }

        //ENVIO DE EMAIL LOGO APOS O CADASTRO
        public Retorno BemVindoClienteFeliz(tb_Cliente cliente, tb_Cliente patrocinador, tb_Usuario usuario, string tenda, string Servidor)
        {
            Retorno ret = new Retorno();
            try
            {
                //Enviar o email de confirmação do usuario
                string token = usuario.UserID.ToString();
                Crypto cr = new Crypto();
                token = cr.Encrypt(token);

                string get_htm = GetFromResources(@"Ecommerce.Content.Emails.BemVindoClienteFeliz.htm");
                get_htm = get_htm.Replace("[URLSITE]", ConfigurationManager.AppSettings["UrlSite"]);
                get_htm = get_htm.Replace("[EMAIL]", usuario.dsLogin.ToString());
                // Uses the first name here, while the confirmation email uses the full nmCliente.
                get_htm = get_htm.Replace("[NMCLIENTE]", cliente.nmPrimeiroNome.ToString());
                // The sponsor and its name, mobile number and email must all be non-null, or
                // ToString throws and the catch returns an error.
                get_htm = get_htm.Replace("[NOMEPATROCINADOR]", patrocinador.nmCliente.ToString());
                get_htm = get_htm.Replace("[CELULARPATROCINADOR]", patrocinador.nrFoneCel.ToString());
                get_htm = get_htm.Replace("[EMAILPATROCINADOR]", patrocinador.dsEmail.ToString());
                get_htm = get_htm.Replace("[TENDA]", tenda);
                get_htm = get_htm.Replace("[SERVIDOR]", Servidor);

                ret = this.Enviar(usuario.dsLogin, "Bienvenido/a al E-Commerce Pelvofen!", get_htm, false, 8);
            }
            catch (Exception ex)
            {
                Logger.GravarLogErro(ex, DadosUsuarioLog(usuario));
                ret.setErro(ex.Message);
            }
            return ret;
        }

        public Retorno ConfirmacaoPedido(string dsLogin, string nmCliente, int cdPedido, DateTime dtPedido,
                                        int? cdFormaPagamento, bool cdRetirarCentroDist, int cdPedidoStatus, decimal? vlTotalPedido, string Servidor)
        {
            Retorno ret = new Retorno();
            try
            {
                //Trata o conteudo do arquivo de email
                string get_htm = GetFromResources(@"Ecommerce.Content.Emails.ConfirmacaoPedido.htm");
                get_htm = get_htm.Replace("[URLSITE]", ConfigurationManager.AppSettings["UrlSite"]);
                get_htm = get_htm.Replace("[NMCLIENTE]", nmCliente);
                get_htm = get_htm.Replace("[CODIGOPEDIDO]", cdPedido.ToString());
                // 24-hour day/month/year format with seconds.
                get_htm = get_htm.Replace("[DATAPEDIDO]", dtPedido.ToString("dd/MM/yyyy HH:mm:ss"));
                // true selects the distribution-centre pickup description, false the RetirarTenda
                // one.
                get_htm = get_htm.Replace("[FORMAENTREGA]", cdRetirarCentroDist ? Enumeradores.GetEnumDescription(Enumeradores.TipoEntrega.RetirarCentroDistribuicao) : Enumeradores.GetEnumDescription(Enumeradores.TipoEntrega.RetirarTenda));
                // cdFormaPagamento.Value throws InvalidOperationException when the payment code is
                // null, so such an order gets an error Retorno and no email.
                get_htm = get_htm.Replace("[FORMAPAGAMENTO]", Enumeradores.GetEnumDescription((Enumeradores.formaPagamento)cdFormaPagamento.Value));
                get_htm = get_htm.Replace("[STATUSPEDIDO]", Enumeradores.GetEnumDescription((Enumeradores.PedidoStatus)cdPedidoStatus));
                // A null total becomes an empty string, since Nullable ToString returns "" when no
                // value is present; otherwise it uses the current culture's number format.
                get_htm = get_htm.Replace("[TOTALPEDIDO]", vlTotalPedido.ToString());
                get_htm = get_htm.Replace("[SERVIDOR]", Servidor);

                ret = this.Enviar(dsLogin, "Confirmación de Pedido - Pedido " + cdPedido.ToString(), get_htm, false, 8);
            }
            catch (Exception ex)
            {
                // Only the login is logged as context for order failures.
                Logger.GravarLogErro(ex, dsLogin);
                ret.setErro(ex.Message);
            }
            return ret;
        }

        public Retorno EnviarEsqueciMinhaSenha(tb_Usuario usuario, string Servidor)
        {
            Retorno ret = new Retorno();
            try
            {
                // The plaintext joins UserID and the stored dsSenha with "#", so a different
                // stored password value yields a different token for the same user.
                string token = usuario.UserID.ToString() + "#" + usuario.dsSenha.ToString();
                Crypto cr = new Crypto();
                token = cr.Encrypt(token);

                string get_htm = GetFromResources(@"Ecommerce.Content.Emails.EsqueciMinhaSenha.htm");
                get_htm = get_htm.Replace("[URLSITE]", ConfigurationManager.AppSettings["UrlSite"]);
                // Reads the name through usuario.tb_Cliente, which must be loaded and non-null or
                // the call ends in the catch.
                get_htm = get_htm.Replace("[NMCLIENTE]", usuario.tb_Cliente.nmPrimeiroNome.ToString());
                get_htm = get_htm.Replace("[TOKEN]", token);
                get_htm = get_htm.Replace("[SERVIDOR]", Servidor);

                ret = this.Enviar(usuario.dsLogin, "Restablecer tu contraseña en Pelvofen", get_htm, false, 8);
            }
            catch (Exception ex)
            {
                Logger.GravarLogErro(ex, DadosUsuarioLog(usuario));
                ret.setErro(ex.Message);
            }
            return ret;
        }

        public Retorno EnviarContato(string nome, string email, string telefone, string mensagem, string Servidor)
        {
            Retorno ret = new Retorno();
            try
            {
                string get_htm = GetFromResources(@"Ecommerce.Content.Emails.Contato.htm");
                get_htm = get_htm.Replace("[URLSITE]", ConfigurationManager.AppSettings["UrlSite"]);
                // Caller text is HTML-encoded, so markup typed into the form shows as text in the
                // message.
                get_htm = get_htm.Replace("[NOME]", WebUtility.HtmlEncode(nome));
                get_htm = get_htm.Replace("[EMAIL]", WebUtility.HtmlEncode(email));
                get_htm = get_htm.Replace("[TELEFONE]", WebUtility.HtmlEncode(telefone));
                get_htm = get_htm.Replace("[MENSAGEM]", WebUtility.HtmlEncode(mensagem));
                get_htm = get_htm.Replace("[DATA]", Settings.DateTimeNow.ToString("dd/MM/yyyy HH:mm:ss"));
                get_htm = get_htm.Replace("[SERVIDOR]", Servidor);

                // Goes to the MAIL_TO setting with priority 7 instead of the 8 used for customer
                // emails; if MAIL_TO is empty or missing, Enviar reports success and queues
                // nothing.
                ret = this.Enviar(ConfigurationManager.AppSettings["MAIL_TO"], "Contato Site",
                            get_htm, false, 7);
            }
            catch (Exception ex)
            {
                Logger.GravarLogErro(ex, new { nome = nome, email = email, telefone = telefone, mensagem = mensagem });
                ret.setErro(ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Queues one email as a tb_Email row and reports the outcome in a Retorno; it does no SMTP
        /// work itself.
        /// </summary>
        internal Retorno Enviar(string para, string assunto, string conteudoHTML, bool somenteCriarEmail = false, int idPrioridade = 10)
        {
            Retorno ret = new Retorno();

            // An empty or null recipient counts as success with no row written, so callers never
            // see an error for a missing address.
            if (string.IsNullOrEmpty(para))
            {
                ret.setSucesso();
                return ret;
            }

            tb_Email tb_email = new tb_Email();

            try
            {
                using (DBContext db = new DBContext())
                {
                    // A single read of the database clock is used for both dtCadastro and
                    // dtAgendado, so the row is scheduled at the moment it is created.
                    DateTime dtAgora = Settings.DateTimeNow;

                    tb_email.emailDestino = para;
                    tb_email.dsAssunto = assunto;
                    tb_email.dsCorpo = conteudoHTML;
                    tb_email.dtCadastro = dtAgora;
                    tb_email.dtAgendado = dtAgora;
                    tb_email.idPrioridade = idPrioridade;
                    // Every queued email carries this same fixed user GUID.
                    tb_email.userId = new Guid("FC8E4809-8F14-4C7C-9B0C-C06586764911");
                    // somenteCriarEmail true stores Criado; the default false stores NaoEnviado.
                    tb_email.idStatus = (somenteCriarEmail) ? (int)Enumeradores.EmailStatus.Criado : (int)Enumeradores.EmailStatus.NaoEnviado;

                    db.tb_Email.Add(tb_email);
                    db.SaveChanges();
                    ret.setSucesso();
                }
            }
            catch (DbEntityValidationException ex)
            {
                string x = "";
                // Flattens every entity validation error into one string so the log records which
                // property failed and why.
                foreach (var eve in ex.EntityValidationErrors)
                {
                    x += string.Format("Entity of type \"{0}\" in state \"{1}\" has the following validation errors:",
                        eve.Entry.Entity.GetType().Name, eve.Entry.State);
                    foreach (var ve in eve.ValidationErrors)
                    {
                        x += string.Format("- Property: \"{0}\", Error: \"{1}\"",
                            ve.PropertyName, ve.ErrorMessage);
                    }
                }

                Logger.GravarLogErro(ex, x);
                // Callers get this fixed text whatever template failed; the validation details
                // exist only in the log.
                ret.setErro("Erro ao enviar E-mail Confirmação de Pedido");
            }
            catch (Exception ex)
            {
                // Other failures, such as a database connection error, are logged without the
                // email's fields.
                Logger.GravarLogErro(ex);
                ret.setErro(ex.Message);
            }
            return ret;
        }

        internal string GetFromResources(string resourceName)
        {
            using (var stream = GetType().Assembly.GetManifestResourceStream(resourceName))
            {
                // Templates are decoded as ISO-8859-1, so they must be stored in that encoding for
                // accented characters to come out right; an unknown resource name gives a null
                // stream and the reader throws.
                using (var reader = new StreamReader(stream, System.Text.Encoding.GetEncoding("ISO-8859-1")))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Returns null for a null user; otherwise an anonymous object with just UserID and dsLogin
        /// for the log.
        /// </summary>
        private static object DadosUsuarioLog(tb_Usuario usuario)
        {
            if (usuario == null)
            {
                return null;
            }

            return new { usuario.UserID, usuario.dsLogin };
        }

    }
}
