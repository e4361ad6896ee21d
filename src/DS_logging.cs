/*
 * Holds the change log. T_logRecordsTableAdapter writes event rows, and T_logUtenteTableAdapter
 * writes user notes and hands back each new note's key. The sp_setRec2nota methods store that key
 * in a record's idxNota, so that the v_logRecords view's idxNota and nota columns can carry the
 * note beside the event. Events and notes are grouped by a filtro string, and every read here
 * orders by idx. Records can be flagged through cestinato or deleted by user or by date.
 */
using System;
using System.Data;

namespace CyraVo
{
    /// <summary>
    /// DataSet tipizzato del log modifiche: eventi (record) e note utente
    /// </summary>
    public class DS_logging : DataSet
    {
        /// <summary>
        /// Alternating column names and types, passed as one array to both note tables so their
        /// schemas stay identical.
        /// </summary>
        internal static readonly object[] colonneNote = { "idx", typeof(int), "userNota", typeof(string), "nota", typeof(string), "val", typeof(string), "filtro", typeof(string), "dataOra", typeof(DateTime) };

        public class T_logUtenteDataTable : tabellaTipizzata<T_logUtenteRow>
        {
            public T_logUtenteDataTable() : base("T_logUtente", colonneNote) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new T_logUtenteRow(builder); }
        }

        public class T_logUtenteRow : DataRow
        {
            internal T_logUtenteRow(DataRowBuilder rb) : base(rb) { }
        }

        public class v_logRecordsDataTable : tabellaTipizzata<v_logRecordsRow>
        {
            /// <summary>
            /// Carries idxNota and nota, so each event row holds the linked note's key and text
            /// next to the event fields.
            /// </summary>
            public v_logRecordsDataTable() : base("v_logRecords", "idx", typeof(int), "userEv", typeof(string), "pagina", typeof(string), "valOrig", typeof(string), "valNew", typeof(string), "evento", typeof(string), "filtro", typeof(string), "dataOra", typeof(DateTime), "idxNota", typeof(int), "nota", typeof(string)) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new v_logRecordsRow(builder); }

            /// <summary>
            /// aggiunge una copia della riga (anche di un'altra tabella)
            /// </summary>
            public void Addv_logRecordsRow(v_logRecordsRow riga)
            {
                // DataTable.ImportRow copies the values and row state into this table, so a row
                // that already belongs to another table can be added without detaching it first.
                ImportRow(riga);
            }
        }

        public class v_logRecordsRow : DataRow
        {
            internal v_logRecordsRow(DataRowBuilder rb) : base(rb) { }
        }

        public class v_logUtenteDataTable : tabellaTipizzata<v_logUtenteRow>
        {
            public v_logUtenteDataTable() : base("v_logUtente", colonneNote) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new v_logUtenteRow(builder); }

            /// <summary>
            /// aggiunge una copia della riga (anche di un'altra tabella)
            /// </summary>
            public void Addv_logUtenteRow(v_logUtenteRow riga)
            {
                ImportRow(riga);
            }
        }

        public class v_logUtenteRow : DataRow
        {
            internal v_logUtenteRow(DataRowBuilder rb) : base(rb) { }
        }
    }
}

namespace CyraVo.DS_loggingTableAdapters
{
    public class T_logRecordsTableAdapter : adattatoreBase
    {
        public int sp_insRecFull(string userEv, string pagina, string valOrig, string valNew, string evento, string filtro)
        {
            // idx and dataOra are not supplied here; their values come from the database, and
            // later reads order by idx and deletes filter on dataOra.
            return esegui("INSERT INTO T_logRecords (userEv, pagina, valOrig, valNew, evento, filtro) VALUES (@userEv, @pagina, @valOrig, @valNew, @evento, @filtro)",
                "@userEv", userEv, "@pagina", pagina, "@valOrig", valOrig, "@valNew", valNew, "@evento", evento, "@filtro", filtro);
        }

        public int sp_setRec2nota(int idxRecord, int idxNota)
        {
            // Links one record, chosen by key, to a note key such as the one sp_insLogUtFull
            // returns.
            return esegui("UPDATE T_logRecords SET idxNota = @idxNota WHERE idx = @idx", "@idxNota", idxNota, "@idx", idxRecord);
        }

        public int sp_setLastRec2nota(string filtro, int idxNota)
        {
            // Targets the record with the highest idx for that filter; if no record has the
            // filter, the subquery yields NULL and no row is updated.
            return esegui("UPDATE T_logRecords SET idxNota = @idxNota WHERE idx = (SELECT MAX(idx) FROM T_logRecords WHERE filtro = @filtro)", "@idxNota", idxNota, "@filtro", filtro);
        }

        public int sp_cestinaLogRecUt(string userEv)
        {
            // Sets cestinato = 1 on every record of the user instead of removing them;
            // sp_cestinaLogRecFiltro does the same per filter.
            return esegui("UPDATE T_logRecords SET cestinato = 1 WHERE userEv = @userEv", "@userEv", userEv);
        }

        public int sp_cestinaLogRecFiltro(string filtro)
        {
            return esegui("UPDATE T_logRecords SET cestinato = 1 WHERE filtro = @filtro", "@filtro", filtro);
        }

        public int sp_deleteLogUser(string userEv)
        {
            return esegui("DELETE FROM T_logRecords WHERE userEv = @userEv", "@userEv", userEv);
        }

        public int sp_deleteLogMaxData(DateTime dataOra)
        {
            // Removes records strictly later than dataOra; a record stamped exactly at that moment
            // is kept.
            return esegui("DELETE FROM T_logRecords WHERE dataOra > @dataOra", "@dataOra", dataOra);
        }
    }

    public class T_logUtenteTableAdapter : adattatoreBase
    {
        public DS_logging.T_logUtenteDataTable getByFiltro(string filtro)
        {
            return riempi<DS_logging.T_logUtenteDataTable>("SELECT idx, userNota, nota, val, filtro, dataOra FROM T_logUtente WHERE filtro = @filtro ORDER BY idx", "@filtro", filtro);
        }

        /// <summary>
        /// inserisce una nota e ne restituisce la chiave in idx
        /// </summary>
        public int sp_insLogUtFull(string userNota, string nota, string val, string filtro, ref int? idx)
        {
            // SCOPE_IDENTITY returns the identity generated by this INSERT in the same batch, and
            // that value overwrites the caller's idx; for example, if the new note gets key 57,
            // idx becomes 57, ready for sp_setRec2nota or sp_setLastRec2nota.
            idx = Convert.ToInt32(scalare("INSERT INTO T_logUtente (userNota, nota, val, filtro) VALUES (@userNota, @nota, @val, @filtro); SELECT CAST(SCOPE_IDENTITY() AS INT)",
                "@userNota", userNota, "@nota", nota, "@val", val, "@filtro", filtro));
            // Always returns 1; the new key comes back only through idx.
            return 1;
        }
    }

    public class v_logRecordsTableAdapter : adattatoreBase
    {
        private const string selezione = "SELECT idx, userEv, pagina, valOrig, valNew, evento, filtro, dataOra, idxNota, nota FROM v_logRecords";

        public DS_logging.v_logRecordsDataTable GetData()
        {
            // Reads the whole view, ordered by idx so events come out in insertion order.
            return riempi<DS_logging.v_logRecordsDataTable>(selezione + " ORDER BY idx");
        }

        public DS_logging.v_logRecordsDataTable getByFiltro(string filtro)
        {
            return riempi<DS_logging.v_logRecordsDataTable>(selezione + " WHERE filtro = @filtro ORDER BY idx", "@filtro", filtro);
        }
    }

    public class v_logUtenteTableAdapter : adattatoreBase
    {
        private const string selezione = "SELECT idx, userNota, nota, val, filtro, dataOra FROM v_logUtente";

        public DS_logging.v_logUtenteDataTable GetData()
        {
            return riempi<DS_logging.v_logUtenteDataTable>(selezione + " ORDER BY idx");
        }

        public DS_logging.v_logUtenteDataTable getByFiltro(string filtro)
        {
            // Same ordering as getByFiltro on T_logUtente, but read from the v_logUtente view,
            // which has the same columns.
            return riempi<DS_logging.v_logUtenteDataTable>(selezione + " WHERE filtro = @filtro ORDER BY idx", "@filtro", filtro);
        }
    }

    public class T_anagFiltroTableAdapter : adattatoreBase
    {
    }

    public class T_anagRecordTableAdapter : adattatoreBase
    {
    }
}
