/*
 * Exposes a remote service to COM clients: every public method forwards its arguments to a WCF
 * channel typed by IKNmTipnoWCF and hands back the result. Set_Appserver must run first, because
 * it builds the channel that every other call uses. ProgramLogin should run next: the service
 * contract requires a session, and ProgramLogin stores the login input for later reconnects. When
 * some calls hit a CommunicationException or TimeoutException, they rebuild the channel, log in
 * again from the stored values and retry once. Every other failure is rethrown as a COMException,
 * so the COM caller sees an HRESULT failure instead of a .NET exception type.
 */
using Midas;

using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmTipnoBD.ServiceReference;

namespace KNmTipnoBD
{
    /// <summary>
    /// COM interface for the operations that IAppServer does not cover. The Guid fixes the
    /// interface ID that registered COM clients bind to, so changing it breaks those clients until
    /// they are rebuilt.
    /// </summary>
    [Guid("3B2D0BAD-C02A-4927-93FE-D46B75436C4F")]
    [ComVisible(true)]
    public interface IAppBridge
    {

        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }

    /// <summary>
    /// AutoDual generates a dual class interface, so late-bound and early-bound COM callers can
    /// both reach every public method. COM clients create the object through the ProgId.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("3882665C-890F-4898-941D-9BC40D72CD24")]
    [ProgId("KNmTipnoBD.KNmTipno")]
    [ComVisible(true)]
    public class KNmTipno : IAppServer, IAppBridge, IDisposable
    {

        /// <summary>
        /// The proxy for the WCF service, assigned only by Set_Appserver. Before that call it is
        /// null, and each forwarding method fails through its general catch with a
        /// NullReferenceException wrapped in a COMException.
        /// </summary>
        private IKNmTipnoWCF com;
        /// <summary>
        /// The last login input given to ProgramLogin, kept so InicializaServer can repeat the same
        /// login on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These receive the outputs of a re-login. Only g_Txterror is read, and only when the
        /// re-login fails.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The two values from the last Set_Appserver call, kept so InicializaServer can rebuild an
        /// identical channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// User-facing text (inactivity limit exceeded, please log in again), appended to the
        /// exception type name when a call fails for connection or time reasons and is not retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KNmTipno()
        {

        }

        /// <summary>
        /// Rebuilds the session after a connection failure: it creates a new channel from the
        /// stored values and logs in again with the stored input. Because the contract requires a
        /// session, a fresh channel has no login, so the order of the two steps matters.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_valueA, g_valueB);
            // A result of 1 counts as a failed login and aborts the retry with the server's error
            // text. ProgramLogin returns 0 when the login call itself hits a connection or timeout
            // error, so in that case no exception is thrown here and the caller goes ahead with
            // its retry.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        /// <summary>
        /// Forwards a delta of changes to the named provider and returns the server's result. On a
        /// CommunicationException or a TimeoutException it reconnects and sends the same arguments
        /// once more.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop marshals as a Null variant
                // rather than an Empty one.
                if (result == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so its catch clause must
                // come first; the compiler rejects the reverse order. A fault is an error reported
                // by the server, so it is passed on without any retry.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The reconnect and retry run inside the catch block. Any exception they raise
                // leaves this method directly and is not converted by the later catch clauses.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                // The exception's full type name comes directly before its message, with no
                // separator between them.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }



        }

        /// <summary>
        /// Normalises the COM arguments into the array shape the contract expects, then fetches
        /// records from the named provider. Connection and timeout failures get one retry after a
        /// reconnect.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] param;
            if (CommandText == null)
                CommandText = "";
            // A DBNull parameter set first becomes an empty string, which the next step wraps. For
            // example, Params = DBNull gives param = [""], while Params = [5, "x"] passes through
            // unchanged.
            if (Params is System.DBNull)
                Params = "";
            if (!(Params is System.DBNull) && (Params is object[]))
                param = (object[])Params;
            else
            {
                param = new object[1];
                param[0] = Params;
            }
            try
            {
                object lobj_var = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                // The caller's Params is set to an empty string after every successful call.
                // Anything the server wrote back into param is not returned to the caller.
                Params = "";
                return lobj_var;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The retry reuses the array built before the first attempt.
                InicializaServer();
                object lobj_var = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = "";
                return lobj_var;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object lobj_var = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = "";
                return lobj_var;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Sends a custom data request to the named provider. A DBNull argument is replaced by a
        /// one-element array holding an empty string.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] param;
            // This cast runs before the try block. A Data value that is neither DBNull nor an
            // object array therefore raises an InvalidCastException that reaches the caller
            // unwrapped.
            if (!(Data is System.DBNull))
                param = (object[])Data;

            else
            {
                param = new object[1];
                param[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, param);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, param);
            }
            catch (System.TimeoutException ex)
            {
                // A timeout here gets no retry and is reported with the inactivity text. Only a
                // CommunicationException triggers the reconnect.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Same pattern as AS_DataRequest: a retry after a CommunicationException, and a timeout
        /// reported with the inactivity text.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }


        }

        /// <summary>
        /// Fetches the parameters of the named provider, with the same retry rules as
        /// AS_GetProviderNames.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Forwards a row request to the named provider, with the same retry rules as
        /// AS_GetProviderNames.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Never retried. A CommunicationException is reported with its own message, and a timeout
        /// with the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Records the connection values before building the channel, so a later InicializaServer
        /// can repeat exactly this setup.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            com = new ServiceWrapper<IKNmTipnoWCF>(valueA, valueB).Channel;
        }

        /// <summary>
        /// Logs in over the current channel and stores the input for later reconnects. The input
        /// must be an object array; any other value ends in the general catch as a COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so even a failed attempt replaces the input that later
                // reconnects will use.
                g_data_in = p_data_in;
                object[] param1 = (object[])p_data_in;
                object[] param2;
                int valor = com.ProgramLogin(param1, out param2, out p_txtError);
                p_data_out = param2;
                return valor;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Connection and timeout failures do not throw here. The method returns 0 with the
                // error text in p_txtError and a boxed 0 in p_data_out, and InicializaServer does
                // not treat 0 as a failure.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// Generic request: a DBNull input becomes [""], and any other input must be an object
        /// array. The cast runs outside the try block, so a wrong type reaches the caller as an
        /// InvalidCastException. Connection failures are never retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] param;
            if (pDataIN is System.DBNull)
            {
                param = new object[1];
                param[0] = "";
            }
            else
                param = (object[])pDataIN;
            try
            {
                object[] param2;
                int valor = com.Generic(param, out param2);
                pDataOUT = param2;
                return valor;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Both connection errors and timeouts are reported with the inactivity text rather
                // than their own message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Returns the server's date and time. From here to AsignaEmpresa, no method retries;
        /// connection errors and timeouts are reported with the type name, two spaces and the
        /// inactivity text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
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
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the program array and user data, and returns the server's output array through
        /// pDataOUT. The input must be an object array.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] param = (object[])pArrPrograma;
                object[] param1;
                com.BuscarPathProgramaArreglo(param, pStParams, pStTipUsua, pStCodUsua, out param1);
                pDataOUT = param1;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        /// <summary>
        /// Passes the input array to the server and returns its integer result unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] param = (object[])pDataIN;

                return com.GenerarRMT(param);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the input array to the server, which returns nothing.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] param = (object[])pDataIN;
                com.AsignaEmpresa(param);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the server's SQL operation and returns its integer result, the output array and the
        /// error text. Like AS_ApplyUpdates, it retries once after a reconnect on connection errors
        /// and on timeouts.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] param = (object[])pDataIN;
                object[] param1;
                int valor = com.EjecutarSQL(param, out param1, out pStError);
                pDataOUT = param1;
                return valor;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The input is cast again because the variables from the try block are not in
                // scope inside the catch.
                object[] param = (object[])pDataIN;
                object[] param1;
                int valor = com.EjecutarSQL(param, out param1, out pStError);
                pDataOUT = param1;
                return valor;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object[] param = (object[])pDataIN;
                object[] param1;
                int valor = com.EjecutarSQL(param, out param1, out pStError);
                pDataOUT = param1;
                return valor;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Closes the channel if one was created. A faulted channel is aborted instead, because
        /// Close on a faulted WCF channel throws.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                // The proxy is cast to IClientChannel to reach its state and its Close and Abort
                // methods; this assumes the wrapper returns a standard WCF channel proxy.
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }

    }
}
