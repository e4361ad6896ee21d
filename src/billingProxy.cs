using System.Web;
using NLog;

namespace CyraVo
{
    /// <summary>
    /// This singleton holds the billing table adapters, all on one connection string.
    /// </summary>
    [System.ComponentModel.DataObject(true)]
    public class BillingProxy
    {
        /// <summary>
        /// istanza dei TableAdapter costituenti il livello DAL
        /// </summary>
        public DS_BillingTableAdapters.clientiTableAdapter taClienti;
        public DS_BillingTableAdapters.CostiAssorbitiTableAdapter taCostiAss;
        public DS_BillingTableAdapters.DocumentiTableAdapter taDocs;
        public DS_BillingTableAdapters.RigheTableAdapter taRows;
        public DS_BillingTableAdapters.ScadenzeTableAdapter taScad;
        public DS_BillingTableAdapters.VATTableAdapter taVAT;

        #region Costruttori e metodi d'avvio
        /// <summary>
        /// Costruttore del DataWrapper in modalità protetta... (Singleton)
        /// </summary>
        protected BillingProxy()
        {
            // avvioTableAdapters must run before setupConnectionString. Both are virtual and
            // called from the constructor, so an override runs before a derived constructor's
            // body.
            avvioTableAdapters();
            setupConnectionString();
        }

        /// <summary>
        /// metodo che inizializza gli adapter a partire dal layer precedente
        /// </summary>
        protected virtual void avvioTableAdapters()
        {
            taClienti = new DS_BillingTableAdapters.clientiTableAdapter();
            taCostiAss = new DS_BillingTableAdapters.CostiAssorbitiTableAdapter();
            taDocs = new DS_BillingTableAdapters.DocumentiTableAdapter();
            taRows = new DS_BillingTableAdapters.RigheTableAdapter();
            taScad = new DS_BillingTableAdapters.ScadenzeTableAdapter();
            taVAT = new DS_BillingTableAdapters.VATTableAdapter();

        }

        /// <summary>
        /// Setta le stringhe di connessione a tutti gli adapter da luiinizializzati
        /// </summary>
        protected virtual void setupConnectionString()
        {
            // The key is read exactly as written, "BilligConnectionString", so the configuration
            // entry must use the same spelling.
            string cs = memLayer.ML.CRS("BilligConnectionString");
            // assegno a tutti...
            taClienti.Connection.ConnectionString = cs;
            taCostiAss.Connection.ConnectionString = cs;
            taDocs.Connection.ConnectionString = cs;
            taRows.Connection.ConnectionString = cs;
            taScad.Connection.ConnectionString = cs;
            taVAT.Connection.ConnectionString = cs;
        }

        /// <summary>
        /// Istanza Statica dell'oggetto oggi (esponente del singleton)
        /// </summary>
        public static BillingProxy man = new BillingProxy();

        #endregion

    }

}
