/*
 * Copies the first table of a generic DataSet into a new typed table T. Any source column that T
 * lacks is added with the source column's type. Each row's non-DBNull values are converted to the
 * destination column's type, so DBNull cells keep the column default. A null DataSet, or one with
 * no tables, gives an empty T.
 */
using System;
using System.Data;

namespace CyraVo
{
    /// <summary>
    /// Riporta in una DataTable tipizzata le righe di un DataSet generico
    /// (es. letto da JSON in sessione tramite memLayer.dsSessionObj)
    /// </summary>
    public static class DataSetAdapter<T> where T : DataTable, new()
    {
        public static T convert(DataSet dSet)
        {
            T answ = new T();
            if (dSet == null || dSet.Tables.Count == 0)
            {
                return answ;
            }
            DataTable origine = dSet.Tables[0];
            foreach (DataColumn col in origine.Columns)
            {
                if (!answ.Columns.Contains(col.ColumnName))
                {
                    answ.Columns.Add(col.ColumnName, col.DataType);
                }
            }
            foreach (DataRow riga in origine.Rows)
            {
                DataRow nuova = answ.NewRow();
                foreach (DataColumn col in origine.Columns)
                {
                    if (riga[col] != DBNull.Value)
                    {
                        DataColumn dest = answ.Columns[col.ColumnName];
                        // Convert.ChangeType throws when a value cannot become the column type,
                        // for example the text "abc" going into an Int32 column.
                        nuova[dest] = Convert.ChangeType(riga[col], dest.DataType);
                    }
                }
                answ.Rows.Add(nuova);
            }
            return answ;
        }
    }
}
