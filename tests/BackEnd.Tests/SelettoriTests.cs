/*
 * Tests the CdC helpers of a user control and of selettori against the test database, with a
 * domain user logged in by the constructor. A private subclass gives each instance a new Page and
 * exposes the protected members: the position filter, the list of authorized codes, the loading of
 * authorized CdC into session and of all CdC into cache. One test grows the rights to 80 CdC so
 * the filter gets long, and removes its rows in a finally block.
 */
using System;
using System.Linq;
using CyraVo;
using Xunit;

namespace BackEnd.Tests
{
    public class SelettoriTests : Prova, IDisposable
    {
        /// <summary>espone i metodi protetti di ApplicationUserControl che leggono il DB</summary>
        private class controlloProva : ApplicationUserControl
        {
            public controlloProva()
            {
                Page = Web.Collega(new System.Web.UI.Page());
            }

            public string filtro() => filtroPosizioneCdC();
            public string elenco => elencoCdC;
            public void authCdC() => loadAuthCdC();
            /// <summary>
            /// Calls loadAllCdC and returns the _allCdC field it fills; the test calls it twice to
            /// check the count while the cache entry exists.
            /// </summary>
            public DataLayer_AnagGen.CDCDataTable tutti()
            {
                loadAllCdC();
                return _allCdC;
            }
        }

        /// <summary>
        /// The Assert makes a failed login stop the test here rather than in a later, less clear
        /// check.
        /// </summary>
        public SelettoriTests()
        {
            Web.Contesto();
            ricaricaVocabolario();
            Assert.True(user_std.UtSn.startUpUtente("DOM", "mrossi"));
        }

        /// <summary>
        /// Resets the setting the theory changes, so a value it sets does not stay set for tests
        /// that run after it.
        /// </summary>
        public void Dispose()
        {
            Web.Imposta("serializeSession", "false");
        }

        [Fact]
        public void I_CdC_autorizzati_sono_quelli_sotto_le_posizioni_dei_diritti_dell_utente()
        {
            var uc = new controlloProva();
            // One LIKE clause for each position in the user's rights, each ending in '.%', so it
            // matches only CdC below that position and not the position itself; here that gives C2
            // and C3.
            Assert.Equal(" ((POSIZIONE LIKE '1.%') OR (POSIZIONE LIKE '1.1.%') ) ", uc.filtro());
            Assert.Equal("'C2' , 'C3'", uc.elenco);
            uc.authCdC();
            // authCdC stores the same list in session as an IN clause under _AuthCdC.
            Assert.Equal(" COD_CDC IN ('C2' , 'C3')", memLayer.ML.StringSessionObj("_AuthCdC"));
            Assert.Equal(5, uc.tutti().Count);
            Assert.True(memLayer.ML.isInCacheObject("_allCdC"));
            Assert.Equal(5, uc.tutti().Count);

            Assert.Equal("C1", uc.cdcUtente("M001"));
            Assert.Equal("JS", uc.siglaDaUserWin("jsmith"));
            // An unknown user gives "__" and an unknown CdC gives "-".
            Assert.Equal("__", uc.siglaDaUserWin("manca"));
            Assert.Equal("Filiale", uc.descrCdcDaId("C4"));
            Assert.Equal("-", uc.descrCdcDaId("C99"));
        }

        [Fact]
        public void Con_molti_CdC_autorizzati_il_filtro_lungo_si_legge_a_pezzi()
        {
            // 80 CdC con un figlio ciascuno: il filtro delle posizioni supera i 2000 caratteri
            try
            {
                // Each pass adds a parent M01..M80 at position 7.NN and a child N01..N80 at
                // 7.NN.1; with about 29 characters per clause, 80 clauses come to roughly 2,320.
                for (int i = 1; i <= 80; i++)
                {
                    Db.Esegui(Db.conn, "INSERT INTO CDC (COD_CDC, POSIZIONE) VALUES (@c, @p), (@f, @q)", "@c", $"M{i:00}", "@p", $"7.{i:00}", "@f", $"N{i:00}", "@q", $"7.{i:00}.1");
                }
                Db.Esegui(Db.conn, "INSERT INTO UTENTE (DOMINIO, USER_NAME, COD_CDC) VALUES (@d, @u, @c)", "@d", "DOM", "@u", "molti", "@c", "M01");
                Db.Esegui(Db.conn, "INSERT INTO DIRITTI (USER_NAME, COD_CDC, COD_MODULO, COD_FUNZIONE) SELECT @u, COD_CDC, @m, @f FROM CDC WHERE COD_CDC LIKE @c", "@u", "molti", "@m", "TEST", "@f", "F_MOLTI", "@c", "M%");
                // Drops the cached list so the 160 new rows are read instead of the five cached
                // ones.
                memLayer.ML.emptyCacheVal("_allCdC");
                Assert.True(user_std.UtSn.startUpUtente("DOM", "molti"));
                // Only the N children are expected, because LIKE '7.01.%' matches 7.01.1 but not
                // the parent's own 7.01.
                Assert.Equal(string.Join(" , ", Enumerable.Range(1, 80).Select(i => $"'N{i:00}'")), new controlloProva().elenco);
            }
            finally
            {
                // The position prefix 7. catches every inserted CdC; the cache is emptied again so
                // later tests reload the original five.
                Db.Esegui(Db.conn, "DELETE FROM CDC WHERE POSIZIONE LIKE @p", "@p", "7.%");
                Db.Esegui(Db.conn, "DELETE FROM DIRITTI WHERE USER_NAME = @u", "@u", "molti");
                Db.Esegui(Db.conn, "DELETE FROM UTENTE WHERE USER_NAME = @u", "@u", "molti");
                memLayer.ML.emptyCacheVal("_allCdC");
            }
        }

        [Theory]
        [InlineData("false")]
        [InlineData("true")]
        public void Selettori_di_tutti_i_CdC_e_di_quelli_autorizzati(string serializza)
        {
            Web.Imposta("serializeSession", serializza);
            // Puts the authorized CdC in session before the selectors are built; labels are
            // "description (code)" and values are the bare codes.
            new controlloProva().authCdC();
            var sel = new selettori();
            Assert.Equal(new[] { "Sede (C1)", "Reparto A (C2)", "Reparto B (C3)", "Filiale (C4)", "Ufficio filiale (C5)" }, sel.getSelAllCdC().Select(r => r.label).ToArray());
            var autorizzati = sel.getSelCdCGer();
            Assert.Equal(new[] { "Reparto A (C2)", "Reparto B (C3)" }, autorizzati.Select(r => r.label).ToArray());
            Assert.Equal(new[] { "C2", "C3" }, autorizzati.Select(r => r.value).ToArray());
        }
    }
}
