using System;
using System.Data.SqlClient;
using static CyraVo.DataLayer_generic;

namespace CyraVo
{
    /// <summary>
    /// Classe che gestisce la associazione tra log e note
    /// </summary>
    public class log2note
    {
        #region attributi
        /// <summary>
        /// All adapters are created in setupTA and share one connection string.
        /// </summary>
        protected DS_loggingTableAdapters.T_anagFiltroTableAdapter taAnagFilt = null;
        protected DS_loggingTableAdapters.T_anagRecordTableAdapter taAnagRec = null;
        protected DS_loggingTableAdapters.T_logRecordsTableAdapter taLogRec = null;
        protected DS_loggingTableAdapters.T_logUtenteTableAdapter taLogUt = null;
        public DS_loggingTableAdapters.v_logRecordsTableAdapter ta_vLogRec = null;
        public DS_loggingTableAdapters.v_logUtenteTableAdapter ta_vLogUt = null;
        #endregion

        #region properties
        #endregion

        #region metodi

        protected void setupConnectionString()
        {
            // The setting is read once when the singleton is built, so later changes to it are not
            // seen by l2n.
            string lConn = memLayer.ML.confReadString("LoggingConnectionString");
            taAnagFilt.Connection.ConnectionString = lConn;
            taAnagRec.Connection.ConnectionString = lConn;
            taLogRec.Connection.ConnectionString = lConn;
            taLogUt.Connection.ConnectionString = lConn;
            ta_vLogUt.Connection.ConnectionString = lConn;
            ta_vLogRec.Connection.ConnectionString = lConn;
        }

        /// <summary>
        /// Metodo di avvio classe
        /// </summary>
        private void setupTA()
        {
            taAnagFilt = new DS_loggingTableAdapters.T_anagFiltroTableAdapter();
            taAnagRec = new DS_loggingTableAdapters.T_anagRecordTableAdapter();
            taLogRec = new DS_loggingTableAdapters.T_logRecordsTableAdapter();
            taLogUt = new DS_loggingTableAdapters.T_logUtenteTableAdapter();
            ta_vLogRec = new DS_loggingTableAdapters.v_logRecordsTableAdapter();
            ta_vLogUt = new DS_loggingTableAdapters.v_logUtenteTableAdapter();
        }//setupTA

        /// <summary>
        /// The constructor is private, so the only instance is l2n, built during static
        /// initialisation. A failure here surfaces as a TypeInitializationException on first use of
        /// log2note.
        /// </summary>
        private log2note()
        {
            // Order matters: the adapters must exist before setupConnectionString sets their
            // connections.
            this.setupTA();
            this.setupConnectionString();
        }

        /// <summary>
        /// Metodo che ritorna la tabella log Eventi
        /// </summary>
        /// <returns></returns>
        public DS_logging.v_logRecordsDataTable tabLogEventi()
        {
            return ta_vLogRec.GetData();
        }//tabLogEventi

        /// <summary>
        /// Metodo che ritorna la tabella log Note
        /// </summary>
        /// <returns></returns>
        public DS_logging.v_logUtenteDataTable tabLogNote()
        {
            return ta_vLogUt.GetData();
        }//tabLogNote


        /// <summary>
        /// Metodo che ritorna la tabella log Eventi filtrata
        /// </summary>
        /// <returns></returns>
        public DS_logging.v_logRecordsDataTable tabLogEventi(string filtro)
        {
            return this.ta_vLogRec.getByFiltro(filtro);
        }//tabLogEventi

        /// <summary>
        /// Metodo che ritorna la tabella log Note
        /// </summary>
        /// <returns></returns>
        public DS_logging.v_logUtenteDataTable tabLogNote(string filtro)
        {
            return this.ta_vLogUt.getByFiltro(filtro);
        }//tabLogNote


        /// <summary>
        /// Metodo che ritorna tabella eventi logging da filtro ed ulteriore where
        /// </summary>
        /// <param name="filtro">filtro su log iniziale</param>
        /// <param name="_where">condizione where finale su datatable</param>
        /// <returns></returns>
        public DS_logging.v_logRecordsDataTable tabLogEventi(string filtro, string _where)
        {
            DS_logging.v_logRecordsDataTable retval = new DS_logging.v_logRecordsDataTable();
            // The whole filter result is loaded from the database, and _where is then applied in
            // memory using DataTable.Select expression syntax.
            foreach (DS_logging.v_logRecordsRow row in this.ta_vLogRec.getByFiltro(filtro).Select(_where))
            {
                retval.Addv_logRecordsRow(row);
            }//foreach
            return retval;
        }//tabLogEventi

        /// <summary>
        /// Metodo che ritorna tabella annotazioni da filtro ed ulteriore where
        /// </summary>
        /// <param name="filtro">filtro su log iniziale</param>
        /// <param name="_where">condizione where finale su datatable</param>
        /// <returns></returns>
        public DS_logging.v_logUtenteDataTable tabLogNote(string filtro, string _where)
        {
            DS_logging.v_logUtenteDataTable retval = new DS_logging.v_logUtenteDataTable();
            foreach (DS_logging.v_logUtenteRow row in this.ta_vLogUt.getByFiltro(filtro).Select(_where))
            {
                retval.Addv_logUtenteRow(row);
            }//foreach
            return retval;
        }//tabLogNote

        /// <summary>
        /// Metodo che ritorna la tabella eventi logging filtrata
        /// </summary>
        /// <returns></returns>
        public DS_logging.T_logUtenteDataTable tabLogUt(string filtro)
        {
                return this.taLogUt.getByFiltro(filtro);
        }//tabLogNote


        /// <summary>
        /// Metodo che inserisce un evento in tabella tramite stored
        /// </summary>
        /// <param name="_userEv">user dell'evento</param>
        /// <param name="_pagina">pagina nome del form o della pagina</param>
        /// <param name="_valOrig">valore iniziale prima dell'evento</param>
        /// <param name="_valNew">valore finale del database</param>
        /// <param name="_evento">codice evento di riferimento</param>
        /// <param name="_filtro">filtro di riferimento del log</param>
        public void insEvento(string _userEv, string _pagina, string _valOrig, string _valNew, string _evento, string _filtro)
        {
            this.taLogRec.sp_insRecFull(_userEv, _pagina, _valOrig, _valNew, _evento, _filtro);
        }//insEvento


        /// <summary>
        /// Metodo che registra una nota sul sistema di logging e torna la chiave primaria del record di logging
        /// </summary>
        /// <param name="_userNota">user da associare alla nota</param>
        /// <param name="_nota">testo della nota</param>
        /// <param name="_val">valore di riferimento</param>
        /// <param name="_filtro">filtro di riferimento del log</param>
        /// <returns></returns>
        public int insNota(string _userNota, string _nota, string _val, string _filtro)
        {
            // ret receives the output value of the procedure; if it comes back null, the cast
            // below throws InvalidOperationException.
            int? ret = 0;
            this.taLogUt.sp_insLogUtFull(_userNota, _nota, _val, _filtro,ref ret);
            return (int)ret;
        }//insNota

        /// <summary>
        /// Metodo che associa un evento ad una nota
        /// </summary>
        /// <param name="idxRecord">T_logRecord.idx</param>
        /// <param name="_idxNota">T_logUtente.idx</param>
        public void associaEvento2Nota(int idxRecord, int _idxNota)
        {
            this.taLogRec.sp_setRec2nota(idxRecord, _idxNota);
        }//associaEvento2Nota


        /// <summary>
        /// Metodo che associa all'ultimo evento di un filtro una nota
        /// </summary>
        /// <param name="filtro">tipo filtro degli eventi su cui associare</param>
        /// <param name="_idxNota">T_logUtente.idx</param>
        public void associaLastEvento2Nota(string filtro, int _idxNota)
        {
            this.taLogRec.sp_setLastRec2nota(filtro, _idxNota);
        }//associaLastEvento2Nota


        /// <summary>
        /// Metodo che cestina tutti i log di un certo utente
        /// </summary>
        public void cestinaEventiUser(string _userEv)
        {
            this.taLogRec.sp_cestinaLogRecUt(_userEv);
        }//cestinauser


        /// <summary>
        /// Metodo che cestina tutti i log di un certo filtro
        /// </summary>
        public void cestinaEventiFiltro(string _filtro)
        {
            this.taLogRec.sp_cestinaLogRecFiltro(_filtro);
        }//cestinauser


        /// <summary>
        /// Metodo che elimina log strutturato da un user
        /// </summary>
        /// <param name="_userEv">user da cancellare</param>
        public void eliminaEventiDaUser(string _userEv)
        {
            this.taLogRec.sp_deleteLogUser(_userEv);
        }//eliminaEventiDaUser

        /// <summary>
        /// eliminiamo gli eventi aventi una data maggiore di quella ricevuta
        /// </summary>
        /// <param name="_dataOra"></param>
        public void associaEvento2Nota(DateTime _dataOra)
        {
            // Despite the overload name, this deletes records through sp_deleteLogMaxData and
            // associates nothing.
            this.taLogRec.sp_deleteLogMaxData(_dataOra);
        }//associaEvento2Nota


        /// <summary>
        /// Metodo che registra gli eventi ricevuti in sessione
        /// </summary>
        /// <param name="_userEv">user dell'evento</param>
        /// <param name="_pagina">pagina nome del form o della pagina</param>
        public void registraEventi(string _userEv, string _pagina)
        {
            // Each session value is read and then cleared, so a later call does not write the same
            // event again.
            bool logOn = memLayer.ML.BoolSessionObj("logEn");
            // logEn is cleared even when it is false, so logging must be enabled again before
            // every event.
            memLayer.ML.emptySessionVal("logEn");

            if (logOn)
            {
                // When logEn is false, the other values are not cleared and remain in session for
                // the next logged call.
                string ev2log = memLayer.ML.StringSessionObj("ev2log");
                memLayer.ML.emptySessionVal("ev2log");

                string valOrig = memLayer.ML.StringSessionObj("valOrig");
                memLayer.ML.emptySessionVal("valOrig");

                string _valNew = memLayer.ML.StringSessionObj("valNew");
                memLayer.ML.emptySessionVal("valNew");

                string _filtro = memLayer.ML.StringSessionObj("filtEv");
                memLayer.ML.emptySessionVal("filtEv");

                // The event is written through the shared instance l2n.
                l2n.insEvento(_userEv, _pagina, valOrig, _valNew, ev2log, _filtro);
            }
        }//registraEventi
        #endregion

        #region singleton
        /// <summary>
        /// istanza di questa classe
        /// </summary>
        public static log2note l2n = new log2note();
        #endregion
    }//log2note
}
