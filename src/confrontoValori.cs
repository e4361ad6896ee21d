using System;
using System.Collections.Generic;

namespace CyraVo
{
    /// <summary>
    /// Summary description for confrontoValori
    /// </summary>
    public class confrontoValori
    {
        //campi di appoggio
        protected string _valOld = null;
        protected string _valNew = null;

        protected Dictionary<string, string> _paramOld;
        protected Dictionary<string, string> _paramNew;

        public string valOld
        {
            get { return _valOld; }
            set { _valOld = value; }
        }

        public string valNew
        {
            get { return _valNew; }
            set { _valNew = value; }
        }

        protected confrontoValori()
        {
        }

        /// <summary>
        /// One shared instance, so every caller of obj shares the same fields.
        /// </summary>
        public static confrontoValori obj = new confrontoValori();

        /// <summary>
        /// calcola le differenze tra i due dizionari di provenienza ...
        /// </summary>
        public void doDiff()
        {
            // itero su tutti i valori old
            foreach (string key in paramOld.Keys)
            {
                // confronto con i valori new
                if (paramNew.ContainsKey(key) && paramNew[key] != paramOld[key])
                {
                    // aggiungo alla lista dei valori da segnalare
                    valOld += String.Format("{0}: {1}<br>", key, paramOld[key]);
                    // Keys missing from paramNew are skipped. For example, old {a:"1",b:"2"} and
                    // new {a:"1",b:"3"} give "b: 2" and "b: 3".
                    valNew += String.Format("{0}: {1}<br>", key, paramNew[key]);
                }
            }

            // rimuovo ultimi 4 caratteri separati dal <br>
            if(valOld.Length > 4)
            {
                // Strips the trailing "<br>" (4 characters). valNew is trimmed on valOld's length
                // because each differing key adds one entry to both.
                valOld = valOld.Substring(0, valOld.Length - 4);
                valNew = valNew.Substring(0, valNew.Length - 4);
            }
        }

        /// <summary>
        /// Lists every old entry and ignores paramNew.
        /// </summary>
        public void calcOldVal()
        {
            // itero su tutti i valori old
            foreach (string key in paramOld.Keys)
            {
                // aggiungo alla lista dei valori da segnalare
                valOld += String.Format("{0}: {1}<br>", key, paramOld[key]);
            }

            // rimuovo ultimi 4 caratteri separati dal <br>
            if (valOld.Length > 4)
            {
                valOld = valOld.Substring(0, valOld.Length - 4);
            }
        }


        #region [--- dictionary ...---]

        public Dictionary<string, string> paramOld
        {
            get { return _paramOld; }
            set 
            {
                // Assigning resets the accumulated text, and doDiff and calcOldVal append to it,
                // so assign the dictionaries before each run.
                _valOld = "";
                _paramOld = value;
            }
        }

        public Dictionary<string, string> paramNew
        {
            get { return _paramNew; }
            set
            {
                _valNew = "";
                _paramNew = value;
            }
        }


        #endregion
    }
}
