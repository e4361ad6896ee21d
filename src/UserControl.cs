/*
 * Base class for web user controls in the application. It adds a client-safe control ID, a custom
 * event a parent page can subscribe to, label translation, and write and page permission checks
 * keyed on the current page name taken from the request URL. It also has grid handlers that turn a
 * double click on a row into an edit postback, and a mapping from icon kind, size and file type to
 * an image path under ~/images. Grid page sizes and email addresses are read by key through
 * memLayer.ML on each property access.
 */
using System;
using System.Web.UI.WebControls;
using static CyraVo.logger;
using static CyraVo.memLayer;

namespace CyraVo {
    public class UserControl : System.Web.UI.UserControl {
        // uniqeID x controlli
        public string uid {
            get {
                // The "$" separators of UniqueID and any "-" become "_", e.g. "ctl00$main$grid-1"
                // gives "ctl00_main_grid_1".
                return this.UniqueID.Replace("$", "_").Replace("-", "_");
            }
        }

        /// <summary>
        /// custom event in usercontrol
        /// </summary>
        public event EventHandler eh_ucev;

        /// <summary>
        /// richiamo evento su pagina padre se esiste un qualche subscriber
        /// </summary>
        /// <param name="evType"></param>
        protected void raiseEvent(ucEvType evType) {
            // The event is raised only when at least one handler is attached; with no subscriber
            // no ucEvent is built and the call does nothing.
            if (this.eh_ucev != null) {
                ucEvent evt = new ucEvent(evType);
                this.eh_ucev(this, evt);
            }
        }

        // traduzione
        public string traduci(object lemma) {
            // A null lemma yields "--" and an empty-string lemma yields "" without calling the
            // translator; any other value is translated through user_std.UtSn.Traduci.
            string retVal = "";
            if (lemma != null) {
                if (lemma.ToString() != "") {
                    retVal = user_std.UtSn.Traduci(lemma.ToString());
                }
            } else {
                retVal = "--";
            }

            return retVal;
        }

        public ucMode modoContr {
            get;
            set;
        }

        // handler x databoundo...
        public static void escapeInputParam(ObjectDataSourceMethodEventArgs e) {
            // Every input parameter is replaced by its string form with each single quote doubled,
            // e.g. it's becomes it''s. A null parameter throws on ToString; the empty catch
            // swallows this and leaves that parameter null, and the loop continues with the next
            // one.
            for (int index = 0; index < e.InputParameters.Count; index++) {
                try {
                    e.InputParameters[index] = e.InputParameters[index].ToString().Replace("'", "''");
                } catch {

                }

            }
        }

        public bool forceUppercase {
            get {
                bool answ = false;
                // Any failure while reading the setting is treated as false, so uppercase is
                // forced only when the setting reads true.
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
                bool answ = false;
                // A failed permission lookup is logged as EXCEPTION and the property stays false,
                // so an error means no write access.
                try {
                    answ = devicesAuthProxy.stObj.isPageWriteEnabled(this.titolo);
                } catch (Exception exc) {
                    logger.lg.scriviLog(
                        string.Format("Errore isWriteEnabled{0}{1}", Environment.NewLine, exc),
                        tipoLog.EXCEPTION);
                }
                return answ;
            }
        }

        /// <summary>
        /// verifica se la pagina e' abilitata
        /// </summary>
        public bool isPageEnabled {
            get {

                // Unlike isWriteEnabled there is no try block here, so a failure in the lookup
                // reaches the caller.
                return devicesAuthProxy.stObj.isPageEnabled(this.titolo);
            }
        }

        public string titolo {
            get {

                // The page name has ".aspx" removed, e.g. "ordini.aspx" gives "ordini";
                // UserPage.titolo keeps the extension, so the two base classes send different
                // names to the permission checks.
                return devicesAuthProxy.getPage(Request.Url).Replace(".aspx", "");
            }
        }

        /// <summary>
        /// Only data rows are changed; header, footer and pager rows are left alone. A double click
        /// posts back "Edit$&lt;row index&gt;" to the grid, e.g. "Edit$3" for the fourth row, which
        /// starts the grid's edit command for that row.
        /// </summary>
        protected virtual void grView_RowDataBound(object sender, GridViewRowEventArgs e) {
            GridView gv = (GridView)sender;
            // formatto row
            if (e.Row.RowType == DataControlRowType.DataRow) {
                // Add the events required to do our magic
                e.Row.Attributes["ondblclick"] = this.Page.ClientScript.GetPostBackClientHyperlink(gv, "Edit$" + e.Row.RowIndex);
                // Set the cursor to a "pointer" so the user knows the row can be clicked
                e.Row.Attributes["style"] = "cursor:pointer";
            }
        }

        /// <summary>
        /// When a row is already in edit mode (EditIndex at 0 or above), that row is saved first
        /// through UpdateRow with validation turned off.
        /// </summary>
        protected virtual void grView_RowEditing(object sender, GridViewEditEventArgs e) {
            GridView gv = (GridView)sender;
            // verifico true se sta editando
            if (gv.EditIndex >= 0) {
                gv.UpdateRow(gv.EditIndex, false);
            }
        }

        /// <summary>
        /// dato il tipo del file e delle sue dimensioene restituisce il percorso "corretto" dell'immagine
        /// se dimensione non prevista al momento torna valore small
        /// </summary>
        /// <param name="_tipo">tipo dell'immagine</param>
        /// <param name="_dimensione">dimensione (small,medium,large)</param>
        /// <returns></returns>
        public string imgPath(tipoImg _tipo, dimImg _dimensione) {
            // Without a file type the png variant is used.
            return imgPath(_tipo, _dimensione, tipoFileImg.png);
        }

        /// <summary>
        /// dato il tipo del file e delle sue dimensioene restituisce il percorso "corretto" dell'immagine
        /// se dimensione non prevista al momento torna valore small
        /// </summary>
        /// <param name="_tipo">tipo dell'immagine</param>
        /// <param name="_dimensione">dimensione (small,medium,large)</param>
        /// <param name="_tipoFile">tipo del file immagine (jpg,gif,png)</param>
        /// <returns></returns>
        public string imgPath(tipoImg _tipo, dimImg _dimensione, tipoFileImg _tipoFile) {
            // Defaults apply when a switch has no matching case: "unknown" for the image, "_s" for
            // the size and "png" for the file type.
            string _img = "unknown";
            string _dim = "_s";
            string _typ = "png";
            switch (_tipo) {
                case tipoImg.annulla:
                    _img = "cancel";
                    break;
                case tipoImg.approva:
                    _img = "approva";
                    break;
                case tipoImg.barcode:
                    _img = "barcode_white";
                    break;
                case tipoImg.barcodeArancio:
                    _img = "barcode_orange";
                    break;
                case tipoImg.clona:
                    _img = "clonaObj";
                    break;
                case tipoImg.conferma:
                    _img = "apply";
                    break;
                case tipoImg.elimina:
                    _img = "elimina";
                    break;
                case tipoImg.modifica:
                    _img = "edit";
                    break;
                case tipoImg.notepad:
                    _img = "notepad";
                    break;
                case tipoImg.notepadPdf:
                    _img = "notepadPdf";
                    break;
                case tipoImg.nuovo:
                    _img = "new";
                    break;
                case tipoImg.seleziona:
                    _img = "view";
                    break;
                case tipoImg.semaforoGiallo:
                    _img = "semaGiallo";
                    break;
                case tipoImg.semaforoRosso:
                    _img = "semaRosso";
                    break;
                case tipoImg.semaforoVerde:
                    _img = "semaVerde";
                    break;
                case tipoImg.stampa:
                    _img = "print";
                    break;
                default:
                    break;
            }
            switch (_dimensione) {
                case dimImg.small:
                    _dim = "_s";
                    break;
                case dimImg.medium:
                    _dim = "_m";
                    break;
                case dimImg.large:
                    _dim = "_l";
                    break;
                default:
                    break;
            }
            switch (_tipoFile) {
                case tipoFileImg.gif:
                    _typ = "gif";
                    break;
                case tipoFileImg.jpg:
                    _typ = "jpg";
                    break;
                case tipoFileImg.png:
                    _typ = "png";
                    break;
                default:
                    break;
            }
            // Traced: stampa, medium, gif gives "~/images/print_m.gif"; an unmatched image kind
            // with large png gives "~/images/unknown_l.png".
            return $"~/images/{_img}{_dim}.{_typ}";
        }

        public int righeDataGrid {
            get {
                // Each getter calls CRI with its key on every read; the value is not stored in the
                // control.
                return memLayer.ML.CRI("_righeDataGrid");
            }
        }

        public int righeDataGridAnagr {
            get {
                return memLayer.ML.CRI("_righeDataGridAnagr");
            }
        }

        public int righeDataGridLong {
            get {
                return memLayer.ML.CRI("_righeDataGridLong");
            }
        }

        public int righeDataGridMed {
            get {
                return memLayer.ML.CRI("_righeDataGridMed");
            }
        }

        public int righeDataGridShort {
            get {
                return memLayer.ML.CRI("_righeDataGridShort");
            }
        }

        /// <summary>
        /// The nested class reads the admin and sender addresses from the "_adminEmail" and
        /// "_fromEmail" keys each time they are read.
        /// </summary>
        public class email {
            public static string adminEmail {
                get {
                    return memLayer.ML.CRS("_adminEmail");
                }
            }
            public static string senderEmail {
                get {
                    return memLayer.ML.CRS("_fromEmail");
                }
            }
        }
    }
}
