/*
 * Base class for the site's controllers. Each controller instance creates its own DBContext, a
 * pt-BR culture, redirect paths for denied access and expired sessions, and the session object
 * from Sessao.Buscar(true). Every Json call made by a subclass is sent to the override below,
 * which returns a CustomJsonResult. IconColor serves an image file from Content/IMG and can
 * recolour it.
 */
using Ecommerce.Classes;
using Ecommerce.Data;
using PelvofenUtil;
using System;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace Ecommerce.Controllers
{
    public class BaseController : Controller
    {
        public DBContext db = new DBContext();
        public CultureInfo ci = new CultureInfo("pt-BR");
        public readonly string _urlAcessoNegado = "~/Erro/AcessoNegado";
        public readonly string _urlSessaoExpirada = "~/Login/?s=1";

        public Sessao ssn = Sessao.Buscar(true);

        #region Json
        protected override JsonResult Json(object data, string contentType, System.Text.Encoding contentEncoding, JsonRequestBehavior behavior)
        {
            var result = new CustomJsonResult();
            result.Data = data;
            result.ContentType = contentType;
            result.ContentEncoding = contentEncoding;
            result.JsonRequestBehavior = behavior;
            return result;
        }
        #endregion

        #region API Color do icone

        public FileStreamResult IconColor(string image, string color)
        {
            string pastaBase = Path.GetFullPath(Server.MapPath("~/Content/IMG/"));
            // The trailing separator keeps the prefix test below from matching a sibling folder.
            // For example, ...\IMG2\x.png starts with ...\IMG but does not start with ...\IMG\.
            if (!pastaBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                pastaBase += Path.DirectorySeparatorChar;
            }
            // Leading slashes are trimmed because Path.Combine returns a rooted second argument
            // unchanged. GetFullPath then resolves .. segments, so a request for 'a/../../x.png'
            // lands outside the base folder and gets a 404.
            string caminho = Path.GetFullPath(Path.Combine(pastaBase, (image ?? String.Empty).TrimStart('/', '\\')));
            if (!caminho.StartsWith(pastaBase, StringComparison.OrdinalIgnoreCase))
            {
                throw new HttpException(404, "Not Found");
            }

            byte[] file = System.IO.File.ReadAllBytes(caminho);

            MemoryStream strm;
            if (String.IsNullOrEmpty(color))
            {
                strm = new MemoryStream(file);
            }
            else
            {
                Imagens imagens = new Imagens();
                // A value such as '#FF8800' becomes 'FF8800' before it is passed to ShadeColor. An
                // empty or null color sends the file bytes unchanged. The response type is
                // image/png in both cases.
                strm = imagens.ShadeColor(file, color.Replace("#", ""));
            }

            Response.Clear();
            Response.Expires = 0;
            Response.AddHeader("Content-Length", strm.Length.ToString());
            Response.BufferOutput = false;

            return new FileStreamResult(strm, @"image/png");
        }
        #endregion
    }
}
