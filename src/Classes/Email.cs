/*
 * Builds a recommendation email from an embedded HTML template and sends it straight away over
 * SMTP, using host, port, account, password and SSL settings read from app settings.
 * EnviarEmail_Recomendacao loads the template through GetFromResources, puts HTML-encoded caller
 * values into its brace placeholders, and hands the body to Enviar. Both sending methods catch
 * every exception, log it with their inputs through Logger.GravarLogErro and return false, so
 * callers see only a boolean.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Mail;

namespace Ecommerce.Classes
{
    public class Email
    {

        #region "Email Recomendação"

        public bool EnviarEmail_Recomendacao(string nome, string email, string mensagem, string nomeDestino, string emailDestino, string linkPost, string imagem, string site)
        {
            try
            {
                // The template is read with StreamReader's default encoding detection, unlike
                // EmailService, which reads its templates as ISO-8859-1.
                string get_htm = GetFromResources(@"Ecommerce.Content.Emails.Recomendacao.htm");

                // TRATANDO AS VARIÁVEIS 
                get_htm = get_htm.Replace("{SITE}", WebUtility.HtmlEncode(site));
                get_htm = get_htm.Replace("{NOME}", WebUtility.HtmlEncode(nome));
                get_htm = get_htm.Replace("{EMAIL}", WebUtility.HtmlEncode(email));
                get_htm = get_htm.Replace("{ENDERECO}", WebUtility.HtmlEncode(linkPost));
                get_htm = get_htm.Replace("{IMAGEM}", WebUtility.HtmlEncode(imagem));
                get_htm = get_htm.Replace("{NOMEDESTINO}", WebUtility.HtmlEncode(nomeDestino));
                // The message is encoded first and only then are newlines turned into <br />, so
                // user markup shows as text while the added line breaks still render; "a\nb"
                // becomes "a<br />b".
                get_htm = get_htm.Replace("{MENSAGEM}", WebUtility.HtmlEncode(mensagem).Replace("\n", "<br />"));

                // The sender's email goes into the de parameter, which Enviar uses only in its
                // error log; the actual From address is the EmailConta setting.
                return Enviar("PELVOFEN - Temos uma recomendação para você!", email, emailDestino, get_htm);
            }
            catch (Exception ex)
            {
                // With two arguments this call binds to the GravarLogErro(exception, sessao)
                // overload, so these values are stored as the log's session dump.
                var error = new { nome, email, linkPost, mensagem, emailDestino, nomeDestino };
                Logger.GravarLogErro(ex, error);
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Sends synchronously and returns true only after Send completes. A missing or non-numeric
        /// EmailPorta, an unparsable EmailSSL or any SMTP failure throws inside the try and ends in
        /// a logged false.
        /// </summary>
        internal bool Enviar(string assunto, string de, string para, string html)
        {
            try
            {
                using SmtpClient smtp = new SmtpClient(ConfigurationManager.AppSettings["EmailHost"], int.Parse(ConfigurationManager.AppSettings["EmailPorta"]));
                using MailMessage mail = new MailMessage(ConfigurationManager.AppSettings["EmailConta"], para);

                mail.IsBodyHtml = true;

                NetworkCredential cred = new NetworkCredential(ConfigurationManager.AppSettings["EmailConta"], ConfigurationManager.AppSettings["EmailSenha"], "");
                smtp.Credentials = cred;
                mail.Subject = assunto;
                mail.Body = html;

                // The same HTML is set both as Body and as a text/html alternate view.
                AlternateView htmlView = AlternateView.CreateAlternateViewFromString(html, null, "text/html");
                mail.AlternateViews.Add(htmlView);
                // Boolean.Parse accepts only "true" or "false" in any letter case; any other value
                // throws.
                smtp.EnableSsl = Boolean.Parse(ConfigurationManager.AppSettings["EmailSSL"]);

                smtp.Send(mail);
                return true;
            }

            catch (Exception ex)
            {
                var error = new { de, para, assunto, html };
                Logger.GravarLogErro(ex, error);
            }

            return false;
        }

        /// <summary>
        /// GetManifestResourceStream gives null for an unknown name, and the StreamReader then
        /// throws; callers rely on their own catch for that case.
        /// </summary>
        internal string GetFromResources(string resourceName)
        {
            using (var stream = GetType().Assembly.GetManifestResourceStream(resourceName))
            {
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
