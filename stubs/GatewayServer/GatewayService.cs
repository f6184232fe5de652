// Stand-in for the gateway server, which cannot be had here. It hosts the project's own contract
// at net.tcp://127.0.0.1:<port>/GatewayService and answers each call from its input, the session
// and an in-memory store of providers. Under Mono's WCF an object slot carries only strings,
// numbers or byte[], so the answers there are such values.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Threading;
using RemoteGateway.ServiceReference;

namespace GatewayServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class GatewayService : IGatewayService
    {
        // Shared by all sessions: it outlives a reconnect, not a restart.
        static readonly Dictionary<string, List<string>> Providers = new Dictionary<string, List<string>>();

        string user, company = "", salida = "";

        static void Main(string[] args)
        {
            var host = new ServiceHost(typeof(GatewayService));
            host.AddServiceEndpoint(typeof(IGatewayService), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + args[0] + "/GatewayService");
            host.Description.Behaviors.Add(new FaultReplies());
            host.Open();
            Console.WriteLine("GatewayServer listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        void CheckLogin()
        {
            if (user == null)
                throw new FaultException("Not logged in: call ProgramLogin first");
        }

        static string Text(object value)
        {
            return value is byte[] bytes ? Encoding.UTF8.GetString(bytes) : Convert.ToString(value);
        }

        List<string> Records(string provider)
        {
            CheckLogin();
            lock (Providers)
            {
                List<string> records;
                if (!Providers.TryGetValue(provider, out records))
                    throw new FaultException("Unknown provider: " + provider);
                return records.ToList();
            }
        }

        int Add(string provider, object record)
        {
            CheckLogin();
            lock (Providers)
            {
                List<string> records;
                if (!Providers.TryGetValue(provider, out records))
                    Providers[provider] = records = new List<string>();
                records.Add(Text(record));
                return records.Count;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            string name = pDataIN.Length > 0 ? Text(pDataIN[0]) : "";
            if (name == "" || pDataIN.Length < 2 || Text(pDataIN[1]) == "")
            {
                pStError = "User and password are required";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Add(ProviderName, Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string filter = Params.Length > 0 ? Text(Params[0]) : "";
            var found = Records(ProviderName).Where(r => r.Contains(filter)).Take(Count < 0 ? int.MaxValue : Count).ToList();
            RecsOut = found.Count;
            return string.Join("\n", found);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Records(ProviderName).Count + ":" + string.Join(",", Data.Select(Text));
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            lock (Providers)
                return string.Join(",", Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            OwnerData = ProviderName;
            return Records(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Records(ProviderName).FirstOrDefault(r => r.Contains(Text(Row))) ?? "";
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            OwnerData = Add(ProviderName, CommandText);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            salida = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(p => (object)(company + "/" + Text(p) + "?" + pStParams + "&" + pStTipUsua + "&" + pStCodUsua + "&" + salida)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = Text(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            string sql = pDataIN.Length > 0 ? Text(pDataIN[0]) : "";
            pDataOUT = new object[] { company, sql };
            pStError = sql == "" ? "Empty SQL" : "";
            return sql == "" ? -1 : 0;
        }
    }

    /// <summary>
    /// Mono sends a fault without RelatesTo, so a session client never matches it to its request.
    /// This builds the fault with the error's text and relates it to the request (there is none
    /// when Mono calls it for an error outside an operation).
    /// </summary>
    class FaultReplies : IServiceBehavior, IErrorHandler
    {
        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(this);
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Receiver", "http://www.w3.org/2003/05/soap-envelope"), error.Message),
                "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current?.IncomingMessageHeaders.MessageId;
        }

        public bool HandleError(Exception error) { return false; }
        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }
        public void Validate(ServiceDescription description, ServiceHostBase host) { }
    }
}
