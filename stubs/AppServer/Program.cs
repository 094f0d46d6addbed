// Stand-in for the application server, which is a whole server that can't be had here. It
// serves the contract IKNmCmacoWCF over net.tcp, prints each call it receives and computes
// every answer from what arrived; its only state is a process-wide store of provider rows
// and the count of accepted logins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KNmCmacoBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Start(args.Length > 0 ? args[0] : "localhost:8523", args.Length > 1 ? args[1] : "KNmCmacoWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Start(string address, string name)
        {
            string uri = "net.tcp://" + address + "/" + name;
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IKNmCmacoWCF), new NetTcpBinding(SecurityMode.None), uri);
            host.Open();
            Console.WriteLine("listening on " + uri);
            return host;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKNmCmacoWCF
    {
        static readonly Dictionary<string, List<string>> providers = new Dictionary<string, List<string>>();
        static int logins;

        static void Print(string operation, params object[] values)
        {
            Console.WriteLine(string.Join(" ", new[] { operation }.Concat(values.Select(Format))));
        }

        static string Format(object value)
        {
            if (value == null) return "null";
            if (value is string) return "\"" + value + "\"";
            if (value is byte[]) return Format(Encoding.UTF8.GetString((byte[])value));
            if (value is object[]) return "{ " + string.Join(", ", ((object[])value).Select(Format)) + " }";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        static List<string> Rows(string name)
        {
            List<string> rows;
            if (!providers.TryGetValue(name, out rows))
            {
                throw new FaultException("Proveedor desconocido: " + name);
            }
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Print("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            string text = Delta is byte[] ? Encoding.UTF8.GetString((byte[])Delta) : Convert.ToString(Delta);
            lock (providers)
            {
                if (!providers.ContainsKey(ProviderName))
                {
                    providers[ProviderName] = new List<string>();
                }
                providers[ProviderName].AddRange(text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Print("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            lock (providers)
            {
                List<string> rows = Rows(ProviderName);
                string[] records = (Count < 0 ? rows : rows.Take(Count)).ToArray();
                RecsOut = records.Length;
                return Encoding.UTF8.GetBytes(string.Join("\n", records));
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Print("AS_DataRequest", ProviderName, Data);
            return string.Join("\n", Data);
        }

        public object AS_GetProviderNames()
        {
            Print("AS_GetProviderNames");
            lock (providers)
            {
                return string.Join("\n", providers.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Print("AS_GetParams", ProviderName, OwnerData);
            lock (providers)
            {
                return Rows(ProviderName).Count;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Print("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Print("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            Params = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Print("ProgramLogin", (object)pDataIN);
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pDataOUT = null;
                pStError = "Usuario requerido";
                return 1;
            }
            pDataOUT = new object[] { pDataIN[0], Interlocked.Increment(ref logins) };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Print("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Print("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Print("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Print("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Print("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Print("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Print("EjecutarSQL", (object)pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }
}
