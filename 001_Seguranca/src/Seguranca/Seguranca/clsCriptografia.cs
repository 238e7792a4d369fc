/*
 * Encrypts and decrypts UTF-8 text with DES, returning and accepting Base64. Both methods build
 * the key from the first 8 characters of the passphrase and use the same fixed iv, so text
 * decrypts only with the passphrase prefix used to encrypt it.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Seguranca
{
    public class clsCriptografia
    {
        /// <summary>
        /// Shared by both methods and assigned on each call before it is used.
        /// </summary>
        private static byte[] chave = { };
        private static byte[] iv = { 12, 34, 56, 78, 90, 102, 114, 126 };

        /// <summary>
        /// Método que criptografa o texto enviado
        /// </summary>
        /// <param name="valor">Texto a ser Criptografado</param>
        /// <param name="chaveCriptografia">Palavra-chave que será utilizada na criptografia</param>
        /// <returns>Retorna o texto criptografado</returns>        
        public static string Criptografar(string valor, string chaveCriptografia)
        {
            try
            {
                DESCryptoServiceProvider criptografaDes = new DESCryptoServiceProvider();
                MemoryStream ms = new MemoryStream();

                byte[] inputByteArray = Encoding.UTF8.GetBytes(valor);

                // A passphrase shorter than 8 characters makes Substring throw. Later characters
                // are ignored, and the 8 kept must encode to 8 UTF-8 bytes, as ASCII does, to form
                // a valid DES key.
                chave = System.Text.Encoding.UTF8.GetBytes(chaveCriptografia.Substring(0, 8));

                CryptoStream cs = new CryptoStream(ms, criptografaDes.CreateEncryptor(chave, iv), System.Security.Cryptography.CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock writes the padded last block; with the default PKCS7 padding, a
                // 5-byte input becomes 8 bytes, or 12 Base64 characters.
                cs.FlushFinalBlock();

                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Método que descriptografa o texto enviado
        /// </summary>
        /// <param name="valor">Texto a ser Descriptografado</param>
        /// <param name="chaveCriptografia">Palavra-chave que será utilizada na descriptografia</param>
        /// <returns>Retorna o texto descriptografado</returns>               
        public static string Descriptografar(string valor, string chaveCriptografia)
        {
            try
            {
                DESCryptoServiceProvider criptografaDes = new DESCryptoServiceProvider();
                MemoryStream ms = new MemoryStream();

                Byte[] inputByteArray = new byte[valor.Length];
                // Turns spaces back into '+', which URL form decoding changes to spaces.
                inputByteArray = Convert.FromBase64String(valor.Replace(" ", "+"));

                chave = System.Text.Encoding.UTF8.GetBytes(chaveCriptografia.Substring(0, 8));

                CryptoStream cs = new CryptoStream(ms, criptografaDes.CreateDecryptor(chave, iv), System.Security.Cryptography.CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // A wrong key or altered text usually fails the padding check here and throws.
                cs.FlushFinalBlock();

                return System.Text.Encoding.UTF8.GetString(ms.ToArray());
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
    }
}
