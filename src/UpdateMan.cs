using System;
using System.Net;
using System.IO;
using System.Xml;


namespace CyraVo
{
    /// <summary>
    /// Summary description for UpdateMan
    /// </summary>
    public class UpdateMan
    {
        /// <summary>
        /// Shared instance; the protected constructor leaves subclasses as the only other way to
        /// create one.
        /// </summary>
        public static UpdateMan obj = new UpdateMan();

        // ctor
        protected UpdateMan() { }

        /// <summary>
        /// legge info su file e ritorna oggetto piu' uno boolean di update
        /// </summary>
        /// <param name="remoteUrl">url remoto delle info di update</param>
        public UpdateInfoEventArgs getUpdateInfo(string remoteUrl)
        {
            UpdateInfoEventArgs args = new UpdateInfoEventArgs();
            System.Version tmpVer;
            bool mandatory;

            var xmlDoc = new XmlDocument();
            // With no resolver, DTDs or external entities referenced by the downloaded XML are not
            // fetched.
            xmlDoc.XmlResolver = null;
            try
            {
                using (var risposta = (HttpWebResponse)WebRequest.CreateHttp(remoteUrl).GetResponse())
                {
                    xmlDoc.Load(risposta.GetResponseStream());
                }
                // The path is evaluated from the document node, so only a root element named
                // "item" matches and the loop runs at most once. Any other root leaves
                // IsUpdateAvailable false.
                var itemNodes = xmlDoc.SelectNodes("item");

                if (itemNodes != null)
                {
                    foreach (XmlNode childNode in itemNodes)
                    {
                        // An absent or unparsable version leaves tmpVer null, so CurrentVersion
                        // becomes null while IsUpdateAvailable is still set true.
                        System.Version.TryParse(childNode.SelectSingleNode("version")?.InnerText, out tmpVer);
                        args.CurrentVersion = tmpVer; // installato cambia in == versione , ora cambio con il source per fare il download
                        var changelogNode = childNode.SelectSingleNode("changelog");
                        args.ChangelogURL = changelogNode != null ? changelogNode.InnerText : null;
                        var downloadNode = childNode.SelectSingleNode("url");
                        args.DownloadURL = downloadNode != null ? downloadNode.InnerText : null;
                        // A missing or unparsable "mandatory" reads as false.
                        bool.TryParse(childNode.SelectSingleNode("mandatory")?.InnerText, out mandatory);
                        args.Mandatory = mandatory;
                        args.IsUpdateAvailable = true;
                    }
                }
            }
            catch
            {
                args.IsUpdateAvailable = false;
                args.CurrentVersion = new Version("0.0.0.0");//dummy with "minor" < than every other version for this SW
            }

            return args;
        }

        /// <summary>
        /// download installers da url remoto su repo locale
        /// </summary>
        /// <param name="remoteUrl">url remoto delle info di update</param>
        /// <param name="localRepo">cartella repo locale</param>
        /// <param name="packName">nome del pacchetto</param>
        /// <returns>1 se scaricato, 0 altrimenti</returns>
        public int downloadLatest(string remoteUrl, string localRepo,string packName)
        {
            // Returns 1 only when both the download and the copy finish; every other path returns
            // 0.
            int dwStatus = 0;

            // check repo e creo se non esiste...
            if (!Directory.Exists(localRepo))
            {
                // This runs before the try, so a failure creating the folder reaches the caller
                // instead of Error.log.
                Directory.CreateDirectory(localRepo);
            }

            //this is where we'll save the file
            string dwPath = "";
            string srcPath = "";

            try
            {
                // recupero info da remoto
                UpdateInfoEventArgs argsRemoto = getUpdateInfo(remoteUrl);
                // check per download
                if (argsRemoto.IsUpdateAvailable)
                {
                    dwPath = $"{localRepo}\\{packName}_Build_{argsRemoto.CurrentVersion}.zip";
                    srcPath = $"{localRepo}\\{packName}.zip";
                    // download da remoto e salvo
                    using (WebClient myWebClient = new WebClient())
                    {
                        myWebClient.DownloadFile(argsRemoto.DownloadURL, dwPath);
                    }
                    // scrivo su file
                    File.Copy(dwPath, srcPath, true);
                    //imposto output
                    dwStatus = 1;
                }
                else
                {
                    // Both the no-update case and any failure append to Error.log in the repo
                    // folder.
                    dwPath = $"{localRepo}\\Error.log";
                    using (var sw = File.AppendText(dwPath))
                    {
                        sw.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} ATTENZIONE! Installer NON disponibile | {remoteUrl}");
                    }
                }
            }
            catch (Exception e)
            {
                dwPath = $"{localRepo}\\Error.log";
                using (var sw = File.AppendText(dwPath))
                {
                    sw.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} Errore in fase di download installers per {remoteUrl}");
                    sw.WriteLine(e.ToString());
                }
            }

            return dwStatus;
        }
    }

    /// <summary>
    /// Event args emitted by UpdateManager when new update info are available
    /// </summary>
    public class UpdateInfoEventArgs : EventArgs
    {
        public bool IsUpdateAvailable { get; set; }
        public string DownloadURL { get; set; }
        public string ChangelogURL { get; set; }
        public System.Version CurrentVersion { get; set; }
        public System.Version InstalledVersion { get; set; }
        public bool Mandatory { get; set; }
    }
}
