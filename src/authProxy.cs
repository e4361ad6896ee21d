using System;
using System.Web;
using CyraVo.DS_devicesTableAdapters;
using NLog;
using System.Security.Cryptography;


namespace CyraVo
{
    /// <summary>
    /// This class holds the devices adapter and the cookie login helpers. It is created once,
    /// through the static AP field.
    /// </summary>
    [System.ComponentModel.DataObject(true)]
    public class authProxy
    {
        /// <summary>
        /// istanza dei TableAdapter costituenti il livello DAL
        /// </summary>
        public DS_devicesTableAdapters.AnagDevicesTableAdapter taAnagDev;

        /// <summary>
        /// metodo che inizializza gli adapter a partire dal layer precedente
        /// </summary>
        protected void initTA()
        {
            taAnagDev = new DS_devicesTableAdapters.AnagDevicesTableAdapter();
        }

        /// <summary>
        /// Setta le stringhe di connessione a tutti gli adapter da luiinizializzati
        /// </summary>
        protected virtual void setupConnectionStringBase()
        {
            // The connection string from "DevicesConnectionString" applies only to this class's
            // own adapter.
            string cs = memLayer.ML.confReadString("DevicesConnectionString");
            taAnagDev.Connection.ConnectionString = cs;
        }

        /// <summary>
        /// Costruttore del DataWrapper in modalità protetta... (Singleton)
        /// </summary>
        protected authProxy()
        {
            // The adapter must exist before its connection string is set.
            initTA();
            setupConnectionStringBase();
        }

        #region metodi accesso specifici Authentication e scrittura/controllo cookie
        /// <summary>
        /// tenta autenticazione x modulo autenticazione
        /// </summary>
        /// <param name="cookieName"></param>
        /// <returns></returns>
        public static bool tryAuthByCookie(string cookieName)
        {
            logger.lg.scriviLog($"Richiesta login da cookie {cookieName}", tipoLog.INFO);

            string cookVal = memLayer.ML.getCookieVal(cookieName);
            bool answ = false;
            // A missing or empty cookie fails without touching the database.
            if (cookVal != "" && cookVal != null)
            {
                // verifico se validato il cookie x login...
                string dominio = "";
                string utenteLogin = "";
                try
                {
                    // This lookup goes through DataWrap.DW, not this class's adapter. With no
                    // matching secret, [0] throws. The error is logged, and the empty domain and
                    // user make the method return false.
                    DS_devices.AnagDevicesRow datiDev = DataWrap.DW.taAnagDev.getByDeviceSecret(cookVal)[0];
                    dominio = datiDev.Dominio;
                    utenteLogin = datiDev.User_Name;
                }
                catch (Exception exc)
                {
                    logger.lg.scriviLog($"Errore recupero dati da devSecret:{System.Environment.NewLine}{exc}", tipoLog.ERROR);
                }

                if (dominio != "" && utenteLogin != "")
                {
                    // ok trovato in elenco dispositivi... ora verifico se devo marcare auth...
                    try
                    {
                        // Any exception from starting the user session is dropped and counts as a
                        // failed login.
                        answ = user_std.UtSn.startUpUtente(dominio, utenteLogin);
                        logger.lg.scriviLog($"Effettuata login da cookie per l'utente {dominio}/{utenteLogin}", tipoLog.INFO);
                    }
                    catch
                    {
                    }
                }
            }
            return answ;
        }

        /// <summary>
        /// metodo che compone il secret di un dispositivo
        /// </summary>
        /// <param name="Dominio"></param>
        /// <param name="UsrName"></param>
        /// <param name="matrOpr"></param>
        /// <param name="DeviceName"></param>
        /// <param name="adesso"></param>
        /// <returns></returns>
        public static string getSecret(string Dominio, string UsrName, int matrOpr, string DeviceName, DateTime adesso)
        {
            // Secret = Dominio, user, devUname, matOpr, date & time
            return $"{Dominio}|{UsrName}|{DeviceName}|{matrOpr}|{adesso}";
        }

        public static bool createNewCookie(string Dominio, string UsrName, int matrOpr, string DeviceName, string Description, string IPv4, string cookieName, DateTime expDate)
        {
            // salvataggio nuovo cookie...
            bool answ = false;
            DateTime adesso = DateTime.Now;
            // cookieName is also passed as the second argument of the encryption.
            string cookVal = SteamCrypto.EncryptString(getSecret(Dominio, UsrName, matrOpr, DeviceName, adesso), cookieName);
            try
            {
                // The row is inserted before the cookie is written, so a failed insert never
                // leaves the browser with a secret that the table lacks. Errors are logged and
                // reported as false.
                DataWrap.DW.taAnagDev.insertQuery(cookVal, Dominio, UsrName, matrOpr, DeviceName, Description, adesso, IPv4);
                memLayer.ML.setCookieVal(cookieName, cookVal, expDate);
                logger.lg.scriviLog($"Salvato login da cookie per l'utente {Dominio}/{UsrName} - matr {matrOpr}", tipoLog.INFO);
                answ = true;

            }
            catch (Exception exc)
            {
                logger.lg.scriviLog($"Errore in salvataggio cookie su db/dispositivo:{System.Environment.NewLine}dominio:{Dominio} | userName:{UsrName} |  matr:{matrOpr} | deviceName:{DeviceName} | ip:{IPv4}{System.Environment.NewLine}{exc}");
            }
            return answ;
        }


        /// <summary>
        /// metodo di cancellazione dispositivo da tabella per secret
        /// </summary>
        /// <param name="DeviceSecret"></param>
        /// <returns></returns>
        public static bool removeDeviceByDevSec(string DeviceSecret)
        {
            // True only means the delete did not throw, not that a row was removed. The same holds
            // for the two methods below.
            bool answ = false;
            try
            {
                DataWrap.DW.taAnagDev.delByDeviceSecret(DeviceSecret);
                answ = true;
            }
            catch
            {
            }
            return answ;
        }

        /// <summary>
        /// metodo di cancellazione dispositivo da tabella per device name
        /// </summary>
        /// <param name="DeviceName"></param>
        /// <returns></returns>
        public static bool removeDeviceByDevName(string DeviceName)
        {
            bool answ = false;
            try
            {
                DataWrap.DW.taAnagDev.delByDeviceName(DeviceName);
                answ = true;
            }
            catch
            {
            }
            return answ;
        }
        /// <summary>
        /// metodo di cancellazione dispositivo da tabella per dominio/username
        /// </summary>
        /// <param name="Dominio"></param>
        /// <param name="UsrName"></param>
        /// <returns></returns>
        public static bool removeDeviceByUserDominio(string Dominio, string UsrName)
        {
            bool answ = false;
            try
            {
                DataWrap.DW.taAnagDev.delByDominioUser(Dominio, UsrName);
                answ = true;
            }
            catch
            {
            }
            return answ;
        }
        #endregion

        /// <summary>
        /// Istanza Statica dell'oggetto (esponente del singleton)
        /// </summary>
        public static authProxy AP = new authProxy();

    }
}
