// Part of the stand-in for the usage-diagnostics server (see DiagnosticsServer.cs), which cannot be
// had here: the program that runs it from the command line.

using System;
using System.Threading;

namespace ObservatoryLib
{
    /// <summary>
    /// DiagnosticsServer.exe PORT [REPLY]: runs the stand-in diagnostics server on
    /// http://127.0.0.1:PORT/ until the process is stopped, logging each event it receives. REPLY is
    /// "OK" unless given ("OK|6" asks the sender for its version report).
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: DiagnosticsServer.exe PORT [REPLY]");
                return 2;
            }
            string reply = args.Length > 1 ? args[1] : "OK";

            new DiagnosticsServer(port, reply);
            Console.WriteLine("listening on http://127.0.0.1:" + port + "/, replying " + reply);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
