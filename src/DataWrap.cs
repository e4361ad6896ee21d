/*
 * Keeps one process-wide instance that owns the typed table adapters for languages, vocabulary and
 * update logs, plus users, cost centres, permissions and devices. The constructor runs its steps
 * in a fixed order: it creates the adapters, gives them connection strings read from
 * configuration, and then fills the vocabulary dictionary. That dictionary comes from the memLayer
 * cache when the cache holds it, and from the database otherwise. Its keys are the upper-cased
 * language and lemma joined by "#", and each value is the translation. The virtual steps let a
 * derived class swap adapters or connection strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CyraVo.DataLayer_genericTableAdapters;
using System.Web;
using Newtonsoft.Json;
using CyraVo.DataLayer_AnagGenTableAdapters;

namespace CyraVo
{
    public class DataWrap
    {
        #region anagafich

        /// <summary>
        /// Public adapter fields stay null until avvioTableAdaptersSpec has run.
        /// </summary>
        public DIRITTITableAdapter taDiritti;
        public PermessiTableAdapter taPermessi;
        public FUNZIONETableAdapter taFunzione;
        public Permessi2FunzioneTableAdapter taPermessi2Funzione;
        public CDCTableAdapter taCdc;
        public UTENTETableAdapter taUtente;
        public UserDataTableAdapter taUserData;
        public UserDataExtTableAdapter taUserDataExt;

        #endregion

        #region generici
        public LingueTableAdapter taLingue;
        public VocabolarioTableAdapter taVocabolario;
        public DataLayer_genericTableAdapters.LogUpdateDbTableAdapter taLogVoc;
        #endregion

        #region specifici_moduli
        public DataLayer_AnagGenTableAdapters.LogUpdateDbTableAdapter taLogAna;
        public DS_devicesTableAdapters.AnagDevicesTableAdapter taAnagDev;

        #endregion

        /// <summary>
        /// Built once, when the type is first initialised, so the first access to DW already reads
        /// configuration and the cache or the database.
        /// </summary>
        public static DataWrap DW = new DataWrap();
        public Dictionary<string, string> dictVocabolario;

        /// <summary>
        /// Order matters: adapters must exist before their Connection is touched, and the
        /// vocabulary can only load once taVocabolario has its connection string. Overrides run
        /// before any derived constructor body.
        /// </summary>
        protected DataWrap()
        {
            avvioTableAdaptersBase();
            setupConnectionStringBase();
            avvioTableAdaptersSpec();
            setupConnectionStringSpec();
            setupVocabolario();
        }

        protected virtual void avvioTableAdaptersBase()
        {
            taLingue = new LingueTableAdapter();
            taVocabolario = new VocabolarioTableAdapter();
            taLogVoc = new DataLayer_genericTableAdapters.LogUpdateDbTableAdapter();
        }

        protected virtual void avvioTableAdaptersSpec()
        {
            taCdc = new CDCTableAdapter();
            taDiritti = new DIRITTITableAdapter();
            taPermessi = new PermessiTableAdapter();
            taFunzione = new FUNZIONETableAdapter();
            taPermessi2Funzione = new Permessi2FunzioneTableAdapter();
            taUtente = new UTENTETableAdapter();
            taUserData = new UserDataTableAdapter();
            taUserDataExt = new UserDataExtTableAdapter();
            taLogAna = new DataLayer_AnagGenTableAdapters.LogUpdateDbTableAdapter();
            taAnagDev = new DS_devicesTableAdapters.AnagDevicesTableAdapter();
        }

        protected virtual void setupConnectionStringBase()
        {
            // All three vocabulary-side adapters share the VocabolarioConnectionString setting.
            string connBase = memLayer.ML.confReadString("VocabolarioConnectionString");
            taLingue.Connection.ConnectionString = connBase;
            taVocabolario.Connection.ConnectionString = connBase;
            taLogVoc.Connection.ConnectionString = connBase;
        }

        protected virtual void setupConnectionStringSpec()
        {
            // taPermessi and taPermessi2Funzione use PermessiConnectionString; every other module
            // adapter uses UtenteCdcConnectionString.
            string connStr = memLayer.ML.confReadString("UtenteCdcConnectionString");
            string connStrP = memLayer.ML.confReadString("PermessiConnectionString");
            taCdc.Connection.ConnectionString = connStr;
            taDiritti.Connection.ConnectionString = connStr;
            taFunzione.Connection.ConnectionString = connStr;
            taUtente.Connection.ConnectionString = connStr;
            taUserData.Connection.ConnectionString = connStr;
            taUserDataExt.Connection.ConnectionString = connStr;
            taLogAna.Connection.ConnectionString = connStr;
            taAnagDev.Connection.ConnectionString = connStr;
            taPermessi.Connection.ConnectionString = connStrP;
            taPermessi2Funzione.Connection.ConnectionString = connStrP;
        }

        protected void setupVocabolario()
        {
            // se non sono in cache li carico
            if (memLayer.ML.isInCacheObject("dictVocabolario"))
            {
                // With Redis the cached value is a JSON string, so it is turned back into a
                // dictionary. Otherwise the cached object is the dictionary itself.
                if (memLayer.ML.cacheOnRedis)
                {
                    dictVocabolario = JsonConvert.DeserializeObject<Dictionary<string, string>>((memLayer.ML.objCacheObj("dictVocabolario")).ToString());
                }
                else
                {
                    dictVocabolario = (Dictionary<string, string>)memLayer.ML.objCacheObj("dictVocabolario");
                }
            }
            else
            {
                // ricarico...
                dictVocabolario = ricaricaDictVocabolario();
                // ora li metto in cache
                if (memLayer.ML.cacheOnRedis)
                {
                    // Serialised to JSON for Redis, matching the deserialisation in the branch
                    // above.
                    string dataString = JsonConvert.SerializeObject(dictVocabolario);
                    memLayer.ML.setCacheVal("dictVocabolario", dataString, true);
                }
                else
                {
                    memLayer.ML.setCacheVal("dictVocabolario", dictVocabolario, true);
                }
            }

            // loggo il totale caricato
            logger.lg.scriviLog(string.Format("Caricati {0} lemmi!", dictVocabolario.Count));
        }

        /// <summary>
        /// Builds keys such as "IT#SAVE" from language "it" and lemma "save". A repeated language
        /// and lemma pair, ignoring case, makes Dictionary.Add throw, and the whole load fails.
        /// </summary>
        protected Dictionary<string, string> ricaricaDictVocabolario()
        {
            // carico gli oggetti dal DB
            Dictionary<string, string> tmpDict = new Dictionary<string, string>();

            if (taVocabolario == null)
            {
                foreach (DataLayer_generic.VocabolarioRow riga in DW.taVocabolario.GetData())
                {
                    tmpDict.Add((riga.Lingua.ToUpper()) + "#" + (riga.Lemma.ToUpper()), riga.Traduzione);
                }
            }
            else
            {
                // new rel mode
                foreach (DataLayer_generic.VocabolarioRow riga in taVocabolario.GetData())
                {
                    tmpDict.Add((riga.Lingua.ToUpper()) + "#" + (riga.Lemma.ToUpper()), riga.Traduzione);
                }
            }

            return tmpDict;
        }

        /// <summary>
        /// Removing the cache entry first forces setupVocabolario down its reload branch, so the
        /// dictionary is read again from the database and cached anew.
        /// </summary>
        public void resetVocabolario()
        {
            // svuoto la variabile
            memLayer.ML.emptyCacheVal("dictVocabolario");

            // ricarico...
            setupVocabolario();
        }

        /// <summary>
        /// True only when the dictionary exists and holds at least one entry. A null dictionary
        /// gives false.
        /// </summary>
        public bool vocabolarioOk
        {
            get
            {
                bool have = false;
                try
                {
                    have = dictVocabolario != null;
                    if (have)
                    {
                        have = dictVocabolario.Count > 0;
                    }
                }
                catch { }
                return have;
            }
        }

        /// <summary>
        /// Inserts one row per language whose translation is the lemma wrapped in dashes, e.g.
        /// "SAVE" gives "--SAVE--". The lemma is stored as passed, and dictVocabolario is left
        /// unchanged until resetVocabolario runs.
        /// </summary>
        public void creaNuovoLemmaVoc (string lemma)
        {
            // cerco tutte le lingue...
            foreach (DataLayer_generic.LingueRow lingua in taLingue.GetData())
            {
                // per ogni lingua salvo un lemma di ricerca che traduca con ipsum lorem per ricerca...
                taVocabolario.Insert(lingua.Lingua, lemma, string.Format("--{0}--", lemma));
            }
        }

        /// <summary>
        /// Returns 0 when the dictionary is null, because the exception is swallowed.
        /// </summary>
        public int numRecVoc
        {
            get
            {
                int valRit = 0;
                try
                {
                    valRit = dictVocabolario.Count;
                }
                catch { }
                return valRit;
            }
        }
        
        /// <summary>
        /// Queries the database on every read, so the result is never cached.
        /// </summary>
        public DataLayer_generic.LingueDataTable lingue
        {
            get
            {
                // lingue
                return taLingue.GetData();
            }
        }
    }
}
