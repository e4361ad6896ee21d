using System;
using System.IO;
using System.Net;
using System.Data;
using System.Web;
using System.Text;
using System.Diagnostics;
using static CyraVo.DataLayer_generic;
using static CyraVo.logger;
using ICSharpCode.SharpZipLib.Zip;

namespace CyraVo
{
    /// <summary>
    /// Classe che si occupa di manipolare il file system
    /// </summary>
    public class fileMover
    {
        #region attributi
        /// <summary>
        ///  directory di lavoro virtuale
        /// </summary>
        protected string _workPath = null;
        /// <summary>
        /// Web client per caricare file da web
        /// </summary>
        public WebClient WebCli = null;
        /// <summary>
        /// oggetto singleton
        /// </summary>
        public static fileMover obj = new fileMover();
        #endregion

        #region metodi
        /// <summary>
        /// verifica se il path termini con \ o /, nel caso in cui non sia cosi lo aggiunge
        /// </summary>
        /// <param name="_path"></param>
        /// <returns></returns>
        protected string verDir(string _path)
        {
            // The folder is resolved as a physical path (absPath true) and created when absent, so
            // every caller of verDir gets an existing directory as a side effect.
            DirectoryInfo work_dir = getDirectoryInfo(_path, true);
            if (!work_dir.Exists)
                work_dir.Create();

            // A trailing separator lets callers append a file name directly, as muoviFile and
            // copiaFile do: "out" becomes "out/", while "out/" and "out\" are returned unchanged.
            if ((!_path.EndsWith("/")) && (!_path.EndsWith("\\")))
                _path = _path + "/";

            return _path;
        }//verDir


        /// <summary>
        /// Converte un array di oggetti in una tabella di files
        /// </summary>
        /// <param name="_files"></param>
        /// <returns></returns>
        private static filesDataTable tabellaFiles(FileInfo[] _files)
        {
            filesDataTable retVal = new filesDataTable();
            filesRow R;
            foreach (FileInfo fi in _files)
            {
                R = retVal.NewfilesRow();
                R.dataCreaz = fi.CreationTime;
                R.dataMod = fi.LastWriteTime;
                R.Nome = fi.Name;
                // Size is in thousands of bytes with integer division: a 2500-byte file shows 2,
                // and anything under 1000 bytes shows 0.
                R.size = fi.Length / 1000;
                retVal.AddfilesRow(R);
            }//foreach
            return retVal;
        }//tabellaFiles

        /// <summary>
        /// Metodo che imposta la directory come nome passato come parametro
        /// </summary>
        /// <param name="_path">path relativo</param>
        private void setDirs(string _path)
        {
            _workPath = _path;
        }//setDirs


        /// <summary>
        /// Metodo di costruzione
        /// </summary>
        /// <param name="_path">path relativo</param>
        /// <param name="_log">file di log</param>
        public fileMover(string _path, string _log)
        {
            setDirs(_path);
            WebCli = new WebClient();
        }//fileMover


        public fileMover()
        {
            WebCli = new WebClient();
        }


        /// <summary>
        /// Metodo che tornal'oggetto file info corrispondente
        /// </summary>
        /// <param name="_nomeFile">nome del file nella directory di lavoro</param>
        /// <returns></returns>
        private FileInfo getFileInfoByName(string _nomeFile)
        {
            try
            {
                // MapPath resolves the name against the web application. It throws when there is
                // no current request (HttpContext.Current is null) or the path is already
                // physical, and the catch then uses the combined path as it is.
                return (new FileInfo(HttpContext.Current.Server.MapPath(_workPath + "\\" + _nomeFile)));
            }
            catch (Exception e)
            {
                // Only this overload logs the fallback; the two-argument overload falls back
                // silently.
                lg.scriviLog(String.Format("Errore in recupero info file:{0}{1}", Environment.NewLine, e), tipoLog.EXCEPTION);
                return (new FileInfo(_workPath + "\\" + _nomeFile));
            }
        }//getFileInfoByName

        /// <summary>
        /// Metodo che tornal'oggetto file info corrispondente
        /// </summary>
        /// <param name="_nomeFile">nome del file</param>
        /// <returns></returns>
        private FileInfo getFileInfoByName(string _path, string _nomeFile)
        {
            try
            {
                return (new FileInfo(HttpContext.Current.Server.MapPath(_path + "\\" + _nomeFile)));
            }
            catch
            {
                return (new FileInfo(_path + "\\" + _nomeFile));
            }
        }//getFileInfoByName


        /// <summary>
        /// Metodo che tornal'oggetto file info corrispondente
        /// </summary>
        /// <param name="_nomeFile">nome del file</param>
        /// <param name="absPath">percorso assoluto o relativo</param>
        /// <returns></returns>
        private FileInfo getFileInfoByName(string _path, string _nomeFile, bool absPath)
        {
            FileInfo retVal = null;

            if (absPath)
            {
                // With absPath true the path never goes through MapPath, so _path must already be
                // physical.
                retVal = new FileInfo(_path + "\\" + _nomeFile);
            }
            else
            {
                retVal = getFileInfoByName(_path, _nomeFile);
            }

            return retVal;
        }//getFileInfoByName

        /// <summary>
        /// Metodo che tornal'oggetto DirectoryInfo di lavoro
        /// </summary>
        /// <returns>DirectoryInfo</returns>
        private DirectoryInfo getDirectoryInfo()
        {
            try
            {
                // Same fallback as getFileInfoByName: outside a request, or after
                // setDirectoryMapPath stored a physical path, _workPath is used directly.
                return (new DirectoryInfo(HttpContext.Current.Server.MapPath(_workPath)));
            }
            catch
            {
                return (new DirectoryInfo(_workPath));
            }
        }//getDirectoryInfo


        /// <summary>
        /// Metodo che restituisce l'oggetto DirectoryInfo di una directory
        /// </summary>
        /// <param name="path">path</param>
        /// <param name="absPath">path assoluto on meno</param>
        /// <returns>oggetto DirectoryInfo o null in caso di errore</returns>
        private DirectoryInfo getDirectoryInfo(string path, bool absPath)
        {
            DirectoryInfo retval = null;
            if (absPath)
                retval = new DirectoryInfo(path);
            else
            {
                try
                {
                    retval = new DirectoryInfo(HttpContext.Current.Server.MapPath(path));
                }
                catch
                {
                    retval = new DirectoryInfo(path);
                }
            }

            return retval;
        }//getDirectoryInfo


        /// <summary>
        /// Metodo che legge tutta la stream passata come parametro e la ritorna sotto forma di array di byte
        /// </summary>
        /// <param name="stream">stream da leggere</param>
        /// <param name="initialLength">dimensione iniziale dell'array</param>
        /// <returns></returns>
        public static byte[] ReadFully(Stream stream, int initialLength)
        {
            // If we've been passed an unhelpful initial length, just
            // use 32K.
            if (initialLength < 1)
            {
                // The buffer starts at 32 KB when the caller gives no useful size; scaricaFile
                // always passes -1.
                initialLength = 32768;
            }

            byte[] buffer = new byte[initialLength];
            int read = 0;

            int chunk;
            // Each Read fills only the free tail of the buffer, starting at offset read.
            while ((chunk = stream.Read(buffer, read, buffer.Length - read)) > 0)
            {
                read += chunk;

                // If we've reached the end of our buffer, check to see if there's
                // any more information
                if (read == buffer.Length)
                {
                    // A full buffer does not prove the stream has ended, so one extra byte is
                    // probed, and if it exists the buffer doubles. Example: a 40000-byte file with
                    // the 32768 default fills the buffer, the probe finds a byte, the buffer grows
                    // to 65536, the remaining 7231 bytes arrive, and the result is trimmed to
                    // 40000.
                    int nextByte = stream.ReadByte();

                    // End of stream? If so, we're done
                    if (nextByte == -1)
                    {
                        // On an exact fit, a stream of exactly buffer.Length bytes returns the
                        // buffer itself without the final copy.
                        return buffer;
                    }

                    // Nope. Resize the buffer, put in the byte we've just
                    // read, and continue
                    byte[] newBuffer = new byte[buffer.Length*2];
                    Array.Copy(buffer, newBuffer, buffer.Length);
                    // The probed byte goes at index read, right after the copied data, before read
                    // is advanced.
                    newBuffer[read] = (byte) nextByte;
                    buffer = newBuffer;
                    read++;
                }
            }

            // Buffer is now too big. Shrink it.
            byte[] ret = new byte[read];
            Array.Copy(buffer, ret, read);
            return ret;
        }//ReadFully


        /// <summary>
        /// Metodo che crea la directory di lavoro
        /// </summary>
        /// <returns>DirectoryInfo</returns>
        public DirectoryInfo checkDir()
        {
            // Every listing, deleting and zipping method goes through here, so they all create the
            // working folder if it is missing.
            DirectoryInfo work_dir = getDirectoryInfo();
            if (!work_dir.Exists)
                work_dir.Create();

            return work_dir;
        }//checkDir

        /// <summary>
        /// Metodo che restituisce l'elenco dei file della directory in ingresso
        /// </summary>
        /// <param name="directory">nome della directory da esplorare</param>
        /// <returns>datatable dei files</returns>
        public filesDataTable elencoFilesDir(string directory)
        {
            // The new directory stays in _workPath for all later calls on this instance, including
            // the shared obj.
            _workPath = directory;
            return elencoFiles();
        }//elencoFilesDir

        /// <summary>
        /// Metodo che restituisce l'elenco dei file della directory di lavoro
        /// </summary>
        /// <returns>datatable dei files</returns>
        public filesDataTable elencoFiles()
        {
            return tabellaFiles(checkDir().GetFiles());
        }//elencoFiles

        /// <summary>
        /// Metodo che restituisce l'elenco dei file per un determinato filtro
        /// </summary>
        /// <param name="_param">Stringa del filtro</param>
        /// <returns>datatable dei files</returns>
        public filesDataTable elencoFiles(string _param)
        {
            // _param is a GetFiles search pattern with * and ? wildcards, such as "*.csv", not a
            // regular expression.
            return tabellaFiles(checkDir().GetFiles(_param));
        }//elencoFiles

        /// <summary>
        /// Metodo che restituisce l'elenco dei file nella directory di lavoro
        /// </summary>
        /// <returns>array di FileInfo</returns>
        public FileInfo[] elencoFiles_FI()
        {
            return checkDir().GetFiles();
        }//elencoFiles_FI

        /// <summary>
        /// Metodo che restituisce l'elenco dei file nella directory di lavoro in base al filtro passato
        /// </summary>
        /// <returns>array di FileInfo</returns>
        public FileInfo[] elencoFiles_FI(string _param)
        {
            return checkDir().GetFiles(_param);
        }//elencoFiles_FI

        /// <summary>
        /// Metodo che elimina la directory di lavoro e tutti i suoi file
        /// </summary>
        /// <returns>true se presente e cestinata, false altrimenti</returns>
        public bool eliminaDir()
        {
            // checkDir creates the folder first, so a missing folder is created and then deleted,
            // and the call still returns true.
            DirectoryInfo dir = checkDir();
            bool retVal = false;
            try
            {
                // The recursive delete also removes subfolders. Any failure, such as a locked file
                // or missing permissions, is swallowed and reported only as false.
                dir.Delete(true);
                retVal = true;
            }
            catch
            { }

            return retVal;
        }//eliminaDir

        /// <summary>
        /// Metodo che elimina tutti i file del tipo *nomeCercato* contenuti nella work directory 
        /// </summary>
        /// <param name="nomeCercato">parte del nome dei file da cestinare</param>
        /// <returns>true se tutto va ok altrimenti false</returns>
        public bool svuotaDir(string nomeCercato)
        {
            bool retVal = false;
            // The argument is used unchanged as the search pattern, so callers must include the
            // wildcards themselves, e.g. "*report*".
            foreach (FileInfo fi in this.elencoFiles_FI(nomeCercato))
            {
                this.eliminaFile(fi.Name);
                // True means at least one file matched, not that every delete succeeded; the
                // result of eliminaFile is ignored.
                retVal = true;
            }
            return retVal;
        }//svuotaDir

        /// <summary>
        /// Metodo che verifica se un file esiste
        /// </summary>
        /// <param name="_nomeFile">nome del file nella directory di lavoro</param>
        /// <returns>true se esiste, false altrimenti</returns>
        public bool fileExist(string _nomeFile)
        {
            // A missing file is logged at INFO level and is not treated as an error.
            bool retVal = getFileInfoByName(_nomeFile).Exists;
            if (!retVal)
            {
                lg.scriviLog(
                    String.Format(
                        "Attenzione: non e' stato possibile trovare il file!{0}wrkDir:{1}{0}file:{2}",
                        Environment.NewLine,
                        _workPath,
                        _nomeFile), tipoLog.INFO);
            }
            return retVal;
        }//fileExist

        /// <summary>
        /// Metodo che verifica se un file esiste
        /// </summary>
        /// <param name="_nomeFile">nome del file nella directory di lavoro</param>
        /// <returns>true se esiste, false altrimenti</returns>
        public bool fileExist(string _path, string _nomeFile)
        {
            bool retVal = getFileInfoByName(_path, _nomeFile).Exists;
            if (!retVal)
            {
                lg.scriviLog(
                    String.Format(
                        "Attenzione: non e' stato possibile trovare il file!{0}path:{1}{0}file:{2}",
                        Environment.NewLine,
                        _path,
                        _nomeFile), tipoLog.INFO);
            }
            return retVal;
        }//fileExist

        /// <summary>
        /// Metodo che cestina il file ricevuto come parametro
        /// </summary>
        /// <param name="_nomeFile"></param>
        /// <returns>true se ok,false altrimenti</returns>
        public bool eliminaFile(string _nomeFile)
        {
            FileInfo _f = getFileInfoByName(_nomeFile);
            bool retVal = false;
            try
            {
                // FileInfo.Delete does not throw for a file that does not exist, so a missing file
                // also yields true; only real failures give false.
                _f.Delete();
                retVal = true;
            }
            catch
            { }
            return retVal;
        }//elminaFile

        /// <summary>
        /// Metodo che cestina il file ricevuto come parametro
        /// </summary>
        /// <param name="_fi"></param>
        /// <returns>true se ok,false altrimenti</returns>
        public bool eliminaFile(FileInfo _fi)
        {
            bool retVal = false;
            try
            {
                _fi.Delete();
                retVal = true;
            }
            catch
            { }
            return retVal;
        }//elminaFile

        /// <summary>
        /// Metodo che recupera il FileInfo del file in question e ne scarica il contenuto sotto forma di byte []
        /// </summary>
        /// <param name="_nomeFile">nome del file da recuperare</param>
        /// <returns>null se non presente, byte[] altrimenti</returns>
        public byte[] scaricaFile(string _nomeFile)
        {
            FileInfo _f = getFileInfoByName(_nomeFile);
            // Null signals a missing file; an empty file yields an empty array.
            if (_f.Exists)
            {
                var fs = _f.OpenRead();
                // -1 selects the 32 KB starting buffer in ReadFully.
                byte[] retVal = ReadFully(fs, -1);
                fs.Close();
                return retVal;
            }
            else return null;
        }//scaricaFile

        /// <summary>
        /// Metodo che recupera il FileInfo del file in question e ne scarica il contenuto sotto forma di string
        /// </summary>
        /// <param name="_nomeFile">nome del file da recuperare</param>
        /// <returns>string con il contenuto del file</returns>
        public string scaricaFileString(string _nomeFile)
        {
            byte[] contenuto = scaricaFile(_nomeFile);
            // The bytes are decoded as UTF-8; a byte-order mark at the start of the file stays in
            // the string as U+FEFF.
            return contenuto == null ? null : byteToStr(contenuto);
        }//scaricaFile


        /// <summary>
        /// Metodo che salva un file con nome e dati buffer ricevuti come parametri
        /// </summary>
        /// <param name="_nomeFile">nome del file da creare</param>
        /// <param name="_fileBuffer">buffer del file in byte[]</param>
        /// <returns>true se tutto ok false altrimenti</returns>
        public bool salvaFileBuffer(string _path, string _nomeFile, byte[] _fileBuffer)
        {
            // Side effect: this overload also switches the working directory for all later calls
            // on the instance.
            _workPath = _path;

            // The folder is checked as a physical path, while the file itself is resolved through
            // MapPath first and falls back to the raw path.
            DirectoryInfo work_dir = getDirectoryInfo(_path,true);
            if (!work_dir.Exists)
                work_dir.Create();

            FileInfo _f = getFileInfoByName(_path,_nomeFile);
            Stream output = null;

            // An existing file is opened with Truncate, so shorter content leaves no trailing
            // bytes from the old file.
            if (!_f.Exists)
            {
                output = _f.Create();
            }
            else { output = _f.Open(FileMode.Truncate, FileAccess.Write); }

            // Exceptions here, such as a null buffer or I/O errors, propagate to the caller;
            // whenever the method returns, it returns true.
            output.Write(_fileBuffer, 0, _fileBuffer.Length);
            output.Flush();
            output.Close();
            return true;
        }//salvaFileBuffer
        /// <summary>
        /// Metodo che salva un file con nome e dati buffer ricevuti come parametri
        /// </summary>
        /// <param name="_nomeFile">nome del file da creare</param>
        /// <param name="_fileBuffer">buffer del file in byte[]</param>
        /// <returns>true se tutto ok false altrimenti</returns>
        public bool salvaFileBuffer(string _nomeFile, byte[] _fileBuffer)
        {
            // Uses the working directory and creates it if it is missing, with the same MapPath
            // fallback as the other lookups.
            DirectoryInfo work_dir = getDirectoryInfo();
            if (!work_dir.Exists)
                work_dir.Create();

            FileInfo _f = getFileInfoByName(_nomeFile);
            Stream output = null;

            if (!_f.Exists)
            {
                output = _f.Create();
            }
            else { output = _f.Open(FileMode.Truncate, FileAccess.Write); }

            output.Write(_fileBuffer, 0, _fileBuffer.Length);
            output.Flush();
            output.Close();
            return true;
        }//salvaFileBuffer


        /// <summary>
        /// Metodo che salva un file con nome e dati buffer ricevuti come parametri
        /// </summary>
        /// <param name="_path">directory di destinazione</param>
        /// <param name="_nomeFile">nome del file da creare</param>
        /// <param name="_fileString">buffer del file in string</param>
        /// <returns>true se tutto ok false altrimenti</returns>
        public bool salvaFileString(string _path, string _nomeFile, string _fileString)
        {
            return salvaFileBuffer(_path, _nomeFile, strToByte(_fileString));
        }//salvaFileBuffer

        /// <summary>
        /// Metodo che salva un file con nome e dati buffer ricevuti come parametri
        /// </summary>
        /// <param name="_nomeFile">nome del file da creare</param>
        /// <param name="_fileString">buffer del file in string</param>
        /// <returns>true se tutto ok false altrimenti</returns>
        public bool salvaFileString(string _nomeFile, string _fileString)
        {
            return salvaFileBuffer(_nomeFile, strToByte(_fileString));
        }//salvaFileBuffer


        protected byte[] strToByte(string _val)
        {
            // GetBytes never writes a byte-order mark, so saved files start directly with the
            // content.
            return new UTF8Encoding(false).GetBytes(_val);
        }

        protected string byteToStr(byte[] _array)
        {
            return new UTF8Encoding(false).GetString(_array);
        }


        /// <summary>
        /// Metodo che muove un file da una directory ad un'altra
        /// </summary>
        /// <param name="_pathFrom">Path di origine</param>
        /// <param name="_pathTo">Path di destinazione</param>
        /// <param name="_nomeFile">nome del file da muovere</param>
        /// <returns>true se tutto ok false altrimenti</returns>
        public bool muoviFile(string _pathFrom, string _pathTo, string _nomeFile)
        {
            bool retVal = false;

            // Both folders are created if missing and end with "/", so the target is simply
            // _pathTo + _nomeFile.
            _pathTo = verDir(_pathTo);
            _pathFrom = verDir(_pathFrom);

            // The source is taken as a physical path (absPath true), unlike in copiaFile, which
            // tries MapPath first.
            FileInfo _f1 = getFileInfoByName(_pathFrom, _nomeFile, true);

            try
            {
                // The file is copied with overwrite and then deleted. If the copy fails, the
                // source is untouched; if only the delete fails, the file exists in both places
                // and false is returned.
                _f1.CopyTo(_pathTo + _nomeFile, true);
                _f1.Delete();
                retVal = true;
            }
            catch (Exception e)
            {
                // Errors go to the console, not to the application log.
                Console.WriteLine("{0} Exception caught.", e);
            }

            return retVal;
        }//muoviFile


        /// <summary>
        /// Metodo che copia un file da una directory ad un'altra
        /// </summary>
        /// <param name="_pathFrom">Path di origine</param>
        /// <param name="_pathTo">Path di destinazione</param>
        /// <param name="_nomeFile">nome del file da copiare</param>
        /// <returns>true se tutto ok false altrimenti</returns>
        public bool copiaFile(string _pathFrom, string _pathTo, string _nomeFile)
        {
            bool retVal = false;
            _pathFrom = verDir(_pathFrom);
            _pathTo = verDir(_pathTo);

            // The source is resolved through MapPath with a physical-path fallback. The
            // destination is _pathTo as returned by verDir, without MapPath.
            FileInfo _f1 = getFileInfoByName(_pathFrom, _nomeFile);

            try
            {
                _f1.CopyTo(_pathTo + _nomeFile, true);
                retVal = true;
            }
            catch (Exception e)
            {
                Console.WriteLine("{0} Exception caught.", e);
            }

            return retVal;
        }//copiaFile


        /// <summary>
        /// Metodo che copia un file da una directory ad un'altra
        /// </summary>
        /// <param name="_pathFrom">Path di origine</param>
        /// <param name="_pathTo">Path di destinazione</param>
        /// <param name="_nomeFileOrig">nome del file da copiare</param>
        /// <param name="_nomeFileDest">nome del file di destinazione</param>
        /// <returns>true se tutto ok false altrimenti</returns>
        public bool copiaFile(string _pathFrom, string _pathTo, string _nomeFileOrig, string _nomeFileDest)
        {
            bool retVal = false;

            _pathFrom = verDir(_pathFrom);
            _pathTo = verDir(_pathTo);

            FileInfo _f1 = getFileInfoByName(_pathFrom, _nomeFileOrig);

            try
            {
                // The first attempt maps the destination as a virtual path. If that fails (no
                // request, or a physical path), the raw path is tried, so a single call can print
                // two exceptions.
                _f1.CopyTo(HttpContext.Current.Server.MapPath(_pathTo) + _nomeFileDest, true);
                retVal = true;
            }
            catch (Exception e)
            {
                Console.WriteLine("{0} Exception caught.", e);
                try
                {
                    _f1.CopyTo(_pathTo + _nomeFileDest, true);
                    retVal = true;
                }
                catch (Exception e2)
                {
                    Console.WriteLine("{0} Exception caught.", e2);
                }
            }

            return retVal;
        }//copiaFile

        /// <summary>
        /// Metodo che imposta la directory come nome passato come parametro
        /// </summary>
        /// <param name="_path">path relativo</param>
        public void setDirectory(string _path)
        {
            setDirs(_path);
        }//setDirectory


        /// <summary>
        /// Metodo che imposta la directory come nome passato come parametro ed il nome del log file
        /// </summary>
        /// <param name="_path">path relativo</param>
        /// <param name="_log">file di log</param>
        public void setDirectory(string _path, string _log)
        {
            setDirs(_path);
        }//setDirectory

        /// <summary>
        /// Metodo che imposta la directory come nome passato come parametro
        /// </summary>
        /// <param name="_path">path fisico della directory</param>
        public void setDirectoryMapPath(string _path)
        {
            // Stores the mapped physical path, so later MapPath calls on it fail and the fallbacks
            // use it directly. This needs a current HTTP request and throws without one.
            setDirs(HttpContext.Current.Server.MapPath(_path));
        }//setDirectory


        /// <summary>
        /// Metodo per eseguire un comando esterno
        /// </summary>
        /// <param name="workDir">directory di partenza</param>
        /// <param name="Command">Comando completo di parametri</param>
        /// <param name="Timeout">Timeout in msec</param>
        /// <returns></returns>
        public static int ExecuteCommand(string workDir, string Command, int Timeout)
        {
            ProcessStartInfo ProcessInfo;
            Process Process;

            ProcessInfo = infoComando(Command);
            ProcessInfo.CreateNoWindow = false;
            // With shell execute, Command may name a program or a document the shell can open;
            // output cannot be redirected.
            ProcessInfo.UseShellExecute = true;
            ProcessInfo.WorkingDirectory = workDir;

            Process = Process.Start(ProcessInfo);
            // -1 se il comando è ancora in corso allo scadere del timeout
            int ExitCode = Process.WaitForExit(Timeout) ? Process.ExitCode : -1;
            // Close only releases the handle, so a process that timed out keeps running. A Timeout
            // of -1 waits without limit.
            Process.Close();

            return ExitCode;
        }

        /// <summary>
        /// Metodo per eseguire un comando esterno
        /// </summary>
        /// <param name="workDir">directory di partenza</param>
        /// <param name="Command">Comando completo di parametri</param>
        /// <param name="Timeout">Timeout in msec</param>
        public static void LaunchCommand(string workDir, string Command, int Timeout)
        {

            ProcessStartInfo ProcessInfo;
            Process Process;

            ProcessInfo = infoComando(Command);
            ProcessInfo.CreateNoWindow = false;
            ProcessInfo.UseShellExecute = true;
            ProcessInfo.WorkingDirectory = workDir;

            // Fire and forget: the process is neither awaited nor closed here.
            Process = Process.Start(ProcessInfo);
        }

        /// <summary>
        /// separa il programma (tra virgolette se ha spazi) dai suoi parametri
        /// </summary>
        /// <param name="Command">Comando completo di parametri</param>
        private static ProcessStartInfo infoComando(string Command)
        {
            // Example: "\"my tools\run.exe\" -a b" gives program "my tools\run.exe" and arguments
            // "-a b", and "ping -n 3 host" gives "ping" and "-n 3 host". A quoted command with no
            // closing quote takes the whole rest as the program.
            string[] parti = Command.StartsWith("\"") ? Command.Substring(1).Split(new[] { '"' }, 2) : Command.Split(new[] { ' ' }, 2);
            return new ProcessStartInfo(parti[0], parti.Length > 1 ? parti[1].Trim() : "");
        }


        /// <summary>
        /// Metodo che scarica file da web
        /// </summary>
        /// <param name="urlFile">url del file sorgente</param>
        /// <param name="nomeDest">nome del file da salvare</param>
        public void scaricaFileFromWeb(string urlFile, string nomeDest)
        {
            // DefaultCredentials sends the identity the process runs under to the server.
            this.WebCli.Credentials = CredentialCache.DefaultCredentials;
            // There is no MapPath here, so _workPath must already be a physical folder, for
            // example one set with setDirectoryMapPath. An existing file of that name is
            // overwritten.
            this.WebCli.DownloadFile(urlFile, String.Format("{0}\\{1}",_workPath,nomeDest));
        }//leggiFileFromWeb
        #endregion

        #region zip
        /// <summary>
        /// Metodo che zippa un singolo file
        /// </summary>
        /// <param name="_nomeFile">nome del file da zippare</param>
        /// <returns>true se e' tutto ok</returns>
        public bool zippaSingoloFile(string _nomeFile)
        {
            bool retVal = false;
            FileInfo work_fi = getFileInfoByName(_nomeFile);
            // The archive sits next to the source with ".zip" appended: "report.csv" becomes
            // "report.csv.zip".
            string outFile = String.Format("{0}.zip", work_fi.FullName);
            try
            {
                using (ZipOutputStream zipOutputStream = new ZipOutputStream(File.Create(outFile)))
                {
                    // Compression level on the SharpZipLib 0-9 scale; 5 is a middle setting
                    // between speed and size.
                    zipOutputStream.SetLevel(5);
                    byte[] buffer = new byte[4096];
                    // Only the file name is stored, without a folder. The entry time is the moment
                    // of zipping, not the time of the file.
                    ZipEntry entry = new ZipEntry(Path.GetFileName(work_fi.FullName));
                    entry.DateTime = DateTime.Now;
                    zipOutputStream.PutNextEntry(entry);
                    using (FileStream fs = File.OpenRead(work_fi.FullName))
                    {
                        int sourceBytes;
                        do
                        {
                            // The last pass writes zero bytes, and then the loop ends.
                            sourceBytes = fs.Read(buffer, 0, buffer.Length);
                            zipOutputStream.Write(buffer, 0, sourceBytes);
                        } while (sourceBytes > 0);
                    }
                    // Finish writes the zip central directory, without which the archive cannot be
                    // opened.
                    zipOutputStream.Finish();
                    zipOutputStream.Close();
                }
                retVal = true;
            }
            catch
            {
            }
            // Any failure returns false; a partly written .zip already made by File.Create is left
            // on disk.
            return retVal;
        }//zippaSingoloFile

        /// <summary>
        /// Metodo che zippa un singolo file
        /// </summary>
        /// <param name="_fi">fileinfo del file da zippare</param>
        /// <returns>true se e' tutto ok</returns>
        public bool zippaSingoloFile(FileInfo _fi)
        {
            bool retVal = false;
            // Same as the name-based overload but for any FileInfo, so the archive goes next to
            // _fi, wherever it is.
            string outFile = String.Format("{0}.zip", _fi.FullName);
            try
            {
                using (ZipOutputStream zipOutputStream = new ZipOutputStream(File.Create(outFile)))
                {
                    zipOutputStream.SetLevel(5);
                    byte[] buffer = new byte[4096];
                    ZipEntry entry = new ZipEntry(Path.GetFileName(_fi.FullName));
                    entry.DateTime = DateTime.Now;
                    zipOutputStream.PutNextEntry(entry);
                    using (FileStream fs = File.OpenRead(_fi.FullName))
                    {
                        int sourceBytes;
                        do
                        {
                            sourceBytes = fs.Read(buffer, 0, buffer.Length);
                            zipOutputStream.Write(buffer, 0, sourceBytes);
                        } while (sourceBytes > 0);
                    }
                    zipOutputStream.Finish();
                    zipOutputStream.Close();
                }
                retVal = true;
            }
            catch
            {
            }
            return retVal;
        }//zippaSingoloFile

        /// <summary>
        /// Metodo che zippa i file in una certa directory per espressione regolare
        /// </summary>
        /// <param name="regExp">espressione regolare</param>
        /// <param name="outZipFileName">nome del file zip in uscita</param>
        /// <returns>true se e' tutto ok</returns>
        public bool zippaFilesByRegExp(string regExp, string outZipFileName)
        {
            bool retVal = false;

            // The working folder is created if missing, and it also holds the output archive.
            DirectoryInfo work_dir = checkDir();

            // Every ".zip" is removed from the name and exactly one is appended, so "backup" and
            // "backup.zip" both give backup.zip.
            string outFile = String.Format("{0}/{1}.zip", work_dir.FullName, outZipFileName.Replace(".zip", ""));
            // Normalised so that the comparison below matches FullName despite the "/" used in
            // outFile.
            string outFullName = Path.GetFullPath(outFile);

            try
            {
                using (ZipOutputStream zipOutputStream = new ZipOutputStream(File.Create(outFile)))
                {
                    zipOutputStream.SetLevel(5);
                    byte[] buffer = new byte[4096];
                    ZipEntry entry;
                    // regExp is a GetFiles wildcard pattern, not a regular expression. The archive
                    // already exists when the list is taken, which is why it can appear in it.
                    foreach (FileInfo f in elencoFiles_FI(regExp))
                    {
                        // lo zip in uscita sta nella stessa cartella: non va in sé stesso
                        if (f.FullName == outFullName)
                        {
                            continue;
                        }
                        entry = new ZipEntry(Path.GetFileName(f.FullName));
                        entry.DateTime = DateTime.Now;
                        zipOutputStream.PutNextEntry(entry);
                        using (FileStream fs = File.OpenRead(f.FullName))
                        {
                            int sourceBytes;
                            do
                            {
                                sourceBytes = fs.Read(buffer, 0, buffer.Length);
                                zipOutputStream.Write(buffer, 0, sourceBytes);
                            } while (sourceBytes > 0);
                        }
                    }
                    zipOutputStream.Finish();
                    zipOutputStream.Close();
                }
                retVal = true;
            }
            catch(Exception e)
            {
                // Failures are logged and return false, and the partial archive stays on disk.
                lg.scriviLog(String.Format("Errore in creazione file zip con parametri {0} e {1}: {2}",regExp, outZipFileName, e));
            }
            return retVal;
        }//zippaFilesByRegExp

        /// <summary>
        /// Metodo che unzippa un file in una directory
        /// </summary>
        /// <param name="InputPathOfZipFile">path e nome file da unzippare</param>
        /// <returns>Esito elaborazione</returns>
        public static bool UnZipFile(string InputPathOfZipFile)
        {
            bool retVal = true;
            try
            {
                // A missing zip file extracts nothing and still returns true.
                if (File.Exists(InputPathOfZipFile) == true)
                {
                    // Entries are extracted into the folder that holds the zip.
                    String OutputPathOfFolder = Path.GetDirectoryName(InputPathOfZipFile);

                    using (ZipInputStream Zipinputstream = new ZipInputStream(File.OpenRead(InputPathOfZipFile)))
                    {
                        ZipEntry zipentry;
                        while ((zipentry = Zipinputstream.GetNextEntry()) != null)
                        {
                            if (zipentry.IsFile == true)
                            {
                                if (zipentry.Name != String.Empty)
                                {
                                    string outputfilepath = OutputPathOfFolder + "\\" + zipentry.Name;
                                    // Existing files are never overwritten, and entries whose path
                                    // resolves outside the folder, such as "..\x", are skipped.
                                    if (File.Exists(outputfilepath) == false && inCartella(OutputPathOfFolder, outputfilepath))
                                    {
                                        // File.Create does not create parent folders, so a file
                                        // entry in a subfolder needs an earlier directory entry.
                                        // Without one it throws, and the whole extraction stops
                                        // with false.
                                        using (FileStream streamwriter = File.Create(outputfilepath))
                                        {
                                            int size = 4096;
                                            byte[] data = new byte[size];
                                            while (true)
                                            {
                                                // Read returns data from the current entry only and
                                                // returns 0 at its end.
                                                size = Zipinputstream.Read(data, 0, data.Length);
                                                if (size > 0)
                                                {
                                                    streamwriter.Write(data, 0, size);
                                                }
                                                else
                                                {
                                                    break;
                                                }
                                            }
                                            streamwriter.Close();
                                        }
                                    }
                                }
                            }
                            else if (zipentry.IsDirectory == true)
                            {
                                string newdirectoryname = OutputPathOfFolder + "\\" + zipentry.Name;
                                if (Directory.Exists(newdirectoryname) == false && inCartella(OutputPathOfFolder, newdirectoryname))
                                    Directory.CreateDirectory(newdirectoryname);
                            }
                        }
                        Zipinputstream.Close();
                    }

                }
            }
            catch (Exception e)
            {
                retVal = false;
                lg.scriviLog(String.Format("Non sono riuscito ad unzippare: eccezione {0}", e), tipoLog.EXCEPTION);
            }

            return retVal;
        }//UnZipFile

        /// <summary>
        /// vero se il percorso (anche con .. o separatori \) resta dentro la cartella: le voci di uno zip
        /// che ne escono non si estraggono
        /// </summary>
        private static bool inCartella(string cartella, string percorso)
        {
            // Separators are unified before GetFullPath, so a "\" in entry names is honoured on
            // any platform.
            char sep = Path.DirectorySeparatorChar;
            // The trailing separator keeps "C:\data2\f" from counting as inside "C:\data".
            // Example: folder "C:\data" with entry "..\x.txt" resolves to "C:\x.txt", which fails
            // the check.
            string radice = Path.GetFullPath(cartella.Replace('\\', sep)).TrimEnd(sep) + sep;
            // StartsWith(string) is culture-sensitive and case-sensitive, so a path that differs
            // from the folder only in letter case counts as outside.
            return Path.GetFullPath(percorso.Replace('\\', sep)).StartsWith(radice);
        }

        /// <summary>
        /// Metodo che unzippa un singolo file da un file zip contenente n file
        /// </summary>
        /// <param name="InputPathOfZipFile">path e nome del file zip</param>
        /// <param name="file2unzip">path e nome file da estrarre</param>
        /// <returns></returns>
        public static bool UnZipSingleFile(string InputPathOfZipFile, string file2unzip)
        {
            bool retVal = true;
            try
            {
                if (File.Exists(InputPathOfZipFile) == true)
                {
                    String OutputPathOfFolder = Path.GetDirectoryName(InputPathOfZipFile);

                    using (ZipInputStream Zipinputstream = new ZipInputStream(File.OpenRead(InputPathOfZipFile)))
                    {
                        ZipEntry zipentry;
                        while ((zipentry = Zipinputstream.GetNextEntry()) != null)
                        {
                            if (zipentry.IsFile == true)
                            {
                                // The match against the entry name is exact and case-sensitive,
                                // including any folder prefix stored in the zip.
                                if (zipentry.Name == file2unzip)
                                {
                                    string outputfilepath = OutputPathOfFolder + "\\" + zipentry.Name;
                                    if (File.Exists(outputfilepath) == false && inCartella(OutputPathOfFolder, outputfilepath))
                                    {
                                        using (FileStream streamwriter = File.Create(outputfilepath))
                                        {
                                            int size = 4096;
                                            byte[] data = new byte[size];
                                            while (true)
                                            {
                                                size = Zipinputstream.Read(data, 0, data.Length);
                                                if (size > 0)
                                                {
                                                    streamwriter.Write(data, 0, size);
                                                }
                                                else
                                                {
                                                    break;
                                                }
                                            }
                                            streamwriter.Close();
                                        }
                                    }
                                }
                            }
                            else if (zipentry.IsDirectory == true)
                            {
                                // Directory entries are created for every folder in the archive,
                                // not only for the one holding file2unzip, and scanning continues
                                // after a match.
                                string newdirectoryname = OutputPathOfFolder + "\\" + zipentry.Name;
                                if (Directory.Exists(newdirectoryname) == false && inCartella(OutputPathOfFolder, newdirectoryname))
                                    Directory.CreateDirectory(newdirectoryname);
                            }
                        }
                        Zipinputstream.Close();
                    }

                }
            }
            catch (Exception e)
            {
                retVal = false;
                lg.scriviLog(String.Format("Non sono riuscito ad unzippare: eccezione {0}", e), tipoLog.EXCEPTION);
            }

            return retVal;
        }//UnZipFile


        /// <summary>
        /// Metodo che elimina un file
        /// </summary>
        /// <param name="PathOfFile2Delete">path e nome file da eliminare</param>
        /// <returns>Esito elaborazione</returns>
        public static bool deleteFile(string PathOfFile2Delete)
        {
            bool retVal = true;
            try
            {
                // A file that does not exist counts as success.
                if (File.Exists(PathOfFile2Delete))
                    File.Delete(PathOfFile2Delete);

            }
            catch (Exception e)
            {
                retVal = false;
                lg.scriviLog(String.Format("Non sono riuscito ad eliminare file: eccezione {0}", e), tipoLog.EXCEPTION);
            }
            return retVal;
        }//deleteFile
        #endregion
    
        #region altri metodi
        /// <summary>
        /// Metodo che ritorna il totale di megabyte di lavoro
        /// </summary>
        /// <returns></returns>
        public float totalMb()
        {
            // Only files directly in the working folder are summed; subfolders are not included.
            FileInfo[] fil = this.checkDir().GetFiles();
            float total = 0;

            foreach(FileInfo f in fil)
            {
                total += f.Length;
            }

            // Decimal megabytes are used: a total of 1,500,000 bytes gives 1.5.
            return total / 1000000;
        }//totalMb


        /// <summary>
        /// cestina i file più vecchi di una determinata data
        /// </summary>
        public void deleteOldest()
        {
            FileInfo[] fil = this.checkDir().GetFiles();
            // Starting from the current time means only files created before this instant qualify,
            // and the earliest CreationTime wins.
            DateTime time = DateTime.Now;
            string toBeDeleted = "";

            foreach (FileInfo f in fil)
            {
                // The comparison is strictly less-than, so on equal creation times the first file
                // listed is kept.
                if (f.CreationTime < time)
                {
                    toBeDeleted = f.Name;
                    time = f.CreationTime;
                }
            }

            // Only one file, the oldest, is deleted per call.
            this.eliminaFile(toBeDeleted);
        }//deleteOldest
        #endregion
    }//fileMover
}
