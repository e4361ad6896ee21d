using System;
using System.Collections.Generic;

namespace CyraVo.StringSplitter
{
    /// <summary>
    /// Divide una stringa su un delimitatore (anche di piu' caratteri)
    /// </summary>
    public static class CSplitter
    {
        /// <summary>
        /// Divide il testo sul delimitatore
        /// </summary>
        /// <param name="text">testo da dividere</param>
        /// <param name="delimiter">delimitatore (stringa)</param>
        /// <param name="removeEmpty">true per scartare le parti vuote</param>
        /// <param name="limit">numero massimo di parti (l'ultima contiene il resto), -1 per nessun limite</param>
        /// <param name="method">Binary: confronto esatto, Text: senza distinzione maiuscole/minuscole</param>
        public static string[] Split(string text, string delimiter, bool removeEmpty, int limit, ComparisonMethod method)
        {
            List<string> answ = new List<string>();
            if (String.IsNullOrEmpty(text) || limit == 0)
            {
                return answ.ToArray();
            }
            if (String.IsNullOrEmpty(delimiter))
            {
                answ.Add(text);
                return answ.ToArray();
            }
            StringComparison confronto = method == ComparisonMethod.Text ? StringComparison.CurrentCultureIgnoreCase : StringComparison.Ordinal;
            int inizio = 0;
            int pos;
            while ((limit < 0 || answ.Count < limit - 1) && (pos = text.IndexOf(delimiter, inizio, confronto)) >= 0)
            {
                string parte = text.Substring(inizio, pos - inizio);
                if (!removeEmpty || parte != "")
                {
                    answ.Add(parte);
                }
                inizio = pos + delimiter.Length;
            }
            string resto = text.Substring(inizio);
            if (!removeEmpty || resto != "")
            {
                answ.Add(resto);
            }
            return answ.ToArray();
        }
    }
}
