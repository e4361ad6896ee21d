using System;
using System.IO;
using System.Web;

namespace CyraVo
{
    /// <summary>
    /// utility di composizione stringhe e percorsi
    /// </summary>
    public static class CyravoStrings
    {
        /// <summary>
        /// restituisce la cartella fisica corrispondente ad una cartella di configurazione
        /// (assoluta: invariata; virtuale, es. ~/logs/: dentro la cartella del sito; fuori da un
        /// host web non c'è cartella del sito e si ha un'eccezione)
        /// </summary>
        /// <param name="cartella">cartella da configurazione (es. ~/logs/)</param>
        public static string getFilePath(string cartella)
        {
            if (Path.IsPathRooted(cartella))
            {
                return cartella;
            }
            return Path.Combine(HttpRuntime.AppDomainAppPath, cartella.TrimStart('~', '/', '\\'));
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
