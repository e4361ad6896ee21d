/*
 * Base user control that runs a fixed pipeline from Page_Load. LoadUserData reads settings and,
 * when a user name is set, the authorised CdC list; SetUpByUserRight redirects users who are not
 * logged in or lack rights; PredisponiDati and bindControlli then call empty virtual hooks that
 * subclasses override to load, reset and draw data. The CdC list is built by turning the user's
 * top POSIZIONE values into a LIKE filter, evaluating it in chunks against a cached CdC table and
 * joining the quoted codes. The control also provides SQL filter-fragment builders, ViewState sort
 * and filter state, date and string helpers, icon paths, translation and change logging passed
 * through the session.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;

namespace CyraVo
{
    public class ApplicationUserControl : System.Web.UI.UserControl
    {
        /// <summary>
        /// Name of the current page with ".aspx" removed, set by PagCorrente. It is used for the
        /// access checks, the CdC rights check and the event logging.
        /// </summary>
        public string _paginaCorrente;
        /// <summary>
        /// Page seen on the previous request. LoadUserData reads it under "_paginaPrecedente", and
        /// PagCorrente compares it with the current page and updates it.
        /// </summary>
        public string _paginaPrecedente;
        protected tipoAnagrafica _tipoAnagrafica = tipoAnagrafica.Standard;
        /// <summary>
        /// Filter fragment of the form " COD_CDC IN (...)", built once in loadAuthCdC and
        /// afterwards reused from the "_AuthCdC" key.
        /// </summary>
        protected string _AuthCdC;
        protected string _CdCUser;
        protected DataLayer_AnagGen.DIRITTIDataTable _Diritti;
        protected DataLayer_AnagGen.CDCDataTable _allCdC;
        protected string _elencoCdC;
        protected int _righeDataGrid;
        protected int _righeDataGridAnagr;
        protected int _righeDataGridLong;
        protected int _righeDataGridMed;
        protected int _righeDataGridShort;
        protected int _righeSelettore;
        protected string _adminEmail;
        protected string _fromEmail;
        protected string _smtpCli;
        /// <summary>
        /// Page lists separated by '#' and checked with inElencoPagine. Pages in _safePages skip
        /// both the login check and the page-right check; pages in _commonPages skip only the
        /// page-right check.
        /// </summary>
        protected string _safePages;
        protected string _commonPages;
        protected bool _allowForceUser;
        protected int _logLevel;
        protected string _logBaseDir;


        #region proprietà
        /// <summary>
        /// tipo di anagrafica da caricare x controllo del filtraggio valori selezionabili
        /// </summary>
        public tipoAnagrafica TipoAnagControllo
        {
            get { return _tipoAnagrafica; }
            set { _tipoAnagrafica = value; }
        }
        #endregion

        #region Metodi Sovrascritti pagina

        /// <summary>
        /// The order matters. LoadUserData must fill _paginaPrecedente and _safePages/_commonPages
        /// before SetUpByUserRight reads them, and the rights check (with its possible redirect)
        /// runs before any subclass data loading or binding.
        /// </summary>
        protected virtual void Page_Load(object sender, System.EventArgs e)
        {
            LoadUserData();
            SetUpByUserRight();
            loadSessionData();
            PredisponiDati();
            bindControlli();
        }

        protected virtual void loadSessionData()
        {
        }

        protected void PredisponiDati()
        {
            // datiDisponibili returns true unless a subclass overrides it, so caricaDati normally
            // runs. Otherwise resetUpdate runs first and forza_Update second.
            if (datiDisponibili())
            {
                caricaDati();
            }
            else
            {
                resetUpdate();
                forza_Update();
            }
        }

        /// <summary>
        /// caricamento dati iniziale
        /// </summary>
        protected virtual void setupUserDataMan()
        {

        }

        /// <summary>
        /// caricamento dati standard (cdc per utente)
        /// </summary>
        protected void StandardDataLoad()
        {
            try
            {
                // Any exception from loadAuthCdC is swallowed here, so a failed lookup leaves
                // _AuthCdC and _CdCUser unset and the control goes on loading.
                loadAuthCdC();
            }
            catch
            {
            }
        }

        /// <summary>
        /// carica i dati (di default quelli in web.config) sulla impostazione del numero di righe di
        /// default e degli elenchi
        /// </summary>
        protected void loadDefaultsWebConfig()
        {
            // Each value is fetched by its key name, with CRI for integers and CRS for strings.
            // _righeSelettore, _allowForceUser and _logBaseDir are not assigned here.
            _righeDataGrid = memLayer.ML.CRI("_righeDataGrid");
            _righeDataGridAnagr = memLayer.ML.CRI("_righeDataGridAnagr");
            _righeDataGridLong = memLayer.ML.CRI("_righeDataGridLong");
            _righeDataGridMed = memLayer.ML.CRI("_righeDataGridMed");
            _righeDataGridShort = memLayer.ML.CRI("_righeDataGridShort");
            _adminEmail = memLayer.ML.CRS("_adminEmail");
            _fromEmail = memLayer.ML.CRS("_fromEmail");
            _smtpCli = memLayer.ML.CRS("_smtpCli");
            _logLevel = memLayer.ML.CRI("_logLevel");
            _safePages = memLayer.ML.CRS("_safePages");
            _commonPages = memLayer.ML.CRS("_commonPages");
        }

        /// <summary>
        /// metodo di load del CdC autorizzati per l'utente in sessione
        /// </summary>
        protected void loadAuthCdC()
        {
            // verifico se ho la sessione impostata...
            if (!memLayer.ML.isInSessionObject("_AuthCdC"))
            {
                // Reading elencoCdC runs the whole CdC lookup: cache load, position filter and
                // chunked evaluation. It is done only when "_AuthCdC" is not yet stored; later
                // requests reuse the stored fragment, and on that path _CdCUser stays unassigned.
                _CdCUser = elencoCdC;
                memLayer.ML.setSessionVal("_CdCUser", _CdCUser);

                // For example, elencoCdC "'A1' , 'B2'" gives " COD_CDC IN ('A1' , 'B2')".
                _AuthCdC = string.Format(" COD_CDC IN ({0})", _CdCUser);              
                memLayer.ML.setSessionVal("_AuthCdC", _AuthCdC);
            }
            else
            {
                _AuthCdC = memLayer.ML.StringSessionObj("_AuthCdC");
            }
        }

        /// <summary>
        /// metodo di load del CdC (tutti) da cache
        /// </summary>
        protected void loadAllCdC()
        {
            // verifico se ho la cache impostata...
            if (!memLayer.ML.isInCacheObject("_allCdC"))
            {
                // The full CdC table is fetched only when "_allCdC" is missing. Later calls cast
                // the object read from Cache under the same key back to CDCDataTable.
                _allCdC = DataWrap.DW.taCdc.GetData();
                memLayer.ML.setCacheVal("_allCdC", _allCdC, true);
            }
            else
            {
                _allCdC = (DataLayer_AnagGen.CDCDataTable)Cache["_allCdC"];
            }
        }

        /// <summary>
        /// caricamento dati inizialie completo
        /// </summary>
        protected void LoadUserData()
        {
            // Must be read before SetUpByUserRight calls PagCorrente, which compares this value
            // with the current page to decide whether to clear the filter entries.
            _paginaPrecedente = memLayer.ML.StringSessionObj("_paginaPrecedente");
            setupUserDataMan();
            loadDefaultsWebConfig();
            // StandardDataLoad, and with it the CdC lookup, runs only when a user name is set; an
            // anonymous request skips it.
            if (user_std.UtSn.utente != "")
            {
                StandardDataLoad();
            }
        }

        /// <summary>
        /// Verifica livelli di accesso utente alla sessione e alle pagine
        /// </summary>
        protected virtual void SetUpByUserRight()
        {
            // PagCorrente must run first so that _paginaCorrente is set.
            PagCorrente();
            // Pages in _safePages bypass the whole check. Any other page needs an authenticated
            // user and then either a page right or membership in _commonPages.
            if (!inElencoPagine(_safePages, _paginaCorrente))
            {
                if (!user_std.UtSn.isAuth)
                {
                    // The requested page is kept in Session["nextPage"] unless it is empty or
                    // equal to "login.aspx".
                    if (_paginaCorrente != "" && _paginaCorrente != "login.aspx")
                    {
                        Session["nextPage"] = _paginaCorrente;
                    }
                    Response.Redirect("login.aspx");
                }

                // verifica accesso al modulo
                if (!user_std.UtSn.isPageEnabled(_paginaCorrente))
                {
                    // An authenticated user without a right to the page is still let through when
                    // the page is in _commonPages; otherwise the denial is logged at STARTUP level
                    // before the redirect.
                    if (!inElencoPagine(_commonPages, _paginaCorrente))
                    {
                        logger.lg.scriviLog(string.Format("Errore in SetUpByUserRight: utente {0} non autorizzato per la pagina {1}", user_std.UtSn.utente, _paginaCorrente), tipoLog.STARTUP);
                        Response.Redirect("~/unauthorized.aspx");
                    }

                }
            }
        }

        /// <summary>
        /// vero se la pagina (con o senza .aspx) è una delle voci dell'elenco separato da #
        /// </summary>
        internal static bool inElencoPagine(string elenco, string pagina)
        {
            // Both sides drop ".aspx" before comparing, and empty entries are removed; the match
            // is exact and case-sensitive. Example: elenco "login.aspx#home#" and pagina
            // "home.aspx" become ["login","home"] and "home", so the result is true.
            return Array.IndexOf(elenco.Replace(".aspx", "").Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries), pagina.Replace(".aspx", "")) >= 0;
        }

        protected virtual void PagCorrente()
        {
            Uri LocPath = Request.Url;
            string[] path;
            char[] MyChar = { '/' };

            // problemi in caso di diverso root...
            path = LocPath.LocalPath.Split(MyChar);
            int arrayLenght = path.Length;
            // Only the last URL path segment is kept, so "/app/admin/utenti.aspx" gives "utenti"
            // whatever the folder is, and a path ending in "/" gives an empty name.
            _paginaCorrente = path[arrayLenght - 1];
            _paginaCorrente = _paginaCorrente.Replace(".aspx", "");

            // verifica se valorizzata pagina precedente
            if (String.IsNullOrEmpty(_paginaPrecedente) || _paginaPrecedente == null)
            {
                // On the first request of a session the previous page is set to the current one,
                // so no filter reset happens.
                _paginaPrecedente = _paginaCorrente;
                memLayer.ML.setSessionVal("_paginaPrecedente", _paginaPrecedente);

            }
            // azzero il controllo del filtro
            if (_paginaCorrente != _paginaPrecedente)
            {
                // Moving to a different page clears the "_indexFilt" and "valoreCercato" entries
                // so that they do not carry over; then the new page is recorded as the previous
                // one.
                memLayer.ML.emptySessionVal("_indexFilt");
                memLayer.ML.emptySessionVal("valoreCercato");
                _paginaPrecedente = _paginaCorrente;
                memLayer.ML.setSessionVal("_paginaPrecedente", _paginaPrecedente);
            }

        }



        protected bool mandaEmailNoLog(string _mailFrom, string _mailTo, string _oggetto, string _corpo)
        {
            bool answ = false;
            try
            {
                // Any exception from gestEmail.ge.mandaEmailNoLog is swallowed and reported as
                // false, whereas mandaEmail below lets exceptions reach the caller.
                answ = gestEmail.ge.mandaEmailNoLog(_mailFrom, _mailTo, _oggetto, _corpo);
            }
            catch
            {
            }
            return answ;
        }

        protected bool mandaEmail(string _mailFrom, string _mailTo, string _oggetto, string _corpo)
        {
            return gestEmail.ge.mandaEmail(_mailFrom, _mailTo, _oggetto, _corpo);
        }

        #endregion

        #region CRUD e simili
        /// <summary>
        /// forzo il caricamento dei dati
        /// </summary>
        protected virtual void resetUpdate()
        {

        }

        /// <summary>
        /// forzo l'aggiornamento forzato
        /// </summary>
        protected virtual void forza_Update()
        {

        }

        /// <summary>
        /// verifica se presenti dati per gestione mod/visualizzazione
        /// </summary>
        /// <returns></returns>
        protected virtual bool datiDisponibili()
        {
            // By default data counts as available, so PredisponiDati calls caricaDati. Subclasses
            // return false to take the resetUpdate/forza_Update path instead.
            bool answ = true;

            return answ;
        }
        protected virtual void salvaDati()
        {

        }

        protected virtual void caricaDati()
        {

        }



        #endregion

        #region Metodi collegati alla pagina
        protected virtual void bindControlli()
        {
            // Drawing runs only on the first request, not on postbacks.
            if (!IsPostBack)
            {
                DisegnaPagina();
            }
        }
        protected void DisegnaPagina()
        {
            // The order is fixed: sistemaControlli, aggiungiLink, aggiornaControlliDataGL and then
            // traduciObj. All four are empty overridable hooks here.
            sistemaControlli();
            aggiungiLink();
            aggiornaControlliDataGL();
            traduciObj();
        }

        protected virtual void aggiungiLink()
        {

        }

        protected virtual void sistemaControlli()
        {



        }
        protected virtual void aggiornaControlliDataGL()
        {



        }

        protected virtual void traduciObj()
        {

        }

        #endregion
        #region metodi singoli accessori

        public string percentuale(object dividendo, object divisore)
        {
            string answ = "";
            // Conversion happens outside the try, so a non-numeric string throws to the caller
            // (null converts to 0). Division by zero in double gives infinity or NaN rather than
            // an exception, and {0:p} formats that as text. Example: 1 and 4 give 25% in the
            // current culture's percent format.
            double dd = Convert.ToDouble(dividendo);
            double di = Convert.ToDouble(divisore);
            try
            {
                answ = string.Format("{0:p}", dd / di);

            }
            catch
            {
            }
            return answ;
        }

        public string limitString(string original, int maxChar)
        {
            string answ = original;
            // verifica se superiore a...
            if (answ.Length > maxChar)
            {
                // A string longer than maxChar keeps maxChar-3 characters plus "...", so the
                // result is exactly maxChar long: "abcdefgh" with maxChar 6 gives "abc...".
                // Truncating needs maxChar of at least 3.
                answ = string.Format("{0}...", original.Substring(0, maxChar - 3));
            }
            return answ;
        }

        /// <summary>
        /// Reads until Read returns 0, doubling the buffer whenever it fills, and returns an array
        /// exactly as long as the data. Example: initialLength 4 with a 6-byte stream reads 4
        /// bytes, probes byte 5, grows to 8, reads byte 6, gets 0 and returns a copy of 6 bytes.
        /// </summary>
        public static byte[] ReadFully(Stream stream, int initialLength)
        {
            // If we've been passed an unhelpful initial length, just
            // use 32K.
            if (initialLength < 1)
            {
                // An initial length of zero or less is replaced by 32768.
                initialLength = 32768;
            }

            byte[] buffer = new byte[initialLength];
            int read = 0;

            int chunk;
            while ((chunk = stream.Read(buffer, read, buffer.Length - read)) > 0)
            {
                read += chunk;

                // If we've reached the end of our buffer, check to see if there's
                // any more information
                if (read == buffer.Length)
                {
                    // One extra byte is probed when the buffer is full. A result of -1 means the
                    // stream ended exactly at the buffer size, so the full buffer is returned as
                    // is, without the trimming copy.
                    int nextByte = stream.ReadByte();

                    // End of stream? If so, we're done
                    if (nextByte == -1)
                    {
                        return buffer;
                    }

                    // Nope. Resize the buffer, put in the byte we've just
                    // read, and continue
                    byte[] newBuffer = new byte[buffer.Length * 2];
                    // The probed byte is stored at index read and read is advanced, so the next
                    // Read continues right after it.
                    Array.Copy(buffer, newBuffer, buffer.Length);
                    newBuffer[read] = (byte)nextByte;
                    buffer = newBuffer;
                    read++;
                }
            }
            // Buffer is now too big. Shrink it.
            byte[] ret = new byte[read];
            Array.Copy(buffer, ret, read);
            return ret;
        }

        public string data2string(object val)
        {
            string answ = "";
            try
            {
                // fase 1: da yyyymmdd a (dd mm yyyy)
                string gg = val.ToString();
                // Expects "yyyymmdd" order: characters 6–7 become the day, 4–5 the month and 0–3
                // the year. Extra trailing characters are ignored, while input shorter than eight
                // characters, or null, ends in the catch and returns "".
                answ = string.Format("{0}/{1}/{2}", gg.Substring(6, 2), gg.Substring(4, 2), gg.Substring(0, 4));
                return answ;
            }
            catch
            {
            }
            return answ;
        }
        public string data2IsoString(object val)
        {
            string answ = "";
            try
            {
                // fase 1: da yyyymmdd a (yyyy-mm-dd)
                string gg = val.ToString();
                // Uses the same eight-character input as data2string, rearranged as year-month-day
                // with hyphens; short or null input returns "".
                answ = string.Format("{0}-{1}-{2}", gg.Substring(0, 4), gg.Substring(4, 2), gg.Substring(6, 2));
                return answ;
            }
            catch
            {

            }
            return answ;
        }

        public string string2data(object val)
        {
            string answ = "";
            // Convert.ToDateTime parses with the current culture, and unparsable input throws to
            // the caller.
            DateTime _gg = Convert.ToDateTime(val);

            // Month and day are padded to two digits, but the year is not, so years below 1000
            // give fewer than eight digits.
            answ = string.Format("{0}{1}{2}", _gg.Year, _gg.Month.ToString().PadLeft(2, '0'), _gg.Day.ToString().PadLeft(2, '0'));

            return answ;
        }

        public Int64 datetime2int(DateTime _data)
        {
            Int64 answ = 0;
            // Date and time are each packed into decimal fields (yyyymmdd and hhmmss) in int
            // arithmetic. The largest values stay within int range.
            Int64 dt1 = _data.Year * 10000 + _data.Month * 100 + _data.Day;
            Int64 dt2 = _data.Hour * 10000 + _data.Minute * 100 + _data.Second;
            // Shifting the date six digits left gives a 14-digit number yyyymmddhhmmss. For
            // example, a time of 13:05:09 adds 130509.
            answ = dt1 * 1000000 + dt2;

            return answ;
        }

       


        /// <summary>
        /// restituisce la data caricata in un DateTime in dd/mm/yyyy
        /// </summary>
        /// <param name="dataRichiesta"></param>
        /// <returns></returns>
        public string dataItaliana(DateTime dataRichiesta)
        {
            // Day and month are zero-padded to two digits and the year is written as it is.
            return string.Format("{0}/{1}/{2}", dataRichiesta.Day.ToString().PadLeft(2, '0'), dataRichiesta.Month.ToString().PadLeft(2, '0'), dataRichiesta.Year.ToString());
        }

        public void mandaAlert(string _messaggio)
        {
            string myScript = "<script language='JavaScript'>";
            // JavaScriptStringEncode turns quotes and line breaks in the message into escapes
            // inside the alert string. The script is written straight into the response output.
            myScript = myScript + "alert('" + HttpUtility.JavaScriptStringEncode(_messaggio) + "')";
            myScript = myScript + "</script>";
            Response.Write(myScript);
        }

        public void scriviAvanzamento(string _messaggio)
        {
            // Flush sends what has been written so far right away, so messages show up while a
            // long request is still running.
            Response.Write(_messaggio);
            Response.Flush();
        }

        public string jscriptFormat(string comando)
        {
            // comando is inserted exactly as given, with no encoding.
            return "<script language='JavaScript'>" + comando + "</script>";
        }



        #endregion

        #region Gestione Diritti

        /// <summary>
        /// Builds a parenthesised OR of POSIZIONE LIKE prefixes from the user's top CdC rows,
        /// selected by utente, dominio and modulo. Example: rows "01" and "02." give " ((POSIZIONE
        /// LIKE '01.%') OR (POSIZIONE LIKE '02.%') ) ", which matches positions starting with that
        /// position followed by a dot.
        /// </summary>
        protected string filtroPosizioneCdC()
        {
            string answ = " (";
            DataLayer_AnagGen.CDCDataTable _elencoTop = DataWrap.DW.taCdc.GetTopCdC(user_std.UtSn.utente, user_std.UtSn.dominio, user_std.UtSn.modulo);
            // caso non ho diritti!!!
            if (_elencoTop.Rows.Count == 0)
            {
                // verifico se la pagina non sia tra le sicure...
                if (!inElencoPagine(_safePages, _paginaCorrente))
                {
                    // When no top CdC rows come back, a page outside _safePages is logged and
                    // redirected to unauthorized.aspx.
                    logger.lg.scriviLog(string.Format("Errore in filtroPosizioneCdC: utente {0} non autorizzato per la pagina {1}", user_std.UtSn.utente, _paginaCorrente), tipoLog.STARTUP);
                    Response.Redirect("~/unauthorized.aspx");
                }
                
            }
            foreach (DataLayer_AnagGen.CDCRow rigaCurr in _elencoTop)
            {
                // A position is added only if its text does not already occur anywhere in the
                // filter built so far, so repeated positions add a single term.
                if (answ.IndexOf(rigaCurr.POSIZIONE) == -1)
                {
                    /// se ho già un carattere punto non lo aggiungo (già previsto quello finale...
                    if (rigaCurr.POSIZIONE.EndsWith("."))
                    {
                        answ +=string.Format( "(POSIZIONE LIKE '{0}%') OR ", rigaCurr.POSIZIONE);
                    }
                    else
                    {
                        answ += string.Format("(POSIZIONE LIKE '{0}.%') OR ", rigaCurr.POSIZIONE);
                    }
                }
            }
            // strippo ultimo OR... 
            answ = answ.Remove(answ.Length - 3, 3);
            // The trailing "OR " has been cut, and ") " closes the group opened by " (". elencoCdC
            // relies on these two-character wrappers when it splits long filters.
            answ += ") ";
            return answ;
        }

        /// <summary>
        /// verifica se pagina corrente (dopo averla caricata...) abbia o meno permessi di
        /// scrittura
        /// </summary>
        /// <returns></returns>
        public bool isWritable()
        {
            // _paginaCorrente is null only if PagCorrente has not run yet, so it is worked out on
            // demand before the write right is checked.
            if (_paginaCorrente == null)
            {
                PagCorrente();
            }
            return user_std.UtSn.isPageWriteEnabled(_paginaCorrente);
        }

        #endregion

        #region metodi filtraggio



        protected string condFilter(bool _condizione, string _tipoEqual, string _nomeParam, string _valParam)
        {
            // Returns "" when _condizione is false or _valParam is empty, so fragments can be
            // added to a WHERE clause without further checks.
            string answ = "";
            if (_condizione)
            {
                if (_valParam != "")
                {
                    if (_tipoEqual == "=")
                    {
                        // With "=", single quotes are doubled in both name and value: (true, "=",
                        // "COD", "O'K") gives " AND (COD = 'O''K')".
                        answ = " AND (" + _nomeParam.Replace("'", "''") + " = '" + _valParam.Replace("'", "''") + "')";
                    }
                    else if (_tipoEqual == "IN")
                    {
                        // With "IN", _valParam is inserted as given, so it must already be a
                        // formatted list such as 'A','B'.
                        answ = string.Format(" AND ({0} IN ({1}))", _nomeParam.Replace("'", "''"), _valParam);
                    }
                    else
                    {
                        // Any operator other than "=" or "IN" gives a contains-LIKE with the value
                        // wrapped in '%'.
                        answ = " AND (" + _nomeParam.Replace("'", "''") + " LIKE '%" + _valParam.Replace("'", "''") + "%')";
                    }
                }
            }
            return answ;
        }

        protected string dataFilter(bool _condizione, string _tipoPeriodo, string _nomeFrom, string _dataFrom, string _nomeTo, string _dataTo)
        {
            string answ = "";
            if (_condizione)
            {
                try
                {
                    // Dots become slashes and quotes are doubled. A null value throws inside the
                    // try and falls back to the same default as an empty one.
                    _dataFrom = _dataFrom.Replace(".", "/").Replace("'", "''");
                    if (String.IsNullOrEmpty(_dataFrom))
                    {
                        // The defaults 01/01/1900 and 01/01/2200 bound an open range, so only one
                        // end of the period needs to be given.
                        _dataFrom = "01/01/1900";
                    }
                }
                catch
                {
                    _dataFrom = "01/01/1900";
                }
                try
                {
                    _dataTo = _dataTo.Replace(".", "/").Replace("'", "''");
                    if (String.IsNullOrEmpty(_dataTo))
                    {
                        _dataTo = "01/01/2200";
                    }
                }
                catch
                {
                    _dataTo = "01/01/2200";
                }

                // OK, aggiungo filtro calcolato
                switch (_tipoPeriodo)
                {
                    // "1" keeps rows whose _nomeFrom falls inside the range, and "2" does the same
                    // on _nomeTo.
                    case "1":
                        answ += " AND (" + _nomeFrom + " >= '" + _dataFrom + "' AND " + _nomeFrom + " <= '" + _dataTo + "') ";
                        break;
                    case "2":
                        answ += " AND (" + _nomeTo + " >= '" + _dataFrom + "' AND " + _nomeTo + " <= '" + _dataTo + "') ";
                        break;
                    case "3":
                        // "3" keeps rows whose [_nomeFrom, _nomeTo] interval overlaps the range,
                        // leaving out those that start after _dataTo or end before _dataFrom. Any
                        // other _tipoPeriodo returns "".
                        answ += " AND NOT (" + _nomeFrom + " > '" + _dataTo + "' OR " + _nomeTo + " < '" + _dataFrom + "') ";
                        break;

                }
            }
            return answ;
        }

        protected string dataFilter(bool _condizione, string _tipoPeriodo, string _nome, string _data)
        {
            string answ = "";
            if (_condizione)
            {
                try
                {
                    // Uses the same dot-to-slash and quote handling as the range version. A null
                    // or empty date becomes 01/01/1900.
                    _data = _data.Replace(".", "/").Replace("'", "''");
                    if (String.IsNullOrEmpty(_data))
                    {
                        _data = "01/01/1900";
                    }
                }
                catch
                {
                    _data = "01/01/1900";
                }


                // OK, aggiungo filtro calcolato
                switch (_tipoPeriodo)
                {
                    // Only "<=", "=" and ">=" produce a fragment; any other _tipoPeriodo returns
                    // "".
                    case "<=":
                        answ += " AND (" + _nome + " <= '" + _data + "') ";
                        break;
                    case "=":
                        answ += " AND (" + _nome + " = '" + _data + "') ";
                        break;
                    case ">=":
                        answ += " AND (" + _nome + " >= '" + _data + "') ";
                        break;

                }
            }
            return answ;
        }

        protected string likeFilter(string _elencoCampi, string _valParam)
        {
            string answ = "";

            if (_valParam != "")
            {
                // tokenizzo elenco campi
                string[] elenco = _elencoCampi.Split('#');
                // Unlike inElencoPagine, empty entries are kept, so a trailing '#' adds a term
                // with an empty field name.
                int lunghezza = elenco.GetLength(0);

                answ = " AND ( ";

                for (int i = 1; i <= lunghezza; i++)
                {

                    // Every field gets a contains-LIKE on the same value, and the terms are ORed.
                    // Example: "NOME#COGNOME" and "ro" give " AND ( (NOME LIKE '%ro%') OR (COGNOME
                    // LIKE '%ro%')  ) ".
                    answ += "(" + elenco[i - 1] + " LIKE '%" + _valParam.Replace("'", "''") + "%')";
                    answ += " OR ";
                }
                // Removes the "OR " left after the last term.
                answ = answ.Remove(answ.Length - 3, 3);
                answ += " ) ";

            }

            return answ;
        }
        #endregion

        #region Gestione ViewState per datagl

        /// <summary>
        /// ordinamento datagl
        /// </summary>
        protected string SortField2
        {
            get
            {
                object o = this.ViewState["SortField2"];
                return ((o == null) ? string.Empty : (string)o);
            }
            set
            {
                // Setting the same field twice in a row flips SortAscending, while a new field
                // keeps the current direction. The toggle compares with the old value before
                // storing the new one, and SortField and SortField2 share a single SortAscending.
                if (value == this.SortField2)
                {
                    this.SortAscending = !(this.SortAscending);
                }

                this.ViewState["SortField2"] = value;
            }
        }

        protected string SortField
        {
            get
            {
                object o = this.ViewState["SortField"];
                return ((o == null) ? string.Empty : (string)o);
            }
            set
            {
                // Follows the same toggle rule as SortField2, on its own ViewState key but with
                // the shared direction.
                if (value == this.SortField)
                {
                    this.SortAscending = !(this.SortAscending);
                }

                this.ViewState["SortField"] = value;
            }
        }

        protected string FiltString
        {
            get
            {
                object o = this.ViewState["FiltString"];
                return ((o == null) ? string.Empty : (string)o);
            }
            set
            {
                this.ViewState["FiltString"] = value;
            }
        }

        protected bool SortAscending
        {
            get
            {
                object o = this.ViewState["SortAscending"];
                // Ascending is the default when nothing has been stored in ViewState yet.
                return ((o == null) ? true : (bool)o);
            }
            set
            {
                this.ViewState["SortAscending"] = value;
            }
        }
        #endregion

        #region metodi elenco CdC per filtraggio
        protected string elencoCdC
        {
            get
            {
                // _allCdC must be loaded before recuperaCdC_daFiltro builds DataViews over it.
                loadAllCdC();
                string Filtro = filtroPosizioneCdC();

                string filtroCorrente = "";

                string Filtraggio = "";
                string _cdcPrec = "000";
                string _cdcCurr = "";


                int start = 0;
                int finish = Filtro.Length;

                // A filter under 2000 characters is evaluated in one DataView. A longer one is cut
                // into pieces of whole "(POSIZIONE ..." terms, each evaluated in turn, and the
                // results are appended to the same Filtraggio.
                if (Filtro.Length < 2000)
                {
                    Filtraggio = recuperaCdC_daFiltro(Filtro, ref Filtraggio, ref _cdcPrec, ref _cdcCurr);
                }
                else
                {
                    // i pezzi sono le sole voci (POSIZIONE ...): senza la parentesi iniziale e finale del filtro
                    start = 2;
                    // Starting at 2 and stopping 2 before the end skips the " (" and ") " that
                    // filtroPosizioneCdC wraps around the terms.
                    finish -= 2;
                    int iSize = 0;
                    while (start < finish)
                    {
                        // A remainder under 2100 characters is taken whole. Otherwise the piece
                        // ends just before the first "(POSIZIONE" at or after start+1900, so no
                        // term is split.
                        if (finish - start < 2100)
                        {
                            iSize = finish - start;
                        }
                        else
                        {
                            iSize = Filtro.IndexOf("(POSIZIONE", start + 1900) - start;
                        }
                        filtroCorrente = Filtro.Substring(start, iSize);
                        // The trailing "OR " is dropped so that each piece is a complete OR
                        // expression on its own.
                        if (filtroCorrente.EndsWith("OR "))
                        {
                            filtroCorrente = filtroCorrente.Remove(iSize - 3, 3);
                        }
                        // _cdcPrec and _cdcCurr are passed by reference so that the duplicate
                        // check carries on across pieces.
                        Filtraggio = recuperaCdC_daFiltro(filtroCorrente, ref Filtraggio, ref _cdcPrec, ref _cdcCurr);
                        start += iSize;
                    }
                }

                return (Filtraggio);
            }
        }

        private string recuperaCdC_daFiltro(string filtroCorrente, ref string Filtraggio, ref string _cdcPrec, ref string _cdcCurr)
        {
            // The piece is applied as a row filter on the cached table, sorted by COD_CDC, so
            // equal codes arrive next to each other.
            DataView _tabella = new DataView(_allCdC, filtroCorrente, "COD_CDC", DataViewRowState.CurrentRows);
            // riprende l'elenco dei pezzi precedenti, chiuso senza separatore
            if (Filtraggio != "")
            {
                // A list left by an earlier piece ends without a separator, so one is added before
                // new codes. If the piece adds nothing, the cut below removes it again.
                Filtraggio += " , ";
            }

            foreach (DataRowView rigaView in _tabella)
            {
                _cdcCurr = rigaView.Row[0].ToString();
                // A code is appended as 'code' , only if it differs from the previous row and its
                // text does not already occur anywhere in the list. The code is taken from the
                // row's first column.
                if ((_cdcCurr != _cdcPrec) && (Filtraggio.IndexOf(_cdcCurr) < 0))
                {
                    Filtraggio = Filtraggio + "'" + _cdcCurr + "' , ";
                }
                _cdcPrec = _cdcCurr;
            }
            // converto elenco
            int size = Filtraggio.Length;

            // Removes the final " , ": "'A1' , 'B2' , " becomes "'A1' , 'B2'".
            if (Filtraggio.EndsWith("' , "))
            {
                Filtraggio = Filtraggio.Remove(size - 3, 3);
            }
            return Filtraggio;
        }


        #endregion

        #region Metodi specifici anagrafica
        public string cdcUtente(object val)
        {
            // Returns COD_CDC from the first row found for the matricola. With no match, index 0
            // throws to the caller.
            DataLayer_AnagGen.UTENTEDataTable tabUte = DataWrap.DW.taUtente.getByMatricola(val.ToString());
            return tabUte[0].COD_CDC;
        }
        public string siglaDaUserWin(string utenteWin)
        {
            // "__" is returned when no user matches the name or the lookup throws.
            string answ = "__";
            try
            {

                DataLayer_AnagGen.UTENTEDataTable tabUte = DataWrap.DW.taUtente.getByUserName(utenteWin);
                answ = tabUte[0].SIGLA;
            }
            catch
            {
            }
            return answ;

        }

        /// <summary>
        /// restituisce la descrizione di un cdc a partire dal cdc stesso
        /// nb: questa funzione DEVE ESSERE USATA SOLO NEI DATAGRID, repeater ecc
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public string descrCdcDaId(object val)
        {
            // "-" is returned when the lookup finds nothing or fails. Each call makes a new query
            // through taCdc.getByCdc.
            string answ = "-";
            try
            {
                DataLayer_AnagGen.CDCDataTable tabUte = DataWrap.DW.taCdc.getByCdc(val.ToString());
                answ = tabUte[0].DESCRIZIONE;
            }
            catch
            {
            }
            return answ;
        }
        #endregion
        #region metodi common cancellazione & c
        /// <summary>
        /// restituisce la scritta per il confirm di cancellazione dati ecc
        /// </summary>
        /// <returns></returns>
        public string confermaCancellazione()
        {
            // Produces a script such as return confirm("..."); with the translated "confermaDel"
            // text. Used in an onclick, a false result cancels the click.
            return string.Format("return confirm(\"{0}\");", user_std.UtSn.Traduci("confermaDel"));
        }
        #endregion

        #region gestione immagini e traduzioni
        /// <summary>
        /// restituisce il percorso completo per accesso alle icone sulla base del tipo di icona/dimensione
        /// la risoluzione è di default assunta pari a png
        /// </summary>
        /// <param name="_tipo"></param>
        /// <param name="_dimensione"></param>
        /// <returns></returns>
        public string imgPath(tipoImg _tipo, dimImg _dimensione)
        {
            // richiamo overload con formato default
            return imgPath(_tipo, _dimensione, tipoFileImg.png);
        }

        /// <summary>
        /// restituisce il percorso completo per accesso alle icone sulla base del tipo di icona/dimensione
        /// il file type da specificare
        /// </summary>
        /// <param name="_tipo"></param>
        /// <param name="_dimensione"></param>
        /// <param name="_tipoFile"></param>
        /// <returns></returns>
        public string imgPath(tipoImg _tipo, dimImg _dimensione, tipoFileImg _tipoFile)
        {
            // The icon type maps to a base file name, and types not in the switch become
            // "unknown".
            string percorsoImg = "";
            // verifico tipo img
            switch (_tipo)
            {
                case tipoImg.annulla:
                    percorsoImg = "cancel";
                    break;
                case tipoImg.approva:
                    percorsoImg = "approva";
                    break;
                case tipoImg.barcode:
                    percorsoImg = "barcode_white";
                    break;
                case tipoImg.barcodeArancio:
                    percorsoImg = "barcode_orange";
                    break;
                case tipoImg.clona:
                    percorsoImg = "clonaObj";
                    break;
                case tipoImg.conferma:
                    percorsoImg = "apply";
                    break;
                case tipoImg.elimina:
                    percorsoImg = "elimina";
                    break;
                case tipoImg.modifica:
                    percorsoImg = "edit";
                    break;
                case tipoImg.notepad:
                    percorsoImg = "notepad";
                    break;
                case tipoImg.notepadPdf:
                    percorsoImg = "notepadPdf";
                    break;
                case tipoImg.nuovo:
                    percorsoImg = "new";
                    break;
                case tipoImg.seleziona:
                    percorsoImg = "view";
                    break;
                case tipoImg.semaforoGiallo:
                    percorsoImg = "semaGiallo";
                    break;
                case tipoImg.semaforoRosso:
                    percorsoImg = "semaRosso";
                    break;
                case tipoImg.semaforoVerde:
                    percorsoImg = "semaVerde";
                    break;
                case tipoImg.stampa:
                    percorsoImg = "print";
                    break;
                default:
                    percorsoImg = "unknown";
                    break;
            }

            // componiamo il tutto
            string dimensione = "_s";
            // Sizes not listed keep "_s", and file types not listed keep "png".
            switch (_dimensione)
            {
                case dimImg.small:
                    dimensione = "_s";
                    break;
                case dimImg.medium:
                    dimensione = "_m";
                    break;
                case dimImg.large:
                    dimensione = "_l";
                    break;
                default:
                    break;
            }

            // seleziono formato...
            string formato = "png";
            switch (_tipoFile)
            {
                case tipoFileImg.gif:
                    formato = "gif";
                    break;
                case tipoFileImg.jpg:
                    formato = "jpg";
                    break;
                case tipoFileImg.png:
                    formato = "png";
                    break;

                default:
                    break;
            }

            // Example: (modifica, medium, gif) gives "~/images/edit_m.gif".
            return string.Format("~/images/{0}{1}.{2}", percorsoImg, dimensione, formato);
        }

        /// <summary>
        /// traduce un vocabolo con utente in sessione
        /// </summary>
        /// <param name="lemma"></param>
        /// <returns></returns>
        public string traduci(string lemma)
        {
            return user_std.UtSn.Traduci(lemma);
        }

        /// <summary>
        /// traduce un vocabolo con utente inglese!
        /// </summary>
        /// <param name="lemma"></param>
        /// <returns></returns>
        public string traduciEn(string lemma)
        {
            return user_std.UtSn.TraduciEn(lemma);
        }

        /// <summary>
        /// restituisce True se il campo è selezionabile
        /// </summary>
        /// <param name="cosa"></param>
        public bool isVisible(object cosa)
        {
            bool answ = false;

            // "Select" is visible in the selezione view, while "Edit" and "Delete" are visible in
            // the editing view, which is the default of _vistaModulo. Any other name gives false.
            switch (cosa.ToString())
            {
                case "Select":
                    answ = (_vistaModulo == tipoVistaMod.selezione);
                    break;
                case "Edit":
                case "Delete":
                    answ = (_vistaModulo == tipoVistaMod.editing);
                    break;

            }
            return answ;
        }

        public tipoVistaMod vistaModulo
        {
            get { return _vistaModulo; }
            set { _vistaModulo = value; }
        }

        /// <summary>
        /// editing is the starting view, so Edit and Delete commands show unless a caller sets
        /// vistaModulo.
        /// </summary>
        protected tipoVistaMod _vistaModulo = tipoVistaMod.editing;

        #endregion

        #region log modifiche
        /// <summary>
        /// registraEventi su log x ogni pagina...
        /// </summary>
        public void registraEventi()
        {
            bool logEn = memLayer.ML.BoolSessionObj("logEn");
            // logEn is cleared on every call, but the other keys are cleared only when logEn was
            // true. Because of the clearing, a change prepared by setLogValueToSession is logged
            // at most once.
            memLayer.ML.emptySessionVal("logEn");
            if (logEn)
            {
                string ev2log = memLayer.ML.StringSessionObj("ev2log");
                memLayer.ML.emptySessionVal("ev2log");
                string valOrig = memLayer.ML.StringSessionObj("valOrig");
                memLayer.ML.emptySessionVal("valOrig");
                string valNew = memLayer.ML.StringSessionObj("valNew");
                memLayer.ML.emptySessionVal("valNew");
                string filtEv = memLayer.ML.StringSessionObj("filtEv");
                memLayer.ML.emptySessionVal("filtEv");
                // Nothing is written when both values are empty.
                if (valNew != "" || valOrig != "")
                {
                    insEvento(ev2log, valOrig, valNew, filtEv);
                }
            }
        }

        public virtual void insEvento(string ev2log, string valOrig, string valNew, string filtEv)
        {

            // The event is recorded with the current user and _paginaCorrente, so PagCorrente must
            // already have run.
            log2note.l2n.insEvento(user_std.UtSn.utente, _paginaCorrente, valOrig, valNew, ev2log, filtEv);

        }

        /// <summary>
        /// prepara sessione con i valori da loggare
        /// </summary>
        /// <param name="oldVal">valori originali prima dell'edit</param>
        /// <param name="newVal">valori editati dopo aver premuto update</param>
        /// <param name="logEnabled">log abilitato Si/no</param>
        /// <param name="ev2log">evento da loggare</param>
        /// <param name="filtroEv">filtro aggiuntivo su evento</param>
        /// <returns>numero elementi in differenza</returns>
        public static int setLogValueToSession(Dictionary<string, string> oldVal, Dictionary<string, string> newVal, bool logEnabled, string ev2log, string filtroEv)
        {
            // Returns -1 when valNew is empty; otherwise it returns one more than the number of
            // '<' characters in valNew, so "a<b<c" gives 3.
            int answ = -1;
            confrontoValori.obj.paramOld = oldVal;
            confrontoValori.obj.paramNew = newVal;
            // confrontoValori.obj is shared state: paramOld and paramNew must be set before
            // doDiff, and valOld and valNew read after it.
            confrontoValori.obj.doDiff();

            memLayer.ML.setSessionVal("ev2log", ev2log);
            memLayer.ML.setSessionVal("logEn", logEnabled);
            memLayer.ML.setSessionVal("filtEv", filtroEv);

            // The results stay in session until registraEventi reads and clears them.
            memLayer.ML.setSessionVal("valOrig", confrontoValori.obj.valOld);
            memLayer.ML.setSessionVal("valNew", confrontoValori.obj.valNew);

            try
            {
                if (confrontoValori.obj.valNew != "")
                {
                    answ = confrontoValori.obj.valNew.Split('<').Length;
                }
            }
            catch
            {

            }
            return answ;
        }

        /// <summary>
        /// prepara sessione via con i valori su evento cancellazione
        /// </summary>
        /// <param name="oldVal"></param>
        /// <param name="logEnabled"></param>
        /// <param name="ev2log"></param>
        /// <param name="filtroEv"></param>
        /// <returns></returns>
        public static int setLogValueToSession4del(Dictionary<string, string> oldVal, bool logEnabled, string ev2log, string filtroEv)
        {
            int answ = -1;
            confrontoValori.obj.paramOld = oldVal;
            confrontoValori.obj.calcOldVal();

            memLayer.ML.setSessionVal("ev2log", ev2log);
            memLayer.ML.setSessionVal("logEn", logEnabled);
            memLayer.ML.setSessionVal("filtEv", filtroEv);

            memLayer.ML.setSessionVal("valOrig", confrontoValori.obj.valOld);
            // valNew is set to "-" so that registraEventi's non-empty check passes and a deletion
            // is logged whenever logging is enabled.
            memLayer.ML.setSessionVal("valNew", "-");
            try
            {
                // The count is taken from valOld, because a deletion has no new values.
                answ = confrontoValori.obj.valOld.Split('<').Length;

            }
            catch
            {

            }
            return answ;
        }

        public bool httpLog(string _testoPre)
        {
            bool answ = false;
            string pre = "";
            try
            {
                // If reading Request.UserHostName throws, the entry is logged without the host
                // prefix.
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


            // Passes tipo on so the entry is logged at that tipoLog level; the return value is
            // always false.
            logger.lg.scriviLog(pre + testoLog, tipo);
            return answ;
        }
        #endregion


        #region Eventi per figli ucEvent

        public event EventHandler eh_ucev;

        protected void raiseEvent(ucEvType evType)
        {
            // predispone evento da sollevare e lo invia
            if (this.eh_ucev != null)
            {
                // Raised only when something is subscribed to eh_ucev; the event arguments carry
                // evType so that subscribers can tell which action happened.
                ucEvent evc = new ucEvent(evType);
                this.eh_ucev(this, evc);
            }
        }

        #endregion

    }




}
