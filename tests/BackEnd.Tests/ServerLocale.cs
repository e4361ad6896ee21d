/*
 * Serves fixed test content over HTTP: the function passed in maps each request path to bytes, and
 * a null result becomes a 404 with a short text body. The port comes from binding a TcpListener to
 * port 0 so the OS picks a free one, which is released and then used for the HttpListener prefix.
 * A background thread answers requests one at a time until Dispose closes the listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BackEnd.Tests
{
    /// <summary>
    /// piccolo server HTTP su 127.0.0.1 (porta libera) che risponde con contenuti fissi per percorso
    /// </summary>
    internal sealed class ServerLocale : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly string baseUrl;

        /// <summary>
        /// The function receives the URL's absolute path, e.g. "/dati.txt" for baseUrl +
        /// "dati.txt", and returns null for an unknown path.
        /// </summary>
        public ServerLocale(Func<string, byte[]> contenuto)
        {
            var libera = new TcpListener(IPAddress.Loopback, 0);
            libera.Start();
            int porta = ((IPEndPoint)libera.LocalEndpoint).Port;
            libera.Stop();
            baseUrl = $"http://127.0.0.1:{porta}/";
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            // As a background thread it does not keep the test process alive.
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext ctx = listener.GetContext();
                        byte[] corpo = contenuto(ctx.Request.Url.AbsolutePath);
                        ctx.Response.StatusCode = corpo == null ? 404 : 200;
                        corpo = corpo ?? Encoding.UTF8.GetBytes("non trovato");
                        ctx.Response.OutputStream.Write(corpo, 0, corpo.Length);
                        ctx.Response.Close();
                    }
                    catch
                    {
                        // Any exception ends the loop; this includes the one GetContext throws
                        // once Dispose has closed the listener, as well as one thrown by the
                        // content function.
                        return;
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
