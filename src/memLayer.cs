using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;

namespace CyraVo
{
    /// <summary>
    /// Classe che aggrega tutte le tabelle stored e fornisce un'interfaccia uniforme
    /// </summary>
    public class memLayer
    {
        public enum kvpOrderBy
        {
            KeyAsc = 0,
            KeyDesc = 1,
            ValAsc = 2,
            ValDesc = 3
        }

        /// <summary>
        /// Istanza statica condivisa del layer
        /// </summary>
        public static memLayer ML = new memLayer();

        #region PRIVATE_VARS
        protected System.Configuration.AppSettingsReader configAppSetReader = null;
        /// <summary>
        /// Record parametri globali apps
        /// </summary>
        public DS_UtilityTableAdapters.ConfigTableAdapter taConfig = null;
        public DS_UtilityTableAdapters.ConfigTmpTableAdapter taConfigTmp = null;
        /// <summary>
        /// Oggetto statico con configurazione AppConf al posto dei precedenti
        /// </summary>
        public Dictionary<string, string> AppConf = null;
        /// <summary>
        /// Indica se attiva serializzazione session aspnet
        /// 
        /// </summary>
        public bool serializeSession
        {
            get
            {
                return CRB("serializeSession");
            }
        }

        /// <summary>
        /// Created on first access to connRedis, and the Lazy default mode makes sure only one
        /// thread runs the factory. Because the factory reads through the static ML, it must not
        /// run from inside the memLayer constructor. With abortConnect=false, Connect returns a
        /// multiplexer even when the server cannot be reached yet.
        /// </summary>
        private Lazy<ConnectionMultiplexer> lazyConnection = new Lazy<ConnectionMultiplexer>(() => {
            string cacheHost = ML.confReadString("RedisConn");
            if (String.IsNullOrEmpty(cacheHost))
            {
                cacheHost = "localhost,abortConnect=false,ssl=false";
            }
            return ConnectionMultiplexer.Connect(cacheHost);
        });

        /// <summary>
        /// A separate multiplexer, because commands such as server enumeration need
        /// allowAdmin=true. The fallback string enables it on localhost.
        /// </summary>
        private Lazy<ConnectionMultiplexer> lazyConnectionAdmin = new Lazy<ConnectionMultiplexer>(() => {
            string cacheHost = ML.confReadString("RedisConnAdmin");
            if (String.IsNullOrEmpty(cacheHost))
            {
                cacheHost = "localhost,abortConnect=false,ssl=false,allowAdmin=true";
            }
            return ConnectionMultiplexer.Connect(cacheHost);
        });
        #endregion PRIVATE_VARS

        #region COSTRUTTORI
        /// <summary>
        /// Costruttore per tabelle stored
        /// </summary>
        protected memLayer()
        {
            configAppSetReader = new System.Configuration.AppSettingsReader();
            initTA();
            setupConnectionStringBase();
        }
        #endregion COSTRUTTORI

        #region DECLARATION
        //************************************
        //**** SETUP DB, TA E CONNECTION STRING
        //************************************
        /// <summary>
        /// Setup delle TA ed eventuali successive elaborazioni
        /// </summary>
        protected void initTA()
        {
            taConfig = new DS_UtilityTableAdapters.ConfigTableAdapter();
            taConfigTmp = new DS_UtilityTableAdapters.ConfigTmpTableAdapter();
        }

        /// <summary>
        /// Connection string unica utilizzata per la config
        /// </summary>
        protected string connStringDbConf
        {
            get
            {
                string connStr = "";
                connStr = confReadString("DbConfConnectionString");
                // Default ripiego a Permessi
                if (String.IsNullOrEmpty(connStr))
                {
                    connStr = confReadString("PermessiConnectionString");
                }
                // Default ripiego a Auth
                if (String.IsNullOrEmpty(connStr))
                {
                    connStr = confReadString("DevicesAuthConnectionString");
                }
                return connStr;
            }
        }

        /// <summary>
        /// Setup degli oggetti di memLayer secondo stored altre DLL di riferimento
        /// </summary>
        protected virtual void setupConnectionStringBase()
        {
            taConfig.Connection.ConnectionString = connStringDbConf;
            taConfigTmp.Connection.ConnectionString = connStringDbConf;
        }

        /// <summary>
        /// Chiave storageset in memoria AppConf
        /// </summary>
        public string ACBH {
            get{
                string result = "AppConf";
                try
                {
                    // Key layout is "CodModulo:DataSource:Database:AppConf" with every backslash
                    // turned into "_". For example, module "MOD", server "srv\inst" and database
                    // "cfg" give "MOD:srv_inst:cfg:AppConf". If building the key throws, the plain
                    // "AppConf" is used, and that key is shared by every module and database.
                    result = string.Format("{0}:{1}:{2}:AppConf", confReadString("CodModulo"), taConfig.Connection.DataSource, taConfig.Connection.Database).Replace(@"\", @"_");
                }
                catch { }
                return result;
            }
        }

        /// <summary>
        /// resetta AppConf in caso di reset manuale
        /// </summary>
        public void resetAppConf ()
        {
            startupAppConf();
        }

        /// <summary>
        /// Procedura startup AppConf --> se esiste in redis --> da redis, altrimenti da DB e scrive in Redis
        /// </summary>
        protected void startupAppConf()
        {
            // se manca DBConfConnString --> mi limito a read in chiaro FS
            if (confReadString("DbConfConnectionString") != "")
            {
                try
                {
                    // Redis is the first source. An existing hash is taken as the current truth
                    // even if the DB has changed since, until its TTL removes it.
                    if (redKeyPresent(ACBH))
                    {
                        // A new dictionary is filled and only then assigned, so readers never see
                        // it empty or partial, and a failure part-way through leaves the old AppConf.
                        Dictionary<string, string> nuovaConf = new Dictionary<string, string>();
                        // leggo da redis e ripopolo AppConf come dizionario
                        foreach (KeyValuePair<string, string> elem in redGetHash(ACBH))
                        {
                            nuovaConf.Add(elem.Key, elem.Value);
                        }
                        AppConf = nuovaConf;
                    }
                    else
                    {
                        // leggo da DB e popolo AppConf
                        AppConf = ricaricaAppConf();

                        // converto in KVPair
                        KeyValuePair<string, string>[] arrKVPconf = new KeyValuePair<string, string>[AppConf.Count];
                        int i = 0;
                        foreach (KeyValuePair<string, string> val in AppConf)
                        {
                            arrKVPconf[i] = new KeyValuePair<string, string>(val.Key, val.Value);
                            i++;
                        }
                        // scrivo in REDIS
                        redSaveHash(ACBH, arrKVPconf, maxAgeAppConf);
                        logger.lg.scriviLog("Completato procedura startupAppConf ", tipoLog.INFO);
                    }
                }
                catch (Exception ex)
                {
                    logger.lg.scriviLog(string.Format("Errore in startupAppConf:{0}{1}", Environment.NewLine, ex), tipoLog.EXCEPTION);
                }
            }
        }

        public int numRecAppConf
        {
            get
            {
                int result = 0;
                try
                {
                    result = AppConf.Count;
                }
                catch
                { }
                return result;
            }
        }

        /// <summary>
        /// legge tabella config e restituisce dizionario...
        /// </summary>
        protected Dictionary<string, string> ricaricaAppConf ()
        {
            Dictionary<string, string> tempDict = new Dictionary<string, string>();
            memLayer ml = new memLayer();
            var dataRowList = ml.taConfig.GetData();
            foreach (var elem in dataRowList)
            {
                try
                {
                    // A duplicate key makes Dictionary.Add throw. Only that row is logged and
                    // skipped, so the first occurrence wins.
                    tempDict.Add(elem.chiave, elem.valore);
                }
                catch (Exception exi)
                {
                    logger.lg.scriviLog(string.Format("Errore procedura ricaricaAppConf per kvp: {0} / {1}{2}{3}", elem.chiave, elem.valore, Environment.NewLine, exi), tipoLog.EXCEPTION);
                }
            }
            logger.lg.scriviLog(string.Format("Effettuata procedura ricaricaAppConf per {0} records", tempDict.Count), tipoLog.INFO);
            return tempDict;
        }

        /// <summary>
        /// Calcola espressione cache config 
        /// </summary>
        public int maxAgeAppConf
        {
            get
            {
                int minAge = 5;
                try
                {
                    // confReadInt dà -1 se manca: resta il default
                    int letto = confReadInt("maxAgeAppConf_min");
                    if (letto >= 0)
                    {
                        minAge = letto;
                    }
                }
                catch (Exception Ex)
                {
                    logger.lg.scriviLog(string.Format("Errore in lettura valore maxAgeAppConf_min{0}{1}", Environment.NewLine, Ex), tipoLog.EXCEPTION);
                }
                return minAge * 60;
            }
        }

        /// <summary>
        /// restituisce il valore corrente del campo AppConf richiesto 
        /// </summary>
        /// <param name="chiave"></param>
        /// <returns></returns>
        public string configDbVal(string chiave)
        {
            string output = "";
            if (confReadString("DbConfConnectionString") != "")
            {
                // A null or empty AppConf triggers a reload through Redis or the DB before the
                // lookup.
                if (AppConf == null)
                {
                    resetAppConf();
                }
                if (AppConf != null)
                {
                    if (AppConf.Count == 0)
                    {
                        resetAppConf();
                    }
                    // One KeyExists round trip to Redis per read. When the hash has expired, the
                    // reload makes the next DB change visible after at most the TTL.
                    if (!redKeyPresent(ACBH))
                    {
                        logger.lg.scriviLog(string.Format("Manca HASH in redis --> rileggo da DB --> REDIS --> Memoria | {0} | {1}", ACBH, chiave), tipoLog.INFO);
                        resetAppConf();
                    }
                    // The reload above may have replaced AppConf, so the lookup always uses the
                    // latest dictionary.
                    if (AppConf.ContainsKey(chiave))
                    {
                        try
                        {
                            output = AppConf[chiave];
                        }
                        catch (Exception Ex)
                        {
                            logger.lg.scriviLog(string.Format("Errore in lettura AppConf[{0}] durante configDbVal{1}{2}", chiave, Environment.NewLine, Ex), tipoLog.EXCEPTION);
                        }
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// sinonimo
        /// </summary>
        /// <param name="chiave"></param>
        /// <returns></returns>
        public string cdv(string chiave)
        {
            return configDbVal(chiave);
        }

        /// <summary>
        /// Versione booleana di configDbVal
        /// </summary>
        /// <param name="chiave"></param>
        /// <returns></returns>
        public bool cdvb(string chiave)
        {
            bool resBool = false;
            // configDbVal runs twice here, so each check can trigger a Redis round trip or a
            // reload. An empty value returns false without parsing.
            if (configDbVal(chiave) != "")
            {
                try
                {
                    // Convert.ToBoolean accepts only "True" or "False" in any case. Other text is
                    // logged and yields false.
                    resBool = Convert.ToBoolean(configDbVal(chiave));
                }
                catch (Exception Ex)
                {
                    logger.lg.scriviLog(string.Format("Errore in lettura chiave [{0}] durante cdvb{1}{2}", chiave, Environment.NewLine, Ex), tipoLog.EXCEPTION);
                }
            }
            return resBool;
        }

        /// <summary>
        /// Versione int di configDbVal
        /// </summary>
        /// <param name="chiave"></param>
        /// <returns></returns>
        public int cdvi(string chiave)
        {
            // -1 is the "missing or unparseable" marker. CRI relies on this to fall back to the
            // file.
            int resInt = -1;
            if (configDbVal(chiave) != "")
            {
                try
                {
                    resInt = Convert.ToInt32(configDbVal(chiave));
                }
                catch (Exception Ex)
                {
                    logger.lg.scriviLog(string.Format("Errore in lettura chiave [{0}] durante cdvi{1}{2}", chiave, Environment.NewLine, Ex), tipoLog.EXCEPTION);
                }
            }
            return resInt;
        }

        /// <summary>
        /// Fornisce un valore booleano da Web.Config cercando prima su appconf custom, quindi su Web.Config
        /// </summary>
        /// <param name="nomeParam"></param>
        /// <returns></returns>
        public bool CRB(string nomeParam)
        {
            bool currVal = false;
            if (cdv(nomeParam) != "")
            {
                currVal = cdvb(nomeParam);
            }
            else
            {
                currVal = confReadBool(nomeParam);
            }
            return currVal;
        }

        /// <summary>
        /// Fornisce un valore in boolean da Web.Config
        /// </summary>
        /// <param name="nomeParam">nome (chiave) del parametro di configurazione</param>
        public bool confReadBool(string nomeParam)
        {
            bool confVal = false;
            try
            {
                confVal = (bool)configAppSetReader.GetValue(nomeParam, typeof(bool));
            }
            catch { }
            return confVal;
        }

        /// <summary>
        /// Fornisce un valore stringa da WebConfig cercando prima su AppConfig
        /// </summary>
        /// <param name="nomeParam"></param>
        /// <returns></returns>
        public string CRS(string nomeParam)
        {
            string currVal = "";
            currVal = cdv(nomeParam);
            if (String.IsNullOrEmpty(currVal))
            {
                currVal = confReadString(nomeParam);
            }
            return currVal;
        }

        /// <summary>
        /// Fornisce un valore stringa da Web.Config
        /// </summary>
        /// <param name="nomeParam">nome (chiave) del parametro di configurazione</param>
        public string confReadString(string nomeParam)
        {
            string confVal = "";
            try
            {
                // Every failure, including a missing key, gives "".
                confVal = (string)configAppSetReader.GetValue(nomeParam, typeof(string));
            }
            catch { }
            return confVal;
        }

        /// <summary>
        /// Fornisce un valore intero da WebConfig cercando prima su AppConfig
        /// </summary>
        /// <param name="nomeParam"></param>
        /// <returns></returns>
        public int CRI(string nomeParam)
        {
            int currVal = -1;
            // prima provo da DB
            currVal = cdvi(nomeParam);

            // poi da FS
            if (currVal < 0)
            {
                currVal = confReadInt(nomeParam);
            }
            return currVal;
        }

        /// <summary>
        /// Fornisce un valore INT da Web.Config
        /// </summary>
        /// <param name="nomeParam">nome (chiave) del parametro di configurazione</param>
        public int confReadInt(string nomeParam)
        {
            int confVal = -1;
            try
            {
                // Returns -1 both for a missing key and for a value that is not an int, which
                // callers cannot tell apart from a real -1.
                confVal = (int)configAppSetReader.GetValue(nomeParam, typeof(int));
            }
            catch { }
            return confVal;
        }

        /// <summary>
        /// Fornisce un valore valore da WebConfig o AppConfig
        /// </summary>
        /// <param name="nomeParam"></param>
        /// <returns></returns>
        public double CRD(string nomeParam)
        {
            double currVal = -1;
            // prima provo da DB
            try
            {
                currVal = Convert.ToDouble(cdv(nomeParam));
            }
            catch { }

            // poi da FS
            if (currVal < 0)
            {
                // As with CRI, a negative DB value is replaced by the config file value.
                currVal = confReadDouble(nomeParam);
            }
            return currVal;
        }

        /// <summary>
        /// Fornisce un valore double da Web.Config
        /// </summary>
        /// <param name="nomeParam">nome (chiave) del parametro di configurazione</param>
        public double confReadDouble(string nomeParam)
        {
            double confVal = -1;
            try
            {
                // The same -1 marker is used for a missing key and for a conversion failure.
                confVal = Convert.ToDouble(configAppSetReader.GetValue(nomeParam, typeof(double)));
            }
            catch { }
            return confVal;
        }

        /// <summary>
        /// Richiede coppia chiave valore da querystring (solo stringhe)
        /// </summary>
        /// <param name="nome"></param>
        /// <returns></returns>
        public string QSS(string nome)
        {
            string valore = "";
            // Trimmed. A missing parameter gives "".
            if (HttpContext.Current.Request.QueryString[nome] != null) { try { valore = HttpContext.Current.Request.QueryString[nome].ToString().Trim(); } catch { } }
            return valore;
        }

        /// <summary>
        /// querystring value int
        /// </summary>
        /// <param name="nome"></param>
        /// <returns></returns>
        public int QSI(string nome)
        {
            int valore = 0;
            // Convert.ToInt32 of a null string gives 0, so a missing parameter and "0" look the
            // same. Non-numeric text also leaves 0.
            try { valore = Convert.ToInt32(HttpContext.Current.Request.QueryString[nome]); } catch { }
            return valore;
        }

        /// <summary>
        /// querystring value booleana
        /// </summary>
        /// <param name="nome"></param>
        /// <returns></returns>
        public bool QSB(string nome)
        {
            bool valore = false;
            // A missing parameter and unparseable text both give false.
            try { valore = Convert.ToBoolean(HttpContext.Current.Request.QueryString[nome]); } catch { }
            return valore;
        }

        /// <summary>
        /// querystring value datetime
        /// </summary>
        /// <param name="nome"></param>
        /// <returns></returns>
        public DateTime QSD(string nome)
        {
            DateTime valore = DateTime.Now;
            // Convert.ToDateTime of a null string returns DateTime.MinValue, so a missing
            // parameter gives MinValue. Now is kept only when the text fails to parse.
            try { valore = Convert.ToDateTime(HttpContext.Current.Request.QueryString[nome]); } catch { }
            return valore;
        }

        /// <summary>
        /// Richiede coppia chiave valore da sessione (dataset)
        /// </summary>
        /// <param name="nomeVar"></param>
        /// <returns></returns>
        public DataSet dsSessionObj(string nomeVar)
        {
            // Expects the JSON string written by setSessionDataSet or setSessionDataTable. Any
            // other value type makes deserialisation throw to the caller.
            if (HttpContext.Current.Session[nomeVar] != null)
                return Newtonsoft.Json.JsonConvert.DeserializeObject<DataSet>(ML.StringSessionObj(nomeVar));
            return null;
        }

        /// <summary>
        /// Richiede object da sessione
        /// </summary>
        /// <param name="nomeVar"></param>
        /// <returns></returns>
        public object objSessionObj(string nomeVar)
        {
            // A missing value gives "" and never null. Callers testing for null will always see a
            // value.
            if (HttpContext.Current.Session[nomeVar] != null)
                return HttpContext.Current.Session[nomeVar];
            return "";
        }
        
        /// <summary>
        /// Richiede coppia chiave valore da sessione (Booleano)
        /// </summary>
        /// <param name="nomeVar"></param>
        /// <returns>Variabile richiesta in formato BOOLEAN, OPPURE FALSE nel caso di variabile NULL</returns>
        public bool BoolSessionObj(string nomeVar)
        {
            bool currBoolean = false;
            if (HttpContext.Current.Session[nomeVar] != null)
                currBoolean = (bool)(HttpContext.Current.Session[nomeVar]);
            return currBoolean;
        }

        /// <summary>
        /// Richiede coppia chiave valore da sessione (STRINGA)
        /// </summary>
        /// <param name="nomeVar"></param>
        /// <returns>Variabile richiesta in formato STRING, OPPURE stringa vuota nel caso di variabile NULL</returns>
        public string StringSessionObj(string nomeVar)
        {
            string currString = "";
            try
            {
                if (HttpContext.Current.Session[nomeVar] != null)
                    currString = HttpContext.Current.Session[nomeVar].ToString();
            }
            catch
            { }
            return currString;
        }

        /// <summary>
        /// Richiede coppia chiave valore da sessione (DATE)
        /// </summary>
        /// <param name="nomeVar"></param>
        /// <returns>Variabile richiesta in formato DATE, OPPURE stringa NOW nel caso di variabile NULL</returns>
        public DateTime DateTimeSessionObj(string nomeVar)
        {
            DateTime currDate = DateTime.Now;
            if (HttpContext.Current.Session[nomeVar] != null)
            {
                try
                {
                    // A value that cannot be turned into a date also gives the current time, the
                    // same result as a missing value.
                    currDate = Convert.ToDateTime(ML.objSessionObj(nomeVar));
                }
                catch
                {
                    currDate = DateTime.Now;
                }
            }
            return currDate;
        }

        /// <summary>
        /// Richiede coppia chiave valore da sessione (LONG)
        /// </summary>
        /// <param name="nomeVar"></param>
        /// <returns>Variabile richiesta in formato LONG, OPPURE stringa 0 nel caso di variabile NULL</returns>
        public long LongSessionObj(string nomeVar)
        {
            if (HttpContext.Current.Session[nomeVar] != null)
                return Convert.ToInt64(HttpContext.Current.Session[nomeVar].ToString());
            return 0;
        }

        /// <summary>
        /// Richiede coppia chiave valore da sessione (INT)
        /// </summary>
        /// <param name="nomeVar"></param>
        /// <returns>Variabile richiesta in formato INT, OPPURE stringa 0 nel caso di variabile NULL</returns>
        public int IntSessionObj(string nomeVar)
        {
            if (HttpContext.Current.Session[nomeVar] != null)
                return Convert.ToInt32(HttpContext.Current.Session[nomeVar].ToString());
            return -1;
        }

        /// <summary>
        /// Aggiunge ad un oggetto in sessione un valore genericoessendo passato il nome e la variabile da inserire
        /// </summary>
        /// <param name="valore">Il valore della variabile di sessione</param>
        /// <param name="nome">Il nome della variabile di sessione</param>
        public bool setSessionVal(string nome, object valore)
        {
            bool result = false;
            try
            {
                HttpContext.Current.Session[nome] = valore;
                result = true;
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Aggiunge ad un oggetto in sessione un valore generico (con parametro per rimettere in sessione post sessionupdated)
        /// </summary>
        /// <param name="nome"></param>
        /// <param name="valore"></param>
        /// <param name="surviveUpdate">se forzare l'overwrite della sessione in on sessionupdate</param>
        /// <returns></returns>
        public bool setSessionVal(string nome, object valore, bool surviveUpdate)
        {
            bool result = false;
            try
            {
                HttpContext.Current.Session[nome] = valore;
                if (surviveUpdate)
                {
                    // A null valore throws here after the session value is already set, so the
                    // method returns false even though the value was stored.
                    addValInSession(nome, valore.ToString());
                }
                result = true;
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Aggiunge ad un oggetto in sessione una datatable
        /// </summary>
        /// <param name="nome">Il nome della variabile di sessione</param>
        /// <param name="dTable">il DataTable</param>
        public bool setSessionDataTable(string nome, DataTable dTable)
        {
            bool result = false;
            try
            {
                // dtable in dataset e dset@json
                string dSetJsonStr = Newtonsoft.Json.JsonConvert.SerializeObject(new DataSet("dataSet") { Tables = { dTable } });
                result = setSessionVal(nome, dSetJsonStr);
            }
            catch
            { }
            return result;
        }

        /// <summary>
        /// Aggiunge ad un oggetto in sessione una datatable
        /// </summary>
        /// <param name="nome">Il nome della variabile di sessione</param>
        /// <param name="dTable">il DataTable</param>
        /// <param name="surviveUpdate">se forzare l'overwrite della sessione in on sessionupdate</param>
        public bool setSessionDataTable(string nome, DataTable dTable, bool surviveUpdate)
        {
            bool result = false;
            try
            {
                // dtable in dataset e dset@json
                string dSetJsonStr = Newtonsoft.Json.JsonConvert.SerializeObject(new DataSet("dataSet") { Tables = { dTable } });
                result = setSessionVal(nome, dSetJsonStr, surviveUpdate);
            }
            catch
            { }
            return result;
        }

        /// <summary>
        /// Aggiunge ad un oggetto in sessione un dataSet
        /// </summary>
        /// <param name="nome">Il nome della variabile di sessione</param>
        /// <param name="dSet">il DataSet</param>
        public bool setSessionDataSet(string nome, DataSet dSet)
        {
            bool result = false;
            try
            {
                // dataset in dataset --> dataset@json
                string dSetJsonStr = Newtonsoft.Json.JsonConvert.SerializeObject(dSet);
                result = setSessionVal(nome, dSetJsonStr);
            }
            catch
            { }
            return result;
        }

        /// <summary>
        /// Aggiunge ad un oggetto in sessione un dataSet
        /// </summary>
        /// <param name="nome">Il nome della variabile di sessione</param>
        /// <param name="dSet">il DataSet</param>
        /// <param name="surviveUpdate">se forzare l'overwrite della sessione in on sessionupdate</param>
        public bool setSessionDataSet(string nome, DataSet dSet, bool surviveUpdate)
        {
            bool result = false;
            try
            {
                // dataset in dataset --> dataset@json
                string dSetJsonStr = Newtonsoft.Json.JsonConvert.SerializeObject(dSet);
                result = setSessionVal(nome, dSetJsonStr, surviveUpdate);
            }
            catch
            { }
            return result;
        }

        /// <summary>
        /// Rimuove da sessione una variabile passata come parametro
        /// </summary>
        /// <param name="nome">Il nome della variabile di sessione da restituire nulla</param>
        public bool emptySessionVal(string nome)
        {
            bool result = false;

            try
            {
                HttpContext.Current.Session.Remove(nome);
                result = true;
            }
            catch
            { }
            return result;
        }

        /// <summary>
        /// Controlla se un nome esiste in una session
        /// </summary>
        /// <param name="nomeVar">il nome da cercare in session</param>
        public bool isInSessionObject(string nomeVar)
        {
            bool currVal = false;
            bool boolBlank = false;
            // if possibile vuoto
            try
            {
                boolBlank = HttpContext.Current.Session[nomeVar] != null;
            }
            catch
            { }
            // if vero o no
            try
            {
                // Both checks test the same condition, so the result is simply "the value is
                // non-null".
                currVal = (HttpContext.Current.Session[nomeVar] != null) & (boolBlank);
            }
            catch
            { }
            return currVal;
        }

        /// <summary>
        /// Verifica se un cookie esiste
        /// </summary>
        /// <param name="nome">il nome del cookie</param>
        public bool hasCookieVal(string nome)
        {
            bool output = false;

            // Reads from the request, so a cookie set in this same response is not seen until the
            // next request.
            if (HttpContext.Current.Request.Cookies[nome] != null)
            {
                try
                {
                    // A cookie that is present but empty counts as absent.
                    output = HttpContext.Current.Request.Cookies[nome].Value != "";
                }
                catch { }
            }
            return output;
        }
        /// <summary>
        /// Restituisce valore di un cookie
        /// </summary>
        /// <param name="nome">il nome del cookie</param>
        public string getCookieVal(string nome)
        {
            string valore = "";
            if (hasCookieVal(nome))
            {
                try { valore = HttpContext.Current.Request.Cookies[nome].Value; } catch { }
            }
            return valore;
        }

        /// <summary>
        /// Aggiunge ad un oggetto in sessione un valore generico essendo passato il nome e la variabile da inserire
        /// </summary>
        /// <param name="valore">Il valore della variabile di sessione</param>
        /// <param name="nome">Il nome della variabile di sessione</param>
        public bool setCookieVal(string nome, string valore)
        {
            bool result = false;
            try
            {
                HttpCookie myCookie = new HttpCookie(nome, valore);
                HttpContext.Current.Response.AppendCookie(myCookie);
                result = true;
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Aggiunge ad un cookie un valore con data di scadenza
        /// </summary>
        /// <param name="valore">Il valore della variabile di sessione</param>
        /// <param name="nome">Il nome della variabile di sessione</param>
        /// <param name="expiryDate">la data di expiry</param>
        public bool setCookieVal(string nome, string valore, DateTime expiryDate)
        {
            bool result = false;
            try
            {
                // An expired cookie with the same name is appended first, then the new one, so the
                // response carries both for the same name.
                emptyCookieVal(nome);
                HttpCookie myCookie = new HttpCookie(nome, valore);
                myCookie.Expires = expiryDate;
                HttpContext.Current.Response.AppendCookie(myCookie);
                result = true;
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Elimina cookie
        /// </summary>
        /// <param name="nome">il nome del cookie</param>
        public bool emptyCookieVal(string nome)
        {
            bool output = false;

            try
            {
                HttpCookie cookie = new HttpCookie(nome);
                // Expiring it a day in the past makes the browser drop it. Nothing is removed on
                // the server side.
                cookie.Expires = DateTime.Now.AddDays(-1d);
                HttpContext.Current.Response.Cookies.Add(cookie);
                output = true;
            }
            catch { }
            return output;
        }

        /// <summary>
        /// Fornisce un valore booleano da Web.Config
        /// </summary>
        public bool cacheOnRedis => confReadBool("cacheOnRedis");

        /// <summary>
        /// Richiede coppia chiave valore da cache
        /// </summary>
        /// <param name="nomeVar"></param>
        /// <returns></returns>
        public object objCacheObj(string nomeVar)
        {
            object currObj = null;
            if (cacheOnRedis)
            {
                // On Redis a missing key gives null, while the in-process cache gives "". Callers
                // see different empty values depending on cacheOnRedis.
                currObj = getRSV(redHash(nomeVar));
            }
            else
            {
                if (HttpContext.Current.Cache[nomeVar] != null)
                    currObj = HttpContext.Current.Cache[nomeVar];
                else
                    currObj = "";
            }
            return currObj;
        }

        /// <summary>
        /// Richiede coppia chiave valore da Cache (Booleano)
        /// </summary>
        /// <param name="nomeVar"></param>
        /// <returns>Variabile richiesta in formato BOOLEAN, OPPURE FALSE nel caso di variabile NULL</returns>
        public bool BoolCacheObj(string nomeVar)
        {
            bool currBoolean = false;
            if (cacheOnRedis)
            {
                // setCacheVal writes ToString text ("True"); a missing key gives null, read as false.
                bool.TryParse(getRSV(redHash(nomeVar)), out currBoolean);
            }
            else
            {
                if (HttpContext.Current.Cache[nomeVar] != null)
                    currBoolean = (bool)(HttpContext.Current.Cache[nomeVar]);
                else
                    currBoolean = false;
            }
            return currBoolean;
        }

        /// <summary>
        /// Richiede coppia chiave valore da Cache (STRINGA)
        /// </summary>
        /// <param name="nomeVar"></param>
        /// <returns>Variabile richiesta in formato STRING, OPPURE stringa vuota nel caso di variabile NULL</returns>
        public string StringCacheObj(string nomeVar)
        {
            string currString = "";
            if (cacheOnRedis)
            {
                // On Redis the stored ToString text is returned as it is, "" for a missing key.
                currString = getRSV(redHash(nomeVar)) ?? "";
            }
            else
            {
                if (HttpContext.Current.Cache[nomeVar] != null)
                    currString = HttpContext.Current.Cache[nomeVar].ToString();
                else
                    currString = "";
            }
            return currString;
        }

        /// <summary>
        /// Aggiunge ad un oggetto in cache un valore generico essendo passato il nome e la variabile da inserire
        /// </summary>
        /// <param name="valore">Il valore della variabile di cache</param>
        /// <param name="nomeVar">Il nome della variabile di cache</param>
        public bool setCacheVal(string nomeVar, object valore)
        {
            bool result = false;
            if (cacheOnRedis)
            {
                // Redis keeps only valore.ToString() under the namespaced key with no TTL. The
                // in-process cache keeps the object itself, so the typed readers behave
                // differently depending on the store.
                setRSV(redHash(nomeVar), valore.ToString());
                result = true;
            }
            else
            {
                try
                {
                    HttpContext.Current.Cache[nomeVar] = valore;
                    result = true;
                }
                catch
                { }
            }
            return result;
        }
        /// <summary>
        /// Aggiunge ad un oggetto in cache un valore generico essendo passato il nome e la variabile da inserire
        /// </summary>
        /// <param name="valore">Il valore della variabile di cache</param>
        /// <param name="nome">Il nome della variabile di cache</param>
        /// <param name="setInTabInCache">indica se registrare la variabile nella lista delle variabili di cache</param>
        public bool setCacheVal(string nome, object valore, bool setInTabInCache)
        {
            bool result = setCacheVal(nome, valore);
            if (setInTabInCache)
            {
                // Registration is what makes the entry removable by flushRegisteredCache. It
                // happens even when the write failed.
                addTabInCache(nome);
            }
            return result;
        }

        /// <summary>
        /// Rimuove da cache una variabile passata come parametro
        /// </summary>
        /// <param name="nomeVar">Il nome della variabile di cache da restituire nulla</param>
        public bool emptyCacheVal(string nomeVar)
        {
            bool result = false;
            if (cacheOnRedis)
            {
                // On Redis the result is the one of redDelKey, true also when the key was absent.
                result = redDelKey(redHash(nomeVar));
            }
            else
            {
                try
                {
                    HttpContext.Current.Cache.Remove(nomeVar);
                    result = true;
                }
                catch
                { }
            }
            return result;
        }

        /// <summary>
        /// Controlla se un nome esiste in una cache
        /// </summary>
        /// <param name="nomeVar">il nome da cercare in cache</param>
        public bool isInCacheObject(string nomeVar)
        {
            bool currVal = false;
            bool boolBlank = false;
            // if possibile vuoto
            if (cacheOnRedis)
            {
                try
                {
                    // Three checks in a row: key exists, hash not empty, string not empty. A later
                    // check runs only if the earlier ones failed.
                    currVal = redKeyPresent(redHash(nomeVar));
                    if (!currVal) {currVal = redHashPresent(redHash(nomeVar));}
                    if (!currVal) {
                        string rv = getRSV(redHash(nomeVar));
                        currVal = (rv != null && rv!="");
                    }
                }
                catch (Exception e)
                {
                    logger.lg.scriviLog(string.Format("Errore in verifica isInCacheObject REDIS per chiave{0}{1}{2}", nomeVar, Environment.NewLine, e));
                }
            }
            else
            {
                try
                {
                    // In-process, an entry whose ToString is "" counts as not cached.
                    boolBlank = HttpContext.Current.Cache[nomeVar].ToString() != "";
                }
                catch
                { }
                // if vero o no
                try
                {
                    currVal = (HttpContext.Current.Cache[nomeVar] != null) & (boolBlank);
                }
                catch (Exception e)
                {
                    logger.lg.scriviLog(string.Format("Errore in verifica isInCacheObject per chiave{0}{1}{2}", nomeVar, Environment.NewLine, e));
                }
            }
            return currVal;
        }

        /// <summary>
        /// Restituisce le variabili di cache che possono venire settate con flush ad un evento di modifica DB
        /// </summary>
        public Dictionary<string, string> tabelleInCache {
            get
            {
                Dictionary<string, string> currTabList = new Dictionary<string, string>();
                try
                {
                    // The registry is stored as a JSON dictionary of name to name under
                    // "tabelleInCache", in the same store as the other cache values.
                    object currObj = objCacheObj("tabelleInCache");
                    if (currObj != null)
                    {
                        currTabList = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(currObj.ToString()) ?? new Dictionary<string, string>();
                    }
                }
                catch (Exception e)
                {
                    currTabList = new Dictionary<string, string>();
                    logger.lg.scriviLog(string.Format("Errore in tabelleInCache{0}{1}", Environment.NewLine, e));
                }
                return currTabList;
            }
            set
            {
                // Written with no TTL on Redis, so the registry stays until flushRegisteredCache
                // removes it.
                string valSer = Newtonsoft.Json.JsonConvert.SerializeObject(value);
                setCacheVal("tabelleInCache", valSer);
            }
        }

        /// <summary>
        /// Aggiunge una tabella nelle variabili di cache registrate per il flush da DB
        /// </summary>
        /// <param name="nuovaTab">nome tabella</param>
        public void addTabInCache(string nuovaTab)
        {
            Dictionary<string, string> currTabList = tabelleInCache;
            try
            {
                // Add throws on a name already present, which is caught, so registering the same
                // name twice leaves the list unchanged. The read-modify-write is not atomic, so
                // parallel registrations can overwrite each other.
                currTabList.Add(nuovaTab, nuovaTab);
                tabelleInCache = currTabList;
            }
            catch { }
        }
        /// <summary>
        /// Restituisce le variabili di sessione che possono venire settate sempre on sessionUpdate
        /// </summary>
        public Dictionary<string, string> valSess2SurvUpd
        {
            get
            {
                Dictionary<string, string> currTabList = new Dictionary<string, string>();
                if (isInSessionObject("valoriInSession2Survive"))
                {
                    try
                    {
                        // Stored as the dictionary object itself, not as JSON, so this cast works
                        // only with the object set by the setter.
                        currTabList = (Dictionary<string, string>)objSessionObj("valoriInSession2Survive");
                    }
                    catch
                    {
                        currTabList = new Dictionary<string, string>();
                    }
                }
                return currTabList;
            }
            set
            {
                setSessionVal("valoriInSession2Survive", value);
            }
        }
        /// <summary>
        /// Aggiunge una chiave e un valore per valori da sessione da ripristinare dopo sessionUpdated, ad esempio url originale su repostCheck se server su httpTransfer non rifletesse URL originale RAW
        /// </summary>
        /// <param name="nomePar"></param>
        /// <param name="valore"></param>
        public void addValInSession(string nomePar, string valore)
        {
            Dictionary<string, string> currTabList = valSess2SurvUpd;
            // Removing first and then adding turns this into an upsert, so the latest value always
            // replaces the earlier one.
            if (currTabList.ContainsKey(nomePar))
            {
                try
                {
                    currTabList.Remove(nomePar);
                }
                catch { }
            }
            try
            {
                currTabList.Add(nomePar, valore);
                valSess2SurvUpd = currTabList;
            }
            catch { }
        }

        /// <summary>
        /// elimina tutte le variabili in cache note al layer
        /// </summary>
        public void flushRegisteredCache()
        {
            // Deletes each registered entry first, then the registry itself, so a failure in
            // between leaves the registry naming entries that may already be gone.
            foreach (KeyValuePair<string, string> item in tabelleInCache)
            {
                if (cacheOnRedis)
                {
                    redDelKey(redHash(item.Value));
                }
                else
                {
                    HttpContext.Current.Cache.Remove(item.Value);
                }
            }
            if (cacheOnRedis) { 
                redDelKey(redHash("tabelleInCache"));
            } else
            {
                HttpContext.Current.Cache.Remove("tabelleInCache");
            }
        }
        #endregion DECLARATION

        #region REDIS_ACCESS

        /// <summary>
        /// Database corrente usato nella connessione Redis
        /// </summary>
        private IDatabase _currDB { get; set; }
        /// <summary>
        /// Database ottenuto da oggetto connessione
        /// </summary>
        public IDatabase cache
        {
            get
            {
                IDatabase currDb;
                // alleggerimento chiamate multiple rispetto a connessione
                if (_currDB != null)
                {
                    currDb = _currDB;
                }
                else
                {
                    // default --> se non previsto indice --> default -1
                    currDb = connRedis.GetDatabase();
                    // se previsto indice valido --> indice se maggiore o uguale a 0
                    if (confReadInt("redisDb") >= 0)
                        {
                            currDb = connRedis.GetDatabase(confReadInt("redisDb"));
                        }
                        _currDB = currDb;
                }
                return currDb;
            }
        }

        /// <summary>
        /// Genera nome hash di memorizzazione in redis
        /// </summary>
        /// <param name="keyName">il nome di chiave "base"</param>
        public string redHash(string keyName)
        {
            string fullKeyName = keyName;
            try
            {
                // Same layout as ACBH, for example "MOD:srv_inst:cfg:keyName". Two modules with
                // the same CodModulo on the same database share keys.
                fullKeyName = string.Format("{0}:{1}:{2}:{3}", confReadString("CodModulo"),taConfig.Connection.DataSource, taConfig.Connection.Database, keyName).Replace(@"\",@"_");
            }
            catch { }
            return fullKeyName;
        }

        /// <summary>
        /// Serializza oggetto (provvisorio, ricorda quali siano i lati negativi della serializzazione...)
        /// </summary>
        public string serializeVal(object origVal)
        {
            string serVal = "";
            try
            {
                // Failure gives "" instead of an exception.
                serVal = Newtonsoft.Json.JsonConvert.SerializeObject(origVal);
            }
            catch { }
            return serVal;
        }
        /// <summary>
        /// Deserializza oggetto (provvisorio, ricorda quali siano i lati negativi della serializzazione...)
        /// </summary>
        public object deserializeVal(string serVal)
        {
            object origVal = "";
            try
            {
                // Without a type, JSON objects come back as JToken values, not as the original
                // types. Failure gives "".
                origVal = Newtonsoft.Json.JsonConvert.DeserializeObject(serVal);
            }
            catch { }
            return origVal;
        }

        /// <summary>
        /// Lazy connection access to reddis
        /// </summary>
        public ConnectionMultiplexer connRedis
        {
            get
            {
                return lazyConnection.Value;
            }
        }

        /// <summary>
        /// Lazy connection access to reddis with AllowAdmin if possible
        /// </summary>
        public ConnectionMultiplexer connRedisAdmin
        {
            get
            {
                return lazyConnectionAdmin.Value;
            }
        }

        /// <summary>
        /// Lista IServer access to redis instances (debug)
        /// </summary>
        public IServer[] redServInfo()
        {
            IServer[] connArray = new IServer[1];
            // controllo API INFO
            try
            {
                // Endpoints are read twice. The array is sized from the first call and filled from
                // the second.
                connArray = new IServer[connRedisAdmin.GetEndPoints(false).Length];
                int i = 0;
                foreach (var element in connRedisAdmin.GetEndPoints(false))
                {
                    IServer srv = connRedisAdmin.GetServer(element);
                    connArray[i] = srv;
                    i++;
                }
            }
            catch (Exception ex)
            {
                logger.lg.scriviLog(string.Format("{0}", ex), tipoLog.EXCEPTION);
            }
            return connArray;
        }

        /// <summary>
        /// Ritorno stringa x chiave indicata
        /// </summary>
        public string getRSV(string chiave)
        {
            string valore = "";
            try
            {
                // A missing key gives null, because a null RedisValue casts to a null string. The
                // "" default stays only when the call fails.
                valore = (string)cache.StringGet(chiave);
            }
            catch (Exception Ex)
            {
                logger.lg.scriviLog(string.Format("Errore in getRSV:{0}{1}", Environment.NewLine, Ex), tipoLog.EXCEPTION);
            }
            return valore;
        }
        /// <summary>
        /// Salva stringa x chiave indicata
        /// </summary>
        public bool setRSV(string chiave, string valore)
        {
            bool result = false;
            try
            {
                cache.StringSet(chiave, valore);
                result = true;
            }
            catch (Exception Ex)
            {
                logger.lg.scriviLog(string.Format("Errore in setRSV:{0}{1}", Environment.NewLine, Ex), tipoLog.EXCEPTION);
            }
            return result;
        }

        /// <summary>
        /// Salva stringa x chiave indicata con TTL
        /// </summary>
        public bool setRSV(string chiave, string valore,int TTL_sec)
        {
            bool result = false;
            try
            {
                // The TTL is in seconds, for example 90 gives 00:01:30. A negative value makes
                // StringSet throw, which is logged, and the method returns false.
                TimeSpan ts = new TimeSpan(0, 0, TTL_sec);
                cache.StringSet(chiave, valore, ts);
                result = true;
            }
            catch (Exception Ex)
            {
                logger.lg.scriviLog(string.Format("Errore in setRSV:{0}{1}", Environment.NewLine, Ex), tipoLog.EXCEPTION);
            }
            return result;
        }

        /// <summary>
        /// Aumenta valore intero di un counter
        /// </summary>
        public long setRCntI(string chiave)
        {
            long valore = 0;
            try
            {
                // INCR creates a missing key at 0, so the first call returns 1. 0 is returned only
                // on failure.
                valore = cache.StringIncrement(chiave);
            }
            catch (Exception Ex)
            {
                logger.lg.scriviLog(string.Format("Errore in setRCI:{0}{1}", Environment.NewLine, Ex), tipoLog.EXCEPTION);
            }
            return valore;
        }
        /// <summary>
        /// decrementa valore intero di un counter
        /// </summary>
        public long setRCntD(string chiave)
        {
            long valore = 0;
            try
            {
                // DECR on a missing key gives -1. 0 also marks a failure, so the two results can
                // overlap.
                valore = cache.StringDecrement(chiave);
            }
            catch (Exception Ex)
            {
                logger.lg.scriviLog(string.Format("Errore in setRCD:{0}{1}", Environment.NewLine, Ex), tipoLog.EXCEPTION);
            }
            return valore;
        }
        /// <summary>
        /// Restituisce un counter
        /// </summary>
        public int getRCnt(string chiave)
        {
            int valore = 0;
            try
            {
                // A missing key gives 0, because Convert.ToInt32 of a null string is 0. A value
                // beyond the int range throws and is logged, also giving 0.
                valore = Convert.ToInt32((string)cache.StringGet(chiave));
            }
            catch (Exception Ex)
            {
                logger.lg.scriviLog(string.Format("Errore in getRSV:{0}{1}", Environment.NewLine, Ex), tipoLog.EXCEPTION);
            }
            return valore;
        }
        /// <summary>
        /// Azzera un counter
        /// </summary>
        public bool resetRCnt(string chiave)
        {
            bool value = false;
            try
            {
                // Deleting the key resets the counter, so the next setRCntI returns 1. Returns
                // false when the key did not exist.
                value = cache.KeyDelete(chiave);
            }
            catch (Exception Ex)
            {
                logger.lg.scriviLog(string.Format("Errore in resetRCnt:{0}{1}", Environment.NewLine, Ex), tipoLog.EXCEPTION);
            }
            return value;
        }

        /// <summary>
        /// Ritorno stringa x chiave indicata
        /// </summary>
        public RedisValue[] getRKeys(RedisKey[] chiavi)
        {
            RedisValue[] valori = null;
            try
            {
                // Values come back in the same order as chiavi, with null for missing keys.
                // Failure returns null, not an empty array.
                valori = cache.StringGet(chiavi);
            }
            catch (Exception Ex)
            {
                logger.lg.scriviLog(string.Format("Errore in getRKeys:{0}{1}", Environment.NewLine, Ex), tipoLog.EXCEPTION);
            }
            return valori;
        }
        /// <summary>
        /// Salva stringa x chiave indicata
        /// </summary>
        public bool setRKeys(KeyValuePair<RedisKey, RedisValue>[] valori)
        {
            bool result = false;
            try
            {
                cache.StringSet(valori);
                result = true;
            }
            catch (Exception Ex)
            {
                logger.lg.scriviLog(string.Format("Errore in setRKeys:{0}{1}", Environment.NewLine, Ex), tipoLog.EXCEPTION);
            }
            return result;
        }

        /// <summary>
        /// Restituisce vero quando chiave è presente
        /// </summary>
        public bool redKeyPresent(RedisKey key)
        {
            bool check = false;
            try
            {
                check = cache.KeyExists(key);
            }
            catch (Exception ex)
            {
                logger.lg.scriviLog(string.Format("Errore in redKeyPresent per la key {2}:{0}{1}", Environment.NewLine, ex, key), tipoLog.EXCEPTION);
            }
            return check;
        }
        public bool redKeyPresentSz(string key)
        {
            bool check = false;
            try { RedisKey redKey = key; check = redKeyPresent(redKey); } catch { };
            return check;
        }

        /// <summary>
        /// Restituisce vero quando chiave è presente
        /// </summary>
        public bool redHashPresent(RedisKey key)
        {
            try
            {
                // Loads the whole hash just to test that it is not empty. A key of another type
                // throws, which is logged, and false is returned.
                return cache.HashGetAll(key).Length != 0;
            }
            catch (Exception ex)
            {
                logger.lg.scriviLog(string.Format("Errore in redHashPresent per la key {2}{0}{1}", Environment.NewLine, ex, key), tipoLog.EXCEPTION);
            }
            return false;
        }
        public bool redHashPresentSz(string key)
        {
            bool check = false;
            try { RedisKey redKey = key; check = redHashPresent(redKey); } catch { };
            return check;
        }

        /// <summary>
        /// Legge HASH da redis
        /// </summary>
        public KeyValuePair<string,string>[] redGetHash(string hashKey)
        {
            // On failure the result is a single default pair with null key and value, not an empty
            // array. startupAppConf would then add a null key, which throws.
            KeyValuePair<string, string>[] fields = new KeyValuePair<string, string>[1];
            try
            {
                RedisKey hKey = hashKey;
                HashEntry[] hashFields = cache.HashGetAll(hKey);
                 fields = new KeyValuePair<string, string>[hashFields.Length];
                int i = 0;
                foreach (var item in hashFields)
                {
                    fields[i] = new KeyValuePair<string, string>(item.Name, item.Value);
                    i++;
                }

            }catch
            { }
            return fields;
        }
        /// <summary>
        /// Legge Hash da REDIS in dictionary
        /// </summary>
        public Dictionary<string,string> redGetHashDict (string hashKey)
        {
            Dictionary<string, string> hdict = new Dictionary<string, string>();
            try
            {
                RedisKey hKey = hashKey;
                HashEntry[] hashFields = cache.HashGetAll(hKey);
                foreach (var item in hashFields)
                {
                    // A field repeated in Redis cannot happen, but a failure during the read
                    // leaves the dictionary partially filled.
                    hdict.Add(item.Name, item.Value);
                }
            } catch { }
            return hdict;
        }
        /// <summary>
        /// Legge Hash da REDIS in stringa dato field specifico
        /// </summary>
        public string redGetHashField(string hashKey, string hashField)
        {
            string result = "";
            try
            {
                RedisKey hKey = hashKey;
                RedisValue HField = hashField;
                // A missing field gives "" through RedisValue.Null.ToString().
                result = cache.HashGet(hKey, HField).ToString();
            }
            catch {
                // non facciamo nulla
            }
            return result;
        }

        /// <summary>
        /// Salva HASH in redis
        /// </summary>
        public bool redSaveHash(string hashKey, KeyValuePair<string, string>[] hashFields)
        {
            bool result = false;
            try
            {
                RedisKey hKey = hashKey;
                HashEntry[] hashEntries = new HashEntry[hashFields.Length];
                int i = 0;
                foreach (var item in hashFields)
                {
                    hashEntries[i] = new HashEntry(item.Key, item.Value);
                    i++;
                }
                // HSET overwrites only the given fields. Fields already in the hash that are not
                // passed stay in place.
                cache.HashSet(hKey, hashEntries);
                result = true;
            }
            catch {
                // non facciamo nulla
            }
            return result;
        }
        public bool redSaveHashDict(string hashKey, Dictionary<string, string> hashFields)
        {
            bool result = false;
            try
            {
                RedisKey hKey = hashKey;
                HashEntry[] hashEntries = new HashEntry[hashFields.Count];
                int i = 0;
                foreach (var item in hashFields)
                {
                    hashEntries[i] = new HashEntry(item.Key, item.Value);
                    i++;
                }
                cache.HashSet(hKey, hashEntries);
                result = true;
            }
            catch { }
            return result;
        }

        public bool redSaveHashList(string hashKey, List<KeyValuePair<string, string>> hashListKVP)
        {
            bool result = false;
            // Uses the database of the cache property (redisDb). Nothing is written while the
            // multiplexer is disconnected.
            if (connRedis.IsConnected)
            {
                try
                {
                    RedisKey hKey = hashKey;
                    HashEntry[] hashEntries = new HashEntry[hashListKVP.Count];
                    int i = 0;
                    foreach (var item in hashListKVP)
                    {
                        hashEntries[i] = new HashEntry(item.Key, item.Value);
                        i++;
                    }
                    cache.HashSet(hKey, hashEntries);
                    result = true;
                }
                catch { }
            }

            return result;
        }
        /// <summary>
        /// Salva HASH in redis con sec di scadenza
        /// </summary>
        public bool redSaveHash(string hashKey, KeyValuePair<string, string>[] hashFields, double expireSeconds = -1)
        {
            bool result = false;
            try
            {
                RedisKey hKey = hashKey;
                result = redSaveHash(hashKey, hashFields);
                // The fields are written first, and the expiry is set even when that write
                // returned false.
                if (expireSeconds > 0)
                {
                    // The expiry is an absolute local time, for example now plus 300 seconds. A
                    // zero or negative value leaves the key without a TTL.
                    cache.KeyExpire(hKey, DateTime.Now.AddSeconds(expireSeconds));
                }
            }
            catch { }
            return result;
        }
        public bool redSaveHashDict(string hashKey, Dictionary<string, string> hashFields, double expireSeconds = -1)
        {
            bool result = false;
            try
            {
                RedisKey hKey = hashKey;
                result = redSaveHashDict(hashKey, hashFields);
                if (expireSeconds > 0)
                {
                    // Same order as redSaveHash: write first, then an absolute expiry only when it
                    // is positive.
                    cache.KeyExpire(hKey, DateTime.Now.AddSeconds(expireSeconds));
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Elimina key da redis (in qualunque formato...)
        /// </summary>
        public bool redDelKey(string key)
        {
            bool result = false;
            try
            {
                RedisKey rKey = key;
                // The result is true even when the key did not exist.
                cache.KeyDelete(rKey);
                result = true;
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Cancella le chiavi che corrispondono al pattern dal db corrente di redis
        /// </summary>
        public bool redFlushKey(string keyPattern)
        {
            bool output = false;
            // An empty pattern becomes "**". Together with the appended "*" it matches every key
            // in the database.
            keyPattern = string.IsNullOrEmpty(keyPattern) ? "**" : keyPattern;
            // controllo Lazy
            try
            {
                foreach (var element in connRedis.GetEndPoints())
                {
                    IServer srv = connRedis.GetServer(element);
                    // The appended "*" makes the pattern a prefix match, for example "MOD:"
                    // becomes "MOD:*". The scanned database is redisDb, which is -1 when missing,
                    // while deletes go through the cache property.
                    var keys = srv.Keys(confReadInt("redisDb"), keyPattern + "*");
                    foreach (var item in keys)
                    {
                        cache.KeyDelete(item); // impostazione currentdb
                    }
                }
                output = true;
            }
            catch (Exception ex)
            {
                logger.lg.scriviLog(string.Format("{0}", ex), tipoLog.EXCEPTION);
            }
            return output;
        }

        /// <summary>
        /// conteggio chiavi per pattern
        /// </summary>
        public int redCountKey(string keyPattern)
        {
            int result = 0;
            keyPattern = string.IsNullOrEmpty(keyPattern) ? "**" : keyPattern;
            // controllo Lazy
            try
            {
                foreach (var element in connRedis.GetEndPoints())
                {
                    IServer srv = connRedis.GetServer(element);
                    // Counts the database of the cache property (redisDb). The 10 is the SCAN page
                    // size, not a limit on the count.
                    var keys = srv.Keys(cache.Database, keyPattern, 10);
                    foreach (var item in keys)
                    {
                        result++;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.lg.scriviLog(string.Format("{0}", ex), tipoLog.EXCEPTION);
            }
            return result;
        }
        public long numRecRedis {
            get
            {
                long result = 0;
                try {
                    foreach (var element in connRedis.GetEndPoints())
                    {
                        IServer srv = connRedis.GetServer(element);
                        // Sums DBSIZE of the cache property's database across all endpoints. Replicas
                        // count the same keys again.
                        result += srv.DatabaseSize(cache.Database);
                    }
                }
                catch { }
                return result;
            }
        }

        /// <summary>
        /// Esegue il retrieve di una serie chiave -> counter (intero)
        /// </summary>
        public List<KeyValuePair<string, int>> redGetCounterByKey(string keyPattern, kvpOrderBy orderBy)
        {
            // The count is taken before the keys are scanned. If keys appear in between, the array
            // overflows and the exception is logged. If keys disappear, the remaining null entries
            // are read as well.
            int numKey = redCountKey(keyPattern);
            RedisKey[] keysIn = new RedisKey[numKey];
            List<KeyValuePair<string, int>> currHitNum = new List<KeyValuePair<string, int>>();

            keyPattern = string.IsNullOrEmpty(keyPattern) ? "**" : keyPattern;

            RedisValue[] output;
            int intVal;
            // controllo Lazy
            try
            {
                int i = 0;
                foreach (var element in connRedis.GetEndPoints())
                {
                    IServer srv = connRedis.GetServer(element);
                    var keys = srv.Keys(cache.Database, keyPattern, 10);
                    foreach (var item in keys)
                    {
                        keysIn[i] = item;
                        i++;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.lg.scriviLog(string.Format("{0}", ex), tipoLog.EXCEPTION);
            }
            output = getRKeys(keysIn);
            intVal = 0;
            try
            {
                for (int i = 0; i < numKey; i++)
                {
                    // TryParse sets 0 on failure, so non-numeric or missing values show up as 0.
                    Int32.TryParse((string)output[i], out intVal);
                    currHitNum.Add(new KeyValuePair<string, int>((string)keysIn[i], intVal));
                }
            }
            catch { }

            // List.Sort is not stable, so entries that compare equal may come back in any order.
            switch (orderBy)
            {
                case kvpOrderBy.KeyAsc:
                    currHitNum.Sort(CompareKey);
                    break;
                case kvpOrderBy.KeyDesc:
                    currHitNum.Sort(CompareKeyDesc);
                    break;
                case kvpOrderBy.ValAsc:
                    currHitNum.Sort(CompareVal);
                    break;
                case kvpOrderBy.ValDesc:
                    currHitNum.Sort(CompareValDesc);
                    break;
                default:
                    break;
            }

            return currHitNum;
        }
        // funzioni di ordinamento per oggetti SERKey in List di .NET
        private int CompareKey(KeyValuePair<string, int> x, KeyValuePair<string, int> y)
        {
            // CompareTo uses culture-aware ordering, which is not ordinal byte order.
            return x.Key.CompareTo(y.Key);
        }
        public int CompareVal(KeyValuePair<string, int> x, KeyValuePair<string, int> y)
        {
            return x.Value.CompareTo(y.Value);
        }
        private int CompareKeyDesc(KeyValuePair<string, int> x, KeyValuePair<string, int> y)
        {
            return y.Key.CompareTo(x.Key);
        }
        public int CompareValDesc(KeyValuePair<string, int> x, KeyValuePair<string, int> y)
        {
            return y.Value.CompareTo(x.Value);
        }
        #endregion REDIS_ACCESS

        #region METODI_UTILITY
        /// <summary>
        /// Funzione di caricamento path per img da url relativo media
        /// </summary>
        /// <param name="urlRelPath"></param>
        /// <returns></returns>
        static public string imgUrl(string urlRelPath)
        {
            return string.Format("{0}/{1}", ML.CRS("baseUrl"), urlRelPath);
        }


        #endregion METODI_UTILITY
    }
}
