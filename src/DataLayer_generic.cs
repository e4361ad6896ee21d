/*
 * Provides tables for languages, vocabulary translations, selector options, chart data series and
 * file listings. Lingue and Vocabolario are filled from the database through riempi, and
 * vocabulary entries, keyed by language and lemma, are written with esegui. upsertLemma combines
 * an update and an insert on that key. The selettore and files tables have helper methods for
 * building rows in code.
 */
using System;
using System.Data;

namespace CyraVo
{
    /// <summary>
    /// DataSet tipizzato generico: lingue, vocabolario, selettori, serie dati e files
    /// </summary>
    public class DataLayer_generic : DataSet
    {
        public class LingueDataTable : tabellaTipizzata<LingueRow>
        {
            public LingueDataTable() : base("Lingue", "Lingua", typeof(string)) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new LingueRow(builder); }
        }

        public class LingueRow : DataRow
        {
            internal LingueRow(DataRowBuilder rb) : base(rb) { }
            public string Lingua { get { return (string)this["Lingua"]; } set { this["Lingua"] = value; } }
        }

        public class VocabolarioDataTable : tabellaTipizzata<VocabolarioRow>
        {
            /// <summary>
            /// Lingua and Lemma together pick out one entry for UpdateQuery, DeleteQuery and
            /// upsertLemma.
            /// </summary>
            public VocabolarioDataTable() : base("Vocabolario", "Lingua", typeof(string), "Lemma", typeof(string), "Traduzione", typeof(string)) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new VocabolarioRow(builder); }
        }

        public class VocabolarioRow : DataRow
        {
            internal VocabolarioRow(DataRowBuilder rb) : base(rb) { }
            public string Lingua { get { return (string)this["Lingua"]; } set { this["Lingua"] = value; } }
            public string Lemma { get { return (string)this["Lemma"]; } set { this["Lemma"] = value; } }
            public string Traduzione { get { return (string)this["Traduzione"]; } set { this["Traduzione"] = value; } }
        }

        public class selettoreDataTable : tabellaTipizzata<selettoreRow>
        {
            public selettoreDataTable() : base("selettore", "label", typeof(string), "value", typeof(string)) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new selettoreRow(builder); }

            public selettoreRow AddselettoreRow(string label, string value)
            {
                // NewRow goes through the NewRowFromBuilder override, so the cast holds; the row
                // is already in Rows when it is returned.
                selettoreRow riga = (selettoreRow)NewRow();
                riga.label = label;
                riga.value = value;
                Rows.Add(riga);
                return riga;
            }
        }

        public class selettoreRow : DataRow
        {
            internal selettoreRow(DataRowBuilder rb) : base(rb) { }
            public string label { get { return (string)this["label"]; } set { this["label"] = value; } }
            public string value { get { return (string)this["value"]; } set { this["value"] = value; } }
        }

        public class serieDatiDataTable : tabellaTipizzata<serieDatiRow>
        {
            public serieDatiDataTable() : base("serieDati", "valore", typeof(double), "label", typeof(string), "colore", typeof(string)) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new serieDatiRow(builder); }
        }

        public class serieDatiRow : DataRow
        {
            internal serieDatiRow(DataRowBuilder rb) : base(rb) { }
            /// <summary>
            /// Direct cast: reading valore from a row where it is still DBNull throws
            /// InvalidCastException.
            /// </summary>
            public double valore { get { return (double)this["valore"]; } set { this["valore"] = value; } }
            public string label { get { return (string)this["label"]; } set { this["label"] = value; } }
            public string colore { get { return (string)this["colore"]; } set { this["colore"] = value; } }
        }

        public class filesDataTable : tabellaTipizzata<filesRow>
        {
            public filesDataTable() : base("files", "Nome", typeof(string), "dataCreaz", typeof(DateTime), "dataMod", typeof(DateTime), "size", typeof(long)) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new filesRow(builder); }

            public filesRow NewfilesRow()
            {
                // Returns a detached row: set its fields, then pass it to AddfilesRow, since until
                // then it is not in Rows.
                return (filesRow)NewRow();
            }

            public void AddfilesRow(filesRow riga)
            {
                Rows.Add(riga);
            }
        }

        public class filesRow : DataRow
        {
            internal filesRow(DataRowBuilder rb) : base(rb) { }
            /// <summary>
            /// These casts throw InvalidCastException on any column left unset (DBNull), so fill
            /// all four before reading any of them.
            /// </summary>
            public string Nome { get { return (string)this["Nome"]; } set { this["Nome"] = value; } }
            public DateTime dataCreaz { get { return (DateTime)this["dataCreaz"]; } set { this["dataCreaz"] = value; } }
            public DateTime dataMod { get { return (DateTime)this["dataMod"]; } set { this["dataMod"] = value; } }
            public long size { get { return (long)this["size"]; } set { this["size"] = value; } }
        }
    }
}

namespace CyraVo.DataLayer_genericTableAdapters
{
    public class LingueTableAdapter : adattatoreBase
    {
        public DataLayer_generic.LingueDataTable GetData()
        {
            // Sorted by Lingua, so the languages come back in alphabetical order.
            return riempi<DataLayer_generic.LingueDataTable>("SELECT Lingua FROM Lingue ORDER BY Lingua");
        }
    }

    public class VocabolarioTableAdapter : adattatoreBase
    {
        private const string selezione = "SELECT Lingua, Lemma, Traduzione FROM Vocabolario";

        public DataLayer_generic.VocabolarioDataTable GetData()
        {
            return riempi<DataLayer_generic.VocabolarioDataTable>(selezione);
        }

        public DataLayer_generic.VocabolarioDataTable getByLingua(string lingua)
        {
            return riempi<DataLayer_generic.VocabolarioDataTable>(selezione + " WHERE Lingua = @Lingua", "@Lingua", lingua);
        }

        public DataLayer_generic.VocabolarioDataTable getByLinguaLemmaLike(string lingua, string lemmaLike)
        {
            // lemmaLike is used unchanged as the LIKE pattern, so the caller supplies any % or _
            // wildcards; for example "casa%" matches every lemma starting with casa in that
            // language.
            return riempi<DataLayer_generic.VocabolarioDataTable>(selezione + " WHERE Lingua = @Lingua AND Lemma LIKE @Lemma", "@Lingua", lingua, "@Lemma", lemmaLike);
        }

        public int Insert(string Lingua, string Lemma, string Traduzione)
        {
            return esegui("INSERT INTO Vocabolario (Lingua, Lemma, Traduzione) VALUES (@Lingua, @Lemma, @Traduzione)", "@Lingua", Lingua, "@Lemma", Lemma, "@Traduzione", Traduzione);
        }

        public int upsertLemma(string Lingua, string Lemma, string Traduzione)
        {
            // Tries the update first; a result of 0 means no row has that Lingua and Lemma, so the
            // entry is inserted instead. For a new lemma, UpdateQuery returns 0 and Insert runs;
            // for an existing one, Insert is skipped and the update result is returned.
            int answ = UpdateQuery(Traduzione, Lingua, Lemma);
            if (answ == 0)
            {
                answ = Insert(Lingua, Lemma, Traduzione);
            }
            return answ;
        }

        /// <summary>
        /// Takes Traduzione first and the key after it; upsertLemma passes its arguments in that
        /// order.
        /// </summary>
        public int UpdateQuery(string Traduzione, string Original_Lingua, string Original_Lemma)
        {
            return esegui("UPDATE Vocabolario SET Traduzione = @Traduzione WHERE Lingua = @Original_Lingua AND Lemma = @Original_Lemma", "@Traduzione", Traduzione, "@Original_Lingua", Original_Lingua, "@Original_Lemma", Original_Lemma);
        }

        public int DeleteQuery(string Original_Lingua, string Original_Lemma)
        {
            // Removes one language's entry for the lemma; translations of the same lemma in other
            // languages stay.
            return esegui("DELETE FROM Vocabolario WHERE Lingua = @Original_Lingua AND Lemma = @Original_Lemma", "@Original_Lingua", Original_Lingua, "@Original_Lemma", Original_Lemma);
        }
    }

    public class LogUpdateDbTableAdapter : adattatoreBase
    {
    }
}
