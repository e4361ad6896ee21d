/*
 * Defines the master-data tables for users, rights, permissions, functions and cost centres, with
 * adapters that read through riempi and write through esegui. Each DIRITTI row links a user to a
 * cost centre, a module and a function. The CDC, FUNZIONE and UTENTE queries use DIRITTI as a
 * subquery to narrow their results to what a user, or holders of a function, have. Some rights and
 * cost-centre queries also join UTENTE to restrict results to a domain, while others match on user
 * name alone. DS_Auth reuses the column arrays and SELECT constants here, so its tables have
 * identical schemas.
 */
using System.Data;

namespace CyraVo
{
    /// <summary>
    /// DataSet tipizzato anagrafiche: utenti, diritti, permessi, funzioni e centri di costo
    /// </summary>
    public class DataLayer_AnagGen : DataSet
    {
        // colonne condivise con le tabelle omonime di DS_Auth
        internal static readonly object[] colonneDiritti = { "USER_NAME", typeof(string), "COD_CDC", typeof(string), "COD_MODULO", typeof(string), "COD_FUNZIONE", typeof(string) };
        /// <summary>
        /// NUMERO is the only non-string column; the PermessiRow accessor casts it to int.
        /// </summary>
        internal static readonly object[] colonnePermessi = { "COD_PERMESSO", typeof(string), "NOME", typeof(string), "DESCRIZIONE", typeof(string), "URL", typeof(string), "GRUPPO", typeof(string), "NUMERO", typeof(int) };
        internal static readonly object[] colonnePermessi2Funzione = { "COD_FUNZIONE", typeof(string), "COD_PERMESSO", typeof(string), "READWRITE", typeof(string) };
        /// <summary>
        /// Filters on user and module only; GetByUserModulo here and getByUserModulo in DS_Auth
        /// both run this text.
        /// </summary>
        internal const string selezioneDiritti = "SELECT USER_NAME, COD_CDC, COD_MODULO, COD_FUNZIONE FROM DIRITTI WHERE USER_NAME = @USER_NAME AND COD_MODULO = @COD_MODULO";
        internal const string selezionePermessi = "SELECT COD_PERMESSO, NOME, DESCRIZIONE, URL, GRUPPO, NUMERO FROM Permessi";
        /// <summary>
        /// Reads every function/permission mapping without a filter, in the column order of
        /// colonnePermessi2Funzione.
        /// </summary>
        internal const string selezionePermessi2Funzione = "SELECT COD_FUNZIONE, COD_PERMESSO, READWRITE FROM Permessi2Funzione";

        public class DIRITTIDataTable : tabellaTipizzata<DIRITTIRow>
        {
            public DIRITTIDataTable() : base("DIRITTI", colonneDiritti) { }
            /// <summary>
            /// DataTable.NewRow calls this override, as in every table here, so rows created or
            /// filled in this table are DIRITTIRow instances.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new DIRITTIRow(builder); }
        }

        /// <summary>
        /// Public and not sealed, so DS_Auth.DIRITTIRow derives from it; only COD_FUNZIONE has a
        /// typed accessor, and the other three columns are read through the indexer.
        /// </summary>
        public class DIRITTIRow : DataRow
        {
            internal DIRITTIRow(DataRowBuilder rb) : base(rb) { }
            public string COD_FUNZIONE { get { return (string)this["COD_FUNZIONE"]; } set { this["COD_FUNZIONE"] = value; } }
        }

        public class PermessiDataTable : tabellaTipizzata<PermessiRow>
        {
            public PermessiDataTable() : base("Permessi", colonnePermessi) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new PermessiRow(builder); }
        }

        public class PermessiRow : DataRow
        {
            internal PermessiRow(DataRowBuilder rb) : base(rb) { }
            public string COD_PERMESSO { get { return (string)this["COD_PERMESSO"]; } set { this["COD_PERMESSO"] = value; } }
            public string NOME { get { return (string)this["NOME"]; } set { this["NOME"] = value; } }
            public string DESCRIZIONE { get { return (string)this["DESCRIZIONE"]; } set { this["DESCRIZIONE"] = value; } }
            public string URL { get { return (string)this["URL"]; } set { this["URL"] = value; } }
            public string GRUPPO { get { return (string)this["GRUPPO"]; } set { this["GRUPPO"] = value; } }
            /// <summary>
            /// Direct cast: a DBNull NUMERO throws InvalidCastException on read.
            /// </summary>
            public int NUMERO { get { return (int)this["NUMERO"]; } set { this["NUMERO"] = value; } }
        }

        public class Permessi2FunzioneDataTable : tabellaTipizzata<Permessi2FunzioneRow>
        {
            public Permessi2FunzioneDataTable() : base("Permessi2Funzione", colonnePermessi2Funzione) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new Permessi2FunzioneRow(builder); }
        }

        public class Permessi2FunzioneRow : DataRow
        {
            internal Permessi2FunzioneRow(DataRowBuilder rb) : base(rb) { }
            public string COD_FUNZIONE { get { return (string)this["COD_FUNZIONE"]; } set { this["COD_FUNZIONE"] = value; } }
            public string COD_PERMESSO { get { return (string)this["COD_PERMESSO"]; } set { this["COD_PERMESSO"] = value; } }
            public string READWRITE { get { return (string)this["READWRITE"]; } set { this["READWRITE"] = value; } }
        }

        public class FUNZIONEDataTable : tabellaTipizzata<FUNZIONERow>
        {
            /// <summary>
            /// FUNZIONERow has no typed accessors, so these three columns are read through the
            /// DataRow indexer.
            /// </summary>
            public FUNZIONEDataTable() : base("FUNZIONE", "COD_FUNZIONE", typeof(string), "COD_MODULO", typeof(string), "DESCRIZIONE", typeof(string)) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new FUNZIONERow(builder); }
        }

        public class FUNZIONERow : DataRow
        {
            internal FUNZIONERow(DataRowBuilder rb) : base(rb) { }
        }

        public class CDCDataTable : tabellaTipizzata<CDCRow>
        {
            public CDCDataTable() : base("CDC", "COD_CDC", typeof(string), "DESCRIZIONE", typeof(string), "POSIZIONE", typeof(string)) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new CDCRow(builder); }
        }

        public class CDCRow : DataRow
        {
            internal CDCRow(DataRowBuilder rb) : base(rb) { }
            public string COD_CDC { get { return (string)this["COD_CDC"]; } set { this["COD_CDC"] = value; } }
            public string DESCRIZIONE { get { return (string)this["DESCRIZIONE"]; } set { this["DESCRIZIONE"] = value; } }
            public string POSIZIONE { get { return (string)this["POSIZIONE"]; } set { this["POSIZIONE"] = value; } }
        }

        public class UTENTEDataTable : tabellaTipizzata<UTENTERow>
        {
            /// <summary>
            /// STATO and ABILITATO, which UTENTETableAdapter.Insert writes, are not among these
            /// columns and are never loaded.
            /// </summary>
            public UTENTEDataTable() : base("UTENTE", "DOMINIO", typeof(string), "USER_NAME", typeof(string), "COGNOME", typeof(string), "NOME", typeof(string), "MATRICOLA", typeof(string), "SIGLA", typeof(string), "EMAIL", typeof(string), "COD_CDC", typeof(string), "COD_LINGUA", typeof(string)) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new UTENTERow(builder); }
        }

        public class UTENTERow : DataRow
        {
            internal UTENTERow(DataRowBuilder rb) : base(rb) { }
            public string COGNOME { get { return (string)this["COGNOME"]; } set { this["COGNOME"] = value; } }
            public string NOME { get { return (string)this["NOME"]; } set { this["NOME"] = value; } }
            public string MATRICOLA { get { return (string)this["MATRICOLA"]; } set { this["MATRICOLA"] = value; } }
            public string SIGLA { get { return (string)this["SIGLA"]; } set { this["SIGLA"] = value; } }
            public string EMAIL { get { return (string)this["EMAIL"]; } set { this["EMAIL"] = value; } }
            public string COD_CDC { get { return (string)this["COD_CDC"]; } set { this["COD_CDC"] = value; } }
            public string COD_LINGUA { get { return (string)this["COD_LINGUA"]; } set { this["COD_LINGUA"] = value; } }
        }

        public class UserDataDataTable : tabellaTipizzata<UserDataRow>
        {
            /// <summary>
            /// Holds only USER_NAME, so getByUserPwd returns just the name and the password never
            /// enters the DataTable.
            /// </summary>
            public UserDataDataTable() : base("UserData", "USER_NAME", typeof(string)) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new UserDataRow(builder); }
        }

        public class UserDataRow : DataRow
        {
            internal UserDataRow(DataRowBuilder rb) : base(rb) { }
        }
    }
}

namespace CyraVo.DataLayer_AnagGenTableAdapters
{
    public class DIRITTITableAdapter : adattatoreBase
    {
        /// <summary>
        /// The join on UTENTE ties a rights row to a user of the given domain; the text ends in a
        /// WHERE clause so GetByUserDominioModuloCdc can append a cost-centre condition.
        /// </summary>
        private const string selezione = "SELECT D.USER_NAME, D.COD_CDC, D.COD_MODULO, D.COD_FUNZIONE FROM DIRITTI D INNER JOIN UTENTE U ON U.USER_NAME = D.USER_NAME WHERE D.USER_NAME = @USER_NAME AND U.DOMINIO = @DOMINIO AND D.COD_MODULO = @COD_MODULO";

        public DataLayer_AnagGen.DIRITTIDataTable GetByUserDominioModulo(string user, string dominio, string modulo)
        {
            return riempi<DataLayer_AnagGen.DIRITTIDataTable>(selezione, "@USER_NAME", user, "@DOMINIO", dominio, "@COD_MODULO", modulo);
        }

        public DataLayer_AnagGen.DIRITTIDataTable GetByUserModulo(string user, string modulo)
        {
            // Same filters without the domain join, so rights for that user name are returned
            // whatever the user's domain.
            return riempi<DataLayer_AnagGen.DIRITTIDataTable>(DataLayer_AnagGen.selezioneDiritti, "@USER_NAME", user, "@COD_MODULO", modulo);
        }

        public DataLayer_AnagGen.DIRITTIDataTable GetByUserDominioModuloCdc(string user, string dominio, string modulo, string cdc)
        {
            // Adds the cost-centre condition: a user holding rights in the module for centres C1
            // and C2 gets only the C1 rows when cdc is C1.
            return riempi<DataLayer_AnagGen.DIRITTIDataTable>(selezione + " AND D.COD_CDC = @COD_CDC", "@USER_NAME", user, "@DOMINIO", dominio, "@COD_MODULO", modulo, "@COD_CDC", cdc);
        }

        public int Insert(string USER_NAME, string COD_CDC, string COD_MODULO, string COD_FUNZIONE, string LIVELLO)
        {
            // LIVELLO is written here but is not among the columns DIRITTIDataTable loads.
            return esegui("INSERT INTO DIRITTI (USER_NAME, COD_CDC, COD_MODULO, COD_FUNZIONE, LIVELLO) VALUES (@USER_NAME, @COD_CDC, @COD_MODULO, @COD_FUNZIONE, @LIVELLO)", "@USER_NAME", USER_NAME, "@COD_CDC", COD_CDC, "@COD_MODULO", COD_MODULO, "@COD_FUNZIONE", COD_FUNZIONE, "@LIVELLO", LIVELLO);
        }

        public int DeleteQuery(string USER_NAME, string COD_CDC, string COD_MODULO, string COD_FUNZIONE)
        {
            // All four values must match; a row that differs in any one of them is kept.
            return esegui("DELETE FROM DIRITTI WHERE USER_NAME = @USER_NAME AND COD_CDC = @COD_CDC AND COD_MODULO = @COD_MODULO AND COD_FUNZIONE = @COD_FUNZIONE", "@USER_NAME", USER_NAME, "@COD_CDC", COD_CDC, "@COD_MODULO", COD_MODULO, "@COD_FUNZIONE", COD_FUNZIONE);
        }
    }

    public class PermessiTableAdapter : adattatoreBase
    {
        public DataLayer_AnagGen.PermessiDataTable GetData()
        {
            return riempi<DataLayer_AnagGen.PermessiDataTable>(DataLayer_AnagGen.selezionePermessi);
        }
    }

    public class Permessi2FunzioneTableAdapter : adattatoreBase
    {
        public DataLayer_AnagGen.Permessi2FunzioneDataTable GetData()
        {
            return riempi<DataLayer_AnagGen.Permessi2FunzioneDataTable>(DataLayer_AnagGen.selezionePermessi2Funzione);
        }
    }

    public class FUNZIONETableAdapter : adattatoreBase
    {
        public DataLayer_AnagGen.FUNZIONEDataTable getFunByDiritti_999(string codModulo, string user_name)
        {
            // @COD_MODULO is bound once and used in both the outer query and the subquery, so only
            // functions of that module that the user holds in that same module are returned; the
            // IN test lists each function once even if the user holds it for several cost centres.
            return riempi<DataLayer_AnagGen.FUNZIONEDataTable>("SELECT COD_FUNZIONE, COD_MODULO, DESCRIZIONE FROM FUNZIONE WHERE COD_MODULO = @COD_MODULO AND COD_FUNZIONE IN (SELECT COD_FUNZIONE FROM DIRITTI WHERE USER_NAME = @USER_NAME AND COD_MODULO = @COD_MODULO) ORDER BY COD_FUNZIONE", "@COD_MODULO", codModulo, "@USER_NAME", user_name);
        }
    }

    public class CDCTableAdapter : adattatoreBase
    {
        private const string selezione = "SELECT COD_CDC, DESCRIZIONE, POSIZIONE FROM CDC";

        public DataLayer_AnagGen.CDCDataTable GetData()
        {
            // Orders by code, unlike GetTopCdC, which orders by POSIZIONE.
            return riempi<DataLayer_AnagGen.CDCDataTable>(selezione + " ORDER BY COD_CDC");
        }

        public DataLayer_AnagGen.CDCDataTable GetTopCdC(string user, string dominio, string modulo)
        {
            // Cost centres where the user, in that domain, holds any right in the module, ordered
            // by POSIZIONE; the IN test returns each centre once however many rights point to it.
            return riempi<DataLayer_AnagGen.CDCDataTable>(selezione + " WHERE COD_CDC IN (SELECT D.COD_CDC FROM DIRITTI D INNER JOIN UTENTE U ON U.USER_NAME = D.USER_NAME WHERE D.USER_NAME = @USER_NAME AND U.DOMINIO = @DOMINIO AND D.COD_MODULO = @COD_MODULO) ORDER BY POSIZIONE", "@USER_NAME", user, "@DOMINIO", dominio, "@COD_MODULO", modulo);
        }

        public DataLayer_AnagGen.CDCDataTable getByCdc(string cdc)
        {
            return riempi<DataLayer_AnagGen.CDCDataTable>(selezione + " WHERE COD_CDC = @COD_CDC", "@COD_CDC", cdc);
        }

        public DataLayer_AnagGen.CDCDataTable getEnabledCDC(string user, string modulo)
        {
            // Same idea without the domain join, ordered by code instead of POSIZIONE.
            return riempi<DataLayer_AnagGen.CDCDataTable>(selezione + " WHERE COD_CDC IN (SELECT COD_CDC FROM DIRITTI WHERE USER_NAME = @USER_NAME AND COD_MODULO = @COD_MODULO) ORDER BY COD_CDC", "@USER_NAME", user, "@COD_MODULO", modulo);
        }
    }

    public class UTENTETableAdapter : adattatoreBase
    {
        private const string selezione = "SELECT DOMINIO, USER_NAME, COGNOME, NOME, MATRICOLA, SIGLA, EMAIL, COD_CDC, COD_LINGUA FROM UTENTE";

        public DataLayer_AnagGen.UTENTEDataTable GetDataByUtenteDominio(string user, string dominio)
        {
            // Requires both name and domain; getByUserName filters on the name alone and can
            // return one row for each domain in which that name appears.
            return riempi<DataLayer_AnagGen.UTENTEDataTable>(selezione + " WHERE USER_NAME = @USER_NAME AND DOMINIO = @DOMINIO", "@USER_NAME", user, "@DOMINIO", dominio);
        }

        public DataLayer_AnagGen.UTENTEDataTable getByUserName(string user)
        {
            return riempi<DataLayer_AnagGen.UTENTEDataTable>(selezione + " WHERE USER_NAME = @USER_NAME", "@USER_NAME", user);
        }

        public DataLayer_AnagGen.UTENTEDataTable getByMatricola(string matricola)
        {
            return riempi<DataLayer_AnagGen.UTENTEDataTable>(selezione + " WHERE MATRICOLA = @MATRICOLA", "@MATRICOLA", matricola);
        }

        public DataLayer_AnagGen.UTENTEDataTable getElencoByDiritti(string modulo, string funzione)
        {
            // Users holding the given function in the module, sorted by surname and then name; the
            // IN test lists a user once even with that right in several cost centres.
            return riempi<DataLayer_AnagGen.UTENTEDataTable>(selezione + " WHERE USER_NAME IN (SELECT USER_NAME FROM DIRITTI WHERE COD_MODULO = @COD_MODULO AND COD_FUNZIONE = @COD_FUNZIONE) ORDER BY COGNOME, NOME", "@COD_MODULO", modulo, "@COD_FUNZIONE", funzione);
        }

        public int Insert(string DOMINIO, string USER_NAME, string COGNOME, string NOME, string STATO, string MATRICOLA, string COD_CDC, string EMAIL, string SIGLA, string COD_LINGUA, string ABILITATO)
        {
            return esegui("INSERT INTO UTENTE (DOMINIO, USER_NAME, COGNOME, NOME, STATO, MATRICOLA, COD_CDC, EMAIL, SIGLA, COD_LINGUA, ABILITATO) VALUES (@DOMINIO, @USER_NAME, @COGNOME, @NOME, @STATO, @MATRICOLA, @COD_CDC, @EMAIL, @SIGLA, @COD_LINGUA, @ABILITATO)",
                "@DOMINIO", DOMINIO, "@USER_NAME", USER_NAME, "@COGNOME", COGNOME, "@NOME", NOME, "@STATO", STATO, "@MATRICOLA", MATRICOLA, "@COD_CDC", COD_CDC, "@EMAIL", EMAIL, "@SIGLA", SIGLA, "@COD_LINGUA", COD_LINGUA, "@ABILITATO", ABILITATO);
        }
    }

    public class UserDataTableAdapter : adattatoreBase
    {
        public DataLayer_AnagGen.UserDataDataTable getByUserPwd(string user, string pwd)
        {
            // A row comes back only when both user name and PASSWORD match the passed values; an
            // empty table means no match.
            return riempi<DataLayer_AnagGen.UserDataDataTable>("SELECT USER_NAME FROM UserData WHERE USER_NAME = @USER_NAME AND PASSWORD = @PASSWORD", "@USER_NAME", user, "@PASSWORD", pwd);
        }
    }

    public class UserDataExtTableAdapter : adattatoreBase
    {
    }

    public class LogUpdateDbTableAdapter : adattatoreBase
    {
    }
}
