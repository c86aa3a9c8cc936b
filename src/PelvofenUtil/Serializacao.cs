/*
 * Writes an action's Data as JSON with Json.NET while keeping JsonResult's rules for GET requests,
 * content type and encoding. ObjectDumper turns any object into JSON text, falling back to its
 * string form.
 */
using Newtonsoft.Json;
using System;
using System.Web.Mvc;

namespace PelvofenUtil
{
    /// <summary>
    /// JsonResult serializado pelo Json.NET (datas ISO, sem limite de tamanho e sem laços).
    /// </summary>
    public class CustomJsonResult : JsonResult
    {
        public override void ExecuteResult(ControllerContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            // With DenyGet, a GET request throws instead of receiving data.
            if (JsonRequestBehavior == JsonRequestBehavior.DenyGet &&
                string.Equals(context.HttpContext.Request.HttpMethod, "GET", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Requisições GET não são permitidas para esta ação.");
            }
            var response = context.HttpContext.Response;
            response.ContentType = string.IsNullOrEmpty(ContentType) ? "application/json" : ContentType;
            if (ContentEncoding != null)
            {
                response.ContentEncoding = ContentEncoding;
            }
            // Null Data leaves the response with its content type but no body.
            if (Data != null)
            {
                // A reference leading back to an object already being written is skipped rather
                // than throwing.
                response.Write(JsonConvert.SerializeObject(Data, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore }));
            }
        }
    }

    public static class ObjectDumper
    {
        public static string Dump(object objeto)
        {
            try
            {
                return JsonConvert.SerializeObject(objeto, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 4 });
            }
            catch (Exception)
            {
                // Any serialization error yields Convert.ToString instead, so Dump does not throw
                // from serializing.
                return Convert.ToString(objeto);
            }
        }
    }
}
