/*
 * Exposes a remote gateway service to COM clients. GatewayClient forwards each COM call, including
 * the AS_ data-provider calls of Midas.IAppServer, to a WCF channel typed as IGatewayService, and
 * turns the failures it catches into COMException. Set_Appserver must run first: it stores host
 * and port and creates the channel that the other methods use, and ProgramLogin then saves its
 * input for later replay. When AS_ApplyUpdates, AS_GetRecords, AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams, AS_RowRequest or EjecutarSQL fails with a
 * CommunicationException, InicializaServer rebuilds the channel from those saved values, logs in
 * again, and the call is made once more. The remaining methods report such failures with the fixed
 * re-login message instead.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using RemoteGateway.ServiceReference;


namespace RemoteGateway
{    
    /// <summary>
    /// COM-visible contract for the gateway calls other than the AS_ ones. COM clients bind to the
    /// fixed Guid and to the member order, so changing either breaks existing callers.
    /// </summary>
    [Guid("A85A5D39-D267-4C28-8431-538614A167FD"),
    ComVisible(true)]
    public interface IGatewayClient
    {
        void  Set_Appserver(string valueA, string valueB);
        int ProgramLogin(Object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual publishes all public members, including the IAppServer ones, through a generated
    /// dual class interface, and the ProgId lets COM clients create the class by name.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual), 
    Guid("1862A724-AE31-4D84-9B67-B72B65661515"), 
    ComVisible(true), 
    ProgId("RemoteGateway.GatewayClient")]
    public class GatewayClient : IGatewayClient , IDisposable, Midas.IAppServer
    {
        /// <summary>
        /// Null until Set_Appserver runs. Any earlier call throws a NullReferenceException, which
        /// the catch-all blocks turn into a COMException.
        /// </summary>
        private IGatewayService com;        
        /// <summary>
        /// Appended after the exception type name whenever a timeout is reported, and in the
        /// non-AS_ methods a communication failure as well.
        /// </summary>
        private string LogInAgainMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Login input saved by ProgramLogin and replayed by InicializaServer after a lost
        /// connection. g_data_out and g_Txterror only receive the results of that replay.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused by InicializaServer to rebuild
        /// the channel.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// COM activation through the ProgId needs a public parameterless constructor. No channel
        /// exists until Set_Appserver is called.
        /// </summary>
        public GatewayClient(){}

        /// <summary>
        /// Opens a new channel with the saved host and port, then repeats the saved login. Only a
        /// login result of 1 throws. ProgramLogin returns 0 when the login call itself cannot reach
        /// the server, so no exception is raised here, and the caller's repeated call meets that
        /// network failure on its own.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port); 
            if (ProgramLogin(g_data_in,out g_data_out, out g_Txterror) == 1)
                  throw new COMException(g_Txterror);
        }

        /// <summary>
        /// The address is stored before the channel is built, so InicializaServer always reconnects
        /// to the most recent host and port.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;        
            // The old channel is aborted before it is replaced, so its session is not left open.
            // This also runs on every reconnect made by InicializaServer.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IGatewayService>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch must stay first.
            // That way a fault reported by the server is passed on as its message and never
            // triggers a reconnect.
            try
            {
                 object rst = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                 // The caller never receives null: an empty result comes back as DBNull.Value.
                 if (rst == null)
                     return DBNull.Value;
                 return rst;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The repeated call sits inside the catch block, so if it fails too, the exception
                // reaches the COM caller as it is, not as a COMException. The same holds for every
                // reconnect below.
                InicializaServer();
                object rst = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (rst == null)
                    return DBNull.Value;
                return rst;
            }
            catch (TimeoutException ex)
            {
                // The server may have applied the delta already, so it is not sent again.
                throw new COMException(ex.GetType().FullName + LogInAgainMessage);
            }
            catch (Exception ex)
            {
                // The message is the full type name followed directly by the text, with no
                // separator, for example "System.InvalidCastException" then the exception message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // A DBNull Params becomes "". Any non-array value is then wrapped, so DBNull ends up
            // as the one-element array {""}, while an object[] is sent unchanged.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] arr;

            if (Params is object[])
                arr = (object[])Params;
            else
            {
                arr = new object[1];
                arr[0] = Params;
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                // Whatever the service writes back into arr is not returned to the caller. Params
                // is reset to "" after every completed call, including the repeated ones.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                // Unlike the other AS_ methods, a timeout here also leads to a reconnect and one
                // repeated read.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arr;

            // A non-DBNull Data must be an object[]. The cast sits before the try, so any other
            // type raises an InvalidCastException that is not turned into a COMException. DBNull
            // is sent as {""}.
            if (!(Data is DBNull))
                arr = (object[])Data;
            else
            {
                arr = new object[1];
                arr[0] = "";
            }
        
            try
            {
                return com.AS_DataRequest(ProviderName, arr);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arr);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + LogInAgainMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();   
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + LogInAgainMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + LogInAgainMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + LogInAgainMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void AS_Execute(string ProviderName, String CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);                
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + LogInAgainMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        public int ProgramLogin(Object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call, so even a failed login replaces the input that later
                // reconnects replay.
                g_data_in = p_data_in;
                // The cast is inside the try, so non-array input ends in the last catch as a
                // COMException.
                object[] arr = (object[])p_data_in;   
                object[] oArr;
                int result = com.ProgramLogin(arr, out oArr, out p_txtError);
                p_data_out = oArr;
                return result;
            }
            catch(FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch(CommunicationException ex)
            {
                // A network failure or timeout does not throw here. The method returns 0 with
                // p_data_out set to the boxed integer 0 and the exception text in p_txtError.
                // Server faults and all other errors still throw.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch(TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch(Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arr;

            // DBNull input becomes {""}. Any other input must be an object[], and as in
            // AS_DataRequest the cast runs outside the try.
            if (pDataIN is DBNull)
            {
                arr = new object[]{""};
            }
            else
                arr = (object[])pDataIN;               
            
            try
            {
                object[] oArr;
                int result = com.Generic(arr, out oArr);
                pDataOUT = oArr;
                return result;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch( CommunicationException ex )
            {
                // Generic never reconnects. A lost connection is reported like a timeout: the type
                // name followed directly by the re-login message.
                throw new COMException(ex.GetType().FullName + LogInAgainMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + LogInAgainMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // From this method on, messages put two spaces between the type name and the text.
                throw new COMException(ex.GetType().FullName + "  " + LogInAgainMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + LogInAgainMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + LogInAgainMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + LogInAgainMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams,
            string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // Here the cast is inside the try, so non-array input reaches the caller as a
                // COMException carrying the InvalidCastException type name.
                object[] arr = (object[])pArrPrograma;
                object[] oArr;
                com.BuscarPathProgramaArreglo(arr, pStParams, pStTipUsua, pStCodUsua, out oArr );
                pDataOUT = oArr;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + LogInAgainMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + LogInAgainMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arr = (object[])pDataIN;
                return com.GenerarRMT(arr);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + LogInAgainMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + LogInAgainMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arr = (object[])pDataIN;
                com.AsignaEmpresa(arr);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + LogInAgainMessage);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + LogInAgainMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arr = (object[])pDataIN;
                object[] oArr;
                int rst = com.EjecutarSQL(arr, out oArr , out pStError);
                pDataOUT = oArr;
                return rst;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The input is cast again because arr from the try block is out of scope here. The
                // statement then runs once more on the new channel.
                InicializaServer();
                object[] arr = (object[])pDataIN;
                object[] oArr;
                int rst = com.EjecutarSQL(arr, out oArr, out pStError);
                pDataOUT = oArr;
                return rst;
            }
            catch (TimeoutException ex)
            {
                // The server may have run the statement already, so it is not run again.
                throw new COMException(ex.GetType().FullName + "  " + LogInAgainMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " +  ex.Message);
            }
        }

        /// <summary>
        /// A faulted WCF channel throws on Close, so it has to be aborted instead. This only covers
        /// the current channel; channels replaced by Set_Appserver are aborted there.
        /// </summary>
        public void Dispose()
        {                        
                // If Set_Appserver was never called there is no channel, and Dispose does nothing.
                if (com != null)
                {
                    if(((IClientChannel)com).State == CommunicationState.Faulted)
                    {
                        ((IClientChannel)com).Abort();
                    }
                    else
                    {
                        ((IClientChannel)com).Close();
                    }
                }             
        }

    }
}
