/*
 * Turns text into URL-token strings with AES and back, and separately gzips text to Base64.
 * Encrypt and Decrypt both take their key from Chave, so a token only decrypts where CryptoKey has
 * the same value. Each token carries its own random IV ahead of the ciphertext. Compress and
 * Decompress use no key and undo each other.
 */
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace PelvofenUtil
{
    /// <summary>
    /// Tokens de texto (ativação, senha, SRM, frete, promoção) cifrados com AES; a chave vem do
    /// app setting CryptoKey. O resultado é seguro para URL.
    /// </summary>
    public class Crypto
    {
        /// <summary>
        /// Hashing the setting with SHA-256 gives 32 bytes, an AES-256 key whatever the setting's
        /// length; the setting is read again on every call.
        /// </summary>
        private static byte[] Chave()
        {
            string chave = ConfigurationManager.AppSettings["CryptoKey"];
            if (string.IsNullOrEmpty(chave))
            {
                throw new ConfigurationErrorsException("CryptoKey não configurada.");
            }
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(chave));
            }
        }

        public string Encrypt(string texto)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Chave();
                // A fresh IV per call makes equal texts encrypt differently; it is written first
                // so Decrypt can split it off.
                aes.GenerateIV();
                using (var ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] dados = Encoding.UTF8.GetBytes(texto ?? string.Empty);
                        cs.Write(dados, 0, dados.Length);
                    }
                    // Disposing the CryptoStream before ToArray writes the padded last block, so
                    // empty text still gives 16 IV bytes plus one 16-byte block.
                    return HttpServerUtility.UrlTokenEncode(ms.ToArray());
                }
            }
        }

        public string Decrypt(string token)
        {
            byte[] dados = HttpServerUtility.UrlTokenDecode(token ?? string.Empty);
            // Fewer than 16 bytes cannot hold the IV.
            if (dados == null || dados.Length < 16)
            {
                throw new FormatException("Token inválido.");
            }
            using (var aes = Aes.Create())
            {
                aes.Key = Chave();
                byte[] iv = new byte[16];
                Array.Copy(dados, iv, 16);
                aes.IV = iv;
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(dados, 16, dados.Length - 16);
                    }
                    // Padding is checked as the CryptoStream is disposed, so a wrong key or an
                    // altered token usually throws CryptographicException there.
                    return Encoding.UTF8.GetString(ms.ToArray());
                }
            }
        }

        public static string Compress(string texto)
        {
            byte[] dados = Encoding.UTF8.GetBytes(texto);
            using (var ms = new MemoryStream())
            {
                using (var gz = new GZipStream(ms, CompressionMode.Compress))
                {
                    gz.Write(dados, 0, dados.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static string Decompress(string texto)
        {
            using (var gz = new GZipStream(new MemoryStream(Convert.FromBase64String(texto)), CompressionMode.Decompress))
            using (var leitor = new StreamReader(gz, Encoding.UTF8))
            {
                return leitor.ReadToEnd();
            }
        }
    }
}
