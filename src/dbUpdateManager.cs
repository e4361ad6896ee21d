/*
 * Brings a SQL Server database up to a given revision by running numbered script files one after
 * another. Each file is fetched through fileMover from the directory fixed at construction, split
 * into batches at "GO" line endings, and run batch by batch on one connection. The run stops at
 * the first file that fails. Separate helpers test whether a database exists by opening a
 * connection to it, and create one with CREATE DATABASE.
 */
using System.Data.SqlClient;
using System;
using static CyraVo.logger;

namespace CyraVo
{
    public class dbUpdateManager
    {
        protected SqlConnection conn;
        protected string _connString;
        protected string _sqlScriptDir;
        protected string _sqlFileFormat;

        /// <summary>
        /// If getFilePath throws, the raw sqlDir is kept as the script directory. sqlFileFormat
        /// takes the database name as {0} and the revision as {1}.
        /// </summary>
        public dbUpdateManager(string connectionString, string sqlDir, string sqlFileFormat)
        {
            _sqlFileFormat = sqlFileFormat;
            _connString = connectionString;
            try
            {
                _sqlScriptDir = CyravoStrings.getFilePath(sqlDir);
            }
            catch
            {
                _sqlScriptDir = sqlDir;
            }
        }

        /// <summary>
        /// carica ed esegue lo SQL in giusto ordine
        /// </summary>
        /// <param name="nomeFile"></param>
        public bool execSql(string nomeFile, int timeout)
        {
            bool valRit = false;
            // Each call replaces the conn field and disposes it in finally. fileMover's directory
            // is set before the download because scaricaFileString reads from it.
            conn = new SqlConnection(_connString);

            // setup dir locale
            fileMover.obj.setDirectory(_sqlScriptDir);

            // carica istruzioni SQL e splitta per GO\r\n
            string fileSql = (fileMover.obj.scaricaFileString(nomeFile))?.Replace("???", "");

            // No transaction is used, so batches that ran before a failing one stay applied. Null
            // file content fails at IndexOf and ends here as false.
            try
            {
                conn.Open();
                logger.lg.scriviLog(string.Format("Inizio esecuzione comandl SQL del file {0}", nomeFile), tipoLog.INFO);
                DateTime t0 = DateTime.Now;

                // ora eseguo SQL "semplice" con cmd...
                SqlCommand cmd = conn.CreateCommand();

                // cut and paste ricavando ogni singolo statement per eseguirlo in batch...
                string cmdLine = "";
                // Each loop cuts one batch. For "A\r\nGO\r\nB", posTemp is 3, cmdLine is "A\r\n"
                // and the remainder is "\r\nB", since only "GO" is skipped.
                int posTemp = fileSql.IndexOf("GO\r\n");
                while (posTemp != -1)
                {
                    cmdLine = fileSql.Substring(0, posTemp);
                    fileSql = fileSql.Substring(posTemp + 2, fileSql.Length - posTemp - 2);
                    cmd.CommandText = cmdLine;
                    // CommandTimeout is in seconds and applies to every batch.
                    cmd.CommandTimeout = timeout;
                    cmd.ExecuteNonQuery();

                    // cerco fine brano...
                    posTemp = fileSql.IndexOf("GO\r\n");
                }
                // ultimo brano, senza GO o con GO senza fine riga
                cmdLine = fileSql.TrimEnd();
                // Handles a final GO with no line break. "B\r\nGO" loses its last two characters
                // and becomes "B\r\n", which is then run.
                if (cmdLine == "GO" || cmdLine.EndsWith("\nGO"))
                {
                    cmdLine = cmdLine.Remove(cmdLine.Length - 2);
                }
                // A trailing remainder that is only whitespace is not sent to the server.
                if (cmdLine.Trim() != "")
                {
                    cmd.CommandText = cmdLine;
                    cmd.CommandTimeout = timeout;
                    cmd.ExecuteNonQuery();
                }
                logger.lg.scriviLog(string.Format("Completata esecuzione SQL {0} in {1} msec", nomeFile, (DateTime.Now.Subtract(t0)).TotalMilliseconds), tipoLog.INFO);
                valRit = true;
            }
            catch (Exception exc)
            {
                // Any failure, whether opening, splitting or executing, is logged with the file
                // name and turns the result into false without rethrowing.
                logger.lg.scriviLog(string.Format("Errore durante l'esecuzione SQL {0}, errore \n\r {1}", nomeFile, exc), tipoLog.EXCEPTION);
            }
            finally
            {
                if (conn != null)
                {
                    try
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                    catch (Exception exc)
                    {
                        logger.lg.scriviLog(string.Format("Errore durante la chiusura della connessione, errore:\n\r {0}", exc), tipoLog.EXCEPTION);
                    }
                }
            }

            return valRit;
        }

        /// <summary>
        /// aggiorna un DB fino alla rev richiesta...
        /// </summary>
        /// <param name="nomeDB"></param>
        /// <param name="revTo"></param>
        /// <returns></returns>
        public bool updateDbToRev(string nomeDB, int revFrom, int revTo, int timeout)
        {
            // The loop covers revFrom through revTo inclusive and stops after the first false. If
            // revFrom is greater than revTo, nothing runs and the result is true.
            bool valRit = true;


            // ciclo su tutte le REV DA A, fermandosi alla prima che fallisce
            for (int rev = revFrom; rev < revTo + 1 && valRit; rev++)
            {
                // scarica SQL da eseguire...
                valRit &= execSql(string.Format(_sqlFileFormat, nomeDB, rev), timeout);
            }

            return valRit;
        }

        /// <summary>
        /// Any exception while connecting, including a bad connection string, gives false. Pooling
        /// is off so the probe connection is not kept in a pool.
        /// </summary>
        public bool checkDbExisting(string dbname, string connectionString)
        {
            bool valRit = false;
            // il DB esiste se ci si può collegare
            try
            {
                using (SqlConnection connDb = new SqlConnection(new SqlConnectionStringBuilder(connectionString) { InitialCatalog = dbname, Pooling = false }.ConnectionString))
                {
                    connDb.Open();
                    valRit = true;
                }
            }
            catch { }
            return valRit;
        }

        /// <summary>
        /// Connects with the given connection string as passed. Errors are logged and reported as
        /// false.
        /// </summary>
        public bool createDb(string dbname, string connectionString)
        {
            bool valRit = false;
            try
            {
                using (SqlConnection connDb = new SqlConnection(connectionString))
                {
                    connDb.Open();
                    new SqlCommand(string.Format("CREATE DATABASE {0}", dbname), connDb).ExecuteNonQuery();
                    valRit = true;
                }
            }
            catch (Exception exc)
            {
                logger.lg.scriviLog(string.Format("Errore durante la creazione del DB {0}, errore \n\r {1}", dbname, exc), tipoLog.EXCEPTION);
            }
            return valRit;
        }
    }
}
