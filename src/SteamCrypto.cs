using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CyraVo
{
    /// <summary>
    /// Cifratura simmetrica deterministica (AES, chiave e IV derivati dalla passphrase):
    /// stesso testo e stessa passphrase danno sempre lo stesso risultato, cosi' i valori cifrati
    /// si possono cercare nel DB. Il testo cifrato e' in base64 url-safe (cookie e link).
    /// </summary>
    public static class SteamCrypto
    {
        private static readonly byte[] sale = Encoding.ASCII.GetBytes("CyraVo.SteamCrypto");

        private static Aes creaAes(string passphrase)
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes derivatore = new Rfc2898DeriveBytes(passphrase ?? "", sale, 1000))
            {
                aes.Key = derivatore.GetBytes(32);
                aes.IV = derivatore.GetBytes(16);
            }
            return aes;
        }

        private static byte[] trasforma(ICryptoTransform trasformatore, byte[] dati)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, trasformatore, CryptoStreamMode.Write))
                {
                    cs.Write(dati, 0, dati.Length);
                }
                return ms.ToArray();
            }
        }

        public static string EncryptString(string plain, string passphrase)
        {
            using (Aes aes = creaAes(passphrase))
            {
                string b64 = Convert.ToBase64String(trasforma(aes.CreateEncryptor(), Encoding.UTF8.GetBytes(plain)));
                return b64.TrimEnd('=').Replace('+', '-').Replace('/', '_');
            }
        }

        public static string DecryptString(string cipher, string passphrase)
        {
            string b64 = cipher.Replace('-', '+').Replace('_', '/');
            b64 = b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=');
            using (Aes aes = creaAes(passphrase))
            {
                return Encoding.UTF8.GetString(trasforma(aes.CreateDecryptor(), Convert.FromBase64String(b64)));
            }
        }
    }
}
