using System;
using System.IO;
using CyraVo.StringSplitter;
using System.Threading;

namespace CyraVo
{
    public class logger
    {
        /// <summary>
        /// This lock is static, so appends from every instance and to every path are serialized
        /// within the process only.
        /// </summary>
        private static ReaderWriterLockSlim _readWriteLock = new ReaderWriterLockSlim();

        public static logger lg = new logger();

        // base dir exe
        protected string _logBaseDir;

        // full path to logfile;
        protected string _logfileName;

        // max size (MB) of folder
        protected int _logMaxMb;

        // shrink folder to respect max size option
        protected bool _doShrinkFolder;
        private static DateTime lastDirCheck;
        private static readonly object shrinkLock = new object();

        // log also diagnostics infos on EXCEPTION errors
        protected bool enableDumpDiag;

        /// <summary>
        /// default constructor
        /// </summary>
        public logger()
        {
            // log folder
            try
            {
                this._logBaseDir = CyravoStrings.getFilePath(memLayer.ML.confReadString("_logDir"));
            }
            catch
            {
                // fuori da un host web ~/logs/ è la cartella logs dell'applicazione
                _logBaseDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs") + Path.DirectorySeparatorChar;
            }
            // max MB
            this._logMaxMb = 100;
            try
            {
                this._doShrinkFolder = memLayer.ML.confReadBool("doShrinkFolder");
            }
            //  non impostato -> true
            catch
            {
                // An unset or unreadable setting turns shrinking on.
                this._doShrinkFolder = true;
            }
            // enable diagnostic dump on Exception
            try
            {
                enableDumpDiag = memLayer.ML.confReadBool("enableDumpDiag");
            }
            catch
            {
                enableDumpDiag = false;
            }
            // The shared lastDirCheck is set 23 hours back, so the first shrink runs on the first
            // write made at least an hour after construction.
            lastDirCheck = DateTime.Now.AddHours(-23);
        }

        /// <summary>
        /// deprecato -> passiamo su chiave di registro
        /// </summary>
        public int logLevel
        {
            get
            {
                // Returns -1 and logs an ERROR when the key cannot be read.
                int answ = -1;
                try
                {
                    answ = memLayer.ML.CRI("_logLevel");
                }
                catch
                {
                    scriviLog("non ho trovato chiave di registro x logLevel...", tipoLog.ERROR);
                }
                return answ;
            }
        }

        /// <summary>
        /// object writing on log customizable, defining base dir for the log
        /// </summary>
        /// <param name="_baseDir"></param>
        public logger(string _baseDir)
        {
            this._logBaseDir = _baseDir;
            // This constructor and the next leave _doShrinkFolder and enableDumpDiag false, so
            // those instances never shrink the folder or dump diagnostics.
            this._logMaxMb = 40;
        }

        /// <summary>
        /// object writing on log customizable, defining base dir for the log and max log folder size
        /// </summary>
        /// <param name="_baseDir"></param>
        /// <param name="_logMaxMB"></param>
        public logger(string _baseDir, int _logMaxMB)
        {
            this._logBaseDir = _baseDir;
            this._logMaxMb = _logMaxMB;
        }

        // svuota il file log selezionato...
        public void resetLogFile()
        {
            newLogfileName();
            // FileInfo.Delete does nothing if the file is absent. The STARTUP entry then recreates
            // today's file.
            FileInfo LogFile = new FileInfo(_logfileName);
            LogFile.Delete();
            scriviLog("ResetFile", tipoLog.STARTUP);
        }

        /// <summary>
        /// write log entries to log FILE!
        /// </summary>
        /// <param name="_testoPre">log entry string</param>
        /// <returns>true if logging was OK</returns>
        public bool scriviLog(string _testoPre)
        {
            bool rilevato = false;
            bool answ = false;
            // controlliamo se c'é veto x stringa prima di loggare X questa stringa
            string clearStr = _testoPre
                .Replace(":", "_")
                .Replace("/", "_")
                .Replace("#", "_")
                .Replace("|", "_")
                .Replace(" ", "_")
                .Replace("__", "_")
                .Replace("__", "_")
                .Replace("__", "_")
                .Replace("__", "_");
            // Only the first 100 normalized characters form the key, so messages that differ after
            // that point are throttled together.
            if(clearStr.Length>100)
            {
                clearStr = clearStr.Substring(0, 100);
            }
            string vetoKey = memLayer.ML.redHash($"Logger:Veto:{clearStr}");
            string logCounterKey = memLayer.ML.redHash($"Logger:Counter:{clearStr}");
            bool cache_ok = memLayer.ML.confReadBool("cacheOnRedis");
            // tempo minimo tra log = logMitigSec parametrizzabile
            int vetoSec = 30;
            try
            {
                // An empty setting, or any read or parse failure, keeps the 30 second default.
                if (memLayer.ML.confReadString("logMitigSec") != "")
                {
                    vetoSec = memLayer.ML.confReadInt("logMitigSec");
                }
            }
            catch { }
            // With the cache off, every message is written and nothing is counted.
            if (cache_ok)
            {
                string veto = memLayer.ML.getRSV(vetoKey);
                // Suppressed, but still counted below.
                if (veto != null && veto != "")
                {
                    rilevato = false;
                }
                else
                {
                    // The veto key expires after vetoSec, which opens the next write for this
                    // text.
                    memLayer.ML.setRSV(vetoKey, DateTime.UtcNow.ToString(), vetoSec);
                    rilevato = true;
                }
                // The counter is incremented on every call, written or suppressed. After a write
                // resets it to 0, four suppressed repeats and then one call after the veto expires
                // give 5, which is logged as "5 x text".
                memLayer.ML.setRCntI(logCounterKey);
            }
            else
            {
                rilevato = true;
            }
            if (rilevato)
            {
                // recupero contatore veto...
                if(cache_ok)
                {
                    int conta = memLayer.ML.getRCnt(logCounterKey);
                    if(conta>1)
                    {
                        _testoPre = $"{conta} x {_testoPre}";
                    }
                    memLayer.ML.resetRCnt(logCounterKey);
                }
                answ = doScriviLog(_testoPre);
            }
            return answ;
        }

        /// <summary>
        /// work to actually write log to file!!!c
        /// </summary>
        /// <param name="_testoPre"></param>
        /// <returns></returns>
        private bool doScriviLog(string _testoPre)
        {
            bool answ = false;
            newLogfileName();
            // Only the time is stamped, since the date is in the file name. All three <br>
            // spellings become line breaks.
            string _testoLog = string.Format("{0:H:mm:ss ffff} \t{1}", DateTime.Now, _testoPre.Replace("<br>", Environment.NewLine).Replace("<br/>", Environment.NewLine).Replace("<br />", Environment.NewLine));

            // This runs at most once a day per process, and only on writes that pass the veto. It
            // runs before the append, on the caller's thread, one thread at a time.
            lock (shrinkLock)
            {
                if (_doShrinkFolder && lastDirCheck.AddDays(1) < DateTime.Now)
                {
                    shrinkDir();
                    lastDirCheck = DateTime.Now;
                }
            }
            answ = WriteToFileThreadSafe(_logfileName, _testoLog);
            return answ;
        }

        public bool WriteToFileThreadSafe(string logPath, string text2write)
        {
            bool answ = false;
            // Set Status to Locked
            _readWriteLock.EnterWriteLock();
            try
            {
                // Append text to the file
                using (StreamWriter sw = File.AppendText(logPath))
                {
                    sw.WriteLine(text2write);
                    sw.Close();
                    answ = true;
                }
            }
            finally
            {
                // Release lock
                _readWriteLock.ExitWriteLock();
            }
            return answ;
        }

        /// <summary>
        /// scrive log con Livello di severità (in testa al testo log...
        /// </summary>
        /// <param name="testoLog"></param>
        /// <param name="tipo"></param>
        /// <returns></returns>
        public bool scriviLog(string testoLog, tipoLog tipo)
        {
            bool answ = false;
            // The severity tag is part of the text and so of the throttling key: the same text at
            // two severities is counted separately.
            string testoLogSev = $"[{tipo}] - {testoLog}";
            answ = scriviLog(testoLogSev);
            // etichettatura per stat
            if (tipo == tipoLog.EXCEPTION)
            {
                // The dump runs even when the exception line itself was suppressed. It calls only
                // the one-argument scriviLog, so it cannot trigger itself.
                if (enableDumpDiag)
                {
                    try
                    {
                        // Target lists are "#"-separated. Any failure here is swallowed so an
                        // exception log entry never fails because of diagnostics.
                        string[] pingTargets = CSplitter.Split(memLayer.ML.CRS("pingTargets"), "#", true, -1, ComparisonMethod.Text);
                        string[] wwwTargets = CSplitter.Split(memLayer.ML.CRS("wwwTargets"), "#", true, -1, ComparisonMethod.Text);
                        scriviDiagnostica("DUMP diagnostico causa Eccezione", pingTargets, wwwTargets);
                    }
                    catch { }
                }
            }
            return answ;
        }

        /// <summary>
        /// Effettua dump BASE per diagnostica sul server
        /// </summary>
        public void scriviDiagnostica(string testoLog, string[] pingTargets, string[] wwwTargets)
        {
            string cont = "";
            try
            {
                scriviLog($"[{tipoLog.DUMP_DIAGN}]{Environment.NewLine}{CyravoStrings.charLine('+', 80)}");
                scriviLog($"[{tipoLog.DUMP_DIAGN}]{Environment.NewLine}{CyravoStrings.charLine('+', 80)}");
                scriviLog($"[{tipoLog.DUMP_DIAGN}] - {testoLog}{Environment.NewLine}");
            }
            catch { }
            // Each section has its own try so one failing probe does not stop the rest.
            try
            {
                // Each dump block goes through the same throttling. Its key starts with the tag
                // and block title, so a repeat dump within vetoSec drops blocks with the same
                // heading.
                scriviLog($"[{tipoLog.DUMP_DIAGN}]{Environment.NewLine}{formDiagBlock("UPTIME", Diagnostica.uptime)}");
            }
            catch { }
            try
            {
                scriviLog($"[{tipoLog.DUMP_DIAGN}]{Environment.NewLine}{formDiagBlock("STORAGE", Diagnostica.diskUsage)}");
            }
            catch { }
            try
            {
                scriviLog($"[{tipoLog.DUMP_DIAGN}]{Environment.NewLine}{formDiagBlock("USB", Diagnostica.usbDevices)}");
            }
            catch { }
            try
            {
                scriviLog($"[{tipoLog.DUMP_DIAGN}]{Environment.NewLine}{formDiagBlock("SERIAL", Diagnostica.serialPorts)}");
            }
            catch { }
            try
            {
                scriviLog($"[{tipoLog.DUMP_DIAGN}]{Environment.NewLine}{formDiagBlock("NETWORKING (interfaces)", Diagnostica.networkInterfaces)}");
            }
            catch { }
            try
            {
                // An empty list skips the section. A null list throws, and the catch below
                // swallows it.
                if (pingTargets.Length > 0)
                {
                    cont = "";
                    foreach (string item in pingTargets)
                    {
                        cont += CyravoStrings.addLine(Diagnostica.pingIp(item));
                    }
                    scriviLog($"[{tipoLog.DUMP_DIAGN}]{Environment.NewLine}{formDiagBlock("NETWORKING (ping)", cont)}");
                }
            }
            catch { }
            try
            {
                if (wwwTargets.Length > 0)
                {
                    cont = "";
                    foreach (string item in wwwTargets)
                    {
                        cont += CyravoStrings.addLine($"WebPage Test ({item}): {Environment.NewLine}{Diagnostica.getPageContent(item)}");
                    }
                    scriviLog($"[{tipoLog.DUMP_DIAGN}]{Environment.NewLine}{formDiagBlock("NETWORKING (www)", cont)}");
                }
            }
            catch { }
            scriviLog($"[{tipoLog.DUMP_DIAGN}]{Environment.NewLine}{CyravoStrings.charLine('-', 80)}");
            scriviLog($"[{tipoLog.DUMP_DIAGN}]{Environment.NewLine}{CyravoStrings.charLine('-', 80)}");
        }

        /// <summary>
        /// Clona blocco contenuti DUMP diagnostico
        /// </summary>
        /// <param name="titolo"></param>
        /// <param name="contenuto"></param>
        /// <returns></returns>
        protected string formDiagBlock(string titolo, string contenuto)
        {
            string answ = CyravoStrings.charTitle(titolo, '-', 60);
            try
            {
                answ += CyravoStrings.addLine(contenuto);
            }
            catch
            {
                answ += $"Errore diagnostica {titolo}";
            }
            return answ;
        }

        protected void newLogfileName()
        {
            DateTime adesso = DateTime.Now;
            // The name is recomputed on every write so entries switch file at local midnight.
            // _logBaseDir must end with a separator because nothing is inserted before
            // "yyyyMMdd.txt".
            this._logfileName = _logBaseDir + string.Format("{0}.txt", adesso.ToString("yyyyMMdd"));
        }

        /// <summary>
        /// exe:
        /// - zip files in folder
        /// - delete files in folder, if too big!
        /// </summary>
        protected void shrinkDir()
        {
            fileMover.obj.setDirectory(_logBaseDir);
            var elencoFile = fileMover.obj.elencoFiles_FI("*.txt");

            foreach (var file in elencoFile)
            {
                // Only *.txt files created more than two days ago are zipped and then deleted.
                if (file.CreationTime < DateTime.Now.AddDays(-2))
                {
                    fileMover.obj.zippaSingoloFile(file);
                    fileMover.obj.eliminaFile(file);
                }
            }
            // cancella ancora i più vecchi...
            while (fileMover.obj.totalMb() > _logMaxMb)
            {
                fileMover.obj.deleteOldest();
            }
        }

        /// <summary>
        /// Delete oldest file immediately (no default remove due an error)
        /// supposed to be run only when > MaxDirSize!
        /// </summary>
        /// <param name="_di"></param>
        protected void deleteOldest(DirectoryInfo _di)
        {
            FileInfo[] AllFiles = _di.GetFiles();
            //gets the date of current time
            DateTime CurrTime = DateTime.Now;
            string tmpFileName = "";
            foreach (FileInfo CurrFile in AllFiles)
            {
                // Keeps the file with the earliest CreationTime in this directory, subfolders
                // excluded.
                if (CurrFile.CreationTime < CurrTime)
                {
                    tmpFileName = CurrFile.FullName;
                    CurrTime = CurrFile.CreationTime;
                }
            }
            FileInfo OldestFile = new FileInfo(tmpFileName);
            OldestFile.Delete();
        }
    }

    public static class Log
    {
        static Log()
        {
            // Existing loggers are reconfigured before Instance is fetched. Keep this order.
            NLog.LogManager.ReconfigExistingLoggers();   // questa riga è importante
            Instance = NLog.LogManager.GetCurrentClassLogger();
        }

        public static NLog.Logger Instance { get; private set; }
    }
}
