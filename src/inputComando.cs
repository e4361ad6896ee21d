using System;
using NLog;
using StackExchange.Redis;
using System.Net.Mail;
using static System.Net.WebRequestMethods;
using System.Web;

namespace CyraVo
{
    /// <summary>
    /// Oggetto che semplifica la gestione dei pulsanti di comando (dello stesso gruppo) quando ne è abilitato uno all'interno dello stesso gruppo
    /// </summary>
    [Serializable]
    public class inputComando
    {
        /// <summary>
        /// Flag se sia valido
        /// </summary>
        public bool isValid;
        /// <summary>
        /// Testo da visualizzare
        /// </summary>
        public string text2show;
        /// <summary>
        /// Ultimo comando
        /// </summary>
        public string currCmdIn;
        /// <summary>
        /// Ul comando esegizito precedente
        /// </summary>
        public string prevCmdIn;
        /// <summary>
        /// Descrizione del comando corrente
        /// </summary>
        public string descrComando;
        /// <summary>
        /// Descrizione del comando precedente
        /// </summary>
        public string descrComandoPrev;
        /// <summary>
        /// Valore corrente del comando (di default uguale all'id del comando)
        /// </summary>
        public string valore;
        /// <summary>
        /// Valore tradotto del comando (se esiste tabella traduzione ...)
        /// </summary>
        public string valoreTrad;


        /// <summary>
        /// All string fields start empty except descrComandoPrev, which is not set here and stays
        /// null, so code reading it must handle null. isValid starts false, so a new command counts
        /// as invalid until set.
        /// </summary>
        public inputComando()
        {
            this.isValid = false;
            this.text2show = "";
            this.currCmdIn = "";
            this.prevCmdIn = "";
            this.descrComando = "";
            this.valore = "";
            this.valoreTrad = "";
        }


    }
}
