using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using CyraVo;

namespace BackEnd.Tests
{
    /// <summary>
    /// HttpContext di test (richiesta, sessione, risposta catturata) e impostazioni modificabili
    /// </summary>
    internal static class Web
    {
        public static StringWriter risposta;

        // Mono passa alla configurazione web (web.config mappato dalla richiesta) al primo HttpContext:
        // fuori da un host web non trova nulla, quindi si rimette la configurazione dell'App.config
        private static readonly FieldInfo[] campiConfig =
        {
            typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic),
#pragma warning disable CS0618
            typeof(ConfigurationSettings).GetField("config", BindingFlags.Static | BindingFlags.NonPublic),
#pragma warning restore CS0618
        };
        private static readonly object[] configOriginale = Array.ConvertAll(campiConfig, c => c.GetValue(null));

        static Web()
        {
            // richiesti dalla Cache di Mono fuori da un host web
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appId", "BackEndTests");
        }

        /// <summary>nuova richiesta con sessione vuota, impostata come HttpContext.Current</summary>
        public static HttpContext Contesto(string url = "http://127.0.0.1/pagina.aspx", string query = "")
        {
            risposta = new StringWriter();
            var ctx = new HttpContext(new HttpRequest("", url, query), new HttpResponse(risposta));
            var sessione = new HttpSessionStateContainer("sessione-test", new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
            SessionStateUtility.AddHttpSessionStateToContext(ctx, sessione);
            HttpContext.Current = ctx;
            for (int i = 0; i < campiConfig.Length; i++)
            {
                campiConfig[i].SetValue(null, configOriginale[i]);
            }
            return ctx;
        }

        /// <summary>l'ultimo cookie con quel nome scritto nella risposta</summary>
        public static HttpCookie CookieScritto(string nome)
        {
            HttpCookieCollection cookies = HttpContext.Current.Response.Cookies;
            HttpCookie answ = null;
            for (int i = 0; i < cookies.Count; i++)
            {
                if (cookies[i].Name == nome) answ = cookies[i];
            }
            return answ;
        }

        /// <summary>collega la pagina alla richiesta corrente, come fa ASP.NET prima di elaborarla</summary>
        public static T Collega<T>(T pagina) where T : System.Web.UI.Page
        {
            typeof(System.Web.UI.Page).GetMethod("SetContext", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pagina, new object[] { HttpContext.Current });
            return pagina;
        }

        /// <summary>cambia in memoria un'impostazione di appSettings, come la legge memLayer.ML (o il memLayer dato)</summary>
        public static void Imposta(string chiave, string valore, memLayer ml = null)
        {
            object lettore = typeof(memLayer).GetField("configAppSetReader", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ml ?? memLayer.ML);
            foreach (FieldInfo campo in lettore.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
            {
                if (campo.GetValue(lettore) is NameValueCollection impostazioni)
                {
                    typeof(NameObjectCollectionBase).GetField("_readOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(impostazioni, false);
                    impostazioni.Set(chiave, valore);
                }
            }
        }
    }
}
