// Stand-in for the application server behind IKGnNitusWCF. It is not the business back end: it
// checks the login against the USER=PASSWORD pairs it was started with, keeps provider records in
// memory and answers every other call from its arguments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KGnNitusBD.ServiceReference;

namespace KGnNitusServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KGnNitusServer : IKGnNitusWCF
    {
        static Dictionary<string, string> users = new Dictionary<string, string>();
        static readonly Dictionary<string, List<string>> records = new Dictionary<string, List<string>>();
        string user;

        /// <summary>
        /// Opens the host at net.tcp://localhost:port/IKGnNitusWCF for the USER=PASSWORD pairs.
        /// </summary>
        public static ServiceHost Open(int port, params string[] logins)
        {
            users = logins.Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]);
            var host = new ServiceHost(typeof(KGnNitusServer));
            host.AddServiceEndpoint(typeof(IKGnNitusWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/" + nameof(IKGnNitusWCF));
            host.Open();
            return host;
        }

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: KGnNitusServer.exe PORT USER=PASSWORD [USER=PASSWORD ...]");
                return 2;
            }
            Open(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("Listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        static string Show(object value)
        {
            if (value is byte[] bytes) return Encoding.UTF8.GetString(bytes).Replace("\n", "|");
            if (value is object[] items) return "{" + string.Join(", ", items.Select(Show)) + "}";
            return value == null ? "null" : value.ToString();
        }

        /// <summary>
        /// Prints the call, and refuses it in a session that has not logged in.
        /// </summary>
        void Call(string operation, params object[] args)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", args.Select(Show)) + ")");
            if (user == null && operation != nameof(ProgramLogin))
                throw new FaultException("The session has not logged in");
        }

        static byte[] Packet(IEnumerable<string> lines)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", lines));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call(nameof(ProgramLogin), pDataIN);
            string password;
            if (users.TryGetValue((string)pDataIN[0], out password) && password == (string)pDataIN[1])
            {
                user = (string)pDataIN[0];
                pDataOUT = new object[] { user };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "The user or password is wrong";
            return 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call(nameof(AS_ApplyUpdates), ProviderName, Delta, MaxErrors, OwnerData);
            lock (records)
            {
                if (!records.ContainsKey(ProviderName)) records[ProviderName] = new List<string>();
                records[ProviderName].AddRange(Encoding.UTF8.GetString((byte[])Delta).Split('\n'));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call(nameof(AS_GetRecords), ProviderName, Count, Options, CommandText, Params, OwnerData);
            lock (records)
            {
                List<string> all;
                var found = records.TryGetValue(ProviderName, out all) ? all.Take(Count < 0 ? all.Count : Count).ToList() : new List<string>();
                RecsOut = found.Count;
                return Packet(found);
            }
        }

        public object AS_GetProviderNames()
        {
            Call(nameof(AS_GetProviderNames));
            lock (records) return Packet(records.Keys);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call(nameof(AS_DataRequest), ProviderName, Data);
            return string.Join("\n", Data);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call(nameof(AS_GetParams), ProviderName, OwnerData);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call(nameof(AS_RowRequest), ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call(nameof(AS_Execute), ProviderName, CommandText, Params, OwnerData);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call(nameof(Generic), pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call(nameof(BuscarFechaServidor));
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call(nameof(ActualizarSalidas), pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call(nameof(BuscarPathProgramaArreglo), pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call(nameof(GenerarRMT), pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call(nameof(AsignaEmpresa), pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call(nameof(EjecutarSQL), pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }
}
