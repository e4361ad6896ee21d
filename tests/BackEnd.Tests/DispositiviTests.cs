/*
 * Tests for the device authorization proxy and for cookie-based device authentication, run against
 * the shared test database and the fake web context from Web. Since xunit builds a new instance
 * per test, each constructor resets the test users' keys, remaining authorizations and devices
 * before every test, and Dispose switches plain keys off again so one test's setting does not
 * leak. Mail goes to the Posta capture, emptied first so each test counts only its own messages.
 * Device cookies are encrypted; the tests decrypt them to check their fields and look the device
 * up by the same cookie value.
 */
using System;
using System.Linq;
using System.Web;
using CyraVo;
using Xunit;

namespace BackEnd.Tests
{
    public class DevicesAuthProxyTests : Prova, IDisposable
    {
        private readonly devicesAuthProxy dap = devicesAuthProxy.stObj;
        private readonly string chiaveAda;

        public DevicesAuthProxyTests()
        {
            // The stored key is the encoded form, so the proxy must encode the plain key a user
            // gives before comparing.
            chiaveAda = devicesAuthProxy.encodeKey("chiave-ada");
            Web.Contesto();
            ricaricaVocabolario();
            Posta.Svuota();
            // The first user starts with two authorizations left and no pending reset; the second
            // keeps a key that was never encoded.
            Db.Esegui(Db.conn, "UPDATE Utenti SET AuthKey = @k, numAuth = 2, reqReset = 0 WHERE email = @e", "@k", chiaveAda, "@e", "ada@prova.it");
            Db.Esegui(Db.conn, "UPDATE Utenti SET AuthKey = @k WHERE email = @e", "@k", "plain-bob", "@e", "bob@prova.it");
            Db.Esegui(Db.conn, "DELETE FROM AnagDevices WHERE email = @e", "@e", "ada@prova.it");
        }

        public void Dispose()
        {
            // One test turns enablePlain on; resetting it here keeps the following tests on
            // encoded keys only.
            Web.Imposta("enablePlain", "false");
        }

        [Fact]
        public void Utente_riconosciuto_per_email_e_AuthKey_cifrata_o_in_chiaro()
        {
            Assert.True(dap.checkUserEmail("ada@prova.it"));
            Assert.False(dap.checkUserEmail("ignoto@prova.it"));
            Assert.True(dap.userIsKnown("bob@prova.it"));
            Assert.False(dap.userIsKnown("ignoto@prova.it"));
            Assert.True(dap.checkUserEmailAK("ada@prova.it", "chiave-ada"));
            Assert.False(dap.checkUserEmailAK("ada@prova.it", "sbagliata"));
            // An empty email fails even with the right key.
            Assert.False(dap.checkUserEmailAK("", "chiave-ada"));
            // A key stored unencoded is refused while enablePlain is false and accepted once it is
            // true.
            Assert.False(dap.checkUserEmailAK("bob@prova.it", "plain-bob"));
            Web.Imposta("enablePlain", "true");
            Assert.True(dap.checkUserEmailAK("bob@prova.it", "plain-bob"));
        }

        [Fact]
        public void EnrollDevice_registra_il_dispositivo_conta_l_uso_e_imposta_il_cookie_finche_ci_sono_autorizzazioni()
        {
            // numAuth with key and email reports the authorizations left; each enrolment below
            // uses one.
            Assert.Equal(2, dap.numAuth(chiaveAda, "ada@prova.it"));
            Assert.True(dap.enrollDevice(chiaveAda, "127.0.0.1", "tablet", "Tablet reparto", "ada@prova.it"));
            Assert.Equal(1, dap.numAuth("ada@prova.it"));
            HttpCookie cookie = Web.CookieScritto("AuthDevice");
            // The cookie must last about two years; the minute of slack covers the time between
            // writing and checking it.
            Assert.True(cookie.Expires > DateTime.Now.AddYears(2).AddMinutes(-1));
            // The value decrypts, with the passphrase built from a name and the user's encoded
            // key, to email, device name and further fields separated by |.
            Assert.StartsWith("ada@prova.it|tablet|", SteamCrypto.DecryptString(cookie.Value, dap.passphrase("TEST", chiaveAda)));
            // The encrypted cookie value is itself the device secret stored in the table.
            Assert.Equal("tablet", Db.Scalare("SELECT DeviceName FROM AnagDevices WHERE DeviceSecret = @s", "@s", cookie.Value));

            Assert.True(dap.enrollDevice(chiaveAda, "127.0.0.1", "pc", "PC", "ada@prova.it"));
            Assert.Equal(0, dap.numAuth(chiaveAda, "ada@prova.it"));
            // After the second enrolment no authorizations remain, so a third device is refused
            // and only two rows exist.
            Assert.False(dap.enrollDevice(chiaveAda, "127.0.0.1", "terzo", "Terzo", "ada@prova.it"));
            Assert.Equal(2, Convert.ToInt32(Db.Scalare("SELECT COUNT(*) FROM AnagDevices WHERE email = @e", "@e", "ada@prova.it")));
            // An unrecognized key is refused as well.
            Assert.False(dap.enrollDevice("chiave-errata", "127.0.0.1", "altro", "Altro", "ada@prova.it"));
        }

        [Fact]
        public void Reset_e_invio_AuthKey_mandano_email_con_il_link()
        {
            // With an empty second argument only the reset flag is set to 1; with an address, a
            // mail carrying the user management page link goes to that address.
            dap.reqResetAuthKey("ada@prova.it", "");
            Assert.Equal(1, Convert.ToInt32(Db.Scalare("SELECT reqReset FROM Utenti WHERE email = @e", "@e", "ada@prova.it")));
            dap.reqResetAuthKey("ada@prova.it", "admin@prova.it");
            var m = Posta.Messaggio();
            Assert.Equal("admin@prova.it", m.ToAddresses[0].Address);
            Assert.Contains("http://127.0.0.1:8080/gestUtenti.aspx", Posta.Corpo(m));

            Posta.Svuota();
            dap.sendEmailResetHashPassword("ada@prova.it", "hash+1", "Sito");
            var m2 = Posta.Messaggio();
            Assert.Equal("Sito", m2.Headers["Subject"]);
            // The hash in the link is encoded and then URL-encoded; the body is HTML-decoded
            // before searching so escaped characters such as & match.
            Assert.Contains("resetPassword?hash=" + HttpUtility.UrlEncode(devicesAuthProxy.encodeKey("hash+1")) + "&email=" + HttpUtility.UrlEncode("ada@prova.it"), HttpUtility.HtmlDecode(Posta.Corpo(m2)));

            Posta.Svuota();
            dap.sendEmailAuthKey("ada@prova.it", "chiave-ada", "Sito");
            var m3 = Posta.Messaggio();
            Assert.Equal("AUTH access to Sito", m3.Headers["Subject"]);
            // The link carries the encoded key, not the plain one passed in.
            Assert.Contains("jumper?UserAuthkey=" + HttpUtility.UrlEncode(chiaveAda), HttpUtility.HtmlDecode(Posta.Corpo(m3)));
            dap.sendEmailAuthKey("", "chiave-ada", "Sito");
            // An empty email sends nothing, so the count stays at the single earlier message.
            Assert.Equal(1, Posta.Ricevuti);
        }

        [Fact]
        public void StartUpUtente_per_email_con_diritti_menu_lingua_e_cookie_del_dispositivo()
        {
            Assert.True(dap.startUpUtente("ada@prova.it"));
            Assert.Equal("IT", dap.lingua);
            // Startup by email loads language and rights, but isAuth stays false and the full name
            // empty until the request carries the AuthDevice cookie.
            Assert.False(dap.isAuth);
            Assert.Equal("", dap.CognomeNome);
            // Adding the cookie to the current request is enough, so isAuth and CognomeNome are
            // evaluated on each access rather than at startup.
            HttpContext.Current.Request.Cookies.Add(new HttpCookie("AuthDevice", "segreto"));
            Assert.True(dap.isAuth);
            Assert.Equal("Lovelace Ada", dap.CognomeNome);
            Assert.Contains("<menu title=\"Menu A\"", dap.mappaSito);
            // Page rights come from the test data: pagina1 is readable and writable, pagina2 is
            // not readable, and the menu entry is not writable.
            Assert.True(dap.isPageEnabled("pagina1"));
            Assert.False(dap.isPageEnabled("pagina2"));
            Assert.True(dap.isPageWriteEnabled("pagina1"));
            Assert.False(dap.isPageWriteEnabled("menuA"));
            Assert.True(dap.userHasRight("F_BASE"));
            Assert.False(dap.userHasRight("F_ADMIN"));
            // login.aspx is listed as a safe page while an ordinary page is not.
            Assert.True(dap.isPageSafe("login.aspx"));
            Assert.False(dap.isPageSafe("pagina1.aspx"));
            Assert.Equal("Voce uno", dap.traduci("voce_1"));
            // A null key translates to --.
            Assert.Equal("--", dap.traduci(null));

            // Removing the cached site map from session makes ricaricaMappaSito rebuild it, and
            // the rebuilt map holds the translated label.
            memLayer.ML.emptySessionVal("mappaSito");
            dap.ricaricaMappaSito();
            Assert.Contains("Voce uno", dap.mappaSito);
            // clearAllUserData empties the user name and drops the cached user row from session.
            dap.clearAllUserData();
            Assert.Equal("", dap.utente);
            Assert.False(memLayer.ML.isInSessionObject("rigaUtente"));

            // The second user gets English and no rights; an empty email fails startup.
            Assert.True(dap.startUpUtente("bob@prova.it"));
            Assert.Equal("EN", dap.lingua);
            Assert.Empty(dap.permessi);
            Assert.False(dap.startUpUtente(""));
        }

        [Fact]
        public void Navigazione_pagina_corrente_e_precedente()
        {
            // getPage keeps only the last path segment, dropping folders and query string.
            Assert.Equal("elenco.aspx", devicesAuthProxy.getPage(new Uri("http://127.0.0.1/app/elenco.aspx?x=1")));
            // pagCorrente and pagPrecedente are static and read back what was set.
            devicesAuthProxy.pagCorrente = "b.aspx";
            devicesAuthProxy.pagPrecedente = "a.aspx";
            Assert.Equal("b.aspx", devicesAuthProxy.pagCorrente);
            Assert.Equal("a.aspx", devicesAuthProxy.pagPrecedente);
        }
    }

    public class AuthProxyTests : Prova
    {
        public AuthProxyTests()
        {
            Web.Contesto();
            ricaricaVocabolario();
            // Devices of the test domain are deleted so counts start from zero.
            Db.Esegui(Db.conn, "DELETE FROM AnagDevices WHERE Dominio = @d", "@d", "DOM");
        }

        [Fact]
        public void Il_cookie_creato_riporta_l_utente_e_un_cookie_sconosciuto_no()
        {
            DateTime scadenza = DateTime.Now.AddDays(30);
            // The cookie name doubles as the encryption passphrase; the decrypted fields start
            // with domain, user, device name and the number passed in.
            Assert.True(authProxy.createNewCookie("DOM", "mrossi", 7, "banco1", "Banco", "127.0.0.1", "DevCookie", scadenza));
            HttpCookie cookie = Web.CookieScritto("DevCookie");
            Assert.Equal(scadenza, cookie.Expires);
            Assert.StartsWith("DOM|mrossi|banco1|7|", SteamCrypto.DecryptString(cookie.Value, "DevCookie"));

            Web.Contesto().Request.Cookies.Add(new HttpCookie("DevCookie", cookie.Value));
            // Presenting the same value back as a request cookie authenticates the stored user.
            Assert.True(authProxy.tryAuthByCookie("DevCookie"));
            Assert.Equal("Rossi Mario", user_std.UtSn.CognomeNome);

            Web.Contesto().Request.Cookies.Add(new HttpCookie("DevCookie", "sconosciuto"));
            // An unknown value fails and leaves the standard user unauthenticated.
            Assert.False(authProxy.tryAuthByCookie("DevCookie"));
            Assert.False(user_std.UtSn.isAuth);
            // A fresh context carries no cookie at all, which also fails.
            Web.Contesto();
            Assert.False(authProxy.tryAuthByCookie("DevCookie"));
        }

        [Fact]
        public void Dispositivi_rimossi_per_secret_nome_e_utente()
        {
            // conta returns the row count of the test domain as a string.
            string conta() => Convert.ToString(Db.Scalare("SELECT COUNT(*) FROM AnagDevices WHERE Dominio = @d", "@d", "DOM"));
            authProxy.createNewCookie("DOM", "mrossi", 1, "d1", "", "127.0.0.1", "C", DateTime.Now.AddDays(1));
            authProxy.createNewCookie("DOM", "mrossi", 1, "d2", "", "127.0.0.1", "C", DateTime.Now.AddDays(1));
            authProxy.createNewCookie("DOM", "jsmith", 1, "d3", "", "127.0.0.1", "C", DateTime.Now.AddDays(1));
            authProxy.createNewCookie("DOM", "jsmith", 1, "d4", "", "127.0.0.1", "C", DateTime.Now.AddDays(1));
            Assert.Equal("4", conta());
            // The secret taken from cookie C belongs to one of the second user's devices, since d2
            // is the one left at the end.
            Assert.True(authProxy.removeDeviceByDevSec(Web.CookieScritto("C").Value));
            Assert.True(authProxy.removeDeviceByDevName("d1"));
            Assert.Equal("2", conta());
            // Removing by domain and user clears the second user's remaining device, leaving only
            // d2.
            Assert.True(authProxy.removeDeviceByUserDominio("DOM", "jsmith"));
            Assert.Equal("d2", Db.Scalare("SELECT DeviceName FROM AnagDevices WHERE Dominio = @d", "@d", "DOM"));
        }
    }
}
