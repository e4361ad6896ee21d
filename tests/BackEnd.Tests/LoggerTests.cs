/*
 * Tests the file logger, its Redis-based suppression of repeated text, the diagnostic dump written
 * on exceptions, shrinking of the log folder, the NLog bridge and the Diagnostica probes. Tests
 * read back today's log file and pick out their lines by a random marker. Dispose turns
 * cacheOnRedis and enableDumpDiag off again, so later tests write every line and produce no dump.
 * ServerLocale serves the bytes its handler returns, and it is used wherever a page fetch is
 * exercised.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CyraVo;
using Xunit;

namespace BackEnd.Tests
{
    public class LoggerTests : Prova, IDisposable
    {
        private static string fileOggi => Path.Combine(Ambiente.cartellaLog, DateTime.Now.ToString("yyyyMMdd") + ".txt");

        /// <summary>
        /// Keeps only today's lines that contain the given text, so a random marker isolates this
        /// test's output in the shared file.
        /// </summary>
        private static string[] righe(string contenente) => File.ReadAllLines(fileOggi).Where(r => r.Contains(contenente)).ToArray();

        public void Dispose()
        {
            Web.Imposta("cacheOnRedis", "false");
            Web.Imposta("enableDumpDiag", "false");
        }

        [Fact]
        public void ScriviLog_scrive_ora_tipo_e_testo_nel_file_del_giorno_con_gli_a_capo()
        {
            string testo = "riga " + Guid.NewGuid();
            // Each <br> or <br/> is expected to start a new physical line, so one call produces
            // three lines.
            Assert.True(logger.lg.scriviLog(testo + "<br>seconda<br/>terza", tipoLog.WARNING));
            Assert.True(logger.lg.scriviLog(testo + "<br>seconda<br/>terza", tipoLog.WARNING));
            string[] tutte = File.ReadAllLines(fileOggi);
            int i = Array.FindIndex(tutte, r => r.Contains(testo));
            // The first line is expected as hours:minutes:seconds, a four-digit field, a space and
            // a tab, the level in brackets, ' - ' and then the text.
            Assert.Matches(@"^\d{1,2}:\d{2}:\d{2} \d{4} \t\[WARNING\] - riga [0-9a-f-]+$", tutte[i]);
            Assert.Equal("seconda", tutte[i + 1]);
            Assert.Equal("terza", tutte[i + 2]);
            // senza cache Redis ogni riga viene scritta
            Assert.Equal(2, righe(testo).Length);
        }

        [Fact]
        public void Con_Redis_lo_stesso_testo_entro_logMitigSec_viene_trattenuto_e_contato()
        {
            Web.Imposta("cacheOnRedis", "true");
            string testo = "ripetuto " + Guid.NewGuid();
            Assert.True(logger.lg.scriviLog(testo));
            // Within the suppression window a repeated text is held back and the call returns
            // false.
            Assert.False(logger.lg.scriviLog(testo));
            Assert.False(logger.lg.scriviLog(testo));
            Assert.Single(righe(testo));
            // Waits past the logMitigSec window named in the test, so the next identical call is
            // written again and returns true.
            Thread.Sleep(1300);
            Assert.True(logger.lg.scriviLog(testo));
            string[] scritte = righe(testo);
            Assert.Equal(2, scritte.Length);
            // The test expects the second written line to end with the count 3 before the text,
            // matching the three calls made inside the window.
            Assert.EndsWith("\t3 x " + testo, scritte[1]);
        }

        [Fact]
        public void Una_EXCEPTION_con_enableDumpDiag_scrive_il_dump_diagnostico()
        {
            using (var server = new ServerLocale(p => Encoding.UTF8.GetBytes("pagina di prova")))
            {
                Web.Imposta("enableDumpDiag", "true");
                // Targets are split on '#', so one ping result is expected for each of the two
                // addresses.
                Web.Imposta("pingTargets", "127.0.0.1#localhost");
                Web.Imposta("wwwTargets", server.baseUrl + "prova.html");
                var lg = new logger();
                lg.scriviLog("guasto " + Guid.NewGuid(), tipoLog.EXCEPTION);
                string contenuto = File.ReadAllText(fileOggi);
                // LastIndexOf picks the newest dump, since today's file may already hold dumps
                // from earlier exceptions.
                int dump = contenuto.LastIndexOf("DUMP diagnostico causa Eccezione");
                Assert.True(dump > 0);
                string coda = contenuto.Substring(dump);
                Assert.Contains(" STORAGE ", coda);
                Assert.Contains(" NETWORKING (interfaces) ", coda);
                Assert.Contains("ping to target: 127.0.0.1", coda);
                Assert.Contains("ping to target: localhost", coda);
                Assert.Contains("pagina di prova", coda);
                // The dump is expected to have storage, networking, ping and page sections, but no
                // uptime section.
                Assert.DoesNotContain(" UPTIME ", coda);
            }
        }

        [Fact]
        public void ResetLogFile_riparte_da_un_file_vuoto()
        {
            logger.lg.scriviLog("prima del reset");
            // After the reset, today's file is expected to hold only the STARTUP line, so
            // everything written earlier is gone.
            logger.lg.resetLogFile();
            string[] tutte = File.ReadAllLines(fileOggi);
            Assert.Single(tutte);
            Assert.EndsWith("[STARTUP] - ResetFile", tutte[0]);
        }

        /// <summary>
        /// Makes the protected shrinkDir callable on a logger built for a chosen folder and a size
        /// limit in MB.
        /// </summary>
        private class loggerProva : logger
        {
            public loggerProva(string dir, int maxMb) : base(dir, maxMb) { }
            public void riduci() => shrinkDir();
        }

        [Fact]
        public void ShrinkDir_zippa_i_log_vecchi_ed_elimina_i_file_piu_vecchi_oltre_la_dimensione()
        {
            // The trailing separator matters because file paths here are built by plain
            // concatenation of dir and name.
            string dir = Path.Combine(Path.GetTempPath(), "backend-tests", "shrink") + "/";
            // Starting from an empty folder stops files from an earlier run from changing the size
            // total.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            void crea(string nome, int byteCount, int giorniFa)
            {
                File.WriteAllBytes(dir + nome, new byte[byteCount]);
                File.SetLastWriteTime(dir + nome, DateTime.Now.AddDays(-giorniFa));
            }
            // The five-day-old .txt is expected to be zipped and removed, while the one from today
            // stays unzipped.
            crea("vecchio.txt", 100, 5);
            crea("recente.txt", 100, 0);
            // The three .bin files total 1,800,000 bytes, which is over the 1 MB limit. Removing
            // the oldest, a.bin, leaves 1,200,000, still over. Removing b.bin leaves 600,000,
            // which is under the limit, so c.bin is kept.
            crea("a.bin", 600000, 10);
            crea("b.bin", 600000, 9);
            crea("c.bin", 600000, 8);

            new loggerProva(dir, 1).riduci();

            Assert.False(File.Exists(dir + "vecchio.txt"));
            Assert.True(File.Exists(dir + "vecchio.txt.zip"));
            Assert.True(File.Exists(dir + "recente.txt"));
            Assert.False(File.Exists(dir + "recente.txt.zip"));
            Assert.False(File.Exists(dir + "a.bin"));
            Assert.False(File.Exists(dir + "b.bin"));
            Assert.True(File.Exists(dir + "c.bin"));
        }

        [Fact]
        public void Log_Instance_scrive_con_la_configurazione_NLog_in_vigore()
        {
            // Replaces the process-wide NLog configuration with an in-memory target whose layout
            // gives level|message, so the written text can be read from memoria.Logs.
            var memoria = new NLog.Targets.MemoryTarget { Layout = "${level}|${message}" };
            var config = new NLog.Config.LoggingConfiguration();
            config.AddRuleForAllLevels(memoria);
            NLog.LogManager.Configuration = config;
            Log.Instance.Warn("avviso nlog");
            Assert.Contains("Warn|avviso nlog", memoria.Logs);
        }
    }

    public class DiagnosticaTests : Prova
    {
        [Fact]
        public void Dischi_interfacce_e_porte_seriali()
        {
            // The drive name '/' assumes a Unix-like root.
            Assert.Contains("Drive /", Diagnostica.diskUsage);
            Assert.Contains("Total size of drive:", Diagnostica.diskUsage);
            string interfacce = Diagnostica.networkInterfaces;
            Assert.StartsWith("Interface information for ", interfacce);
            Assert.Contains("Number of interfaces", interfacce);
            // Assert.All passes on an empty sequence, so a machine with no serial ports passes as
            // well.
            Assert.All(Diagnostica.serialPorts.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries), r => Assert.StartsWith("Serial port: ", r));
        }

        [Fact]
        public void Ping_a_127_0_0_1_riesce()
        {
            string esito = Diagnostica.pingIp("127.0.0.1");
            Assert.Contains("Success!", esito);
            Assert.Contains("Address: 127.0.0.1", esito);
        }

        [Fact]
        public void GetPageContent_legge_una_pagina_locale_e_un_indirizzo_errato_da_il_testo_dell_eccezione()
        {
            // The handler serves content only for /ok.html and returns null for any other path,
            // which the test expects to come back as a failed fetch.
            using (var server = new ServerLocale(p => p == "/ok.html" ? Encoding.UTF8.GetBytes("contenuto pagina") : null))
            {
                Assert.Equal("contenuto pagina", Diagnostica.getPageContent(server.baseUrl + "ok.html"));
                Assert.StartsWith("Exception in recupero pagina", Diagnostica.getPageContent(server.baseUrl + "manca.html"));
            }
            // An invalid address also returns the exception text instead of throwing.
            Assert.StartsWith("Exception in recupero pagina", Diagnostica.getPageContent("non un indirizzo"));
        }
    }
}
