/*
 * Tests the page and user-control base classes. The areas covered are the order of the Page_Load
 * phases, login and permission redirects, session cleanup when the user moves to another page, the
 * SQL filter builders, value conversions, and what a control writes to the response, the log and
 * its event handlers. Test subclasses override the protected phases to record their names, and
 * they wrap protected helpers in public members. Users are logged in through user_std.UtSn and
 * devicesAuthProxy.stObj on the context set up by Web.Contesto. Redirects are read back from the
 * response status and location.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CyraVo;
using Xunit;

namespace BackEnd.Tests
{
    public class ApplicationUserControlTests : Prova, IDisposable
    {
        /// <summary>controllo di prova: registra le fasi e espone i membri protetti</summary>
        private class controlloProva : ApplicationUserControl
        {
            /// <summary>
            /// Each overridden phase appends its name here, so the whole call order can be compared
            /// at once.
            /// </summary>
            public readonly List<string> fasi = new List<string>();
            /// <summary>
            /// Returned by datiDisponibili; setting it false sends Page_Load down the branch
            /// without data.
            /// </summary>
            public bool dati = true;

            public controlloProva()
            {
                // Page_Load needs a Page bound to the current context.
                Page = Web.Collega(new Page());
            }

            public void carica() => Page_Load(this, EventArgs.Empty);
            protected override void setupUserDataMan() => fasi.Add("LoadUserData");
            /// <summary>
            /// Unlike the other overrides, this one and bindControlli call base after recording, so
            /// the base-class code of those phases still runs.
            /// </summary>
            protected override void SetUpByUserRight() { fasi.Add("SetUpByUserRight"); base.SetUpByUserRight(); }
            protected override void loadSessionData() => fasi.Add("loadSessionData");
            protected override bool datiDisponibili() => dati;
            protected override void caricaDati() => fasi.Add("caricaDati");
            protected override void resetUpdate() => fasi.Add("resetUpdate");
            protected override void forza_Update() => fasi.Add("forza_Update");
            protected override void bindControlli() { fasi.Add("bindControlli"); base.bindControlli(); }
            protected override void sistemaControlli() => fasi.Add("sistemaControlli");
            protected override void aggiungiLink() => fasi.Add("aggiungiLink");
            protected override void aggiornaControlliDataGL() => fasi.Add("aggiornaControlliDataGL");
            protected override void traduciObj() => fasi.Add("traduciObj");

            public string cond(bool c, string tipo, string nome, string val) => condFilter(c, tipo, nome, val);
            /// <summary>
            /// Always enabled, with INIZIO and FINE as the field names; the type argument decides
            /// which bounds are written.
            /// </summary>
            public string periodo(string tipo, string da, string a) => dataFilter(true, tipo, "INIZIO", da, "FINE", a);
            public string data(bool c, string tipo, string d) => dataFilter(c, tipo, "GIORNO", d);
            public string like(string campi, string val) => likeFilter(campi, val);
            public string sort { get => SortField; set => SortField = value; }
            public string sort2 { get => SortField2; set => SortField2 = value; }
            public bool asc => SortAscending;
            public string filt { get => FiltString; set => FiltString = value; }
            public void evento(ucEvType t) => raiseEvent(t);
        }

        /// <summary>
        /// xUnit builds a new instance per test, so every test starts on a fresh context with the
        /// vocabulary reloaded.
        /// </summary>
        public ApplicationUserControlTests()
        {
            Web.Contesto();
            ricaricaVocabolario();
        }

        public void Dispose()
        {
            Web.Imposta("_commonPages", "comune.aspx");
        }

        [Fact]
        public void Page_Load_esegue_le_fasi_in_ordine_e_disegna_la_pagina_al_primo_caricamento()
        {
            Web.Contesto("http://127.0.0.1/app/pagina1.aspx");
            Assert.True(user_std.UtSn.startUpUtente("DOM", "mrossi"));
            var uc = new controlloProva();
            uc.carica();
            Assert.Equal(new[] { "LoadUserData", "SetUpByUserRight", "loadSessionData", "caricaDati", "bindControlli", "sistemaControlli", "aggiungiLink", "aggiornaControlliDataGL", "traduciObj" }, uc.fasi.ToArray());
            Assert.Equal(200, HttpContext.Current.Response.StatusCode);
            // For mrossi on pagina1, the session key _AuthCdC is expected to hold an IN clause on
            // COD_CDC listing C2 and C3.
            Assert.Equal(" COD_CDC IN ('C2' , 'C3')", memLayer.ML.StringSessionObj("_AuthCdC"));

            var senzaDati = new controlloProva { dati = false };
            senzaDati.carica();
            Assert.Contains("resetUpdate", senzaDati.fasi);
            // Without data, forza_Update is expected to come right after resetUpdate, and
            // caricaDati is not expected to run at all.
            Assert.Equal(senzaDati.fasi.IndexOf("resetUpdate") + 1, senzaDati.fasi.IndexOf("forza_Update"));
            Assert.DoesNotContain("caricaDati", senzaDati.fasi);
        }

        [Fact]
        public void Chi_non_ha_fatto_login_va_a_login_e_chi_non_ha_il_permesso_a_unauthorized()
        {
            Web.Contesto("http://127.0.0.1/app/comune.aspx");
            new controlloProva().carica();
            // With nobody logged in, Page_Load is expected to redirect and to keep the page name,
            // without its extension, in nextPage.
            Assert.Equal(302, HttpContext.Current.Response.StatusCode);
            Assert.EndsWith("login.aspx", HttpContext.Current.Response.RedirectLocation);
            Assert.Equal("comune", HttpContext.Current.Session["nextPage"]);
            // "log" è solo una parte di "login.aspx" e la radice non ha nome: nessuna delle due è sicura
            foreach (string url in new[] { "http://127.0.0.1/app/log.aspx", "http://127.0.0.1/app/" })
            {
                Web.Contesto(url);
                new controlloProva().carica();
                Assert.Equal(302, HttpContext.Current.Response.StatusCode);
            }

            // A user who is logged in but has no permission for altra.aspx goes to
            // unauthorized.aspx instead.
            Web.Contesto("http://127.0.0.1/app/altra.aspx");
            Assert.True(user_std.UtSn.startUpUtente("DOM", "mrossi"));
            new controlloProva().carica();
            Assert.EndsWith("unauthorized.aspx", HttpContext.Current.Response.RedirectLocation);

            Web.Contesto("http://127.0.0.1/app/login.aspx");
            new controlloProva().carica();
            // login.aspx itself is served without a redirect.
            Assert.Equal(200, HttpContext.Current.Response.StatusCode);
        }

        [Fact]
        public void PagCorrente_azzera_filtro_e_ricerca_quando_la_pagina_cambia()
        {
            Web.Contesto("http://127.0.0.1/app/pagina1.aspx");
            Assert.True(user_std.UtSn.startUpUtente("DOM", "mrossi"));
            new controlloProva().carica();
            memLayer.ML.setSessionVal("_indexFilt", 3);
            memLayer.ML.setSessionVal("valoreCercato", "x");
            // Reloading the same page keeps the search value.
            new controlloProva().carica();
            Assert.True(memLayer.ML.isInSessionObject("valoreCercato"));
            Web.Contesto("http://127.0.0.1/app/menuA.aspx");
            Assert.True(user_std.UtSn.startUpUtente("DOM", "mrossi"));
            // Arriving at menuA from pagina1 should clear _indexFilt and valoreCercato and record
            // menuA as the page now in use.
            memLayer.ML.setSessionVal("_paginaPrecedente", "pagina1");
            memLayer.ML.setSessionVal("_indexFilt", 3);
            memLayer.ML.setSessionVal("valoreCercato", "x");
            var uc = new controlloProva();
            uc.carica();
            Assert.False(memLayer.ML.isInSessionObject("_indexFilt"));
            Assert.False(memLayer.ML.isInSessionObject("valoreCercato"));
            Assert.Equal("menuA", memLayer.ML.StringSessionObj("_paginaPrecedente"));
            Assert.Equal("menuA", uc._paginaCorrente);
            // mrossi is expected to have no write right on menuA.
            Assert.False(uc.isWritable());
        }

        [Fact]
        public void Filtri_su_condizione_periodo_data_e_like()
        {
            var uc = new controlloProva();
            // Single quotes are doubled, so D'Angelo becomes D''Angelo; IN inserts the list as
            // given, and LIKE wraps the value in %.
            Assert.Equal(" AND (NOME = 'D''Angelo')", uc.cond(true, "=", "NOME", "D'Angelo"));
            Assert.Equal(" AND (COD IN ('A','B'))", uc.cond(true, "IN", "COD", "'A','B'"));
            Assert.Equal(" AND (NOME LIKE '%ros%')", uc.cond(true, "LIKE", "NOME", "ros"));
            // A false condition or an empty value gives an empty string, so the result can always
            // be appended.
            Assert.Equal("", uc.cond(false, "=", "NOME", "x"));
            Assert.Equal("", uc.cond(true, "=", "NOME", ""));

            // Type 1 bounds INIZIO from the start date up to 01/01/2200 when no end is given;
            // dates may use '.' or '/' and come out as dd/MM/yyyy.
            Assert.Equal(" AND (INIZIO >= '01/02/2024' AND INIZIO <= '01/01/2200') ", uc.periodo("1", "01.02.2024", ""));
            // Type 2 bounds FINE, with 01/01/1900 used when no start is given.
            Assert.Equal(" AND (FINE >= '01/01/1900' AND FINE <= '31/12/2024') ", uc.periodo("2", "", "31.12.2024"));
            // Type 3 keeps periods that overlap the range, by excluding those that start after its
            // end or finish before its start.
            Assert.Equal(" AND NOT (INIZIO > '31/12/2024' OR FINE < '01/01/2024') ", uc.periodo("3", "01/01/2024", "31/12/2024"));
            // An unknown type gives no filter.
            Assert.Equal("", uc.periodo("9", "", ""));
            Assert.Equal(" AND (GIORNO <= '05/06/2024') ", uc.data(true, "<=", "05.06.2024"));
            // An empty date becomes 01/01/1900 instead of dropping the filter.
            Assert.Equal(" AND (GIORNO = '01/01/1900') ", uc.data(true, "=", ""));
            Assert.Equal(" AND (GIORNO >= '05/06/2024') ", uc.data(true, ">=", "05/06/2024"));
            Assert.Equal("", uc.data(false, "=", "05/06/2024"));

            // Fields are split on '#', each gets its own LIKE, and the results are joined with OR;
            // the quote in o'r is doubled.
            Assert.Equal(" AND ( (NOME LIKE '%o''r%') OR (COGNOME LIKE '%o''r%')  ) ", uc.like("NOME#COGNOME", "o'r"));
            Assert.Equal("", uc.like("NOME", ""));
        }

        [Fact]
        public void Conversioni_date_numeri_e_stringhe()
        {
            var uc = new controlloProva();
            // The expected text is built with the same 'p' format, so the check holds under any
            // culture.
            Assert.Equal(0.25.ToString("p"), uc.percentuale(1, 4));
            Assert.Equal("abcdefg", uc.limitString("abcdefg", 7));
            // Eight characters with a limit of 7 keep the first four and add '...', which gives
            // exactly 7.
            Assert.Equal("abcd...", uc.limitString("abcdefgh", 7));
            byte[] dati = Encoding.ASCII.GetBytes(new string('x', 100000));
            Assert.Equal(dati, ApplicationUserControl.ReadFully(new MemoryStream(dati), 10));
            // With 10 and with 0 as the second argument, all 100,000 bytes are expected back.
            Assert.Equal(dati, ApplicationUserControl.ReadFully(new MemoryStream(dati), 0));
            Assert.Equal("05/06/2024", uc.data2string(20240605));
            // A value that is not a full yyyyMMdd, such as 2024, gives ''.
            Assert.Equal("", uc.data2string("2024"));
            Assert.Equal("2024-06-05", uc.data2IsoString("20240605"));
            Assert.Equal("20240605", uc.string2data(new DateTime(2024, 6, 5)));
            // Date and time are packed as yyyyMMddHHmmss into a long, so 13:45:01 on 5 June 2024
            // becomes 20240605134501.
            Assert.Equal(20240605134501L, uc.datetime2int(new DateTime(2024, 6, 5, 13, 45, 1)));
            Assert.Equal("05/06/2024", uc.dataItaliana(new DateTime(2024, 6, 5)));
            Assert.Equal("<script language='JavaScript'>x();</script>", uc.jscriptFormat("x();"));
        }

        [Fact]
        public void Scritture_nella_risposta_immagini_traduzioni_vista_ed_eventi()
        {
            Web.Contesto("http://127.0.0.1/app/pagina1.aspx");
            Assert.True(user_std.UtSn.startUpUtente("DOM", "mrossi"));
            var uc = new controlloProva();
            uc.mandaAlert("attenzione 'qui'");
            uc.scriviAvanzamento("fatto al 50%");
            Assert.Contains("<script language='JavaScript'>alert('attenzione \\u0027qui\\u0027')</script>fatto al 50%", Web.risposta.ToString());

            // Image paths follow ~/images/name_sizeletter.extension, with png unless another file
            // type is given.
            Assert.Equal("~/images/edit_m.png", uc.imgPath(tipoImg.modifica, dimImg.medium));
            Assert.Equal("~/images/semaRosso_l.gif", uc.imgPath(tipoImg.semaforoRosso, dimImg.large, tipoFileImg.gif));
            Assert.Equal("Voce uno", uc.traduci("voce_1"));
            Assert.Equal("Hello", uc.traduciEn("ciao"));
            Assert.Equal("return confirm(\"Confermi?\");", uc.confermaCancellazione());

            // The default view shows Edit but not Select, and the selezione view shows Select but
            // hides Delete.
            Assert.True(uc.isVisible("Edit"));
            Assert.False(uc.isVisible("Select"));
            uc.vistaModulo = tipoVistaMod.selezione;
            Assert.True(uc.isVisible("Select"));
            Assert.False(uc.isVisible("Delete"));

            Assert.Equal("", uc.sort);
            Assert.True(uc.asc);
            uc.sort = "NOME";
            uc.sort = "NOME";
            // Setting the same sort field twice flips the order to descending.
            Assert.False(uc.asc);
            uc.sort2 = "COGNOME";
            uc.sort2 = "COGNOME";
            // SortField2 shares the same direction: setting COGNOME twice flips it back to
            // ascending.
            Assert.True(uc.asc);
            uc.filt = "x = 1";
            Assert.Equal("x = 1", uc.filt);

            ucEvType? ricevuto = null;
            // Raising the event with no handler attached is expected not to throw.
            uc.evento(ucEvType.New);
            uc.eh_ucev += (s, e) => ricevuto = ((ucEvent)e).tipo;
            uc.evento(ucEvType.Delete);
            Assert.Equal(ucEvType.Delete, ricevuto);

            string testo = "richiesta " + Guid.NewGuid();
            uc.httpLog(testo);
            uc.httpLog(testo + " avviso", tipoLog.WARNING);
            string log = File.ReadAllText(Path.Combine(Ambiente.cartellaLog, DateTime.Now.ToString("yyyyMMdd") + ".txt"));
            // la richiesta di prova non ha un host remoto
            Assert.Contains("\t |  | " + testo, log);
            Assert.Contains("[WARNING] -  |  | " + testo + " avviso", log);
        }
    }

    public class UserControlTests : Prova
    {
        private class controlloUtente : CyraVo.UserControl
        {
            public void evento(ucEvType t) => raiseEvent(t);
            public void legata(object gv, GridViewRowEventArgs e) => grView_RowDataBound(gv, e);
            public void modifica(object gv, GridViewEditEventArgs e) => grView_RowEditing(gv, e);
        }

        /// <summary>
        /// Every test starts on pagina1 with both mrossi and the devicesAuthProxy user logged in,
        /// which the permission checks rely on.
        /// </summary>
        public UserControlTests()
        {
            Web.Contesto("http://127.0.0.1/app/pagina1.aspx");
            ricaricaVocabolario();
            Assert.True(user_std.UtSn.startUpUtente("DOM", "mrossi"));
            Assert.True(devicesAuthProxy.stObj.startUpUtente("ada@prova.it"));
        }

        [Fact]
        public void Permessi_e_titolo_della_pagina_tramite_devicesAuthProxy_e_traduzioni()
        {
            var pagina = Web.Collega(new Page());
            var esterno = new controlloUtente { ID = "esterno" };
            var uc = new controlloUtente { ID = "uc-1" };
            pagina.Controls.Add(esterno);
            esterno.Controls.Add(uc);
            // uid is expected to join the parent ID and the control ID with '_', and the '-' in
            // uc-1 also becomes '_'.
            Assert.Equal("esterno_uc_1", uc.uid);
            // Here titolo is the page name without .aspx, while UserPage.titolo in PagineBaseTests
            // keeps the extension.
            Assert.Equal("pagina1", uc.titolo);
            Assert.True(uc.isPageEnabled);
            Assert.True(uc.isWriteEnabled);
            Web.Contesto("http://127.0.0.1/app/menuA.aspx");
            Assert.True(devicesAuthProxy.stObj.startUpUtente("ada@prova.it"));
            // Binding the same page to the new menuA context makes the checks read the new page,
            // which is readable but not writable.
            Web.Collega(pagina);
            Assert.True(uc.isPageEnabled);
            Assert.False(uc.isWriteEnabled);

            Assert.Equal("Voce uno", uc.traduci("voce_1"));
            // null translates to '--', while an empty key stays ''.
            Assert.Equal("--", uc.traduci(null));
            Assert.Equal("", uc.traduci(""));
            Assert.False(uc.forceUppercase);
            Web.Imposta("forceUppercase", "true");
            Assert.True(uc.forceUppercase);
            Web.Imposta("forceUppercase", "false");

            Assert.Equal("~/images/print_s.png", uc.imgPath(tipoImg.stampa, dimImg.small));
            Assert.Equal("~/images/new_l.jpg", uc.imgPath(tipoImg.nuovo, dimImg.large, tipoFileImg.jpg));
            Web.Imposta("_righeDataGrid", "20");
            Web.Imposta("_righeDataGridShort", "5");
            Assert.Equal(20, uc.righeDataGrid);
            Assert.Equal(5, uc.righeDataGridShort);
            // No _righeDataGridLong value is set here, and the property is expected to return -1.
            Assert.Equal(-1, uc.righeDataGridLong);
            Assert.Equal("admin@prova.it", CyraVo.UserControl.email.adminEmail);
            Assert.Equal("noreply@prova.it", CyraVo.UserControl.email.senderEmail);

            ucEvType? ricevuto = null;
            uc.eh_ucev += (s, e) => ricevuto = ((ucEvent)e).tipo;
            uc.evento(ucEvType.Selected);
            Assert.Equal(ucEvType.Selected, ricevuto);
        }

        [Fact]
        public void Griglia_doppio_clic_per_modificare_e_aggiornamento_della_riga_in_modifica_e_parametri_protetti()
        {
            var pagina = Web.Collega(new Page());
            var gv = new GridView { ID = "gv" };
            var uc = new controlloUtente { ID = "uc" };
            pagina.Controls.Add(uc);
            uc.Controls.Add(gv);
            var riga = new GridViewRow(2, 2, DataControlRowType.DataRow, DataControlRowState.Normal);
            uc.legata(gv, new GridViewRowEventArgs(riga));
            // The postback target is the grid's UniqueID, uc$gv, followed by Edit$ and the row
            // index, so a double click puts row 2 into edit mode.
            Assert.Contains("__doPostBack('uc$gv','Edit$2')", riga.Attributes["ondblclick"]);
            Assert.Equal("cursor:pointer", riga.Attributes["style"]);
            var testata = new GridViewRow(0, 0, DataControlRowType.Header, DataControlRowState.Normal);
            uc.legata(gv, new GridViewRowEventArgs(testata));
            // Only data rows get the double-click handler; the header row is left alone.
            Assert.Null(testata.Attributes["ondblclick"]);

            gv.DataSource = new[] { "a", "b", "c", "d", "e" };
            gv.DataBind();
            var aggiornate = new List<int>();
            gv.RowUpdating += (s, e) => { aggiornate.Add(e.RowIndex); e.Cancel = true; };
            // With no row in edit mode, starting an edit raises no RowUpdating.
            uc.modifica(gv, new GridViewEditEventArgs(1));
            Assert.Empty(aggiornate);
            gv.EditIndex = 3;
            // With row 3 in edit mode, editing row 1 first raises RowUpdating for row 3; the
            // handler cancels it, so no data source update is needed.
            uc.modifica(gv, new GridViewEditEventArgs(1));
            Assert.Equal(new[] { 3 }, aggiornate.ToArray());

            var parametri = new System.Collections.Specialized.OrderedDictionary { { "nome", "D'Angelo" }, { "n", 5 } };
            // Every value is expected back as a string with single quotes doubled, so D'Angelo
            // becomes D''Angelo and 5 becomes "5".
            CyraVo.UserControl.escapeInputParam(new ObjectDataSourceMethodEventArgs(parametri));
            Assert.Equal("D''Angelo", parametri["nome"]);
            Assert.Equal("5", parametri["n"]);
        }
    }

    public class PagineBaseTests : Prova
    {
        private class paginaSemplice : ApplicationSimplePage
        {
            public void wip(string t, string d) => paginaWIP(t, d);
        }

        public PagineBaseTests()
        {
            ricaricaVocabolario();
        }

        [Fact]
        public void UserPage_traduce_e_controlla_permessi_e_titolo()
        {
            Web.Contesto("http://127.0.0.1/app/pagina1.aspx");
            Assert.True(user_std.UtSn.startUpUtente("DOM", "mrossi"));
            Assert.True(devicesAuthProxy.stObj.startUpUtente("ada@prova.it"));
            var p = Web.Collega(new UserPage());
            // UserPage.titolo keeps the .aspx extension.
            Assert.Equal("pagina1.aspx", p.titolo);
            Assert.True(p.isPageEnabled);
            Assert.True(p.isWriteEnabled);
            Assert.Equal("Menu A", p.traduci("menu_a"));
            Assert.Equal("--", p.traduci(null));
            Assert.False(p.forceUppercase);
            Web.Contesto("http://127.0.0.1/app/altra.aspx");
            // altra.aspx is not enabled for the logged-in users.
            Assert.False(Web.Collega(new UserPage()).isPageEnabled);
        }

        [Fact]
        public void ApplicationSimplePage_pagina_WIP_e_log_della_richiesta()
        {
            Web.Contesto("http://127.0.0.1/app/lavori.aspx");
            // No user is logged in here, and the WIP redirect still happens.
            var p = Web.Collega(new paginaSemplice());
            // The title and description are expected in session under titoloWIP and
            // descrizioneWIP, followed by a redirect to WIP.aspx.
            p.wip("Titolo", "In costruzione");
            Assert.Equal("Titolo", HttpContext.Current.Session["titoloWIP"]);
            Assert.Equal("In costruzione", HttpContext.Current.Session["descrizioneWIP"]);
            Assert.Equal(302, HttpContext.Current.Response.StatusCode);
            Assert.EndsWith("WIP.aspx", HttpContext.Current.Response.RedirectLocation);

            string testo = "pagina " + Guid.NewGuid();
            p.httpLog(testo);
            // The ERROR variant adds the level tag before the same empty host fields and the text.
            p.httpLog(testo, tipoLog.ERROR);
            string log = File.ReadAllText(Path.Combine(Ambiente.cartellaLog, DateTime.Now.ToString("yyyyMMdd") + ".txt"));
            Assert.Contains("\t |  | " + testo, log);
            Assert.Contains("[ERROR] -  |  | " + testo, log);
        }
    }
}
