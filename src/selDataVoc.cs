/*
 * Forwards vocabulary and language reads and writes to table adapters on DataWrap.DW, passing
 * arguments through and returning the adapter's result; callers can use the shared static instance
 * mgr.
 */
using System.Web.UI.WebControls;

namespace CyraVo
{
    /// <summary>
    /// Gestore dati selettori vocabolario
    /// </summary>
    public class selDataVoc 
    {
        public static selDataVoc mgr = new selDataVoc();

        // ctor
        public selDataVoc() { }

        // metodi
        public DataLayer_generic.VocabolarioDataTable getVocabolario()
        {
            return DataWrap.DW.taVocabolario.GetData();
        }

        public DataLayer_generic.VocabolarioDataTable getVocabolario(string lingua)
        {
            return DataWrap.DW.taVocabolario.getByLingua(lingua);
        }

        public DataLayer_generic.VocabolarioDataTable getVocabolarioByLemma(string lingua, string lemmaLike)
        {
            return DataWrap.DW.taVocabolario.getByLinguaLemmaLike(lingua, lemmaLike);
        }

        public DataLayer_generic.LingueDataTable getLingue()
        {
            return DataWrap.DW.taLingue.GetData();
        }

        /// <summary>
        /// Argument order is language, lemma, translation, while the adapter itself decides whether
        /// the row is inserted or updated.
        /// </summary>
        public void upsertLemma(string Lingua, string Lemma, string Traduzione)
        {
            DataWrap.DW.taVocabolario.upsertLemma(Lingua, Lemma, Traduzione);
        }

        public void updateLemmaVoc(string Traduzione, string Original_Lingua,string Original_Lemma)
        {
            // The new translation comes first; language and lemma only identify the row to change
            // and are not updated.
            DataWrap.DW.taVocabolario.UpdateQuery(Traduzione, Original_Lingua, Original_Lemma);
        }

        public void deleteLemmaVoc(string Original_Lingua, string Original_Lemma)
        {
            DataWrap.DW.taVocabolario.DeleteQuery(Original_Lingua, Original_Lemma);
        }
    }
}
