using System;
using System.Net.Mail;

namespace CyraVo
{
    /// <summary>
    /// invio email (HTML) tramite il server SMTP indicato dalla chiave _smtpCli
    /// </summary>
    public class gestEmail
    {
        public static gestEmail ge = new gestEmail();
        public static gestEmail geAuth = new gestEmail();

        protected gestEmail()
        {
        }

        /// <summary>
        /// invia una email senza scrivere nel log; false se l'invio non riesce
        /// </summary>
        public bool mandaEmailNoLog(string _mailFrom, string _mailTo, string _oggetto, string _corpo)
        {
            bool answ = false;
            try
            {
                using (MailMessage messaggio = new MailMessage(_mailFrom, _mailTo, _oggetto, _corpo))
                using (SmtpClient client = new SmtpClient(memLayer.ML.CRS("_smtpCli")))
                {
                    messaggio.IsBodyHtml = true;
                    client.Send(messaggio);
                    answ = true;
                }
            }
            catch
            {
            }
            return answ;
        }

        /// <summary>
        /// invia una email e ne scrive l'esito nel log
        /// </summary>
        public bool mandaEmail(string _mailFrom, string _mailTo, string _oggetto, string _corpo)
        {
            bool answ = mandaEmailNoLog(_mailFrom, _mailTo, _oggetto, _corpo);
            if (answ)
            {
                logger.lg.scriviLog(string.Format("Inviata email da {0} a {1}: {2}", _mailFrom, _mailTo, _oggetto), tipoLog.INFO);
            }
            else
            {
                logger.lg.scriviLog(string.Format("Errore invio email da {0} a {1}: {2}", _mailFrom, _mailTo, _oggetto), tipoLog.ERROR);
            }
            return answ;
        }
    }
}
