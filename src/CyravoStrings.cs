using System;
using System.IO;
using System.Web.Hosting;

namespace CyraVo
{
    /// <summary>
    /// utility di composizione stringhe e percorsi
    /// </summary>
    public static class CyravoStrings
    {
        /// <summary>
        /// restituisce la cartella fisica corrispondente ad una cartella di configurazione
        /// (assoluta: invariata; virtuale: mappata sull'applicazione web, eccezione fuori da un host web)
        /// </summary>
        /// <param name="cartella">cartella da configurazione (es. ~/logs/)</param>
        public static string getFilePath(string cartella)
        {
            if (Path.IsPathRooted(cartella))
            {
                return cartella;
            }
            string answ = HostingEnvironment.MapPath(cartella);
            if (String.IsNullOrEmpty(answ))
            {
                throw new ArgumentException(String.Format("Cartella {0} non mappabile fuori da un host web", cartella));
            }
            // mantengo il separatore finale richiesto da chi compone i nomi file
            if ((cartella.EndsWith("/") || cartella.EndsWith("\\")) && !answ.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                answ += Path.DirectorySeparatorChar;
            }
            return answ;
        }

        /// <summary>
        /// aggiunge un fine riga al testo
        /// </summary>
        public static string addLine(this string testo)
        {
            return testo + Environment.NewLine;
        }

        /// <summary>
        /// linea composta da un carattere ripetuto
        /// </summary>
        public static string charLine(char carattere, int lunghezza)
        {
            return new string(carattere, lunghezza);
        }

        /// <summary>
        /// riga di titolo centrata, riempita col carattere indicato fino alla larghezza richiesta
        /// </summary>
        public static string charTitle(string titolo, char carattere, int larghezza)
        {
            string testo = $" {titolo} ";
            int sinistra = Math.Max(0, (larghezza - testo.Length) / 2);
            return testo.PadLeft(sinistra + testo.Length, carattere).PadRight(larghezza, carattere).addLine();
        }
    }
}
