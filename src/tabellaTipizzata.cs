/*
 * Holds two bases for designer-style typed data access. tabellaTipizzata is a DataTable whose
 * columns come from name/type pairs given to its constructor, and whose rows are cast to TRow by
 * the indexer and by foreach. adattatoreBase builds parameterized SqlCommands on one shared
 * connection. It either fills a new table with them or runs them for a row count or a single
 * value. esegui and scalare open the connection only when it is not already open, and close it
 * only in that case.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace CyraVo
{
    /// <summary>
    /// base delle DataTable tipizzate (come da DataSet designer): colonne tipizzate, righe
    /// tipizzate restituite da indice, foreach e DataTable.Select
    /// </summary>
    public abstract class tabellaTipizzata<TRow> : DataTable, IEnumerable<TRow> where TRow : DataRow
    {
        /// <param name="nome">nome tabella</param>
        /// <param name="colonne">coppie nome colonna, tipo</param>
        protected tabellaTipizzata(string nome, params object[] colonne) : base(nome)
        {
            // The arguments alternate name and type, so ("ID", typeof(int), "Nome",
            // typeof(string)) gives two columns.
            for (int i = 0; i < colonne.Length; i += 2)
            {
                Columns.Add((string)colonne[i], (Type)colonne[i + 1]);
            }
        }

        public TRow this[int indice]
        {
            get { return (TRow)Rows[indice]; }
        }

        public int Count
        {
            get { return Rows.Count; }
        }

        protected override Type GetRowType()
        {
            return typeof(TRow);
        }

        protected override DataTable CreateInstance()
        {
            // DataTable.Clone and Copy create the new table through CreateInstance, so each
            // derived table needs a public parameterless constructor for Activator to call.
            return (DataTable)Activator.CreateInstance(GetType());
        }

        public IEnumerator<TRow> GetEnumerator()
        {
            foreach (DataRow riga in Rows)
            {
                yield return (TRow)riga;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// base dei TableAdapter: connessione, riempimento ed esecuzione comandi con parametri
    /// </summary>
    public abstract class adattatoreBase
    {
        private SqlConnection _connection = new SqlConnection();

        public SqlConnection Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }

        /// <param name="parametri">coppie nome parametro (@nome), valore</param>
        protected SqlCommand comando(string sql, object[] parametri)
        {
            SqlCommand cmd = new SqlCommand(sql, Connection);
            for (int i = 0; i < parametri.Length; i += 2)
            {
                // A null value becomes DBNull.Value, because SqlClient treats a parameter whose
                // Value is null as not supplied.
                cmd.Parameters.AddWithValue((string)parametri[i], parametri[i + 1] ?? DBNull.Value);
            }
            return cmd;
        }

        protected T riempi<T>(string sql, params object[] parametri) where T : DataTable, new()
        {
            T tabella = new T();
            using (SqlDataAdapter da = new SqlDataAdapter(comando(sql, parametri)))
            {
                // Fill opens the connection itself when it is closed and closes it again
                // afterwards, so riempi does not go through eseguiCon.
                da.Fill(tabella);
            }
            return tabella;
        }

        protected int esegui(string sql, params object[] parametri)
        {
            return (int)eseguiCon(sql, parametri, cmd => cmd.ExecuteNonQuery());
        }

        protected object scalare(string sql, params object[] parametri)
        {
            return eseguiCon(sql, parametri, cmd => cmd.ExecuteScalar());
        }

        private object eseguiCon(string sql, object[] parametri, Func<SqlCommand, object> azione)
        {
            // The state is read before opening, so a connection the caller opened stays open for
            // later commands; it is closed in finally only when this call opened it, even if the
            // command throws.
            bool apri = Connection.State != ConnectionState.Open;
            try
            {
                if (apri)
                {
                    Connection.Open();
                }
                using (SqlCommand cmd = comando(sql, parametri))
                {
                    return azione(cmd);
                }
            }
            finally
            {
                if (apri)
                {
                    Connection.Close();
                }
            }
        }
    }
}
