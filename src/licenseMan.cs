using System;

namespace CyraVo
{
    /// <summary>
    /// oggetto di gestione delle licenze di uso dei software
    /// </summary>
    public class licenseMan
    {

        /// <summary>
        /// Metodo che ritorna il numero di licenze corrispondente
        /// </summary>
        /// <param name="cliente">codice cliente</param>
        /// <param name="applicativo">codice applicativo</param>
        /// <returns></returns>
        public static int getLicenseNum(string cliente, string applicativo)
        {
            //default speciale
            int licenze = 1;
            // Codes are matched case-sensitively. An unknown client, or ETS or SPS with an
            // application other than GPW, keeps the default of 1. CyraVo gets 4 for any
            // application.
            switch (cliente)
            {
                case "CyraVo":
                    licenze = 4;
                    break;
                case "ETS":
                    if (applicativo == "GPW")
                        licenze = 35;
                    break;
                case "SPS":
                    if (applicativo == "GPW")
                        licenze = 11;
                    break;

            }

            return licenze;
        }//getLicenseNum


        /// <summary>
        /// Metodo che ritorna l'auth key corrispondente
        /// </summary>
        /// <param name="cliente">codice cliente</param>
        /// <param name="applicativo">codice applicativo</param>
        /// <param name="licenze">numero di licenze</param>
        /// <param name="expiryDate">data di scadenza</param>
        /// <returns></returns>
        public static string getAuthKey(string cliente, string applicativo, int licenze, DateTime expiryDate)
        {
            // Layout: client, "#", application left-padded with '-' to 20 characters, "-", expiry
            // as yyyy/MM/dd, then the licence count between '%' signs. expiryDateByAuthKey strips
            // these same pieces, so both methods must change together.
            string plain = String.Format("{0}#{1}-{2}%{3}%", cliente, applicativo.PadLeft(20, '-'), expiryDate.ToString("yyyy/MM/dd"), licenze);
            // The password depends on both client and application, so a key decrypts only with the
            // pair it was made for.
            string pw = String.Format("{0}|{1}",cliente.PadLeft(50,':'),applicativo);
            return SteamCrypto.EncryptString(plain, pw);
        }//getAuthKey

        /// <summary>
        /// Metodo che ritorna la data di scadenza corrispondente all'auth key
        /// </summary>
        /// <param name="cliente">codice cliente</param>
        /// <param name="applicativo">codice applicativo</param>
        /// <param name="licenze">numero di licenze</param>
        /// <param name="authKey">auth key da decodificare</param>
        /// <returns></returns>
        public static DateTime expiryDateByAuthKey(string cliente, string applicativo, int licenze, string authKey)
        {
            // The fallback is ten years in the past, so any failure reads as an already expired
            // licence.
            DateTime expiryDate = DateTime.Today.AddYears(-10);
            try
            {
                string plain = String.Format("{0}#{1}-", cliente, applicativo.PadLeft(20, '-'));
                string pw = String.Format("{0}|{1}",cliente.PadLeft(50,':'),applicativo);
                // Only the date should remain after the prefix and "%licenze%" are removed. If the
                // count differs from the encoded one, the suffix stays, parsing fails, and the
                // fallback date is returned.
                expiryDate = Convert.ToDateTime(SteamCrypto.DecryptString(authKey, pw).Replace(plain, "").Replace(String.Format("%{0}%",licenze),""));
            }
            catch(Exception e)
            {
                logger.lg.scriviLog(String.Format("Errore decodifica auth key:{0}AuthKey: {1}{0}cliente:{2}{0}applicativo:{3}{0}errore:{4}", Environment.NewLine, authKey,cliente, applicativo, e), tipoLog.EXCEPTION);
            }
            
            return expiryDate;
        }//expiryDateByAuthKey
    }//licenseMan
}
