// Stands in for the diagnostics server that WebDiagnosticCache reports usage to, which cannot be had
// here (its fixed address is a reserved .example name). It listens on a loopback port, decodes the
// msg query of each GET back into the DiagnosticEvent it carries, logs it to the console and answers
// the way the real server does: "OK", optionally followed by "|N" for each report it asks for
// (6 = VersionInfo, 5 = SystemLog). Point ObsConfig.txt's DiagnosticsUrl at it.

using System;
using System.Net;
using System.Text;
using System.Threading;
using Observatory.Setup;

namespace ObservatoryLib
{
    /// <summary>
    /// An HTTP listener on http://127.0.0.1:port/ that answers every diagnostic GET with the reply it
    /// was given, on a background thread of its own until disposed. A request whose msg does not
    /// decode is answered "ERROR", which turns the sender's diagnostics off.
    /// </summary>
    public class DiagnosticsServer : IDisposable
    {
        private readonly HttpListener _Listener = new HttpListener();
        private readonly string _Reply;

        /// <summary>
        /// Raised on the listener's thread with each decoded event, before it is answered.
        /// </summary>
        public event Action<DiagnosticEvent> Received;

        public DiagnosticsServer(int port, string reply = "OK")
        {
            _Reply = reply;
            _Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _Listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "Diagnostics server" }.Start();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _Listener.GetContext();
                }
                catch (Exception)
                {
                    // Dispose stopped the listener.
                    return;
                }

                string reply = _Reply;
                try
                {
                    byte[] data = UrlSerializer.FromHumanString(context.Request.QueryString["msg"]);
                    DiagnosticEvent item = DiagnosticEventExtensions.FromBytes(data);
                    Console.WriteLine("received " + item.FullString());
                    Received?.Invoke(item);
                }
                catch (Exception e)
                {
                    Console.WriteLine("cannot decode " + context.Request.RawUrl + ": " + e.Message);
                    reply = "ERROR";
                }

                byte[] body = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _Listener.Close();
        }
    }
}
