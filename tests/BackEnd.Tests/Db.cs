using System;
using System.Data.SqlClient;
using System.IO;
using CyraVo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    /// <summary>
    /// Database di test (tramite lo stand-in SQL Server): ricreato una volta per esecuzione dallo
    /// schema, con createDb ed execSql di dbUpdateManager
    /// </summary>
    internal static class Db
    {
        public const string nome = "backendtest";
        public const string master = "Data Source=127.0.0.1,1433;Initial Catalog=master;User ID=sa;Password=standin;Pooling=false";
        public static readonly string conn = new SqlConnectionStringBuilder(master) { InitialCatalog = nome }.ConnectionString;
        public static readonly string cartellaSql = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../sql"));

        // tests/run.sh elimina il DB prima di ogni esecuzione; qui lo si crea dallo schema se manca.
        // Il mutex serve perché il test host di xunit può caricare i test in più AppDomain.
        private static readonly Lazy<bool> creato = new Lazy<bool>(() =>
        {
            using (var mutex = new System.Threading.Mutex(false, "BackEndTestDb"))
            {
                mutex.WaitOne();
                try
                {
                    var mgr = new dbUpdateManager(master, cartellaSql, "{0}_{1}.sql");
                    if (!mgr.checkDbExisting(nome, master))
                    {
                        Assert.True(mgr.createDb(nome, master));
                        Assert.True(new dbUpdateManager(conn, cartellaSql, "{0}_{1}.sql").execSql("schema.sql", 30));
                        Esegui(conn, "INSERT INTO Config (chiave, valore) VALUES (@c, @v)", "@c", "seme", "@v", "1");
                        Assert.True(new dbUpdateManager(conn, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../.."), "").execSql("dati.sql", 30));
                    }
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
            return true;
        });

        /// <summary>assicura che il DB di test esista con lo schema</summary>
        public static void Pronto()
        {
            Assert.True(creato.Value);
        }

        public static int Esegui(string connStr, string sql, params object[] parametri)
        {
            return (int)comando(connStr, sql, parametri, cmd => cmd.ExecuteNonQuery());
        }

        public static object Scalare(string sql, params object[] parametri)
        {
            return comando(conn, sql, parametri, cmd => cmd.ExecuteScalar());
        }

        private static object comando(string connStr, string sql, object[] parametri, Func<SqlCommand, object> esegui)
        {
            using (var c = new SqlConnection(connStr))
            using (var cmd = new SqlCommand(sql, c))
            {
                for (int i = 0; i < parametri.Length; i += 2)
                {
                    cmd.Parameters.AddWithValue((string)parametri[i], parametri[i + 1]);
                }
                c.Open();
                return esegui(cmd);
            }
        }
    }
}
