/*
 * Runs KGnNitus against a KGnNitusServer host started in the same process on a free loopback port.
 * xUnit builds a new instance of this class for each test and disposes it afterwards, so every
 * test gets its own port, host and client. Helpers log in as ana, drop the connection by
 * restarting the host on the same port, or fault the client's channel through reflection. The
 * tests then check which calls log in again and carry on, and which throw a COMException carrying
 * the Inactivity text. Most errors are expected as a COMException whose message holds the server's
 * text or the name of the exception type.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using Midas;
using Xunit;

namespace KGnNitusBD.Tests
{
    public class KGnNitusTests : IDisposable
    {
        /// <summary>
        /// Fragment of the message the tests expect when a call loses its connection and is not
        /// retried.
        /// </summary>
        const string Inactivity = "por favor ingrese nuevamente";
        /// <summary>
        /// Kept for the whole test, because LoseConnection reopens the host on this same port and
        /// provider names carry it as a suffix.
        /// </summary>
        readonly int port;
        /// <summary>
        /// LoseConnection replaces this, so Dispose aborts whichever host is current.
        /// </summary>
        ServiceHost host;
        readonly KGnNitus kgnNitus = new KGnNitus();

        public KGnNitusTests()
        {
            // Binding to port 0 lets the OS pick a free port; the listener is stopped straight
            // away so the server host can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Open replaces the server's static user table, so only ana with password secreto can
            // log in to this host.
            host = KGnNitusServer.KGnNitusServer.Open(port, "ana=secreto");
            // The client is pointed at the host but not logged in, which
            // ServerFaultReachesCallerAsComException relies on.
            kgnNitus.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            host.Abort();
        }

        int Login(string password, out object dataOut, out string error)
        {
            return kgnNitus.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
        }

        void Login()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("secreto", out dataOut, out error));
        }

        /// <summary>
        /// Releases the channel and logs in on a new one, then closes the host and opens a new one
        /// on the same port, so that channel's connection is lost.
        /// </summary>
        void LoseConnection(params string[] logins)
        {
            // A fresh channel logs in first, so it has a live session when the host is closed; the
            // new host knows only the given logins, and these decide whether the client's relogin
            // works.
            kgnNitus.Set_Appserver("localhost", port.ToString());
            Login();
            host.Close();
            host = KGnNitusServer.KGnNitusServer.Open(port, logins);
        }

        /// <summary>
        /// Faults the channel, whose next call then throws a CommunicationException. Mono's client
        /// channel never faults by itself, so its runtime channel is faulted here.
        /// </summary>
        void FaultChannel()
        {
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            // Reaches the client's private field com, the real proxy behind it and that proxy's
            // private field channel; renaming any of these breaks every test that faults the
            // channel.
            var proxy = RemotingServices.GetRealProxy(typeof(KGnNitus).GetField("com", flags).GetValue(kgnNitus));
            typeof(CommunicationObject).GetMethod("Fault", flags).Invoke(proxy.GetType().GetField("channel", flags).GetValue(proxy), null);
        }

        object GetRecords(string provider, out int recsOut, ref object parameters)
        {
            object ownerData = "";
            // Count -1 asks for every record, because the server's Take uses all.Count for a
            // negative count.
            return kgnNitus.AS_GetRecords(provider, -1, out recsOut, 0, null, ref parameters, ref ownerData);
        }

        [Fact]
        public void ProgramLoginAcceptsAndRejects()
        {
            object dataOut;
            string error;
            // A wrong password gives 1 with the server's message, and the right one gives 0 with
            // the user name in dataOut.
            Assert.Equal(1, Login("mala", out dataOut, out error));
            Assert.Equal("The user or password is wrong", error);
            Assert.Equal(0, Login("secreto", out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
        }

        [Fact]
        public void ProviderWritesAndReadsRecords()
        {
            Login();
            // The server keeps records in a static dictionary shared by every host in the process,
            // so the port keeps this provider apart from other tests' providers.
            var provider = "Writes" + port;
            object ownerData = "";
            int errorCount;
            IAppServer appServer = kgnNitus;
            // The server returns null for this call, and the client is expected to turn that into
            // DBNull.Value.
            Assert.Equal(DBNull.Value, appServer.AS_ApplyUpdates(provider, Encoding.UTF8.GetBytes("1;Ana\n2;Luis"), -1, out errorCount, ref ownerData));
            int recsOut;
            object parameters = "x";
            // The two written lines come back as two records joined by a newline, and parameters
            // goes in as "x" and is expected back as "".
            Assert.Equal("1;Ana\n2;Luis", Encoding.UTF8.GetString((byte[])GetRecords(provider, out recsOut, ref parameters)));
            Assert.Equal(2, recsOut);
            Assert.Equal("", parameters);
            Assert.Contains(provider, Encoding.UTF8.GetString((byte[])appServer.AS_GetProviderNames()).Split('\n'));
        }

        [Fact]
        public void ProviderRequestsAnswer()
        {
            Login();
            object ownerData = "owner";
            // The server echoes OwnerData, Row and, joined by newlines, Data, so {"a","b"} gives
            // "a\nb" and DBNull.Value gives ""; AS_Execute leaves parameters as given.
            Assert.Equal("owner", kgnNitus.AS_GetParams("P", ref ownerData));
            Assert.Equal("row", kgnNitus.AS_RowRequest("P", "row", 0, ref ownerData));
            object parameters = "p";
            kgnNitus.AS_Execute("P", "UPDATE", ref parameters, ref ownerData);
            Assert.Equal("p", parameters);
            Assert.Equal("", kgnNitus.AS_DataRequest("P", DBNull.Value));
            Assert.Equal("a\nb", kgnNitus.AS_DataRequest("P", new object[] { "a", "b" }));
        }

        [Fact]
        public void BuscarFechaServidorGivesServerDate()
        {
            Login();
            // The server shares this machine's clock, so the absolute difference from the local
            // time should stay under a minute.
            Assert.True((DateTime.Now - kgnNitus.BuscarFechaServidor()).Duration() < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void SessionAndProgramCalls()
        {
            Login();
            object dataOut;
            // The server echoes the array and returns its length, so DBNull.Value is expected to
            // arrive as a one-element array holding "".
            Assert.Equal(1, kgnNitus.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
            kgnNitus.AsignaEmpresa(new object[] { "01" });
            kgnNitus.ActualizarSalidas("PRG");
            kgnNitus.BuscarPathProgramaArreglo(new object[] { "PRG", 2 }, "", "U", "ana", out dataOut);
            Assert.Equal(new object[] { "PRG", 2 }, dataOut);
            Assert.Equal(3, kgnNitus.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQLRunsOnServer()
        {
            Login();
            object dataOut;
            string error;
            // Here 1 is the length of the echoed array, not a rejection, and error comes back
            // empty.
            Assert.Equal(1, kgnNitus.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void LostConnectionLogsInAgainWhereTheCodeRetries()
        {
            // After the host restart, AS_GetRecords is expected to log in again with ana's
            // credentials and succeed; parameters goes in as {1} and comes back as "".
            LoseConnection("ana=secreto");
            int recsOut;
            object parameters = new object[] { 1 };
            Assert.IsType<byte[]>(GetRecords("Lost" + port, out recsOut, ref parameters));
            Assert.Equal("", parameters);
        }

        [Fact]
        public void LostConnectionReportedWhereTheCodeDoesNotRetry()
        {
            object dataOut;
            LoseConnection("ana=secreto");
            // Each case starts with its own LoseConnection, so it begins from a live session on a
            // host that has just been replaced.
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => kgnNitus.Generic(new object[] { 1 }, out dataOut)).Message);
            LoseConnection("ana=secreto");
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => kgnNitus.BuscarFechaServidor()).Message);
            LoseConnection("ana=secreto");
            object parameters = "", ownerData = "";
            // Only the exception type is checked for AS_Execute, not the Inactivity text.
            Assert.Throws<COMException>(() => kgnNitus.AS_Execute("P", "UPDATE", ref parameters, ref ownerData));
            // Mono reports a lost connection as a timeout, after which a write may have been applied.
            LoseConnection("ana=secreto");
            int errorCount;
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => kgnNitus.AS_ApplyUpdates("P", Encoding.UTF8.GetBytes("1;Ana"), -1, out errorCount, ref ownerData)).Message);
            LoseConnection("ana=secreto");
            string error;
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => kgnNitus.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error)).Message);
            LoseConnection("ana=secreto");
            // Logging in after a lost connection is expected to return 0 with dataOut equal to 0,
            // unlike a first login, which gives the user name array.
            Assert.Equal(0, Login("secreto", out dataOut, out error));
            Assert.Equal(0, dataOut);
        }

        [Fact]
        public void FaultedChannelLogsInAgainWhereTheCodeRetries()
        {
            Login();
            FaultChannel();
            int recsOut;
            object parameters = "";
            // After a fault, AS_GetRecords and EjecutarSQL are expected to succeed, although
            // EjecutarSQL throws after a lost connection; Generic still throws with the Inactivity
            // text.
            Assert.IsType<byte[]>(GetRecords("P", out recsOut, ref parameters));
            FaultChannel();
            object dataOut;
            string error;
            Assert.Equal(1, kgnNitus.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            FaultChannel();
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => kgnNitus.Generic(new object[] { 1 }, out dataOut)).Message);
        }

        [Fact]
        public void RejectedReloginThrowsTheReason()
        {
            // The new host knows only luis, so the relogin as ana is refused, and the server's
            // pStError is expected as the whole exception message.
            LoseConnection("luis=otra");
            int recsOut;
            object parameters = "";
            Assert.Equal("The user or password is wrong", Assert.Throws<COMException>(() => GetRecords("P", out recsOut, ref parameters)).Message);
        }

        [Fact]
        public void ServerFaultReachesCallerAsComException()
        {
            // Without a login, the server's Call throws a FaultException, and its text is expected
            // unchanged as the COMException message.
            Assert.Equal("The session has not logged in", Assert.Throws<COMException>(() => kgnNitus.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void DisposeClosesOrAbortsChannel()
        {
            // After Dispose a call fails with a COMException naming ObjectDisposedException;
            // Set_Appserver then makes a new channel, which is faulted so the second Dispose meets
            // a faulted channel and must not throw.
            kgnNitus.Dispose();
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => kgnNitus.AS_GetProviderNames()).Message);
            kgnNitus.Set_Appserver("localhost", port.ToString());
            FaultChannel();
            kgnNitus.Dispose();
        }

        [Fact]
        public void BadInputThrows()
        {
            Login();
            // GenerarRMT with a string is expected to fail as a COMException naming
            // InvalidCastException, while AS_DataRequest lets the InvalidCastException through
            // unwrapped.
            Assert.Contains("InvalidCastException", Assert.Throws<COMException>(() => kgnNitus.GenerarRMT("x")).Message);
            Assert.Throws<InvalidCastException>(() => kgnNitus.AS_DataRequest("P", "x"));
        }
    }
}
