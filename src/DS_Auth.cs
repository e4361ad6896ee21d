/*
 * Defines typed tables for user, rights and permission data, each built by passing a table name
 * and alternating column-name/type pairs to tabellaTipizzata. The adapters in the second namespace
 * fill these tables by calling riempi with SQL text plus alternating parameter-name/value pairs,
 * or run statements through esegui. The DIRITTI, Permessi and Permessi2Funzione tables reuse the
 * column arrays, SELECT text and row classes of DataLayer_AnagGen, so rows in both DataSets have
 * the same shape. The Utenti adapter looks a user up by email, or by email and auth key together,
 * and on that row sets reqReset or decrements numAuth.
 */
using System;
using System.Data;

namespace CyraVo
{
    /// <summary>
    /// DataSet tipizzato autenticazione dispositivi: utenti per email, diritti e permessi
    /// </summary>
    public class DS_Auth : DataSet
    {
        public class UtentiDataTable : tabellaTipizzata<UtentiRow>
        {
            /// <summary>
            /// Column order matches the SELECT list in UtentiTableAdapter; email and AuthKey are
            /// loaded too, but UtentiRow has no typed property for them, so they are reached only
            /// through the DataRow indexer.
            /// </summary>
            public UtentiDataTable() : base("Utenti", "email", typeof(string), "AuthKey", typeof(string), "numAuth", typeof(int), "cognome", typeof(string), "nome", typeof(string), "CodGruppo", typeof(string)) { }
            /// <summary>
            /// DataTable.NewRow calls this override, so every row the table creates, including rows
            /// filled from a query, is a UtentiRow and casts to it hold.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new UtentiRow(builder); }
        }

        public class UtentiRow : DataRow
        {
            internal UtentiRow(DataRowBuilder rb) : base(rb) { }
            /// <summary>
            /// Each accessor casts the stored value directly, so reading a column holding DBNull
            /// throws InvalidCastException.
            /// </summary>
            public int numAuth { get { return (int)this["numAuth"]; } set { this["numAuth"] = value; } }
            public string cognome { get { return (string)this["cognome"]; } set { this["cognome"] = value; } }
            public string nome { get { return (string)this["nome"]; } set { this["nome"] = value; } }
            public string CodGruppo { get { return (string)this["CodGruppo"]; } set { this["CodGruppo"] = value; } }
        }

        public class DIRITTIDataTable : tabellaTipizzata<DIRITTIRow>
        {
            public DIRITTIDataTable() : base("DIRITTI", DataLayer_AnagGen.colonneDiritti) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new DIRITTIRow(builder); }
        }

        /// <summary>
        /// Inherits the COD_FUNZIONE accessor from the DataLayer_AnagGen row, so code written for
        /// that row type also accepts rows of this table; the internal base constructor is
        /// reachable because both classes are in the same assembly.
        /// </summary>
        public class DIRITTIRow : DataLayer_AnagGen.DIRITTIRow
        {
            internal DIRITTIRow(DataRowBuilder rb) : base(rb) { }
        }

        public class PermessiDataTable : tabellaTipizzata<PermessiRow>
        {
            public PermessiDataTable() : base("Permessi", DataLayer_AnagGen.colonnePermessi) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new PermessiRow(builder); }
        }

        public class PermessiRow : DataLayer_AnagGen.PermessiRow
        {
            internal PermessiRow(DataRowBuilder rb) : base(rb) { }
        }

        public class Permessi2FunzioneDataTable : tabellaTipizzata<Permessi2FunzioneRow>
        {
            public Permessi2FunzioneDataTable() : base("Permessi2Funzione", DataLayer_AnagGen.colonnePermessi2Funzione) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new Permessi2FunzioneRow(builder); }
        }

        public class Permessi2FunzioneRow : DataLayer_AnagGen.Permessi2FunzioneRow
        {
            internal Permessi2FunzioneRow(DataRowBuilder rb) : base(rb) { }
        }
    }
}

namespace CyraVo.DS_AuthTableAdapters
{
    public class UtentiTableAdapter : adattatoreBase
    {
        /// <summary>
        /// Ends in a WHERE clause so getByEmailAK can append one more AND condition to it.
        /// </summary>
        private const string selezione = "SELECT email, AuthKey, numAuth, cognome, nome, CodGruppo FROM Utenti WHERE email = @email";

        public DS_Auth.UtentiDataTable getByEmail(string email)
        {
            return riempi<DS_Auth.UtentiDataTable>(selezione, "@email", email);
        }

        public DS_Auth.UtentiDataTable getByEmailAK(string email, string authKey)
        {
            // Email and key must match together: a wrong key gives an empty table, just as an
            // unknown email does.
            return riempi<DS_Auth.UtentiDataTable>(selezione + " AND AuthKey = @AuthKey", "@email", email, "@AuthKey", authKey);
        }

        public int reqAuthKeyReset(string email)
        {
            // Touches only rows with that email; an unknown email updates nothing.
            return esegui("UPDATE Utenti SET reqReset = 1 WHERE email = @email", "@email", email);
        }

        public int recordAuthKeyUse(string email)
        {
            // Changes numAuth in the database only; a UtentiDataTable loaded earlier keeps the old
            // value until it is fetched again.
            return esegui("UPDATE Utenti SET numAuth = numAuth - 1 WHERE email = @email", "@email", email);
        }
    }

    public class AnagDevicesTableAdapter : adattatoreBase
    {
        public int Insert(string DeviceSecret, string email, string DeviceName, string Description, DateTime DataIns, DateTime DataLastUse, string IPv4)
        {
            // Writes email and DataLastUse into AnagDevices, while the DS_devices adapter inserts
            // into the same table with Dominio, User_Name and MatrOpr instead.
            return esegui("INSERT INTO AnagDevices (DeviceSecret, email, DeviceName, Description, DataIns, DataLastUse, IPv4) VALUES (@DeviceSecret, @email, @DeviceName, @Description, @DataIns, @DataLastUse, @IPv4)",
                "@DeviceSecret", DeviceSecret, "@email", email, "@DeviceName", DeviceName, "@Description", Description, "@DataIns", DataIns, "@DataLastUse", DataLastUse, "@IPv4", IPv4);
        }
    }

    public class DIRITTITableAdapter : adattatoreBase
    {
        public DS_Auth.DIRITTIDataTable getByUserModulo(string user, string modulo)
        {
            // Same text as DataLayer_AnagGen's GetByUserModulo: filters on user and module with no
            // domain condition.
            return riempi<DS_Auth.DIRITTIDataTable>(DataLayer_AnagGen.selezioneDiritti, "@USER_NAME", user, "@COD_MODULO", modulo);
        }
    }

    public class PermessiTableAdapter : adattatoreBase
    {
        public DS_Auth.PermessiDataTable GetData()
        {
            return riempi<DS_Auth.PermessiDataTable>(DataLayer_AnagGen.selezionePermessi);
        }
    }

    public class Permessi2FunzioneTableAdapter : adattatoreBase
    {
        public DS_Auth.Permessi2FunzioneDataTable GetData()
        {
            return riempi<DS_Auth.Permessi2FunzioneDataTable>(DataLayer_AnagGen.selezionePermessi2Funzione);
        }
    }

    public class FUNZIONETableAdapter : adattatoreBase
    {
    }
}
