using static CyraVo.DataWrap;
using static CyraVo.DataLayer_AnagGen;
using static CyraVo.logger;
using static CyraVo.memLayer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace CyraVo {

    /// <summary>
    /// Per-user state sits in session slots through ML rather than in instance fields, so every
    /// instance reads the same data for the current session.
    /// </summary>
    public class user_std {
        #region tecniche

        /// <summary>
        /// cancella tutti i dati presenti in cache per utente (ex logOff...)
        /// </summary>
        protected void clearAllUserData() {
            // Clears only these slots. Lingua, runMode, isForcedUser, CdCUser and the CdcEnabled4
            // cache keys are not cleared here.
            ML.emptySessionVal("USER_NAME");
            ML.emptySessionVal("DOMINIO");
            ML.emptySessionVal("permessiUtente");
            ML.emptySessionVal("passwd");
            ML.emptySessionVal("dirittiUtente");
            ML.emptySessionVal("permessiUtenteWrite");
            ML.emptySessionVal("rigaUtente");
            ML.emptySessionVal("mappaSito");
        }

        /// <summary>
        /// carica la riga dell'utente memorizzandola in sessione
        /// </summary>
        protected virtual void setupRiga() {
            // Rows[0] throws when no user row matches utente and dominio. The start-up callers
            // catch this and log off.
            rigaUtente = (UTENTERow)DW.taUtente.GetDataByUtenteDominio(utente, dominio).Rows[0];
        }

        /// <summary>
        /// carica la riga dell'utente (solo da username) memorizzandola in sessione
        /// </summary>
        protected virtual void setupRigaByUsername() {
            // Rows[0] throws when the username has no row. startUpUtentePwd catches this and logs
            // off.
            rigaUtente = (UTENTERow)DW.taUtente.getByUserName(utente).Rows[0];
        }

        /// <summary>
        /// Setup permessi utente ed instanza oggetti...
        /// 
        /// </summary>
        protected virtual void setupDirittiPermessi() {
            //determino i diritti
            diritti = DW.taDiritti.GetByUserDominioModulo(utente, dominio, modulo);
            // Must run after diritti is stored, because setPermessiDaDiritti reads diritti back
            // from session.
            setPermessiDaDiritti();
        }

        /// <summary>
        /// Setup permessi utente ed instanza oggetti...
        /// 
        /// </summary>
        protected virtual void setupDirittiPermessiByUsername() {
            //determino i diritti
            diritti = DW.taDiritti.GetByUserModulo(utente, modulo);
            setPermessiDaDiritti();
        }

        /// <summary>
        /// Setup permessi utente ed instanza oggetti...
        /// con SINGOLO CDC!!!
        /// </summary>
        /// <param name="cdc">cdc singolo da valutare</param>
        protected virtual void setupDirittiPermessi(string cdc) {
            //determino i diritti
            diritti = DW.taDiritti.GetByUserDominioModuloCdc(utente, dominio, modulo, cdc);
            setPermessiDaDiritti();
        }

        /// <summary>
        /// Builds permessi and permessiWrite from the functions in diritti. Each distinct
        /// COD_FUNZIONE maps through Permessi2Funzione to permission codes, and those codes filter
        /// the Permessi table. Example: functions F1 and F2 mapping to P1 and P2 give the filter "
        /// COD_PERMESSO IN  ('P1', 'P2') ".
        /// </summary>
        protected virtual void setPermessiDaDiritti() {
            //recupero permessi attivabili
            var permsPoss = DW.taPermessi.GetData();
            var perms2Fun = DW.taPermessi2Funzione.GetData();
            var perms = new PermessiDataTable();
            //recupero sottoinsieme di permessi write
            var permsWr = new PermessiDataTable();

            //scorro i diritti raccogliendo i permessi necessari...
            string relPerms = @" COD_PERMESSO IN  (";
            string relPermsWr = @" COD_PERMESSO IN  (";
            //recupero le funzioni...
            Dictionary<string, string> dictFunc = new Dictionary<string, string>() { };
            // The dictionary works as a set. Add throws on a repeated COD_FUNZIONE and the catch
            // skips it, so each function is expanded only once.
            foreach (var dir in diritti) {
                try {
                    dictFunc.Add(dir.COD_FUNZIONE, dir.COD_FUNZIONE);
                } catch {
                    // già a posto/non devo fare nulla...
                }

            }
            foreach (var func in dictFunc) {
                var sqlPerm2Fun = string.Format(@"COD_FUNZIONE='{0}'", func.Value);
                foreach (Permessi2FunzioneRow rp in perms2Fun.Select(sqlPerm2Fun)) {
                    // The same permission code can be added twice when two functions share it. IN
                    // accepts repeated values.
                    relPerms += string.Format(@"'{0}', ", rp.COD_PERMESSO);
                    try {
                        // Only READWRITE equal to S gives write access. If reading the column
                        // throws, the permission stays read-only.
                        if (rp.READWRITE== @"S") {
                            relPermsWr += string.Format(@"'{0}', ", rp.COD_PERMESSO);
                        }
                    } catch {
                        //cmq non interessa... lo butto in lettura
                    }
                }
            }
            //effettuo selezione permessi dalla tabella
            if (relPerms != @" COD_PERMESSO IN  (") {
                // Drops the trailing ", " left by the last item, e.g. " COD_PERMESSO IN  ('P1',
                // 'P2', " becomes "...('P1', 'P2'" before the closing parenthesis.
                relPerms = relPerms.Remove(relPerms.Length - 2); //elimino in coda virgola e spazio dal rel_perms...
                relPerms += ") "; //aggiungo parentesi tonda (va fatto OBBLIGATORIAMENTE qui, in coda alla stringa!!!) 
                foreach (PermessiRow r in permsPoss.Select(relPerms, "GRUPPO, NUMERO")) {
                    perms.ImportRow(r);
                }
            } else {
                //se sono qui nn ho select...
                lg.scriviLog("Permessi utente non trovati!", tipoLog.ERROR);
            }
            // Assigned even when no permission was found, so an empty table replaces any earlier
            // value.
            permessi = perms;
            //tratto write...
            if (relPermsWr != @" COD_PERMESSO IN  (") {
                relPermsWr = relPermsWr.Remove(relPermsWr.Length - 2); //elimino in coda virgola e spazio dal rel_perms...
                relPermsWr += ") "; //aggiungo parentesi tonda (va fatto OBBLIGATORIAMENTE qui, in coda alla stringa!!!) 
                foreach (PermessiRow r in permsPoss.Select(relPermsWr, "GRUPPO, NUMERO")) {
                    permsWr.ImportRow(r);
                }
            } else {
                //se sono qui nn ho select...
                lg.scriviLog("Permessi utente WRITE non trovati!", tipoLog.ERROR);
            }
            permessiWrite = permsWr;
        }

        /// <summary>
        /// Setup lingua x vocabolario
        /// </summary>
        protected virtual void setupLingua() {
            string lang = "";
            try {
                // Falls back to IT when the user row has no COD_LINGUA or reading it throws.
                lang = rigaUtente.COD_LINGUA;
            } catch {
                //non fare nulla...
            }
            if (string.IsNullOrEmpty(lang)) {
                //la gestisco qui...
                lang = "IT";
            }
            lingua = lang;
        }

        /// <summary>
        /// Compone l'array x la MainMenu ed x i links alle pagine secondo i permessi consentiti...
        /// </summary>
        protected virtual void setupMappaSito() {
            // Rows with NUMERO 0 are group headers. Each header opens a menu element holding the
            // rows of its GRUPPO with NUMERO above 0, sorted by NUMERO. Example: header A/0 with
            // A/1 and A/2 gives <menu ...><voce .../><voce .../></menu>.
            string codaMenu = "";
            codaMenu += @"<mainMenu>";
            try {
                foreach (PermessiRow r in permessi.Select(string.Format(@"NUMERO ='0'"), "GRUPPO")) {
                    codaMenu += formattaNodo(r.NOME, r.DESCRIZIONE, r.URL, siteNodeType.startContainer);
                    foreach (PermessiRow m in permessi.Select(string.Format(@"GRUPPO ='{0}' AND NUMERO > 0", r.GRUPPO), "NUMERO")) {
                        codaMenu += formattaNodo(m.NOME, m.DESCRIZIONE, m.URL, siteNodeType.leaf);
                    }
                    codaMenu += formattaNodo(r.NOME, r.DESCRIZIONE, r.URL, siteNodeType.endContainer);
                }
            } catch {
            }
            // Added even after a failure above, so the string always ends with the root closing
            // tag.
            codaMenu += @"</mainMenu>";
            mappaSito = codaMenu;
        }
        /// <summary>
        /// Compone le voci xml per la costruzione della "site map" applicativa...
        /// </summary>
        /// <param name="titolo">voce del menu</param>
        /// <param name="descrizione">dettaglio testuale</param>
        /// <param name="url">collegamento</param>
        /// <param name="tipoNodo">tipo dell'elemento (cartella-file)</param>
        /// <returns></returns>
        protected string formattaNodo(string titolo, string descrizione, string url, siteNodeType tipoNodo) {
            // Title and description go through Traduci, while url is placed after ~/ as given.
            // endContainer ignores the other arguments. Any other tipoNodo returns an empty
            // string.
            string res = "";
            switch (tipoNodo) {
                case siteNodeType.startContainer:
                    res = string.Format(@"<menu title=""{0}"" description=""{1}"" url=""~/{2}"">", Traduci(titolo), Traduci(descrizione), url);
                    break;

                case siteNodeType.endContainer:
                    res = @"</menu>";
                    break;

                case siteNodeType.leaf:
                    res = string.Format(@"<voce title=""{0}"" description=""{1}"" url=""~/{2}"" />", Traduci(titolo), Traduci(descrizione), url);
                    break;
            }
            return res;
        }

        #endregion tecniche

        #region proprietà

        /// <summary>
        /// elenco diritti da insiemi dei sottodiritti
        /// </summary>
        public DIRITTIDataTable diritti {
            // The getter and setter both branch on ML.serializeSession, so a stored table can only
            // be read back in the same mode.
            get {
                if (ML.serializeSession) {
                    return DataSetAdapter<DIRITTIDataTable>.convert(ML.dsSessionObj("dirittiUtente"));
                } else {
                    return (DIRITTIDataTable)ML.objSessionObj("dirittiUtente");
                }
            }
            set {
                if (ML.serializeSession) {
                    ML.setSessionDataTable("dirittiUtente", value);
                } else {
                    ML.setSessionVal("dirittiUtente", value);
                }
            }
        }

        /// <summary>
        /// Tabella dei permessi associati al profilo corrente
        /// </summary>
        public PermessiDataTable permessi {
            // Unlike diritti and permessiWrite, a read error here is logged and returns null.
            // isPageEnabled checks for that null.
            get {
                PermessiDataTable res = null;
                try {
                    if (ML.serializeSession) {
                        res = DataSetAdapter<PermessiDataTable>.convert(ML.dsSessionObj("permessiUtente"));
                    } else {
                        res = (PermessiDataTable)ML.objSessionObj("permessiUtente");
                    }
                } catch (Exception exc) {
                    lg.scriviLog(string.Format(@"Errore recupero permessi!{0}{1}", Environment.NewLine, exc), tipoLog.EXCEPTION);
                }
                return res;
            }
            set {
                if (ML.serializeSession) {
                    ML.setSessionDataTable("permessiUtente", value);
                } else {
                    ML.setSessionVal("permessiUtente", value);
                }
            }
        }

        /// <summary>
        /// Tabella dei permessi in scrittura associati al profilo corrente
        /// </summary>
        public PermessiDataTable permessiWrite {
            get {
                if (ML.serializeSession) {
                    return DataSetAdapter<PermessiDataTable>.convert(ML.dsSessionObj("permessiUtenteWrite"));
                } else {
                    return (PermessiDataTable)ML.objSessionObj("permessiUtenteWrite");
                }
            }
            set {
                if (ML.serializeSession) {
                    ML.setSessionDataTable("permessiUtenteWrite", value);
                } else {
                    ML.setSessionVal("permessiUtenteWrite", value);
                }
            }
        }

        #endregion proprietà

        #region set diversi proprietaforcedUserdMenuHTML

        /// <summary>
        /// Recupera x ora in formato
        /// {dominio}\{utente}
        /// </summary>
        public string userNameAD {
            get {
                return string.Format(@"{0}\{1}", dominio, utente);
            }
        }

        /// <summary>
        /// username corrente
        /// </summary>
        public string utente {
            get { return ML.StringSessionObj("USER_NAME"); }
            set { ML.setSessionVal("USER_NAME", value, true); }
        }

        /// <summary>
        /// password dell'utente corrente...
        /// </summary>
        public string passwd {
            get { return ML.StringSessionObj("passwd"); }
            set { ML.setSessionVal("passwd", value, true); }
        }

        /// <summary>
        /// Dominio Utente
        /// </summary>
        public string dominio {
            get { return ML.StringSessionObj("DOMINIO"); }
            set { ML.setSessionVal("DOMINIO", value, true); }
        }

        /// <summary>
        /// Recupera codice modulo x utente...
        /// </summary>
        public string modulo {
            get {
                // Read from the CodModulo setting. Every rights query filters on it.
                return ML.CRS("CodModulo");
            }
        }

        /// <summary>
        /// lingua x vocabolario
        /// </summary>
        public string lingua {
            // Uses the session value first, then the baseLang setting. The result is upper-cased,
            // so ToUpper throws if both are null.
            get {
                string lang = "";
                try {
                    lang = ML.StringSessionObj("Lingua");
                } catch (Exception exc) {
                    lg.scriviLog(string.Format(@"Errore recupero lingua utente{0}{1}", Environment.NewLine, exc), tipoLog.EXCEPTION);
                }
                //se null default da web.config
                if (string.IsNullOrEmpty(lang)) {
                    //recupero default scritto nel config...
                    lang = ML.CRS("baseLang");
                }

                return lang.ToUpper();
            }
            set {
                ML.setSessionVal("Lingua", value);
            }
        }

        /// <summary>
        /// Modo operativo per il sistema (mantenuto in UNICA sessione...)
        /// </summary>
        public runModes currRunMode {
            // Stays normal when the slot is missing or its value cannot be cast to runModes.
            get {
                runModes mdo = runModes.normal;
                try {
                    if (ML.isInSessionObject("runMode")) {
                        mdo = (runModes)ML.objSessionObj("runMode");
                    }
                } catch {
                    //errore? rimane normal
                }
                return mdo;
            }
            set {
                ML.setSessionVal("runMode", value, true);
            }
        }

        /// <summary>
        /// Indica se l'utente corrente è forzato
        /// </summary>
        public bool isForcedUser {
            get {
                return ML.BoolSessionObj("isForcedUser");
            }
            set {
                ML.setSessionVal("isForcedUser", value);
            }
        }

        /// <summary>
        /// Oggetto store del profilo in forma serializzata
        /// </summary>
        public UTENTERow rigaUtente {
            // In serialized mode the whole table behind the row is stored and [0] reads its first
            // row. This matches only because setupRiga and setupRigaByUsername always assign
            // Rows[0].
            get {
                if (ML.serializeSession) {
                    return DataSetAdapter<UTENTEDataTable>.convert(ML.dsSessionObj("rigaUtente"))[0];
                } else {
                    return (UTENTERow)ML.objSessionObj("rigaUtente");
                }
            }
            set {
                if (ML.serializeSession) {
                    ML.setSessionDataTable("rigaUtente", value.Table);
                } else {
                    ML.setSessionVal("rigaUtente", value);
                }
            }
        }

        /// <summary>
        /// Returns null after logging when no row matches or the query fails.
        /// </summary>
        public UTENTERow rigaUtenteDaMatricola(string matricola) {
            UTENTERow riga = null;
            try {
                riga = DW.taUtente.getByMatricola(matricola)[0];
            } catch (Exception exc) {
                lg.scriviLog(string.Format(@"{0}{1}", Environment.NewLine, exc), tipoLog.EXCEPTION);
            }
            return riga;
        }

        /// <summary>
        /// Formato CognomeNome per la user corrente...
        /// </summary>
        public string CognomeNomeMatr {
            get {
                // Reads rigaUtente without the isAuth guard that the properties below use.
                return string.Format(@"{0} {1} ({2})", rigaUtente.COGNOME, rigaUtente.NOME, rigaUtente.MATRICOLA);
            }
        }

        /// <summary>
        /// restituisce la sigla di un utente...
        /// </summary>
        public string sigla {
            get {
                String res = "";
                // Empty when not authenticated, so rigaUtente is never read for anonymous
                // sessions.
                if (this.isAuth) {
                    res = this.rigaUtente.SIGLA;
                }
                return res;
            }
        }

        /// <summary>
        /// Formato CognomeNome per la user corrente...
        /// </summary>
        public string CognomeNome {
            get {
                string cNomeVar = "";
                if (this.isAuth) {
                    var riga = this.rigaUtente;
                    cNomeVar = string.Format(@"{0} {1}", riga.COGNOME, riga.NOME);
                }
                return cNomeVar;
            }
        }

        /// <summary>
        /// Cognome x la user corrente...
        /// </summary>
        public string cognome {
            get {
                string cognVar = "";
                if (this.isAuth) {
                    cognVar = string.Format(@"{0}", this.rigaUtente.COGNOME);
                }
                return cognVar;
            }
        }

        /// <summary>
        /// Nome x la user corrente...
        /// </summary>
        public string nome {
            get {
                string nomeVar = "";
                if (this.isAuth) {
                    nomeVar = string.Format(@"{0}", this.rigaUtente.NOME);
                }
                return nomeVar;
            }
        }

        /// <summary>
        /// Restituisce la traduzione nella lingua corrente
        /// </summary>
        /// <param name="lemma">chiave di ricerca</param>
        /// <returns>stringa di traduzione</returns>
        public string Traduci(string lemma) {
            // Keys have the form LINGUA#LEMMA, with the lemma upper-cased. Example: lemma save in
            // IT looks up IT#SAVE. If the vocabulary is not loaded or the lookup throws, the
            // result is _SAVE_. A null lemma throws before the try.
            lemma = lemma.ToUpper();
            string res = string.Format(@"_{0}_", lemma);
            try {
                // Assigning lingua here stores the fallback in session, so later calls skip this
                // branch.
                if (string.IsNullOrEmpty(lingua)) {
                    //non ci credo... metto comunque una pezza
                    lingua = ML.CRS("baseLang");
                    if (string.IsNullOrEmpty(lingua)) {
                        lingua = "IT";
                    }
                }
                if (DW.vocabolarioOk) {
                    res = DW.dictVocabolario[string.Format(@"{0}#{1}", lingua, lemma)];
                }
            } catch (Exception exc) {
                lg.scriviLog(string.Format(@"Eccezione durante traduzione:{0}{1}", Environment.NewLine, exc), tipoLog.EXCEPTION);
                lg.scriviLog(lemma, tipoLog.LEMMA);
                //metto un pezzo di debug per indagare...
                lg.scriviLog(string.Format(@"Presenti {0} lemmi in vocabolario, richiesto lingua {1} | lemma {2}", DW.numRecVoc, lingua, lemma));
                // Diagnostics only. The first five entries (count 0 to 4) are logged, and only
                // when the vocabulary holds more than four. The loop keeps running but logs
                // nothing more.
                if (DW.numRecVoc > 4) {
                    int count = 0;
                    foreach (KeyValuePair<string, string> item in DW.dictVocabolario) {
                        if (count <= 4) {
                            lg.scriviLog(string.Format(@"Key: {0} | Val: {1}", item.Key, item.Value), tipoLog.INFO);
                            count++;
                        }
                    }
                }
            }

            //gestisco le sessioni di manutenzione vocabolario
            if (currRunMode == runModes.echoLemmi) {
                lg.scriviLog(lemma, tipoLog.LEMMA);
            }

            return res;
        }

        /// <summary>
        /// Restituisce la traduzione in inglese
        /// </summary>
        /// <param name="lemma">chiave di ricerca</param>
        /// <returns>stringa di traduzione</returns>
        public string TraduciEn(string lemma) {
            // Same key scheme with the language fixed to EN. Any lookup error silently returns the
            // _LEMMA_ placeholder.
            lemma = lemma.ToUpper();
            string res = string.Format(@"_{0}_", lemma);
            try {
                res = DW.dictVocabolario[string.Format(@"EN#{0}", lemma)];
            } catch {
                //non servono NULLA...
            }
            return res;
        }

        /// <summary>
        /// Restituisce la traduzione nella lingua indicata
        /// </summary>
        /// <param name="lemma">chiave di ricerca</param>
        /// <returns>stringa di traduzione</returns>
        public string Traduci(string lemma, string lingua) {
            // The lingua parameter hides the lingua property. The key uses the language exactly as
            // passed, without upper-casing it, and vocabolarioOk is not checked.
            lemma = lemma.ToUpper();
            string res = string.Format(@"_{0}_", lemma);
            try {
                res = DW.dictVocabolario[string.Format(@"{0}#{1}", lingua, lemma)];
            } catch {
                //non servono NULLA...
            }
            return res;
        }

        /// <summary>
        /// Restituisce la traduzione nella lingua corrente + tra parentesi in inglese la "full translation"
        /// </summary>
        /// <param name="lemma">chiave di ricerca</param>
        /// <returns>stringa di traduzione</returns>
        public string FullTrad(string lemma) {
            // Example: lemma save gives "<current-language text> (<EN text>)". A missing entry
            // shows as _SAVE_ in that part.
            return Traduci(lemma) + " (" + TraduciEn(lemma) + ")";
        }

        /// <summary>
        /// Mappa del sito x la user corrente... in forma serializzata
        /// </summary>
        public string mappaSito {
            get { return ML.StringSessionObj("mappaSito"); }
            set { ML.setSessionVal("mappaSito", value); }
        }

        #endregion set diversi proprietaforcedUserdMenuHTML

        #region metodi pubblici...

        /// <summary>
        /// LogOff totale
        /// </summary>
        /// <returns>TRUE in caso di successo, FALSE se c'è stato un errore </returns>
        public bool logOffUtente() {
            // Always returns true. Blanking utente and dominio is what makes isAuth false.
            clearAllUserData();
            utente = "";
            dominio = "";
            return true;
        }

        /// <summary>
        /// Procedura x l'avvio di un utente verificato...
        /// </summary>
        /// <param name="_dominio">dominio SSO</param>
        /// <param name="_username">utente SSO</param>
        /// <returns>TRUE in caso di successo, FALSE se c'è stato un errore </returns>
        public bool startUpUtente(string _dominio, string _username) {
            // Order matters here. utente and dominio must be in session before setupRiga and
            // setupDirittiPermessi query with them. The user row must be loaded before setupLingua
            // reads COD_LINGUA. permessi must exist before setupMappaSito builds the menu, and the
            // row before salvaDatiAccessori reads COD_CDC. Any exception logs the user off, so
            // utente and dominio are blanked.
            bool resOk = false;
            try {
                clearAllUserData();
                // Null arguments pass this check. An empty argument returns false with the session
                // already cleared.
                if (_username != "" && _dominio != "") {
                    this.utente = _username;
                    this.dominio = _dominio;
                    this.setupRiga();
                    this.setupLingua();
                    this.setupDirittiPermessi();
                    this.setupMappaSito();
                    salvaDatiAccessori();
                    resOk = true;
                }
            } catch (Exception exc) {
                lg.scriviLog(string.Format(@"Errore in fase di startUpUtente:{0}{1}", Environment.NewLine, exc), tipoLog.EXCEPTION);
                logOffUtente();
            }
            return resOk;
        }

        /// <summary>
        /// Procedura ALTERNATIVA per user_pwd x l'avvio di un utente verificato...
        /// </summary>
        /// <param name="_username">utente</param>
        /// <param name="_pwd">password da check...</param>
        /// <returns>TRUE in caso di successo, FALSE se c'è stato un errore </returns>
        public bool startUpUtentePwd(string _username, string _pwd) {
            bool resOk = false;
            try {
                clearAllUserData();
                // Credentials are checked before any user value is set, so a failed check returns
                // false with the session cleared.
                if (_username != "" && _pwd != "") {
                    if (checkUserPwd(_username, _pwd)) {
                        // The domain comes from the defaultDomain setting, so isAuth is true only
                        // if that setting is non-empty.
                        dominio = ML.CRS("defaultDomain");
                        utente = _username;
                        this.passwd = _pwd;
                        setupRigaByUsername();
                        this.setupLingua();
                        this.setupDirittiPermessiByUsername();
                        this.setupMappaSito();
                        salvaDatiAccessori();
                        resOk = true;
                    } else {
                        resOk = false;
                    }
                }
            } catch (Exception exc) {
                lg.scriviLog(string.Format(@"Errore in fase di startUpUtentePwd:{0}{1}", Environment.NewLine, exc), tipoLog.EXCEPTION);
                logOffUtente();
            }
            return resOk;
        }

        /// <summary>
        /// check validità user
        /// </summary>
        /// <param name="_username">username da validare</param>
        /// <param name="_pwd">password x db</param>
        /// <returns>esito del test</returns>
        private bool checkUserPwd(string _username, string _pwd) {
            bool resOk = false;
            try {
                // Any query error counts as failed credentials.
                resOk = DW.taUserData.getByUserPwd(_username, _pwd).Rows.Count > 0;
            } catch { }
            return resOk;
        }

        /// <summary>
        /// Procedura x l'avvio di un utente verificato...
        /// </summary>
        /// <param name="_dominio">dominio SSO</param>
        /// <param name="_username">utente SSO</param>
        /// <param name="cdc">cdc a cui sarà limitato...</param>
        /// <returns>TRUE in caso di successo, FALSE se c'è stato un errore </returns>
        public bool startUpUtente(string _dominio, string _username, string cdc) {
            // Same steps as the two-argument overload, but rights are limited to the given cdc.
            bool resOk = false;
            try {
                clearAllUserData();
                if (_username != "" && _dominio != "") {
                    this.utente = _username;
                    this.dominio = _dominio;
                    this.setupRiga();
                    this.setupLingua();
                    this.setupDirittiPermessi(cdc);
                    this.setupMappaSito();
                    salvaDatiAccessori();
                    resOk = true;
                }
            } catch (Exception exc) {
                lg.scriviLog(string.Format(@"Errore in fase di startUpUtente:{0}{1}", Environment.NewLine, exc), tipoLog.EXCEPTION);
                logOffUtente();
            }
            return resOk;
        }

        /// <summary>
        /// Salva attributi accessori x utente (CDC e modalità di lavoro)
        /// </summary>
        protected virtual void salvaDatiAccessori() {
            // Reads rigaUtente, so the row must be loaded first. A missing or unreadable echoLemmi
            // setting leaves normal mode.
            ML.setSessionVal("CdCUser", this.rigaUtente.COD_CDC);
            //salvo modalità di lavoro corrente...
            bool echoLemmi = false;
            try {
                echoLemmi = ML.CRB("echoLemmi");
            } catch { }
            if (echoLemmi) {
                this.currRunMode = runModes.echoLemmi;
            } else {
                this.currRunMode = runModes.normal;
            }
        }

        /// <summary>
        /// TRUE se esiste il permesso richiesto (già filtri x modulo e profilo utente...)
        /// </summary>
        /// <param name="diritto">funzione richiesta...</param>
        /// <returns></returns>
        public bool userHasRight(string diritto) {
            // Matches COD_FUNZIONE in the session diritti. A null table or a failing filter
            // returns false.
            bool hasDir = false;
            try {
                var _rows = diritti.Select(string.Format(@"COD_FUNZIONE ='{0}'", diritto));
                if (_rows.Length > 0) {
                    hasDir = true;
                }
            } catch { }
            return hasDir;
        }

        /// <summary>
        /// Certifica che un user_name AD è valido...
        /// </summary>
        /// <param name="dominio">dominio da verificare</param>
        /// <param name="username">utente da controllare (può essere valido su più domini, quindi servono entrambe le info)</param>
        /// <returns>TRUE se è un user AD funzionante, FALSE altrimenti</returns>
        public virtual bool ADuserOk(string dominio, string username) {
            // Needs both a user row and at least one right in the current module. With
            // authSenzaDominio the dominio argument is ignored and only the username is matched.
            bool AD_OK = false;
            bool autOk = false;
            //modifica x test su nomi IIS senza dominio...

            bool authSenzaDominio = false;
            try {
                authSenzaDominio = ML.CRB("authSenzaDominio");
            } catch { }
            if (authSenzaDominio) {
                AD_OK = DW.taUtente.getByUserName(username).Rows.Count >= 1;
                autOk = DW.taDiritti.GetByUserModulo(username, this.modulo).Rows.Count >= 1;
            } else {
                AD_OK = DW.taUtente.GetDataByUtenteDominio(username, dominio).Rows.Count >= 1;
                autOk = DW.taDiritti.GetByUserDominioModulo(username, dominio, this.modulo).Rows.Count >= 1;
            }

            // se AD è OK procedo...
            return (AD_OK && autOk);
        }

        /// <summary>
        /// indica se un utente è autenticato o no...
        /// </summary>
        public bool isAuth {
            get {
                // logOffUtente sets both values to empty, which this treats as logged out.
                return (this.utente != "" && this.dominio != "");
            }
        }

        /// <summary>
        /// Verifica se una pagina è abilitata ai permessi dell'utente
        /// </summary>
        /// <param name="pagina"></param>
        /// <returns></returns>
        public bool isPageEnabled(string pagina) {
            bool abilitata = false;
            // Strips .aspx so both forms match, e.g. home.aspx and home both test URL =
            // 'home.aspx' OR URL = 'home'. Replace removes every occurrence, not just a trailing
            // one.
            pagina = pagina.Replace(".aspx", "");
            if (permessi != null) {
                try {
                    abilitata = permessi.Select(string.Format(@"URL = '{0}.aspx' OR URL = '{0}'", pagina)).Length >= 1;
                } catch { }
            }

            //v'è?
            return abilitata;
        }

        /// <summary>
        /// Verifica se una pagina è abilitata in scrittura ai permessi dell'utente
        /// </summary>
        /// <param name="pagina"></param>
        /// <returns></returns>
        public bool isPageWriteEnabled(string pagina) {
            bool abilitata = false;
            pagina = pagina.Replace(".aspx", "");
            // A null permessiWrite throws inside the try and returns false.
            try {
                abilitata = permessiWrite.Select(string.Format(@"URL = '{0}.aspx' OR URL = '{0}'", pagina)).Length >= 1;
            } catch { }
            //v'è?
            return abilitata;
        }

        /// <summary>
        /// x forzare il reload della mappa del sito... (da chiamare esplicitamente per refreshare!!!)
        /// </summary>
        public void ricaricaMappaSito() {
            // Rebuilds with the user-domain-module query even when login used the username-only or
            // single-cdc path. permessiWrite is refreshed too, through setPermessiDaDiritti.
            ML.emptySessionVal("dirittiUtente");
            ML.emptySessionVal("permessiUtente");
            setupDirittiPermessi();
            setupMappaSito();
        }

        /// <summary>
        /// torna il nome da permessi
        /// </summary>
        /// <param name="url">pagina richiesta</param>
        /// <returns></returns>
        public string nomePaginaDaPermessi(string url) {
            string pagina = "";
            try {
                // Exact URL match, unlike isPageEnabled. No match returns an empty string.
                pagina = permessi.Select(string.Format(@"URL = '{0}'", url))[0]["NOME"].ToString();
            } catch { }
            //v'è?
            return pagina;
        }

        #endregion metodi pubblici...

        /// <summary>
        /// torna la stringa di cognome e nome da user name...
        /// </summary>
        /// <param name="userName">username in formato "<nome>.<cognome>"</param>
        /// <returns>cognome e nome in forma std</returns>
        public string CognomeNomeDaUsername(string userName) {
            // A dash marks a user not found or a failed query.
            string cmNome = "-";
            try {
                var row = DW.taUtente.getByUserName(userName)[0];
                cmNome = string.Format(@"{0} {1}", row.COGNOME, row.NOME);
            } catch { }
            return cmNome;
        }

        /// <summary>
        /// torna la stringa di cognome e nome da matricola...
        /// </summary>
        /// <param name="matricola">matricola richiesta...</param>
        /// <returns>cognome e nome in forma std</returns>
        public string CognomeNomeMatrDaMatricola(string matricola) {
            string cmNome = "-";
            try {
                var row = DW.taUtente.getByMatricola(matricola)[0];
                cmNome = string.Format(@"{0} {1} ({2})", row.COGNOME, row.NOME, row.MATRICOLA);
            } catch { }
            return cmNome;
        }

        /// <summary>
        /// torna la stringa di cognome e nome da user name...
        /// </summary>
        /// <param name="userName">username in formato "<nome>.<cognome>"</param>
        /// <param name="dominio">dominio di riferimento</param>
        /// <returns>cognome e nome in forma std</returns>
        public string CognomeNomeDaUsername(string userName, string dominio) {
            string cmNome = "-";
            try {
                var row = DW.taUtente.GetDataByUtenteDominio(userName, dominio)[0];
                cmNome = string.Format(@"{0} {1}", row.COGNOME, row.NOME);
            } catch { }
            return cmNome;
        }

        /// <summary>
        /// torna la mail da user name
        /// </summary>
        /// <param name="userName">username in formato "<nome>.<cognome>"</param>
        /// <returns>email</returns>
        public string emailDaUsername(string userName) {
            string email = "-";
            try {
                var row = DW.taUtente.getByUserName(userName)[0];
                email = row.EMAIL;
            } catch { }
            return email;
        }

        /// <summary>
        /// torna la mail da user name + dominio
        /// </summary>
        /// <param name="userName">username in formato "<nome>.<cognome>"</param>
        /// <param name="dominio">dominio da utilizzare</param>
        /// <returns>email</returns>
        public string emailDaUsername(string userName, string dominio) {
            string email = "-";
            try {
                var row = DW.taUtente.GetDataByUtenteDominio(userName, dominio)[0];
                email = row.EMAIL;
            } catch { }
            return email;
        }

        /// <summary>
        /// restituisce stringa di cognome e nome da user FULL (dominio\username)
        /// </summary>
        /// <param name="userNameFull">username nel formato dominio\username</param>
        /// <returns></returns>
        public string CognomeNomeDaUser(string userNameFull) {
            string cmNome = "-";
            if (userNameFull.IndexOf('\\') > -1) {
                var arrUser = userNameFull.Split('\\');
                cmNome = this.CognomeNomeDaUsername(arrUser[1], arrUser[0]);
            } else {
                cmNome = this.CognomeNomeDaUsername(userNameFull);
            }

            return cmNome;
        }


        /// <summary>
        /// Restituisce funzioni autorizzate x un dato utente per un dato modulo...
        /// </summary>
        /// <param name="codModulo"></param>
        /// <param name="user_name"></param>
        /// <returns></returns>
        public FUNZIONEDataTable funzioniUtente(string codModulo, string user_name) {
            return DW.taFunzione.getFunByDiritti_999(codModulo, user_name);
        }

        /// <summary>
        /// Restituisce dati utenti abilitati ad una certa funzione
        /// </summary>
        /// <param name="codModulo"></param>
        /// <param name="codFunzione"></param>
        /// <returns></returns>
        public UTENTEDataTable elencoDaDiritti(string codModulo, string codFunzione) {
            return DW.taUtente.getElencoByDiritti(codModulo, codFunzione);
        }

        /// <summary>
        /// Restituisce email utenti abilitati ad una certa funzione con separatore ","
        /// </summary>
        /// <param name="codModulo"></param>
        /// <param name="codFunzione"></param>
        /// <returns></returns>
        public string elencoEmailDaDiritti(string codModulo, string codFunzione) {
            // Each address is followed by ", " and the last two characters are trimmed, e.g. e1
            // and e2 give "e1, e2". A single empty address leaves ", " untouched, because its
            // length is not above 2.
            char sep = ',';
            string elencoRes = "";
            try {
                foreach (UTENTERow riga in elencoDaDiritti(codModulo, codFunzione)) {
                    elencoRes += string.Format(@"{0}{1} ", riga.EMAIL, sep);
                }
                if (elencoRes.Length > 2) {
                    elencoRes = elencoRes.Substring(0, elencoRes.Length - 2);
                }
            } catch { }
            return elencoRes;
        }

        /// <summary>
        /// Metodo per creare un utente
        /// </summary>
        /// <param name="dominio">dominio</param>
        /// <param name="username">user id</param>
        /// <param name="cognome">cognome dell'utente</param>
        /// <param name="nome">nome</param>
        /// <param name="cod_cdc">cdc x filtrare l'utente</param>
        /// <param name="email">indirizzo da utilizzare</param>
        /// <param name="matricola">matricola utente</param>
        /// <param name="sigla">eventuale qualifica</param>
        /// <returns></returns>
        public bool creaUtente(string dominio, string username, string cognome, string nome, string cod_cdc, string email, string matricola, string sigla) {
            bool resOK = false;
            try {
                // Fixed values are passed for the flag, the IT language and the last column. Any
                // insert error returns false without logging.
                DW.taUtente.Insert(dominio, username, cognome, nome, @"1", matricola, cod_cdc, email, sigla, @"IT","s");
                resOK = true;
            } catch { }

            return resOK;
        }

        /// <summary>
        /// metodo per assegnare un permesso ad un utente...
        /// </summary>
        /// <param name="username">utente al quale abilitare il diritto</param>
        /// <param name="cod_cdc">cdc del diritto</param>
        /// <param name="cod_modulo">modulo del diritto</param>
        /// <param name="cod_funzione">funzione del diritto</param>
        /// <returns>esito operazione True OK False Err</returns>
        public bool assegnaDirittoUtente(string username, string cod_cdc, string cod_modulo, string cod_funzione) {
            bool resOpOk = false;
            try {
                // The session diritti is not refreshed here. The current user sees the change
                // after ricaricaMappaSito or a new login.
                DW.taDiritti.Insert(username, cod_cdc, cod_modulo, cod_funzione, @"-1");
                resOpOk = true;
            } catch (Exception exc) {
                lg.scriviLog(string.Format(@"Eccezione: {0}", exc));
            }
            return resOpOk;
        }

        /// <summary>
        /// metodo per rimuovere un permesso ad un utente...
        /// </summary>
        /// <param name="username">utente al quale rimuovere il diritto</param>
        /// <param name="cod_cdc">cdc del diritto</param>
        /// <param name="cod_modulo">modulo del diritto</param>
        /// <param name="cod_funzione">funzione del diritto</param>
        /// <returns>esito operazione True OK False Err</returns>
        public bool rimuoviDirittoUtente(string username, string cod_cdc, string cod_modulo, string cod_funzione) {
            bool resOpOk = false;
            try {
                DW.taDiritti.DeleteQuery(username, cod_cdc, cod_modulo, cod_funzione);
                resOpOk = true;
            } catch (Exception exc) {
                lg.scriviLog(string.Format(@"Eccezione: {0}", exc));
            }
            return resOpOk;
        }

        /// <summary>
        /// Cached in session per user and module, e.g. user usr and module M1 use key
        /// CdcEnabled4usr4M1. clearAllUserData does not remove this key, so a later login with the
        /// same username in the same session gets the cached table back.
        /// </summary>
        public virtual CDCDataTable getEnabledCdc(string cod_modulo) {
            CDCDataTable abilitati = new CDCDataTable();
            // una voce per utente e modulo
            string chiave = string.Format("CdcEnabled4{0}4{1}", this.utente, cod_modulo);
            if (ML.isInSessionObject(chiave)) {
                if (ML.serializeSession) {
                    abilitati = DataSetAdapter<CDCDataTable>.convert(ML.dsSessionObj(chiave));
                } else {
                    abilitati = (CDCDataTable)ML.objSessionObj(chiave);
                }
            } else {

                abilitati = DW.taCdc.getEnabledCDC(this.utente, cod_modulo);
                if (ML.serializeSession) {
                    ML.setSessionDataTable(chiave, abilitati);
                } else {
                    ML.setSessionVal(chiave, abilitati);
                }
            }
            return abilitati;
        }

        /// <summary>
        /// Oggetto store statico dell'user_std corrente...
        /// </summary>
        public static user_std UtSn = new user_std();

        /// <summary>
        /// Restituisce URL della pagina corrente x meglio gestire il CancelClick
        /// </summary>
        public static string pagCorrente {
            // Static, but the value lives in session, so each session keeps its own page.
            get { return ML.StringSessionObj("pagCorrente"); }
            set { ML.setSessionVal("pagCorrente", value); }
        }

        /// <summary>
        /// Restituisce URL della pagina precedente per meglio gestire il CancelClick
        /// </summary>
        public static string pagPrecedente {
            get { return ML.StringSessionObj("pagPrecedente"); }
            set { ML.setSessionVal("pagPrecedente", value); }
        }
    }
}
