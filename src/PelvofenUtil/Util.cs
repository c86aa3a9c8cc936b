using Ecommerce.Classes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;

namespace PelvofenUtil
{
    /// <summary>
    /// Uma regra da fórmula de promoção: SIGLA(param1;param2;...), por exemplo POB(2xP001;1xP002).
    /// </summary>
    public class regrasPromocao
    {
        public string siglaRegra { get; set; }
        public List<string> listaParametros { get; set; }
        public string regraCompleta { get; set; }
    }

    public static class Util
    {
        private static readonly Regex RegraFormula = new Regex(@"\b([A-Z]{3})\(([^()]*)\)");

        public static string IP()
        {
            var request = HttpContext.Current?.Request;
            if (request == null)
            {
                return null;
            }
            string encaminhado = request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (!string.IsNullOrEmpty(encaminhado))
            {
                return encaminhado.Split(',')[0].Trim();
            }
            return request.UserHostAddress;
        }

        /// <summary>
        /// Mesmo hash que o login compara (SRMSecurity).
        /// </summary>
        public static string EncodePassword(string senha)
        {
            return new SRMSecurity().EncodePassword(senha);
        }

        /// <summary>
        /// Reduz a imagem para caber em largura x altura; com manterProporcao a razão é preservada.
        /// Uma imagem menor que o limite não é ampliada.
        /// </summary>
        public static Image ScaleImage(Stream stream, int maxLargura, int maxAltura, bool manterProporcao)
        {
            using (var original = Image.FromStream(stream))
            {
                int largura = maxLargura, altura = maxAltura;
                if (manterProporcao)
                {
                    double razao = Math.Min(1.0, Math.Min((double)maxLargura / original.Width, (double)maxAltura / original.Height));
                    largura = Math.Max(1, (int)(original.Width * razao));
                    altura = Math.Max(1, (int)(original.Height * razao));
                }
                var destino = new Bitmap(largura, altura);
                using (var g = Graphics.FromImage(destino))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(original, 0, 0, largura, altura);
                }
                return destino;
            }
        }

        /// <summary>
        /// Grava a imagem em JPEG com a qualidade dada (0-100); aceita caminhos com '\\'.
        /// </summary>
        public static void Save(Image imagem, string caminho, int qualidade)
        {
            caminho = caminho.Replace('\\', Path.DirectorySeparatorChar);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(caminho)));
            var codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            using (var parametros = new EncoderParameters(1))
            {
                parametros.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)qualidade);
                imagem.Save(caminho, codec, parametros);
            }
        }

        /// <summary>
        /// Tira os espaços das pontas de toda propriedade string gravável do objeto.
        /// </summary>
        public static void Trimzator(object objeto)
        {
            if (objeto == null)
            {
                return;
            }
            foreach (var p in objeto.GetType().GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                var valor = (string)p.GetValue(objeto);
                if (valor != null)
                {
                    p.SetValue(objeto, valor.Trim());
                }
            }
        }

        /// <summary>
        /// Latitude e longitude de um endereço pelo geocodificador do app setting UrlGeocodificador
        /// (GET {url}?q=endereço, resposta JSON [{"lat":"..","lon":".."}]). Sem geocodificador ou sem
        /// resultado devolve null.
        /// </summary>
        public static List<string> BuscaLatitude(string endereco)
        {
            string url = ConfigurationManager.AppSettings["UrlGeocodificador"];
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            try
            {
                using (var client = new WebClient())
                {
                    string json = client.DownloadString(url + "?format=json&q=" + Uri.EscapeDataString(endereco ?? ""));
                    var lista = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(json);
                    var ponto = lista?.FirstOrDefault();
                    if (ponto == null)
                    {
                        return null;
                    }
                    return new List<string> { ponto["lat"], ponto["lon"] };
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Separa as regras da fórmula, na ordem em que aparecem.
        /// </summary>
        public static List<regrasPromocao> getRegrasPromocao(string formula)
        {
            return RegraFormula.Matches(formula ?? string.Empty).Cast<Match>().Select(m => new regrasPromocao
            {
                siglaRegra = m.Groups[1].Value,
                listaParametros = m.Groups[2].Value.Split(';').Select(p => p.Trim()).ToList(),
                regraCompleta = m.Value
            }).ToList();
        }
    }

    public static class Extensoes
    {
        /// <summary>
        /// Remove do texto cada um dos caracteres dados, onde quer que estejam.
        /// </summary>
        public static string Remove(this string texto, string caracteres)
        {
            if (texto == null || string.IsNullOrEmpty(caracteres))
            {
                return texto;
            }
            return new string(texto.Where(c => caracteres.IndexOf(c) < 0).ToArray());
        }
    }

    /// <summary>
    /// Recolore ícones: cada pixel toma a cor dada e mantém sua transparência.
    /// </summary>
    public class Imagens
    {
        public MemoryStream ShadeColor(byte[] arquivo, string corHex)
        {
            Color cor = ColorTranslator.FromHtml("#" + corHex);
            using (var origem = new Bitmap(new MemoryStream(arquivo)))
            using (var destino = new Bitmap(origem.Width, origem.Height, PixelFormat.Format32bppArgb))
            {
                for (int x = 0; x < origem.Width; x++)
                {
                    for (int y = 0; y < origem.Height; y++)
                    {
                        Color p = origem.GetPixel(x, y);
                        destino.SetPixel(x, y, Color.FromArgb(p.A, cor.R, cor.G, cor.B));
                    }
                }
                var saida = new MemoryStream();
                destino.Save(saida, ImageFormat.Png);
                saida.Position = 0;
                return saida;
            }
        }
    }
}
