using System;
using System.Web;

namespace CyraVo
{
    public class calcoli
    {

        /// <summary>
        /// costruttore protetto (singleton)
        /// </summary>
        protected calcoli()
        {
        }

        /// <summary>
        /// metodo per la conversione in base diversa da numerica da intero positivo
        /// </summary>
        /// <param name="num">valore numerico da convertire</param>
        /// <param name="nBase">base conversione</param>
        /// <returns>valore intero convertito</returns>
        public string ConvertToBase(int num, int nBase)
        {

            // Bases 2 to 36 are accepted, one per character of baseCharList. Other bases return
            // "".
            if (nBase < 2 || nBase > baseCharList.Length)
                return "";

            string tmp = "";

            // Digits are produced lowest first and prepended: 255 in base 16 gives "FF", and 0
            // gives "0". A negative num skips the loop and indexes the list with a negative digit,
            // which throws.
            while (num >= nBase)
            {
                int digit = num % nBase;
                tmp = baseCharList[digit] + tmp;
                num /= nBase;
            }

            tmp = baseCharList[num] + tmp; //aggiungo l'ultima cifra
            return tmp;
        }

        /// <summary>
        /// metodo per la conversione da una qualsiasi base numerica a intero
        /// </summary>
        /// <param name="valore">stringa da convertire senza prefisso i.e. 82DH</param>
        /// <param name="nBase">base di conversione i.e. 16</param>
        /// <returns>valore intero convertito senza fattore di scala</returns>
        public int ConvertFromBase(string valore, int nBase)
        {
            int answ = 0;

            int cifra;
            int valCurr;
            int scala;

            // limiter base...
            if (nBase < 2 || nBase > baseCharList.Length)
            {
                return answ;
            }
            // algoritmo di converisione base...
            for (int i = 0; i < valore.Length; i++)
            {
                // recupera posizione char in lista...
                cifra = baseCharList.IndexOf(char.ToUpperInvariant(valore[valore.Length - i - 1]));

                // calcolo fattore di scala
                scala = Convert.ToInt32(Math.Pow(Convert.ToDouble(nBase), Convert.ToDouble(i)));

                // aggiungo al computo
                valCurr = scala * cifra;

                answ += valCurr;
            }
            return answ;
        }

        /// <summary>
        /// lista di caratteri fino alla base 36
        /// </summary>
        protected string baseCharList = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// accesso a istanza fissa (singleton)
        /// </summary>
        public static calcoli obj = new calcoli();

    }
}
