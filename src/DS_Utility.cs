/*
 * Loads the configuration table as string key/value pairs: ConfigTableAdapter.GetData reads every
 * row of Config into a ConfigDataTable whose rows expose chiave and valore as typed properties.
 */
using System.Data;

namespace CyraVo
{
    /// <summary>
    /// DataSet tipizzato della configurazione applicativa su DB (chiave/valore)
    /// </summary>
    public class DS_Utility : DataSet
    {
        public class ConfigDataTable : tabellaTipizzata<ConfigRow>
        {
            public ConfigDataTable() : base("Config", "chiave", typeof(string), "valore", typeof(string)) { }
            /// <summary>
            /// This override makes DataTable.NewRow produce ConfigRow instances, which is what lets
            /// rows be cast to ConfigRow.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ConfigRow(builder); }
        }

        public class ConfigRow : DataRow
        {
            internal ConfigRow(DataRowBuilder rb) : base(rb) { }
            public string chiave { get { return (string)this["chiave"]; } set { this["chiave"] = value; } }
            public string valore { get { return (string)this["valore"]; } set { this["valore"] = value; } }
        }
    }
}

namespace CyraVo.DS_UtilityTableAdapters
{
    public class ConfigTableAdapter : adattatoreBase
    {
        public DS_Utility.ConfigDataTable GetData()
        {
            // No WHERE or ORDER BY, so every row is returned in whatever order the database
            // yields.
            return riempi<DS_Utility.ConfigDataTable>("SELECT chiave, valore FROM Config");
        }
    }

    public class ConfigTmpTableAdapter : adattatoreBase
    {
    }
}
