/*
 * Runs a local test SMTP server on port 25 and lets tests clear, count, wait for and read received
 * messages; the server starts on first use.
 */
using System;
using System.Linq;
using System.Threading;
using netDumbster.smtp;

namespace BackEnd.Tests
{
    /// <summary>server SMTP di prova su 127.0.0.1:25 (l'host della chiave _smtpCli)</summary>
    internal static class Posta
    {
        /// <summary>
        /// Lazy starts the server only on first access, so tests that never touch mail never bind
        /// port 25.
        /// </summary>
        private static readonly Lazy<SimpleSmtpServer> server = new Lazy<SimpleSmtpServer>(() => SimpleSmtpServer.Start(25));

        public static void Svuota()
        {
            server.Value.ClearReceivedEmail();
        }

        /// <summary>attende il messaggio numero n (da 1) e lo restituisce</summary>
        public static SmtpMessage Messaggio(int n = 1)
        {
            // Polls up to 50 times at 100 ms, waiting at most about 5 seconds for the n-th
            // message.
            for (int i = 0; i < 50 && server.Value.ReceivedEmailCount < n; i++)
            {
                Thread.Sleep(100);
            }
            // Returns null if fewer than n messages arrived within that wait.
            return server.Value.ReceivedEmail.ElementAtOrDefault(n - 1);
        }

        public static int Ricevuti => server.Value.ReceivedEmailCount;

        /// <summary>
        /// Reads the body from the first message part only.
        /// </summary>
        public static string Corpo(SmtpMessage m) => m.MessageParts[0].BodyData;
    }
}
