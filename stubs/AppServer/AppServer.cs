// Stand-in for the application server behind ServiceReference.IKNmIdaneWCF, which this project
// does not have. It only makes plain answers from each call's arguments and the session's state
// (its user, its company and the providers it asked for), so that a caller can see what reached it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using KNmIdaneBD.ServiceReference;

namespace AppServerStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKNmIdaneWCF
    {
        string user, company;
        readonly List<string> providers = new List<string>();

        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKNmIdaneWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/KNmIdane");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8733;
            var host = Open(port);
            Console.WriteLine("Stand-in server listening on net.tcp://localhost:{0}/KNmIdane; Enter stops it", port);
            Console.ReadLine();
            host.Close();
        }

        static string Required(object value, string name)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(text))
                throw new FaultException("The " + name + " is empty");
            return text;
        }

        static string Describe(object value)
        {
            if (value == null) return "null";
            if (value is string) return "\"" + value + "\"";
            if (value is byte[]) return "bytes:" + BitConverter.ToString((byte[])value);
            if (value is DateTime) return ((DateTime)value).ToString("o");
            if (value is object[]) return "{" + string.Join(", ", ((object[])value).Select(Describe)) + "}";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Checks the login and the provider, and tells back the call with its arguments.</summary>
        string Answer(string provider, string operation, params object[] args)
        {
            if (user == null)
                throw new FaultException("The session is not logged in: call ProgramLogin first");
            if (provider != null && !providers.Contains(Required(provider, "provider name")))
                providers.Add(provider);
            return operation + Describe(args) + " for " + user + "@" + company;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            OwnerData = Answer(ProviderName, "AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string answer = Answer(ProviderName, "AS_GetRecords", ProviderName, CommandText, Params);
            RecsOut = Params.Length;
            OwnerData = Describe(OwnerData) + " -> " + Count + "/" + Options;
            return answer;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Answer(ProviderName, "AS_DataRequest", ProviderName, Data);
        }

        public object AS_GetProviderNames()
        {
            Answer(null, "AS_GetProviderNames");
            return string.Join(";", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Answer(ProviderName, "AS_GetParams", ProviderName, OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            OwnerData = Describe(OwnerData) + " -> " + RequestType;
            return Answer(ProviderName, "AS_RowRequest", ProviderName, Row, RequestType);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = Answer(ProviderName, "AS_Execute", ProviderName, Required(CommandText, "command text"), Params);
            OwnerData = Describe(OwnerData) + " -> executed";
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = Convert.ToString(pDataIN.ElementAtOrDefault(0));
            string password = Convert.ToString(pDataIN.ElementAtOrDefault(1));
            if (name == "" || password == "")
            {
                pDataOUT = null;
                pStError = "Login refused for user \"" + name + "\": the user or the password is empty";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user, DateTime.Now };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Answer(null, "Generic", (object)pDataIN) };
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Answer(null, "ActualizarSalidas", Required(pStCodProg, "program code"));
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Answer(null, "BuscarPathProgramaArreglo");
            pDataOUT = pArrPrograma.Select(code => (object)string.Format("/{0}/{1}/{2}/{3}?{4}",
                company, pStTipUsua, pStCodUsua, Required(code, "program code"), pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Answer(null, "GenerarRMT");
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Answer(null, "AsignaEmpresa");
            company = Required(pDataIN.ElementAtOrDefault(0), "company");
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Answer(null, "EjecutarSQL");
            pDataOUT = new object[] { Required(pDataIN.ElementAtOrDefault(0), "SQL text"), user, company };
            pStError = "";
            return 0;
        }
    }
}
