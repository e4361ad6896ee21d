/*
 * Tests for the file helper that works on one folder: listing, saving and reading, copying, moving
 * and deleting, zipping and unzipping, size totals, external commands and downloads, plus the
 * update manager that reads a remote XML and saves installer packages. xunit builds a new instance
 * per test, so every test gets a folder named with a new GUID and never sees another test's files.
 * HTTP traffic goes to ServerLocale, a local server built from a function that maps the request
 * path to response bytes; a null answer is expected to make the download fail.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using CyraVo;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace BackEnd.Tests
{
    public class FileMoverTests : Prova
    {
        /// <summary>
        /// The trailing slash matters: tests build file paths by plain concatenation with dir.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "backend-tests", "file-" + Guid.NewGuid().ToString("N")) + "/";
        private readonly fileMover fm;

        public FileMoverTests()
        {
            // fuori da una richiesta web i percorsi sono fisici
            HttpContext.Current = null;
            fm = new fileMover(dir, "log");
        }

        private static string[] nomiZip(string zip)
        {
            using (var z = new ZipFile(zip))
            {
                // Names are sorted so the asserts do not depend on the order entries were stored
                // in the archive.
                return z.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n).ToArray();
            }
        }

        [Fact]
        public void Elenco_dei_file_con_nome_date_e_dimensione()
        {
            // checkDir creates the helper's folder when it is missing.
            fm.checkDir();
            Assert.True(Directory.Exists(dir));
            fm.salvaFileBuffer("a.txt", new byte[3000]);
            fm.salvaFileString("b.log", "bb");
            File.SetLastWriteTime(dir + "b.log", new DateTime(2020, 5, 6));
            var tutti = fm.elencoFiles();
            Assert.Equal(new[] { "a.txt", "b.log" }, tutti.Select(r => r.Nome).OrderBy(n => n).ToArray());
            var a = tutti.Single(r => r.Nome == "a.txt");
            // size is not in bytes: a 3000-byte file reports 3.
            Assert.Equal(3, a.size);
            Assert.Equal(new DateTime(2020, 5, 6), tutti.Single(r => r.Nome == "b.log").dataMod);
            Assert.Equal("b.log", fm.elencoFiles("*.log").Single().Nome);
            // A helper built with no folder still lists any folder passed in directly.
            Assert.Equal(2, new fileMover().elencoFilesDir(dir).Count);
            // elencoFiles_FI returns FileInfo objects instead of rows, with the same optional
            // pattern.
            Assert.Equal(2, fm.elencoFiles_FI().Length);
            Assert.Equal("a.txt", fm.elencoFiles_FI("*.txt").Single().Name);
        }

        [Fact]
        public void Salva_legge_verifica_copia_sposta_ed_elimina_file()
        {
            Assert.True(fm.salvaFileString("testo.txt", "primo contenuto lungo"));
            // Saving a shorter text over a longer one must leave no tail of the old content.
            Assert.True(fm.salvaFileString("testo.txt", "secondo"));
            Assert.Equal("secondo", fm.scaricaFileString("testo.txt"));
            Assert.Null(fm.scaricaFile("manca.txt"));
            Assert.Null(fm.scaricaFileString("manca.txt"));
            Assert.True(fm.salvaFileString("accenti.txt", "perché più"));
            Assert.Equal("perché più", fm.scaricaFileString("accenti.txt"));
            // Accented text round-trips through the helper and also matches File.ReadAllText, so
            // the file is written in an encoding that method decodes without being told.
            Assert.Equal("perché più", File.ReadAllText(dir + "accenti.txt"));
            Assert.True(fm.fileExist("testo.txt"));
            Assert.False(fm.fileExist("manca.txt"));
            string altra = dir + "altra/";
            // Overloads that take a folder first work outside the helper's own folder and create
            // it when needed, as altra does not exist yet.
            Assert.True(fm.salvaFileBuffer(altra, "dati.bin", new byte[] { 1, 2, 3 }));
            Assert.True(fm.fileExist(altra, "dati.bin"));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(altra + "dati.bin"));
            Assert.True(fm.salvaFileString(altra, "nota.txt", "nota"));

            string copie = dir + "copie";
            // copiaFile creates the target folder, copies under the same name or a new one, and
            // returns false when the source is missing.
            Assert.True(fm.copiaFile(altra, copie, "nota.txt"));
            Assert.True(fm.copiaFile(altra, copie, "nota.txt", "nota2.txt"));
            Assert.False(fm.copiaFile(altra, copie, "manca.txt", "manca2.txt"));
            // muoviFile leaves no copy behind in the source folder.
            Assert.True(fm.muoviFile(altra, copie, "dati.bin"));
            Assert.Equal(new[] { "dati.bin", "nota.txt", "nota2.txt" }, Directory.GetFiles(copie).Select(Path.GetFileName).OrderBy(n => n).ToArray());
            Assert.False(File.Exists(altra + "dati.bin"));

            // setDirectory switches the helper's folder, so the calls below that take only a name
            // act on copie.
            fm.setDirectory(copie);
            Assert.True(fm.eliminaFile("nota2.txt"));
            Assert.True(fm.eliminaFile(new FileInfo(copie + "/dati.bin")));
            // svuotaDir deletes the files matching the pattern and returns false when nothing
            // matched.
            Assert.True(fm.svuotaDir("*nota*"));
            Assert.False(fm.svuotaDir("*nota*"));
            Assert.Empty(Directory.GetFiles(copie));
            // eliminaDir removes the now empty folder itself.
            Assert.True(fm.eliminaDir());
            Assert.False(Directory.Exists(copie));
            // deleteFile is static and takes a full path.
            Assert.True(fileMover.deleteFile(altra + "nota.txt"));
            Assert.False(File.Exists(altra + "nota.txt"));
        }

        [Fact]
        public void Zip_di_un_file_e_per_filtro_e_decompressione()
        {
            fm.salvaFileString("uno.txt", "uno");
            fm.salvaFileString("due.txt", "due");
            fm.salvaFileString("tre.csv", "tre");
            // A single file is zipped next to itself, named as the file plus .zip.
            Assert.True(fm.zippaSingoloFile("uno.txt"));
            Assert.True(fm.zippaSingoloFile(new FileInfo(dir + "tre.csv")));
            Assert.Equal(new[] { "uno.txt" }, nomiZip(dir + "uno.txt.zip"));
            Assert.Equal(new[] { "tre.csv" }, nomiZip(dir + "tre.csv.zip"));
            // zippaFilesByRegExp takes a wildcard pattern such as *.txt, and the archive holds
            // only matching files.
            Assert.True(fm.zippaFilesByRegExp("*.txt", "testi.zip"));
            Assert.Equal(new[] { "due.txt", "uno.txt" }, nomiZip(dir + "testi.zip"));
            // lo zip in uscita è tra i file del filtro
            Assert.True(fm.zippaFilesByRegExp("*.zip", "zips.zip"));
            // zips.zip itself is missing from the list, so the archive being written is left out
            // of its own entries.
            Assert.Equal(new[] { "testi.zip", "tre.csv.zip", "uno.txt.zip" }, nomiZip(dir + "zips.zip"));

            string estratti = dir + "estratti/";
            Directory.CreateDirectory(estratti);
            File.Copy(dir + "testi.zip", estratti + "testi.zip");
            // A file already present is kept, not overwritten, when the archive is unpacked into
            // its own folder.
            File.WriteAllText(estratti + "uno.txt", "gia' presente");
            Assert.True(fileMover.UnZipFile(estratti + "testi.zip"));
            Assert.Equal("gia' presente", File.ReadAllText(estratti + "uno.txt"));
            Assert.Equal("due", File.ReadAllText(estratti + "due.txt"));

            File.Delete(estratti + "due.txt");
            File.Delete(estratti + "uno.txt");
            // UnZipSingleFile extracts only the named entry.
            Assert.True(fileMover.UnZipSingleFile(estratti + "testi.zip", "due.txt"));
            Assert.True(File.Exists(estratti + "due.txt"));
            Assert.False(File.Exists(estratti + "uno.txt"));
            // una voce che risale di cartella non esce da quella dello zip
            using (var z = new ZipOutputStream(File.Create(estratti + "fuori.zip")))
            {
                z.PutNextEntry(new ZipEntry("../fuori.txt"));
                z.Write(new byte[] { 1 }, 0, 1);
            }
            fileMover.UnZipFile(estratti + "fuori.zip");
            Assert.False(File.Exists(dir + "fuori.txt"));
            File.WriteAllText(estratti + "rotto.zip", "non uno zip");
            // A file that is not a zip makes UnZipFile return false rather than throw.
            Assert.False(fileMover.UnZipFile(estratti + "rotto.zip"));
        }

        [Fact]
        public void Dimensione_cartella_e_file_piu_vecchio()
        {
            fm.salvaFileBuffer("vecchio.bin", new byte[400000]);
            fm.salvaFileBuffer("medio.bin", new byte[300000]);
            fm.salvaFileBuffer("nuovo.bin", new byte[300000]);
            File.SetLastWriteTime(dir + "vecchio.bin", DateTime.Now.AddDays(-3));
            File.SetLastWriteTime(dir + "medio.bin", DateTime.Now.AddDays(-2));
            // The three files total 1,000,000 bytes and give 1.0 to three decimals, so totalMb
            // divides by one million, not 1,048,576, which would give 0.954.
            Assert.Equal(1.0f, fm.totalMb(), 3);
            // deleteOldest removes the file with the oldest write time, three days back here; the
            // remaining 600,000 bytes then give 0.6.
            fm.deleteOldest();
            Assert.Equal(new[] { "medio.bin", "nuovo.bin" }, fm.elencoFiles().Select(r => r.Nome).OrderBy(n => n).ToArray());
            Assert.Equal(0.6f, fm.totalMb(), 3);
        }

        [Fact]
        public void Comandi_esterni_e_scaricamento_da_web()
        {
            fm.checkDir();
            // The script writes a file and exits with 3, so ExecuteCommand must return the process
            // exit code.
            File.WriteAllText(dir + "esci.sh", "#!/bin/sh\necho eseguito > lanciato.txt\nexit 3\n");
            File.WriteAllText(dir + "lancia.sh", "#!/bin/sh\necho lanciato > lanciato2.txt\n");
            // Scripts written by File.WriteAllText cannot run until chmod marks them executable.
            System.Diagnostics.Process.Start("/bin/chmod", "+x " + dir + "esci.sh " + dir + "lancia.sh").WaitForExit();
            Assert.Equal(3, fileMover.ExecuteCommand(dir, dir + "esci.sh", 5000));
            Assert.True(File.Exists(dir + "lanciato.txt"));
            // The command string may carry arguments, here a shell returning 4.
            Assert.Equal(4, fileMover.ExecuteCommand(dir, "/bin/sh -c \"exit 4\"", 5000));
            // A command running past the timeout, 3 seconds against 100 milliseconds, gives -1.
            Assert.Equal(-1, fileMover.ExecuteCommand(dir, "/bin/sleep 3", 100));
            // LaunchCommand does not wait, so the loop polls up to 50 times every 100 ms, about
            // five seconds, for the script's output.
            fileMover.LaunchCommand(dir, dir + "lancia.sh", 5000);
            for (int i = 0; i < 50 && !File.Exists(dir + "lanciato2.txt"); i++) Thread.Sleep(100);
            Assert.True(File.Exists(dir + "lanciato2.txt"));

            // The server answers with the requested path after a prefix, so the saved file shows
            // which URL was asked for.
            using (var server = new ServerLocale(p => Encoding.UTF8.GetBytes("scaricato " + p)))
            {
                // scaricaFileFromWeb saves into the helper's folder under the given name.
                fm.scaricaFileFromWeb(server.baseUrl + "pacchetto.bin", "pacchetto.bin");
                Assert.Equal("scaricato /pacchetto.bin", File.ReadAllText(dir + "pacchetto.bin"));
            }
        }
    }

    public class UpdateManTests : Prova
    {
        /// <summary>
        /// Each test gets its own repository folder.
        /// </summary>
        private readonly string repo = Path.Combine(Path.GetTempPath(), "backend-tests", "upd-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// pacchetto is a field so a test can set it to null later and make the package request
        /// fail.
        /// </summary>
        private byte[] pacchetto = Encoding.UTF8.GetBytes("zip 2.0.0.1");

        private ServerLocale aggiornamenti()
        {
            ServerLocale s = null;
            // s is assigned before any request reaches the lambda, so the XML can embed the
            // server's own base URL.
            s = new ServerLocale(p => p == "/info.xml"
                ? Encoding.UTF8.GetBytes($"<item><version>2.0.0.1</version><url>{s.baseUrl}pacchetto.zip</url><changelog>{s.baseUrl}log.html</changelog><mandatory>true</mandatory></item>")
                : p == "/pacchetto.zip" ? pacchetto : null);
            return s;
        }

        [Fact]
        public void GetUpdateInfo_legge_l_XML_remoto_e_un_indirizzo_irraggiungibile_non_ha_aggiornamenti()
        {
            using (var s = aggiornamenti())
            {
                // The XML fields map to version, download URL, changelog URL and the mandatory
                // flag.
                var info = UpdateMan.obj.getUpdateInfo(s.baseUrl + "info.xml");
                Assert.True(info.IsUpdateAvailable);
                Assert.Equal(new Version(2, 0, 0, 1), info.CurrentVersion);
                Assert.Equal(s.baseUrl + "pacchetto.zip", info.DownloadURL);
                Assert.Equal(s.baseUrl + "log.html", info.ChangelogURL);
                Assert.True(info.Mandatory);
            }
            // An address with no server yields no update and version 0.0.0.0.
            var nessuno = UpdateMan.obj.getUpdateInfo("http://127.0.0.1:9/info.xml");
            Assert.False(nessuno.IsUpdateAvailable);
            Assert.Equal(new Version(0, 0, 0, 0), nessuno.CurrentVersion);
        }

        [Fact]
        public void DownloadLatest_salva_il_pacchetto_o_scrive_Error_log()
        {
            using (var s = aggiornamenti())
            {
                // A successful download returns 1 and writes the package twice: once named with
                // Build and the version, once under the plain name.
                Assert.Equal(1, UpdateMan.obj.downloadLatest(s.baseUrl + "info.xml", repo, "app"));
                Assert.Equal("zip 2.0.0.1", File.ReadAllText(Path.Combine(repo, "app_Build_2.0.0.1.zip")));
                Assert.Equal("zip 2.0.0.1", File.ReadAllText(Path.Combine(repo, "app.zip")));

                pacchetto = null;
                // With the package bytes gone the download fails, returns 0 and writes the
                // download error to Error.log in the repository folder.
                Assert.Equal(0, UpdateMan.obj.downloadLatest(s.baseUrl + "info.xml", repo, "rotto"));
                Assert.Contains("Errore in fase di download installers", File.ReadAllText(Path.Combine(repo, "Error.log")));
            }
            // An unreachable info URL also returns 0, and the log line names that URL.
            Assert.Equal(0, UpdateMan.obj.downloadLatest("http://127.0.0.1:9/info.xml", repo, "app"));
            Assert.Contains("Installer NON disponibile | http://127.0.0.1:9/info.xml", File.ReadAllText(Path.Combine(repo, "Error.log")));
        }
    }
}
