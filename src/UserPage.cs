/*
 * Base page class offering translation, an uppercase setting and page and write permission checks,
 * all keyed on the page name that devicesAuthProxy derives from the request URL.
 */
using static CyraVo.user_std;
using static CyraVo.memLayer;
using static CyraVo.logger;


namespace CyraVo {
    public class UserPage : System.Web.UI.Page {
        // traduzione
        public string traduci(object lemma) {
            string retVal = "";
            if (lemma != null) {
                // A non-null lemma is always passed to the translator, including an empty string,
                // unlike UserControl.traduci, which returns "" for it.
                retVal = UtSn.Traduci(lemma.ToString());
            } else {
                retVal = "--";
            }

            return retVal;
        }

        public bool forceUppercase {
            get {
                bool answ = false;
                try {
                    answ = ML.CRB("forceUppercase");
                } catch {
                    answ = false;
                }

                return answ;
            }
        }

        /// <summary>
        /// verifica se la pagina e' abilitata in scrittura
        /// </summary>
        public bool isWriteEnabled {
            get {
                // There is no try block, so a lookup failure is not logged here and reaches the
                // caller.
                return devicesAuthProxy.stObj.isPageWriteEnabled(this.titolo);
            }
        }

        /// <summary>
        /// verifica se la pagina e' abilitata
        /// </summary>
        public bool isPageEnabled {
            get {
                return devicesAuthProxy.stObj.isPageEnabled(this.titolo);
            }
        }

        public string titolo {
            get {
                // The name keeps its ".aspx" extension, unlike UserControl.titolo.
                return devicesAuthProxy.getPage(Request.Url);
            }
        }
    }
}
