/*
 * Exercises the database update manager against the shared test server: creating and finding a
 * database, checking that the schema script built the expected objects, and applying numbered
 * revision scripts split on GO lines. Tests run one at a time, as set in Db, and the revision test
 * drops its table and rewrites its script files on every run, so an earlier run leaves nothing
 * that changes the outcome.
 */
using System.IO;
using CyraVo;
using Xunit;

namespace BackEnd.Tests
{
    public class DbUpdateManagerTests : Prova
    {
        [Fact]
        public void CreateDb_poi_checkDbExisting_vero_e_falso_per_un_nome_sconosciuto()
        {
            // Dropping first lets the false, then true existence checks hold on a second run as
            // well.
            Db.Esegui(Db.master, "DROP DATABASE IF EXISTS backendtest_crea");
            var mgr = new dbUpdateManager(Db.master, Db.cartellaSql, "{0}_{1}.sql");
            Assert.False(mgr.checkDbExisting("backendtest_crea", Db.master));
            Assert.True(mgr.createDb("backendtest_crea", Db.master));
            Assert.True(mgr.checkDbExisting("backendtest_crea", Db.master));
            Assert.False(mgr.checkDbExisting("backendtest_sconosciuto", Db.master));
        }

        [Fact]
        public void Lo_schema_eseguito_da_execSql_crea_tabelle_e_viste()
        {
            // Right after the schema runs the log view exists and is empty; inserting and then
            // deleting one row shows the table accepts writes and leaves it as found.
            Assert.Equal(0, System.Convert.ToInt32(Db.Scalare("SELECT COUNT(*) FROM v_logRecords")));
            Assert.Equal(1, Db.Esegui(Db.conn, "INSERT INTO Lingue (Lingua) VALUES (@l)", "@l", "XX"));
            Assert.Equal(1, Db.Esegui(Db.conn, "DELETE FROM Lingue WHERE Lingua = @l", "@l", "XX"));
        }

        [Fact]
        public void UpdateDbToRev_esegue_ogni_revisione_e_uno_script_errato_da_falso()
        {
            string cartella = Path.Combine(Path.GetTempPath(), "backend-tests", "sqlrev");
            Directory.CreateDirectory(cartella);
            // File names follow the {0}_{1}.sql pattern, here rev and the revision number, and
            // each batch ends with a GO line.
            File.WriteAllText(Path.Combine(cartella, "rev_1.sql"), "CREATE TABLE T_rev (id INT, nome NVARCHAR(20))\r\nGO\r\n");
            File.WriteAllText(Path.Combine(cartella, "rev_2.sql"), "INSERT INTO T_rev (id, nome) VALUES (1, 'uno')\r\nGO\r\nINSERT INTO T_rev (id, nome) VALUES (2, 'due')\r\nGO\r\n");
            File.WriteAllText(Path.Combine(cartella, "rev_3.sql"), "INSERT INTO T_rev (id, nome) VALUES (3, 'tre')\r\nGO\r\nINSERT INTO TabellaCheNonEsiste VALUES (1)\r\nGO\r\n");
            Db.Esegui(Db.conn, "DROP TABLE IF EXISTS T_rev");

            var mgr = new dbUpdateManager(Db.conn, cartella, "{0}_{1}.sql");
            // Revisions 1 and 2 run in order: the first creates the table, the second adds two
            // rows, one batch each.
            Assert.True(mgr.updateDbToRev("rev", 1, 2, 30));
            Assert.Equal(2, System.Convert.ToInt32(Db.Scalare("SELECT COUNT(*) FROM T_rev")));
            Assert.Equal("due", Db.Scalare("SELECT nome FROM T_rev WHERE id = @id", "@id", 2));

            // rev_3 runs a valid insert and then fails on a missing table, so execSql returns
            // false, and updateDbToRev over that single revision returns false as well.
            Assert.False(mgr.execSql("rev_3.sql", 30));
            Assert.False(mgr.updateDbToRev("rev", 3, 3, 30));
            // dopo una revisione fallita le successive non si applicano; l'ultima istruzione senza GO si esegue
            File.WriteAllText(Path.Combine(cartella, "rev_4.sql"), "INSERT INTO T_rev (id, nome) VALUES (4, 'quattro')\r\nGO\r\nINSERT INTO T_rev (id, nome) VALUES (5, 'cinque')");
            Assert.False(mgr.updateDbToRev("rev", 3, 4, 30));
            Assert.Equal(0, System.Convert.ToInt32(Db.Scalare("SELECT COUNT(*) FROM T_rev WHERE id = 4")));
            Assert.True(mgr.execSql("rev_4.sql", 30));
            Assert.Equal("cinque", Db.Scalare("SELECT nome FROM T_rev WHERE id = @id", "@id", 5));
        }
    }
}
