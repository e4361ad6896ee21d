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

        private static readonly Lazy<bool> creato = new Lazy<bool>(() =>
        {
            // le connessioni di un'esecuzione appena chiusa possono essere ancora aperte per poco
            for (int tentativo = 1; ; tentativo++)
            {
                try
                {
                    Esegui(master, "DROP DATABASE IF EXISTS " + nome);
                    break;
                }
                catch (SqlException) when (tentativo < 20)
                {
                    System.Threading.Thread.Sleep(250);
                }
            }
            var mgr = new dbUpdateManager(master, cartellaSql, "{0}_{1}.sql");
            Assert.True(mgr.createDb(nome, master));
            Assert.True(new dbUpdateManager(conn, cartellaSql, "{0}_{1}.sql").execSql("schema.sql", 30));
            Esegui(conn, "INSERT INTO Config (chiave, valore) VALUES (@c, @v)", "@c", "seme", "@v", "1");
            Assert.True(new dbUpdateManager(conn, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../.."), "").execSql("dati.sql", 30));
            return true;
        });

        /// <summary>assicura che il DB di test esista con lo schema</summary>
        public static void Pronto()
        {
            Assert.True(creato.Value);
        }

        public static int Esegui(string connStr, string sql, params object[] parametri)
        {
            using (var c = new SqlConnection(connStr))
            using (var cmd = new SqlCommand(sql, c))
            {
                for (int i = 0; i < parametri.Length; i += 2)
                {
                    cmd.Parameters.AddWithValue((string)parametri[i], parametri[i + 1]);
                }
                c.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        public static object Scalare(string sql, params object[] parametri)
        {
            using (var c = new SqlConnection(conn))
            using (var cmd = new SqlCommand(sql, c))
            {
                for (int i = 0; i < parametri.Length; i += 2)
                {
                    cmd.Parameters.AddWithValue((string)parametri[i], parametri[i + 1]);
                }
                c.Open();
                return cmd.ExecuteScalar();
            }
        }
    }
}
