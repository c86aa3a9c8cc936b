/*
 * Lets a signed-in client open the orders page and upload a payment receipt image for an order.
 * SalvarComprovantePagamento scales the upload and checks that the order's payment row belongs to
 * the session's client. It then saves the image under ComprovantePagamentos in the configured
 * image folder and records the file name on the payment row.
 */
using Ecommerce.Classes;
using Ecommerce.Data;
using Ecommerce.Models;
using Ecommerce.Resources;
using PelvofenUtil;
using System;
using System.Data.Entity;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Ecommerce.Controllers
{
    public class PedidoController : BaseController
    {
        /// <summary>
        /// Base folder from the virtualCaminhoImagem setting; the subfolder name is appended
        /// directly, so the setting needs a trailing separator.
        /// </summary>
        string virtualPathImagem = System.Configuration.ConfigurationManager.AppSettings["virtualCaminhoImagem"];

        public ActionResult MeusPedidos()
        {
            // A ssn.Codigo of 0 counts as not signed in and is sent to Site/Login.
            if (ssn.Codigo == 0)
            {
                return RedirectToAction(nameof(SiteController.Login), nameof(SiteController).Replace("Controller", ""));
            }
            return View();

        }

        public JsonResult SalvarComprovantePagamento(tb_PedidoPagamento model)
        {
            String strNmArquivo = null;
            String strExtensao = null;
            Image img = null;
            if (Request.Files.Count > 0)
            {
                // Each posted file replaces the name and image of the one before, so only the last
                // file counts. The name is Comprovante_ plus the order number and the last
                // extension, e.g. order 42 with scan.final.jpg gives Comprovante_42.jpg.
                foreach (String file in Request.Files)
                {
                    HttpPostedFileBase fileInput = Request.Files[file];
                    strExtensao = fileInput.FileName.Split('\\').Last().Split('.').Last();
                    strNmArquivo = "Comprovante_" + model.cdPedido.ToString() + "." + strExtensao;
                    img = Util.ScaleImage(fileInput.InputStream, 1531, 720, true);
                }
            }
            Retorno<Object> ret = new Retorno<object>();
            try
            {
                // Only an order of the signed-in client takes the receipt.
                tb_PedidoPagamento busca = db.tb_PedidoPagamento.Where(u => u.cdPedido == model.cdPedido && db.tb_Pedido.Any(p => p.cdPedido == u.cdPedido && p.cdCliente == ssn.Codigo)).FirstOrDefault();
                if (busca != null)
                {
                    // With no file, a matching order returns the fresh Retorno and nothing is
                    // saved.
                    if (!String.IsNullOrEmpty(strNmArquivo))
                    {
                        busca.dsComprovantePagamento = strNmArquivo;
                        String strDiretorio = virtualPathImagem + "ComprovantePagamentos\\";
                        if (!Directory.Exists(strDiretorio))
                        {
                            Directory.CreateDirectory(strDiretorio);
                        }
                        Util.Save(img, strDiretorio + strNmArquivo, 70);
                        db.SaveChanges();
                        ret.setSucesso();
                    }
                }
                else
                {
                    throw new Exception("Pedido não encontrado.");
                }
            }
            catch (Exception ex)
            {
                ret.setErro(ex.Message);
            }
            finally
            {
                // Disposes the scaled image whether or not the save succeeded.
                img?.Dispose();
            }
            return Json(ret, JsonRequestBehavior.AllowGet);
        }

    }
}
