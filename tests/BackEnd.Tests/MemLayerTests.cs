/*
 * Tests memLayer.ML for configuration, query string, session, cookies, the cache and Redis.
 * Configuration tests write rows to the Config table and then follow each value from the database
 * into a Redis hash with an expiry, and from there into the in-process AppConf dictionary.
 * Session, cookie and query-string tests run against the HTTP context that Web.Contesto sets up.
 * Redis tests use their own key prefixes and flush them first, so leftovers from an earlier run
 * cannot change the counts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using CyraVo;
using StackExchange.Redis;
using Xunit;

namespace BackEnd.Tests
{
    public class MemLayerConfigTests : Prova
    {
        private readonly memLayer ML = memLayer.ML;

        [Fact]
        public void Le_impostazioni_vengono_dal_DB_tramite_Redis_e_ripiegano_sul_file()
        {
            // Removes only keys starting with prova, so the inserts below cannot clash with rows
            // left by an earlier run.
            Db.Esegui(Db.conn, "DELETE FROM Config WHERE chiave LIKE @c", "@c", "prova%");
            foreach (var kv in new[] { ("prova_s", "dal_db"), ("prova_i", "42"), ("prova_b", "true"), ("prova_d", "2.5") })
            {
                Db.Esegui(Db.conn, "INSERT INTO Config (chiave, valore) VALUES (@c, @v)", "@c", kv.Item1, "@v", kv.Item2);
            }
            // Deleting the ACBH hash before resetAppConf forces the values to be read from the
            // database and not from a cached hash.
            ML.redDelKey(ML.ACBH);
            ML.resetAppConf();

            Assert.Equal("dal_db", ML.CRS("prova_s"));
            Assert.Equal(42, ML.CRI("prova_i"));
            Assert.True(ML.CRB("prova_b"));
            Assert.Equal(2.5, ML.CRD("prova_d"));
            // solo_file is never inserted into Config, so its value comes from the file fallback;
            // a key found in neither place reads as -1 through CRI.
            Assert.Equal("file", ML.CRS("solo_file"));
            Assert.Equal(-1, ML.CRI("manca_ovunque"));
            // After loading, the value also sits in the Redis hash, which is expected to expire
            // within five minutes.
            Assert.Equal("dal_db", ML.redGetHashField(ML.ACBH, "prova_s"));
            TimeSpan? ttl = ML.cache.KeyTimeToLive(ML.ACBH);
            Assert.True(ttl > TimeSpan.Zero && ttl <= TimeSpan.FromMinutes(5));

            // il DB cambia: finché l'hash Redis resta vale il vecchio valore
            Db.Esegui(Db.conn, "UPDATE Config SET valore = @v WHERE chiave = @c", "@v", "cambiato", "@c", "prova_s");
            Assert.Equal("dal_db", ML.CRS("prova_s"));
            // scaduto l'hash si rilegge dal DB
            ML.redDelKey(ML.ACBH);
            Assert.Equal("cambiato", ML.CRS("prova_s"));
            // resetAppConf con l'hash presente rilegge da Redis
            ML.AppConf.Clear();
            ML.resetAppConf();
            // AppConf is refilled from the hash, which already holds the updated value.
            Assert.Equal("cambiato", ML.AppConf["prova_s"]);
            // senza maxAgeAppConf_min l'hash scade dopo i 5 minuti di default
            Web.Imposta("maxAgeAppConf_min", null);
            try
            {
                // The value is in seconds; the finally block restores the setting so later tests
                // keep the configured age.
                Assert.Equal(300, ML.maxAgeAppConf);
            }
            finally
            {
                Web.Imposta("maxAgeAppConf_min", "5");
            }
        }
    }

    public class MemLayerSessioneTests : Prova
    {
        private readonly memLayer ML = memLayer.ML;

        [Fact]
        public void Querystring_tipizzate_e_valori_mancanti()
        {
            // In a query string '+' decodes to a space, so s arrives as ' testo ' and QSS is
            // expected to trim it.
            Web.Contesto("http://127.0.0.1/p.aspx", "s=+testo+&i=12&b=true&d=2024-02-03");
            Assert.Equal("testo", ML.QSS("s"));
            Assert.Equal(12, ML.QSI("i"));
            Assert.True(ML.QSB("b"));
            Assert.Equal(new DateTime(2024, 2, 3), ML.QSD("d"));
            // Missing keys give '' and 0, and a value that is not a boolean, such as s, reads as
            // false.
            Assert.Equal("", ML.QSS("manca"));
            Assert.Equal(0, ML.QSI("manca"));
            Assert.False(ML.QSB("s"));
        }

        [Fact]
        public void Valori_in_sessione_letti_per_tipo_e_rimossi()
        {
            Web.Contesto();
            ML.setSessionVal("s", "valore");
            ML.setSessionVal("b", true);
            ML.setSessionVal("n", 7);
            ML.setSessionVal("l", 9000000000L);
            ML.setSessionVal("d", new DateTime(2024, 5, 6));
            Assert.Equal("valore", ML.StringSessionObj("s"));
            Assert.True(ML.BoolSessionObj("b"));
            Assert.Equal(7, ML.IntSessionObj("n"));
            // An int stored in session can also be read back as a long.
            Assert.Equal(7L, ML.LongSessionObj("n"));
            Assert.Equal(9000000000L, ML.LongSessionObj("l"));
            Assert.Equal(new DateTime(2024, 5, 6), ML.DateTimeSessionObj("d"));
            Assert.True(ML.isInSessionObject("s"));
            Assert.True(ML.emptySessionVal("s"));
            Assert.False(ML.isInSessionObject("s"));
            // Defaults after removal differ by type: '' for the object, -1 for int, 0 for long and
            // false for bool, whereas QSI gives 0 for a missing key.
            Assert.Equal("", ML.objSessionObj("s"));
            Assert.Equal(-1, ML.IntSessionObj("s"));
            Assert.Equal(0L, ML.LongSessionObj("s"));
            Assert.False(ML.BoolSessionObj("s"));
        }

        [Fact]
        public void SurviveUpdate_registra_il_valore_da_ripristinare()
        {
            Web.Contesto();
            // With the third argument true the key is recorded in valSess2SurvUpd, and a second
            // call replaces the recorded value, so luigi wins; false records nothing.
            Assert.True(ML.setSessionVal("USER_NAME", "mario", true));
            ML.setSessionVal("USER_NAME", "luigi", true);
            ML.setSessionVal("altro", "x", false);
            Assert.Equal("luigi", ML.valSess2SurvUpd["USER_NAME"]);
            Assert.False(ML.valSess2SurvUpd.ContainsKey("altro"));
        }

        [Fact]
        public void DataTable_e_DataSet_in_sessione_come_JSON_tornano_tipizzati()
        {
            Web.Contesto();
            var tab = new DataLayer_AnagGen.CDCDataTable();
            tab.Rows.Add("C1", "Primo", "1");
            tab.Rows.Add("C2", "Secondo", "1.2");
            Assert.True(ML.setSessionDataTable("tab", tab));
            // dsSessionObj returns the stored table inside a DataSet, and DataSetAdapter turns it
            // back into the typed table so that typed columns and Select work.
            var letta = DataSetAdapter<DataLayer_AnagGen.CDCDataTable>.convert(ML.dsSessionObj("tab"));
            Assert.Equal(2, letta.Count);
            // POSIZIONE was given as the text 1.2 and comes back as the same string.
            Assert.Equal("1.2", letta[1].POSIZIONE);
            Assert.Single((DataLayer_AnagGen.CDCRow[])letta.Select("COD_CDC = 'C2'"));

            var ds = new DataSet("ds");
            var perm = new DataLayer_AnagGen.PermessiDataTable();
            perm.Rows.Add("P1", "Nome", "Descr", "pagina.aspx", "G", 3);
            ds.Tables.Add(perm);
            Assert.True(ML.setSessionDataSet("ds", ds, true));
            Assert.Equal(3, DataSetAdapter<DataLayer_AnagGen.PermessiDataTable>.convert(ML.dsSessionObj("ds"))[0].NUMERO);
            // A missing key gives null, not an empty DataSet.
            Assert.Null(ML.dsSessionObj("manca"));
        }

        [Fact]
        public void Cookie_letti_dalla_richiesta_e_scritti_nella_risposta()
        {
            var ctx = Web.Contesto();
            ctx.Request.Cookies.Add(new HttpCookie("presente", "v1"));
            ctx.Request.Cookies.Add(new HttpCookie("vuoto", ""));
            Assert.True(ML.hasCookieVal("presente"));
            Assert.Equal("v1", ML.getCookieVal("presente"));
            // A cookie with an empty value counts as absent.
            Assert.False(ML.hasCookieVal("vuoto"));
            Assert.Equal("", ML.getCookieVal("manca"));

            Assert.True(ML.setCookieVal("nuovo", "n1"));
            DateTime scadenza = DateTime.Now.AddDays(3);
            Assert.True(ML.setCookieVal("scade", "s1", scadenza));
            Assert.True(ML.emptyCookieVal("presente"));
            var cookies = ctx.Response.Cookies;
            // The response collection is read by position, because the same name can appear in it
            // more than once.
            var scritti = Enumerable.Range(0, cookies.Count).Select(i => cookies[i]).ToList();
            Assert.Contains(scritti, c => c.Name == "nuovo" && c.Value == "n1");
            Assert.Contains(scritti, c => c.Name == "scade" && c.Value == "s1" && c.Expires == scadenza);
            // Besides the entry with the given expiry, the test expects an already expired scade
            // entry, and expects emptyCookieVal to expire presente by giving it a past date.
            Assert.Contains(scritti, c => c.Name == "scade" && c.Expires < DateTime.Now);
            Assert.Contains(scritti, c => c.Name == "presente" && c.Expires < DateTime.Now);
        }
    }

    public class MemLayerCacheTests : Prova, IDisposable
    {
        private readonly memLayer ML = memLayer.ML;

        public void Dispose()
        {
            Web.Imposta("cacheOnRedis", "false");
        }

        /// <summary>
        /// Runs the same checks once with the in-process cache and once with the cache on Redis.
        /// </summary>
        [Theory]
        [InlineData("false")]
        [InlineData("true")]
        public void Cache_in_processo_e_su_Redis(string suRedis)
        {
            Web.Imposta("cacheOnRedis", suRedis);
            Web.Contesto();
            // Clears registered entries and the Redis keys under the c_ hash prefix, so both modes
            // start empty.
            ML.flushRegisteredCache();
            ML.redFlushKey(ML.redHash("c_"));
            Assert.False(ML.isInCacheObject("c_testo"));

            // The third argument true registers the key in tabelleInCache; c_libero is set without
            // it, so the registry is expected to list only c_testo and then c_flag.
            Assert.True(ML.setCacheVal("c_testo", "123", true));
            Assert.True(ML.setCacheVal("c_flag", true, true));
            Assert.True(ML.setCacheVal("c_libero", "ciao"));
            Assert.True(ML.isInCacheObject("c_testo"));
            Assert.Equal("123", ML.StringCacheObj("c_testo"));
            Assert.True(ML.BoolCacheObj("c_flag"));
            Assert.Equal("ciao", ML.objCacheObj("c_libero").ToString());
            Assert.Equal("ciao", ML.StringCacheObj("c_libero"));
            Assert.Equal("", ML.StringCacheObj("c_manca"));
            Assert.False(ML.BoolCacheObj("c_manca"));
            Assert.Equal(new[] { "c_testo", "c_flag" }, ML.tabelleInCache.Keys.ToArray());
            // The key is expected to exist in Redis, under its redHash name, only in Redis mode.
            Assert.Equal(suRedis == "true", ML.redKeyPresentSz(ML.redHash("c_testo")));

            ML.emptyCacheVal("c_libero");
            Assert.False(ML.isInCacheObject("c_libero"));

            // The flush is expected to remove the registered keys and empty the registry.
            ML.flushRegisteredCache();
            Assert.False(ML.isInCacheObject("c_testo"));
            Assert.False(ML.isInCacheObject("c_flag"));
            Assert.Empty(ML.tabelleInCache);
        }
    }

    public class MemLayerRedisTests : Prova
    {
        private readonly memLayer ML = memLayer.ML;

        /// <summary>un memLayer nuovo, che legge redisDb alla prima richiesta del database</summary>
        private class memLayerNuovo : memLayer { }

        [Fact]
        public void Con_redisDb_diverso_da_zero_contatori_e_hash_usano_quel_database()
        {
            var ml1 = new memLayerNuovo();
            // Points only the new instance at database 1 while ML keeps its own, and both flush
            // t5: so counts start at zero.
            Web.Imposta("redisDb", "1", ml1);
            ML.redFlushKey("t5:");
            ml1.redFlushKey("t5:");

            ml1.setRSV("t5:a", "7");
            Assert.Equal(1, ml1.redCountKey("t5:*"));
            Assert.Equal(7, ml1.redGetCounterByKey("t5:*", memLayer.kvpOrderBy.KeyAsc).Single().Value);
            Assert.True(ml1.redSaveHashList("t5:h", new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("x", "9") }));
            Assert.Equal("9", ml1.redGetHashField("t5:h", "x"));
            // The key written through ml1 is not visible through ML, which shows the two instances
            // use different databases.
            Assert.Equal(0, ML.redCountKey("t5:*"));
        }

        [Fact]
        public void Stringhe_e_contatori()
        {
            ML.redFlushKey("t4:");
            Assert.True(ML.setRSV("t4:s", "uno"));
            // The third argument is an expiry in seconds: the TTL is expected between 50 and 60,
            // while a key set without one has no TTL and reads as null.
            Assert.True(ML.setRSV("t4:ttl", "due", 60));
            Assert.Equal("uno", ML.getRSV("t4:s"));
            Assert.Null(ML.getRSV("t4:manca"));
            TimeSpan? ttl = ML.cache.KeyTimeToLive("t4:ttl");
            Assert.True(ttl > TimeSpan.FromSeconds(50) && ttl <= TimeSpan.FromSeconds(60));
            Assert.Null(ML.cache.KeyTimeToLive("t4:s"));

            // Increments give 1 and then 2, and the decrement brings the counter back to 1.
            // resetRCnt returns true only when there was a key to remove, and a missing counter
            // reads as 0.
            Assert.Equal(1, ML.setRCntI("t4:cnt"));
            Assert.Equal(2, ML.setRCntI("t4:cnt"));
            Assert.Equal(1, ML.setRCntD("t4:cnt"));
            Assert.Equal(1, ML.getRCnt("t4:cnt"));
            Assert.True(ML.resetRCnt("t4:cnt"));
            Assert.False(ML.resetRCnt("t4:cnt"));
            Assert.Equal(0, ML.getRCnt("t4:cnt"));

            Assert.True(ML.setRKeys(new[] { new KeyValuePair<RedisKey, RedisValue>("t4:k1", "a"), new KeyValuePair<RedisKey, RedisValue>("t4:k2", "b") }));
            // Values come back in the order the keys were asked for, with null where a key is
            // missing.
            RedisValue[] valori = ML.getRKeys(new RedisKey[] { "t4:k2", "t4:manca", "t4:k1" });
            Assert.Equal(new[] { "b", null, "a" }, valori.Select(v => (string)v).ToArray());
            Assert.True(ML.redKeyPresent("t4:k1"));
            Assert.False(ML.redKeyPresentSz("t4:manca"));
            Assert.True(ML.redDelKey("t4:k1"));
            Assert.False(ML.redKeyPresentSz("t4:k1"));
        }

        [Fact]
        public void Hash_salvati_e_letti_con_e_senza_scadenza()
        {
            ML.redFlushKey("t4h:");
            var campi = new[] { new KeyValuePair<string, string>("a", "1"), new KeyValuePair<string, string>("b", "2") };
            Assert.True(ML.redSaveHash("t4h:arr", campi));
            Assert.True(ML.redSaveHash("t4h:arrTtl", campi, 100));
            Assert.True(ML.redSaveHashDict("t4h:dict", new Dictionary<string, string> { { "x", "9" } }));
            Assert.True(ML.redSaveHashDict("t4h:dictTtl", new Dictionary<string, string> { { "x", "9" } }, 100));
            Assert.True(ML.redSaveHashList("t4h:list", new List<KeyValuePair<string, string>>(campi)));

            // Redis does not keep hash field order, so the fields are sorted before the
            // comparison.
            Assert.Equal(campi, ML.redGetHash("t4h:arr").OrderBy(c => c.Key).ToArray());
            Assert.Equal("9", ML.redGetHashDict("t4h:dictTtl")["x"]);
            Assert.Equal("2", ML.redGetHashField("t4h:list", "b"));
            // A missing field reads as '' rather than null.
            Assert.Equal("", ML.redGetHashField("t4h:list", "manca"));
            Assert.True(ML.redHashPresent("t4h:dict"));
            Assert.False(ML.redHashPresentSz("t4h:manca"));
            Assert.Null(ML.cache.KeyTimeToLive("t4h:arr"));
            Assert.True(ML.cache.KeyTimeToLive("t4h:arrTtl") <= TimeSpan.FromSeconds(100));
            Assert.True(ML.cache.KeyTimeToLive("t4h:dictTtl") > TimeSpan.Zero);
        }

        [Fact]
        public void Conteggio_flush_per_prefisso_e_contatori_ordinati()
        {
            ML.redFlushKey("t4c:");
            ML.setRSV("t4c:b", "5");
            ML.setRSV("t4c:a", "20");
            ML.setRSV("t4c:c", "1");
            ML.setRSV("t4x:altro", "1");
            Assert.Equal(3, ML.redCountKey("t4c:*"));
            // numRecRedis counts the whole database, so other keys can push it above the four
            // written here.
            Assert.True(ML.numRecRedis >= 4);

            Assert.Equal(new[] { "t4c:a", "t4c:b", "t4c:c" }, ML.redGetCounterByKey("t4c:*", memLayer.kvpOrderBy.KeyAsc).Select(k => k.Key).ToArray());
            Assert.Equal(new[] { "t4c:c", "t4c:b", "t4c:a" }, ML.redGetCounterByKey("t4c:*", memLayer.kvpOrderBy.KeyDesc).Select(k => k.Key).ToArray());
            // Values sort as numbers, giving 1, 5, 20; sorted as text, '20' would come before '5'.
            Assert.Equal(new[] { 1, 5, 20 }, ML.redGetCounterByKey("t4c:*", memLayer.kvpOrderBy.ValAsc).Select(k => k.Value).ToArray());
            Assert.Equal(new[] { 20, 5, 1 }, ML.redGetCounterByKey("t4c:*", memLayer.kvpOrderBy.ValDesc).Select(k => k.Value).ToArray());

            // Flushing t4c: leaves t4x:altro, which shares only the t4 start.
            Assert.True(ML.redFlushKey("t4c:"));
            Assert.Equal(0, ML.redCountKey("t4c:*"));
            Assert.Equal("1", ML.getRSV("t4x:altro"));
        }

        [Fact]
        public void Info_server_e_url_immagini()
        {
            IServer[] server = ML.redServInfo();
            Assert.Single(server);
            Assert.True(server[0].IsConnected);
            // imgUrl joins the relative path to a configured base address.
            Assert.Equal("http://127.0.0.1:8080/img/logo.png", memLayer.imgUrl("img/logo.png"));
        }
    }
}
