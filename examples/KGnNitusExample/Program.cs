// Does the COM client's part: creates a KGnNitus, connects, logs in, reads the server's date and,
// given a provider, writes records through it and reads them back.
using System;
using System.Linq;
using System.Text;
using KGnNitusBD;
using Midas;

namespace KGnNitusExample
{
    static class Program
    {
        /// <summary>
        /// Returns 2 for bad usage, 1 for a rejected login and 0 otherwise.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: KGnNitusExample.exe HOST PORT USER PASSWORD [PROVIDER [RECORD ...]]");
                return 2;
            }
            // The one object serves both interfaces: session calls go through IKGnNitus and
            // provider calls through IAppServer.
            var kgnNitus = new KGnNitus();
            IKGnNitus server = kgnNitus;
            IAppServer appServer = kgnNitus;
            try
            {
                server.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                // A return value of 1 means the login was refused, and error then holds the
                // reason.
                if (server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) == 1)
                {
                    Console.WriteLine("Login rejected: " + error);
                    return 1;
                }
                // Prints dataOut's items when it is an array and falls back to the error text
                // otherwise.
                Console.WriteLine("Login: " + (dataOut is object[] user ? string.Join(", ", user) : error));
                Console.WriteLine("Server date: " + server.BuscarFechaServidor());
                if (args.Length > 4)
                {
                    object ownerData = "";
                    if (args.Length > 5)
                    {
                        int errorCount;
                        // The RECORD arguments become newline-joined UTF-8 bytes, so "1;Ana" and
                        // "2;Luis" are sent as "1;Ana\n2;Luis"; MaxErrors is -1.
                        appServer.AS_ApplyUpdates(args[4], Encoding.UTF8.GetBytes(string.Join("\n", args.Skip(5))), -1, out errorCount, ref ownerData);
                    }
                    int recsOut;
                    object parameters = DBNull.Value;
                    // Count -1 requests every record, and the cast expects the packet to come back
                    // as a byte array.
                    var packet = (byte[])appServer.AS_GetRecords(args[4], -1, out recsOut, 0, null, ref parameters, ref ownerData);
                    Console.WriteLine("RecsOut: " + recsOut);
                    Console.WriteLine(Encoding.UTF8.GetString(packet));
                }
                return 0;
            }
            finally
            {
                // This runs on every exit, including the early return after a refused login and
                // any exception.
                kgnNitus.Dispose();
            }
        }
    }
}
