/*
 * Tests user_std.UtSn against the test database. The cases cover login by domain and username or
 * by password, the session entries written at login and cleared at logoff, page and right checks,
 * translation, lookups by username, code or domain, and creation and assignment of users and
 * rights. The constructor prepares the web context and vocabulary for each test. Dispose resets
 * the three settings some tests switch on, and the theories repeat their checks with serialized
 * and plain session.
 */
using System;
using System.IO;
using System.Linq;
using CyraVo;
using Xunit;

namespace BackEnd.Tests
{
    public class UserStdTests : Prova, IDisposable
    {
        private readonly user_std UtSn = user_std.UtSn;

        public UserStdTests()
        {
            Web.Contesto();
            ricaricaVocabolario();
        }

        /// <summary>
        /// Restores the settings changed by the theories and by the translation and ADuserOk tests.
        /// </summary>
        public void Dispose()
        {
            Web.Imposta("serializeSession", "false");
            Web.Imposta("echoLemmi", "false");
            Web.Imposta("authSenzaDominio", "false");
        }

        [Theory]
        [InlineData("false")]
        [InlineData("true")]
        public void StartUpUtente_mette_in_sessione_utente_lingua_diritti_permessi_e_menu(string serializza)
        {
            Web.Imposta("serializeSession", serializza);
            // The checks after login read the display name, the name with the code in parentheses,
            // the initials, the language and the CdC stored in session as CdCUser.
            Assert.True(UtSn.startUpUtente("DOM", "mrossi"));
            Assert.True(UtSn.isAuth);
            Assert.Equal(@"DOM\mrossi", UtSn.userNameAD);
            Assert.Equal("Rossi Mario", UtSn.CognomeNome);
            Assert.Equal("Rossi Mario (M001)", UtSn.CognomeNomeMatr);
            Assert.Equal("MR", UtSn.sigla);
            Assert.Equal("Rossi", UtSn.cognome);
            Assert.Equal("Mario", UtSn.nome);
            Assert.Equal("IT", UtSn.lingua);
            Assert.Equal("C1", memLayer.ML.StringSessionObj("CdCUser"));
            Assert.Equal(runModes.normal, UtSn.currRunMode);
            // Rights are sorted before comparing, while permissions are compared in the order
            // returned; the write permissions are a subset of them.
            Assert.Equal(new[] { "F_ADMIN", "F_BASE" }, UtSn.diritti.Select(d => d.COD_FUNZIONE).OrderBy(f => f).ToArray());
            Assert.Equal(new[] { "P_MENU", "P_V1", "P_V2" }, UtSn.permessi.Select(p => p.COD_PERMESSO).ToArray());
            Assert.Equal(new[] { "P_V1" }, UtSn.permessiWrite.Select(p => p.COD_PERMESSO).ToArray());
            Assert.Equal("<mainMenu><menu title=\"Menu A\" description=\"Descrizione A\" url=\"~/menuA.aspx\">"
                + "<voce title=\"Voce uno\" description=\"Voce uno\" url=\"~/pagina1.aspx\" />"
                + "<voce title=\"Voce due\" description=\"Voce due\" url=\"~/pagina2\" /></menu></mainMenu>", UtSn.mappaSito);

            // Page names match with or without ".aspx": pagina1 matches ~/pagina1.aspx and
            // pagina2.aspx matches ~/pagina2. Only the page under the write permission P_V1 is
            // writable.
            Assert.True(UtSn.isPageEnabled("pagina1"));
            Assert.True(UtSn.isPageEnabled("pagina2.aspx"));
            Assert.False(UtSn.isPageEnabled("altra.aspx"));
            Assert.True(UtSn.isPageWriteEnabled("pagina1.aspx"));
            Assert.False(UtSn.isPageWriteEnabled("pagina2"));
            Assert.True(UtSn.userHasRight("F_ADMIN"));
            Assert.False(UtSn.userHasRight("F_ALTRO"));
            Assert.Equal("VOCE_1", UtSn.nomePaginaDaPermessi("pagina1.aspx"));

            // Logoff must clear the auth flag and the name, and remove all five session keys.
            Assert.True(UtSn.logOffUtente());
            Assert.False(UtSn.isAuth);
            Assert.Equal("", UtSn.CognomeNome);
            Assert.All(new[] { "dirittiUtente", "permessiUtente", "permessiUtenteWrite", "rigaUtente", "mappaSito" }, k => Assert.False(memLayer.ML.isInSessionObject(k)));
        }

        [Fact]
        public void StartUpUtente_con_un_CdC_prende_solo_i_diritti_di_quel_CdC()
        {
            // With a CdC argument only the rights on that CdC are loaded, giving one right and one
            // permission.
            Assert.True(UtSn.startUpUtente("DOM", "mrossi", "C2"));
            Assert.Equal(new[] { "F_ADMIN" }, UtSn.diritti.Select(d => d.COD_FUNZIONE).ToArray());
            Assert.Equal(new[] { "P_V2" }, UtSn.permessi.Select(p => p.COD_PERMESSO).ToArray());
            // ricaricaMappaSito torna ai diritti di tutto il modulo
            UtSn.ricaricaMappaSito();
            Assert.Equal(3, UtSn.permessi.Count);
            Assert.Contains("Menu A", UtSn.mappaSito);
        }

        [Fact]
        public void Login_con_password_nome_vuoto_e_utente_senza_diritti()
        {
            // A wrong password and an empty name both fail. The right password fills in the domain
            // from the user's record and enables the page behind ~/menuA.aspx.
            Assert.False(UtSn.startUpUtentePwd("mrossi", "sbagliata"));
            Assert.False(UtSn.isAuth);
            Assert.False(UtSn.startUpUtentePwd("", "segreta"));
            Assert.True(UtSn.startUpUtentePwd("mrossi", "segreta"));
            Assert.Equal("DOM", UtSn.dominio);
            Assert.Equal("Rossi Mario", UtSn.CognomeNome);
            Assert.True(UtSn.isPageEnabled("menuA"));

            // An empty username fails, and passwd is expected to be empty after it.
            Assert.False(UtSn.startUpUtente("DOM", ""));
            Assert.Equal("", UtSn.passwd);
            // un utente che non è in anagrafica non resta autenticato
            Assert.False(UtSn.startUpUtente("DOM", "fantasma"));
            Assert.False(UtSn.isAuth);
            Assert.False(UtSn.startUpUtente("DOM", "fantasma", "C1"));
            Assert.False(UtSn.isAuth);
            // A known user with no rights still logs in, with the default language, no permissions
            // and an empty menu root.
            Assert.True(UtSn.startUpUtente("DOM", "nessuno"));
            Assert.Equal("IT", UtSn.lingua);
            Assert.Empty(UtSn.permessi);
            Assert.Equal("<mainMenu></mainMenu>", UtSn.mappaSito);
            Assert.False(UtSn.isPageEnabled("pagina1"));
        }

        [Fact]
        public void Traduci_nella_lingua_dell_utente_in_inglese_e_in_una_lingua_data()
        {
            // Missing lemmas come back upper-cased between underscores, e.g. "non_tradotto" gives
            // "_NON_TRADOTTO_". TraduciEn finds "CIAO" the same as "ciao", and a language argument
            // overrides the user's language.
            Assert.True(UtSn.startUpUtente("DOM", "jsmith"));
            Assert.Equal("EN", UtSn.lingua);
            Assert.Equal("Hello", UtSn.Traduci("ciao"));
            Assert.Equal("_NON_TRADOTTO_", UtSn.Traduci("non_tradotto"));
            Assert.Equal("Ciao", UtSn.Traduci("ciao", "IT"));
            Assert.Equal("_VOCE_2_", UtSn.Traduci("voce_2", "EN"));
            Assert.Equal("Hello", UtSn.TraduciEn("CIAO"));
            Assert.Equal("_MENU_A_", UtSn.TraduciEn("menu_a"));
            Assert.Equal("Item one (Item one)", UtSn.FullTrad("voce_1"));

            // With echoLemmi on, login switches the run mode. The GUID makes the lemma unique, so
            // lines from earlier runs in today's yyyyMMdd.txt log cannot satisfy the check.
            Web.Imposta("echoLemmi", "true");
            Assert.True(UtSn.startUpUtente("DOM", "mrossi"));
            Assert.Equal(runModes.echoLemmi, UtSn.currRunMode);
            string lemma = "LEMMA_" + Guid.NewGuid().ToString("N").ToUpper();
            UtSn.Traduci(lemma);
            string log = File.ReadAllText(Path.Combine(Ambiente.cartellaLog, DateTime.Now.ToString("yyyyMMdd") + ".txt"));
            Assert.Contains("[LEMMA] - " + lemma, log);
        }

        [Fact]
        public void Dati_anagrafici_da_username_matricola_e_dominio()
        {
            // Each lookup returns "-" when nothing matches. A domain argument narrows the match,
            // and CognomeNomeDaUser accepts the name with or without the DOMAIN\ prefix.
            Assert.Equal("Rossi Mario", UtSn.CognomeNomeDaUsername("mrossi"));
            Assert.Equal("Smith John", UtSn.CognomeNomeDaUsername("jsmith", "DOM"));
            Assert.Equal("-", UtSn.CognomeNomeDaUsername("jsmith", "ALTRO"));
            Assert.Equal("Rossi Mario (M001)", UtSn.CognomeNomeMatrDaMatricola("M001"));
            Assert.Equal("-", UtSn.CognomeNomeMatrDaMatricola("M999"));
            Assert.Equal("Smith John", UtSn.CognomeNomeDaUser(@"DOM\jsmith"));
            Assert.Equal("Rossi Mario", UtSn.CognomeNomeDaUser("mrossi"));
            Assert.Equal("john.smith@prova.it", UtSn.emailDaUsername("jsmith"));
            Assert.Equal("mario.rossi@prova.it", UtSn.emailDaUsername("mrossi", "DOM"));
            Assert.Equal("-", UtSn.emailDaUsername("manca"));
            Assert.Equal("JS", UtSn.rigaUtenteDaMatricola("M002").SIGLA);
            Assert.Null(UtSn.rigaUtenteDaMatricola("M999"));
        }

        [Fact]
        public void Utenti_e_diritti_creati_assegnati_e_rimossi()
        {
            // A wrong domain fails until authSenzaDominio is on; the user with no rights is
            // expected to fail as well.
            Assert.True(UtSn.ADuserOk("DOM", "mrossi"));
            Assert.False(UtSn.ADuserOk("ALTRO", "mrossi"));
            Assert.False(UtSn.ADuserOk("DOM", "nessuno"));
            Web.Imposta("authSenzaDominio", "true");
            Assert.True(UtSn.ADuserOk("ALTRO", "mrossi"));

            // Old rows are deleted first so the test can run again after a run that stopped
            // halfway.
            Db.Esegui(Db.conn, "DELETE FROM UTENTE WHERE USER_NAME = @u", "@u", "nuovo");
            Db.Esegui(Db.conn, "DELETE FROM DIRITTI WHERE USER_NAME = @u", "@u", "nuovo");
            Assert.True(UtSn.creaUtente("DOM", "nuovo", "Nuovi", "Nino", "C3", "nino@prova.it", "M100", "NN"));
            // A second create with the same domain and username returns false even with different
            // data.
            Assert.False(UtSn.creaUtente("DOM", "nuovo", "Altro", "Nome", "C3", "x@prova.it", "M101", "XX"));
            Assert.True(UtSn.assegnaDirittoUtente("nuovo", "C3", "TEST", "F_ALTRO"));
            Assert.Equal("Nuovi Nino", UtSn.elencoDaDiritti("TEST", "F_ALTRO").Single().COGNOME + " " + UtSn.elencoDaDiritti("TEST", "F_ALTRO")[0].NOME);
            // The comma-separated emails are trimmed, sorted ordinally and reversed, so the check
            // does not depend on query order.
            Assert.Equal("mario.rossi@prova.it, john.smith@prova.it", string.Join(", ", UtSn.elencoEmailDaDiritti("TEST", "F_BASE").Split(',').Select(e => e.Trim()).OrderBy(e => e, StringComparer.Ordinal).Reverse()));
            Assert.Equal(new[] { "F_ADMIN", "F_BASE" }, UtSn.funzioniUtente("TEST", "mrossi").Rows.Cast<System.Data.DataRow>().Select(r => (string)r["COD_FUNZIONE"]).ToArray());
            // After removal both the user list and the email list for that right are empty.
            Assert.True(UtSn.rimuoviDirittoUtente("nuovo", "C3", "TEST", "F_ALTRO"));
            Assert.Empty(UtSn.elencoDaDiritti("TEST", "F_ALTRO"));
            Assert.Equal("", UtSn.elencoEmailDaDiritti("TEST", "F_ALTRO"));
        }

        [Theory]
        [InlineData("false")]
        [InlineData("true")]
        public void GetEnabledCdc_resta_in_sessione_dopo_la_prima_lettura(string serializza)
        {
            // The result is kept in session under "CdcEnabled4" + username + "4" + module, here
            // CdcEnabled4mrossi4TEST. A later DB change is therefore not seen: the old description
            // is still returned.
            Web.Imposta("serializeSession", serializza);
            Assert.True(UtSn.startUpUtente("DOM", "mrossi"));
            Assert.Equal(new[] { "C1", "C2" }, UtSn.getEnabledCdc("TEST").Select(c => c.COD_CDC).ToArray());
            Assert.True(memLayer.ML.isInSessionObject("CdcEnabled4mrossi4TEST"));
            Db.Esegui(Db.conn, "UPDATE CDC SET DESCRIZIONE = @d WHERE COD_CDC = @c", "@d", "Cambiata", "@c", "C1");
            try
            {
                Assert.Equal("Sede", UtSn.getEnabledCdc("TEST")[0].DESCRIZIONE);
            }
            finally
            {
                Db.Esegui(Db.conn, "UPDATE CDC SET DESCRIZIONE = @d WHERE COD_CDC = @c", "@d", "Sede", "@c", "C1");
            }
            // un altro utente nella stessa sessione ha il suo elenco
            Assert.True(UtSn.startUpUtente("DOM", "jsmith"));
            Assert.Equal(new[] { "C4" }, UtSn.getEnabledCdc("TEST").Select(c => c.COD_CDC).ToArray());
        }
    }
}
