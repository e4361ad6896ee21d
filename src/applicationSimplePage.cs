/*
 * Base page class that gives derived pages a work-in-progress redirect and two httpLog overloads;
 * these put the client host name in front of the log text when it can be read, then pass the text
 * to logger.lg.scriviLog.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

namespace CyraVo
{
    public class ApplicationSimplePage : System.Web.UI.Page
    {
        protected ApplicationSimplePage()
        {
        }

        protected virtual void Page_Load(object sender, EventArgs e)
        {
        }

        protected void paginaWIP(string titoloWIP, string descrizioneWIP)
        {
            // Both Session values are set before Response.Redirect, because the redirect ends the
            // response. WIP.aspx can then read them under the keys titoloWIP and descrizioneWIP.
            Session["titoloWIP"] = titoloWIP;
            Session["descrizioneWIP"] = descrizioneWIP;
            Response.Redirect("WIP.aspx");
        }

        public bool httpLog(string _testoPre)
        {
            bool answ = false;
            string pre = "";
            try
            {
                // If reading Request.UserHostName throws, the exception is swallowed and the text
                // is logged without a prefix. With a host of "pc01", the text "avvio" becomes " |
                // pc01 | avvio".
                pre = string.Format(" | {0} | ", Request.UserHostName);
            }
            catch
            {

            }
            logger.lg.scriviLog(pre + _testoPre);
            return answ;
        }

        public bool httpLog(string testoLog, tipoLog tipo)
        {
            bool answ = false;
            string pre = "";
            try
            {
                pre = string.Format(" | {0} | ", Request.UserHostName);
            }
            catch
            {

            }


            // Works like the one-argument overload, but passes tipo on so the entry is logged at
            // that tipoLog level.
            logger.lg.scriviLog(pre + testoLog, tipo);
            return answ;
        }


    }






}
