// Stand-in for the application server: serves the contract IKNmTipnoWCF over net.tcp and answers
// from its input, in memory. Start: KNmTipnoServer.exe [PORT]; it runs until it is killed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmTipnoBD.ServiceReference;

namespace KNmTipnoServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmTipnoService : IKNmTipnoWCF
    {
        private class Provider
        {
            public List<string> Records = new List<string>();
            public object Params;
        }

        // Provider data lives as long as the process, across sessions.
        private static readonly Dictionary<string, Provider> providers = new Dictionary<string, Provider>();
        private string user;

        private static string Show(object value)
        {
            object[] array = value as object[];
            if (array != null)
                return "{" + string.Join(", ", array.Select(Show)) + "}";
            if (value is string)
                return "\"" + value + "\"";
            return value == null ? "null" : value.ToString();
        }

        // Prints the call, and refuses it in a session with no successful login.
        private void Call(string operation, params object[] args)
        {
            Console.WriteLine("{0} [{1}] {2}", operation, user, string.Join(" ", args.Select(Show)));
            if (user == null && operation != "ProgramLogin")
                throw new FaultException("Sesión no iniciada");
        }

        private static Provider Find(string name)
        {
            Provider provider;
            if (!providers.TryGetValue(name, out provider))
                throw new FaultException("Proveedor desconocido: " + name);
            return provider;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            lock (providers)
            {
                if (!providers.ContainsKey(ProviderName))
                    providers[ProviderName] = new Provider();
                providers[ProviderName].Records.Add(Convert.ToString(Delta));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
            lock (providers)
            {
                List<string> records = Find(ProviderName).Records;
                string[] answer = (Count == -1 ? records : records.Take(Count)).ToArray();
                RecsOut = answer.Length;
                return string.Join("\n", answer);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            lock (providers)
                Find(ProviderName);
            return string.Join("\n", Data.Select(Convert.ToString));
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            lock (providers)
                return string.Join("\n", providers.Keys.OrderBy(name => name, StringComparer.Ordinal));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName);
            lock (providers)
                return Find(ProviderName).Params;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType);
            lock (providers)
                return Find(ProviderName).Records.FirstOrDefault(record => record == Convert.ToString(Row));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params);
            lock (providers)
                Find(ProviderName).Params = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            Call("ProgramLogin", name);
            string password = pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            if (name == "" || password == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { name };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", pDataIN);
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            string address = "net.tcp://localhost:" + (args.Length > 0 ? args[0] : "8523") + "/KNmTipnoWCF";
            var host = new ServiceHost(typeof(KNmTipnoService));
            host.AddServiceEndpoint(typeof(IKNmTipnoWCF), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            Console.WriteLine("KNmTipnoServer listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
