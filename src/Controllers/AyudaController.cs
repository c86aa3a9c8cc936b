/*
 * Serves the help pages. The contact, chat, privacy and terms actions render their views with no
 * model, while the FAQ action loads every tb_Faq row through the db context inherited from
 * BaseController and passes them as view models. EnviarContato is a JSON endpoint that hands the
 * contact form to EmailService and returns its Retorno through BaseController's Json override.
 */
using Ecommerce.Classes;
using Ecommerce.Data;
using Ecommerce.Models;
using PelvofenUtil;
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Ecommerce.Controllers
{
    public class AyudaController : BaseController
    {
        #region Contacto
        public ActionResult Contacto()
        {
            return View();
        }
        #endregion

        #region Pregunta Frecuentes
        public ActionResult PerguntasFrecuentes()
        {
            List<FAQViewModel> lista = getListaFAQ();

            return View(lista);
        }
        #endregion

        #region Chat

        public ActionResult Chat()
        {
            return View();
        }

        #endregion

        #region Politicas de Privacidad
        public ActionResult Politicas()
        {
            return View();
        }
        #endregion

        #region Términos de Uso
        public ActionResult TerminosUso()
        {
            return View();
        }
        #endregion

        #region Métodos

        // Pega a lista de FAQ para ser visualizada
        public List<FAQViewModel> getListaFAQ()
        {
            // Runs as one Entity Framework query when ToList is called. Each FAQ becomes a
            // FAQViewModel with dtCadastro exposed as dtFaq, and its tb_FaqRelacionamento rows
            // become code and question pairs read from tb_Faq1. There is no filter and no
            // ordering, so every FAQ is returned in no guaranteed order.
            return db.tb_Faq.Select(faq => new FAQViewModel
            {
                cdFaq = faq.cdFaq,
                dsPergunta = faq.dsPergunta,
                dsResposta = faq.dsResposta,
                dtFaq = faq.dtCadastro,
                listaRelacionados = faq.tb_FaqRelacionamento.Select(i => new FAQRelacionamento
                {
                    cdFaqRelacionada = i.tb_Faq1.cdFaq,
                    dsPerguntaRelacionada = i.tb_Faq1.dsPergunta
                }).ToList()
            }).ToList();
        }
        #endregion

        #region APIs

        public JsonResult EnviarContato(string Nome, string Email, string Telefone, string Mensagem)
        {
            Retorno ret = new Retorno();
            // Any exception from creating or calling EmailService is caught, and the fixed Spanish
            // message is set with setErro on the Retorno created above, so the caller gets JSON
            // instead of an error page.
            try
            {
                EmailService emailService = new EmailService();
                ret = emailService.EnviarContato(Nome, Email,Telefone, Mensagem, Settings.getNmServidor);
            }
            catch (Exception)
            {
                ret.setErro("No se pudo enviar el mensaje en este momento. Por favor, inténtalo nuevamente más tarde.");
            }
            // AllowGet lets the endpoint answer GET requests as well as POST. The call is routed
            // to BaseController's Json override.
            return Json(ret, JsonRequestBehavior.AllowGet);
        }
        #endregion
    }
}
