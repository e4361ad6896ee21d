/*
 * Tests how the vocabulary is loaded, cached and edited, against a database that holds the EN and
 * IT languages. xUnit builds a new instance for each test, so every test gets a fresh request
 * context. Dispose turns Redis caching off, deletes the PROVA_NUOVO lemma in both languages and
 * reloads the vocabulary, so no test leaves its lemma or its setting behind.
 */
using System;
using System.Linq;
using CyraVo;
using Xunit;

namespace BackEnd.Tests
{
    public class VocabolarioTests : Prova, IDisposable
    {
        /// <summary>
        /// Web.Contesto sets HttpContext.Current and puts the App.config configuration back before
        /// each test runs.
        /// </summary>
        public VocabolarioTests()
        {
            Web.Contesto();
        }

        public void Dispose()
        {
            Web.Imposta("cacheOnRedis", "false");
            selDataVoc.mgr.deleteLemmaVoc("IT", "PROVA_NUOVO");
            selDataVoc.mgr.deleteLemmaVoc("EN", "PROVA_NUOVO");
            // The lemma rows are deleted first, so the reloaded dictionary no longer holds
            // PROVA_NUOVO.
            DataWrap.DW.resetVocabolario();
        }

        [Theory]
        [InlineData("false")]
        [InlineData("true")]
        public void DW_carica_il_vocabolario_in_cache_e_resetVocabolario_lo_rilegge(string suRedis)
        {
            Web.Imposta("cacheOnRedis", suRedis);
            DataWrap.DW.resetVocabolario();
            Assert.True(DataWrap.DW.vocabolarioOk);
            Assert.Equal("Hello", DataWrap.DW.dictVocabolario["EN#CIAO"]);
            // Keys have the form "LANGUAGE#LEMMA", and numRecVoc must equal the number of loaded
            // entries.
            Assert.Equal(DataWrap.DW.dictVocabolario.Count, DataWrap.DW.numRecVoc);
            Assert.True(memLayer.ML.isInCacheObject("dictVocabolario"));
            if (suRedis == "true")
            {
                // On Redis the dictionary is stored as JSON text under the hashed key; in memory
                // the cache holds the very same instance.
                Assert.Contains("\"IT#CIAO\":\"Ciao\"", memLayer.ML.getRSV(memLayer.ML.redHash("dictVocabolario")));
            }
            else
            {
                Assert.Same(DataWrap.DW.dictVocabolario, memLayer.ML.objCacheObj("dictVocabolario"));
            }

            selDataVoc.mgr.upsertLemma("IT", "PROVA_NUOVO", "Nuovo");
            // Writing to the database leaves the cached dictionary unchanged; only
            // resetVocabolario reloads it.
            Assert.False(DataWrap.DW.dictVocabolario.ContainsKey("IT#PROVA_NUOVO"));
            DataWrap.DW.resetVocabolario();
            Assert.Equal("Nuovo", DataWrap.DW.dictVocabolario["IT#PROVA_NUOVO"]);
            Assert.Equal(new[] { "EN", "IT" }, DataWrap.DW.lingue.Select(l => l.Lingua).ToArray());
        }

        [Fact]
        public void CreaNuovoLemmaVoc_aggiunge_il_lemma_in_ogni_lingua()
        {
            DataWrap.DW.creaNuovoLemmaVoc("PROVA_NUOVO");
            var righe = selDataVoc.mgr.getVocabolario().Where(r => r.Lemma == "PROVA_NUOVO").ToArray();
            Assert.Equal(new[] { "EN", "IT" }, righe.Select(r => r.Lingua).OrderBy(l => l).ToArray());
            // A new lemma gets a placeholder translation, the lemma wrapped in "--", in every
            // language.
            Assert.All(righe, r => Assert.Equal("--PROVA_NUOVO--", r.Traduzione));
        }

        [Fact]
        public void SelDataVoc_legge_inserisce_modifica_ed_elimina_lemmi()
        {
            var voc = selDataVoc.mgr;
            Assert.Equal(new[] { "EN", "IT" }, voc.getLingue().Select(l => l.Lingua).ToArray());
            Assert.Equal(2, voc.getVocabolario("EN").Count);
            // "VOCE%" is a LIKE pattern, and the results are sorted because query order is not
            // checked.
            Assert.Equal(new[] { "VOCE_1", "VOCE_2" }, voc.getVocabolarioByLemma("IT", "VOCE%").Select(r => r.Lemma).OrderBy(l => l).ToArray());

            voc.upsertLemma("IT", "PROVA_NUOVO", "uno");
            // The second upsert replaces the first translation instead of adding a row, so Single
            // finds exactly one.
            voc.upsertLemma("IT", "PROVA_NUOVO", "due");
            Assert.Equal("due", voc.getVocabolarioByLemma("IT", "PROVA_NUOVO").Single().Traduzione);
            voc.updateLemmaVoc("tre", "IT", "PROVA_NUOVO");
            Assert.Equal("tre", voc.getVocabolarioByLemma("IT", "PROVA_NUOVO")[0].Traduzione);
            voc.deleteLemmaVoc("IT", "PROVA_NUOVO");
            Assert.Empty(voc.getVocabolarioByLemma("IT", "PROVA_NUOVO"));
        }
    }
}
