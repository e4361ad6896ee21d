/*
 * Tests outgoing email and the event and note audit log against the database, the log folder and
 * the messages read back through Posta. EmailTests sends through a subclass that makes the
 * protected send methods callable. It then checks the message headers and body, and that only the
 * logging variant adds a line to today's log file. A failed send is expected to return false and
 * be logged as an error. Log2NoteTests gives each test instance its own random filter value, so
 * the rows it writes to T_logRecords can be read, hidden and deleted without touching rows from
 * other tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyraVo;
using Xunit;

namespace BackEnd.Tests
{
    public class EmailTests : Prova, IDisposable
    {
        /// <summary>
        /// Makes the protected sends callable: conLog goes through mandaEmail, which the first test
        /// expects to log, and senzaLog through mandaEmailNoLog, which it expects not to.
        /// </summary>
        private class controlloEmail : ApplicationUserControl
        {
            public bool conLog(string da, string a, string oggetto, string corpo) => mandaEmail(da, a, oggetto, corpo);
            public bool senzaLog(string da, string a, string oggetto, string corpo) => mandaEmailNoLog(da, a, oggetto, corpo);
        }

        /// <summary>
        /// Re-reads the whole of today's log file on every access, so each assertion sees the lines
        /// written just before it; the file name is the current date in yyyyMMdd form plus .txt.
        /// </summary>
        private static string log => File.ReadAllText(Path.Combine(Ambiente.cartellaLog, DateTime.Now.ToString("yyyyMMdd") + ".txt"));

        public EmailTests()
        {
            // xUnit runs the constructor before every test, and the second test's expectation of
            // zero received messages depends on this call coming first.
            Posta.Svuota();
        }

        public void Dispose()
        {
            // Restores _smtpCli to the loopback host after each test, undoing the empty value set
            // by the rejection test.
            Web.Imposta("_smtpCli", "127.0.0.1");
        }

        [Fact]
        public void MandaEmail_invia_HTML_tramite_smtpCli_e_scrive_nel_log()
        {
            // A random subject keeps the log line unique, so Contains cannot match a line left by
            // an earlier run on the same day.
            string oggetto = "Oggetto " + Guid.NewGuid();
            Assert.True(new controlloEmail().conLog("da@prova.it", "a@prova.it", oggetto, "<b>corpo</b>"));
            var m = Posta.Messaggio();
            Assert.Equal(oggetto, m.Headers["Subject"]);
            Assert.Equal("a@prova.it", m.ToAddresses[0].Address);
            Assert.Equal("da@prova.it", m.FromAddress.Address);
            Assert.Contains("text/html", m.Data);
            Assert.Contains("<b>corpo</b>", Posta.Corpo(m));
            Assert.Contains("Inviata email da da@prova.it a a@prova.it: " + oggetto, log);

            string altro = "Senza log " + Guid.NewGuid();
            Assert.True(new controlloEmail().senzaLog("da@prova.it", "a@prova.it", altro, "testo"));
            // This gives 0 when no second message was captured, so the assertion passes only if
            // the send without logging really went out and the total is exactly 2.
            Assert.Equal(2, Posta.Messaggio(2) == null ? 0 : Posta.Ricevuti);
            Assert.DoesNotContain(altro, log);
        }

        [Fact]
        public void Un_invio_rifiutato_da_falso_o_finisce_nel_log()
        {
            // With an empty SMTP host the send is expected to return false instead of throwing.
            Web.Imposta("_smtpCli", "");
            string oggetto = "Rifiutata " + Guid.NewGuid();
            Assert.False(new controlloEmail().senzaLog("da@prova.it", "a@prova.it", oggetto, "x"));
            // This failing send through gestEmail.geAuth is the call the test expects to write the
            // [ERROR] line checked next.
            gestEmail.geAuth.mandaEmail("da@prova.it", "a@prova.it", oggetto, "x");
            Assert.Contains("[ERROR] - Errore invio email da da@prova.it a a@prova.it: " + oggetto, log);
            Assert.Equal(0, Posta.Ricevuti);
        }
    }

    public class Log2NoteTests : Prova
    {
        private readonly log2note l2n = log2note.l2n;
        /// <summary>
        /// A Guid in N format has 32 hex digits and only the first ten are kept; xUnit builds a new
        /// instance per test, so every test gets a fresh value.
        /// </summary>
        private readonly string filtro = "F" + Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>
        /// The highest idx for this filter serves as the id of the event just inserted; scoping the
        /// query by filter keeps other tests' rows out of it.
        /// </summary>
        private int ultimoEvento() => Convert.ToInt32(Db.Scalare("SELECT MAX(idx) FROM T_logRecords WHERE filtro = @f", "@f", filtro));

        [Fact]
        public void Eventi_e_note_inseriti_associati_e_letti_dalle_viste()
        {
            l2n.insEvento("u1", "pagina.aspx", "a: 1", "a: 2", "EDIT", filtro);
            int primo = ultimoEvento();
            l2n.insEvento("u1", "pagina.aspx", "b: 1", "b: 2", "EDIT", filtro);
            int nota1 = l2n.insNota("u1", "prima nota", "v1", filtro);
            int nota2 = l2n.insNota("u1", "seconda nota", "v2", filtro);
            Assert.True(nota2 > nota1 && nota1 > 0);
            l2n.associaEvento2Nota(primo, nota1);
            // The line before links the first event by its id; this call links the filter's most
            // recent event, the 'b' one, to the second note.
            l2n.associaLastEvento2Nota(filtro, nota2);

            var eventi = l2n.tabLogEventi(filtro);
            Assert.Equal(new[] { "prima nota", "seconda nota" }, eventi.Select(r => (string)r["nota"]).ToArray());
            Assert.Equal("a: 1", eventi[0]["valOrig"]);
            Assert.Equal("u1", eventi[1]["userEv"]);
            Assert.Contains(l2n.tabLogEventi().Rows.Cast<System.Data.DataRow>(), r => (string)r["filtro"] == filtro);
            // The extra argument is a row filter on the view's columns, and only the 'b' event
            // matches it.
            var soloB = l2n.tabLogEventi(filtro, "valNew = 'b: 2'");
            Assert.Equal("seconda nota", soloB.Single()["nota"]);

            Assert.Equal(new[] { "prima nota", "seconda nota" }, l2n.tabLogNote(filtro).Select(r => (string)r["nota"]).ToArray());
            Assert.Equal("v2", l2n.tabLogNote(filtro, "nota LIKE 'seconda%'").Single()["val"]);
            Assert.Contains(l2n.tabLogNote().Rows.Cast<System.Data.DataRow>(), r => (int)r["idx"] == nota1);
            Assert.Equal(2, l2n.tabLogUt(filtro).Rows.Count);
        }

        [Fact]
        public void Eventi_cestinati_ed_eliminati_lasciano_le_viste()
        {
            l2n.insEvento("cest_" + filtro, "p", "", "", "E", filtro);
            l2n.insEvento("altro_" + filtro, "p", "", "", "E", filtro);
            // Trashed events disappear from tabLogEventi but stay in the table: the count below
            // still finds both rows until eliminaEventiDaUser removes the user's row.
            l2n.cestinaEventiUser("cest_" + filtro);
            Assert.Equal(new[] { "altro_" + filtro }, l2n.tabLogEventi(filtro).Select(r => (string)r["userEv"]).ToArray());
            l2n.cestinaEventiFiltro(filtro);
            Assert.Empty(l2n.tabLogEventi(filtro));
            Assert.Equal(2, Convert.ToInt32(Db.Scalare("SELECT COUNT(*) FROM T_logRecords WHERE filtro = @f", "@f", filtro)));
            l2n.eliminaEventiDaUser("cest_" + filtro);
            Assert.Equal(1, Convert.ToInt32(Db.Scalare("SELECT COUNT(*) FROM T_logRecords WHERE filtro = @f", "@f", filtro)));
        }

        [Fact]
        public void AssociaEvento2Nota_con_una_data_elimina_gli_eventi_successivi()
        {
            l2n.insEvento("u", "p", "", "", "VECCHIO", filtro);
            // Back-dates the first event so it falls before the cutoff given to associaEvento2Nota
            // below, while NUOVO keeps the current time and is expected to go.
            Db.Esegui(Db.conn, "UPDATE T_logRecords SET dataOra = @d WHERE idx = @i", "@d", new DateTime(2020, 1, 1), "@i", ultimoEvento());
            l2n.insEvento("u", "p", "", "", "NUOVO", filtro);
            l2n.associaEvento2Nota(new DateTime(2021, 1, 1));
            Assert.Equal(new[] { "VECCHIO" }, l2n.tabLogEventi(filtro).Select(r => (string)r["evento"]).ToArray());
            l2n.eliminaEventiDaUser("u");
        }

        [Fact]
        public void Le_differenze_di_modifica_e_cancellazione_passano_dalla_sessione_al_log()
        {
            Web.Contesto();
            user_std.UtSn.utente = "mrossi";
            var vecchi = new Dictionary<string, string> { { "nome", "Mario" }, { "eta", "40" } };
            // Only nome differs between the old and new values, so the call is expected to return
            // 1; eta stays at 40 and is not counted.
            Assert.Equal(1, ApplicationUserControl.setLogValueToSession(vecchi, new Dictionary<string, string> { { "nome", "Maria" }, { "eta", "40" } }, true, "MODIFICA", filtro));
            new ApplicationUserControl().registraEventi();
            // For a deletion only the old values are kept: the test expects them joined with <br>
            // as valOrig, and '-' as valNew.
            ApplicationUserControl.setLogValueToSession4del(vecchi, true, "CANCELLA", filtro);
            // The page name given here is the one expected in the pagina column of the CANCELLA
            // row.
            l2n.registraEventi("altro", "elenco.aspx");
            // un log non abilitato non scrive nulla
            ApplicationUserControl.setLogValueToSession4del(vecchi, false, "IGNORATO", filtro);
            l2n.registraEventi("altro", "elenco.aspx");

            var eventi = l2n.tabLogEventi(filtro);
            Assert.Equal(new[] { "MODIFICA", "CANCELLA" }, eventi.Select(r => (string)r["evento"]).ToArray());
            Assert.Equal("nome: Mario", eventi[0]["valOrig"]);
            Assert.Equal("nome: Maria", eventi[0]["valNew"]);
            Assert.Equal("mrossi", eventi[0]["userEv"]);
            Assert.Equal("nome: Mario<br>eta: 40", eventi[1]["valOrig"]);
            Assert.Equal("-", eventi[1]["valNew"]);
            Assert.Equal("elenco.aspx", eventi[1]["pagina"]);
        }
    }
}
