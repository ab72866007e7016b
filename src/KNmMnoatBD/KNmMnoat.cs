/*
 * Exposes a remote WCF service session to COM clients as an app-server object plus a set of
 * business calls, with each call forwarded to one channel held in `com`. `Set_Appserver` must run
 * first, because it builds that channel and stores the address it used. `ProgramLogin` stores its
 * input, so `InicializaServer` can later rebuild the channel and replay the login. Each method
 * converts COM variants such as `DBNull` and plain objects into the contract's `object[]`
 * parameters, and turns WCF exceptions into `COMException`. Some methods reconnect and retry once
 * after a lost connection or timeout, while the others only report the error. `Dispose` closes the
 * channel, or aborts it if it has faulted.
 */
namespace KNmMnoatBD
{
    using System;
    using System.Runtime.InteropServices;
    using KactusDiscovery;
    using KNmMnoatBD.ServiceReference;
    using System.ServiceModel;

    /// <summary>
    /// COM clients bind to this interface through its fixed GUID, so changing the GUID or the
    /// member signatures breaks callers that are already compiled against it.
    /// </summary>
    [Guid("4E0EC755-9940-4277-9EF3-505FD09D77B8"), ComVisible(true)]
    public interface IKNmMnoat
    {
        /// <summary>
        /// Must be called before any other member, since every other member uses the channel it
        /// creates.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Only a result of 1 is treated as a refused login by the reconnect logic in this class.
        /// </summary>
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
    /// `AutoDual` exposes the class's public methods to both early-bound and late-bound COM
    /// clients. The `ProgId` is the name such clients use to create the object.
    /// </summary>
    [Guid("747BF26B-5AC5-400C-AA45-465F037D8B85"), ProgId("KNmMnoatBD.KNmMnoat"), ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
    public class KNmMnoat : IKNmMnoat, Midas.IAppServer, IDisposable
    {

        /// <summary>
        /// User-facing text that is appended after the exception's type name when a call is
        /// reported as timed out or disconnected.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Forwards a delta to the server. A lost connection triggers a reconnect and a resend,
        /// while a timeout triggers a resend only when the connection failed early (see the
        /// existing note).
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, [In] object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            DateTime started = DateTime.Now;
            try
            {
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as `DBNull.Value` so the COM caller receives a null
                // variant.
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (FaultException exception)
            {
                // `FaultException` derives from `CommunicationException`, so this catch must stay
                // first. If it moved, server-side faults would be taken for broken connections and
                // trigger a reconnect.
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel and replays the stored login before the one retry. If that
                // login returns 1, a `COMException` is thrown instead of retrying.
                this.InicializaServer();
                // The retry sits outside the `try`, so any exception it raises reaches the COM
                // caller as the raw WCF exception rather than a `COMException`.
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (TimeoutException exception3)
            {
                // A timeout before the channel's operation timeout is a connection that was already gone, whose call the
                // server never had; one that took the whole time may come after the server applied the delta: not sent again.
                bool mayHaveRun = DateTime.Now - started >= ((IContextChannel)this.com).OperationTimeout;
                // The reconnect happens before the decision, so even when the error is thrown the
                // object is left holding a fresh, logged-in channel for the next call.
                this.InicializaServer();
                if (mayHaveRun)
                {
                    throw new COMException(exception3.GetType().FullName + this.Message);
                }
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (Exception exception2)
            {
                throw new COMException(exception2.GetType().FullName + exception2.Message);
            }
        }

        /// <summary>
        /// Normalises the COM arguments and fetches records. It reconnects and retries once on both
        /// a lost connection and a timeout.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null string becomes empty before it is sent to the service.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // `DBNull` becomes an empty string, which the next step then wraps as a one-element
            // array.
            if (Params is DBNull)
            {
                Params = "";
            }
            // The contract needs an array, so a scalar is wrapped. For example, `Params` = 5 is
            // sent as {5}, and `DBNull` is sent as {""}.
            object[] paramsArray = ((Params is object[]) && !(Params is DBNull)) ? ((object[]) Params) : new object[] { Params };
            try
            {
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramsArray, ref OwnerData);
                // The caller's `ref Params` always comes back as an empty string. Whatever the
                // server wrote into `paramsArray` is not copied back.
                Params = "";
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramsArray, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                // Unlike `AS_ApplyUpdates`, a timeout here retries without checking elapsed time.
                this.InicializaServer();
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramsArray, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception exception2)
            {
                throw new COMException(exception2.GetType().FullName + exception2.Message);
            }
        }


        /// <summary>
        /// Converts `Data` to the contract's array and forwards it. Only a lost connection is
        /// retried.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pDataIN;
            if (!(Data is DBNull))
            {
                // This cast runs before the `try`, so a non-array argument raises
                // `InvalidCastException` directly rather than a `COMException`.
                pDataIN = (object[]) Data;
            }
            else
            {
                pDataIN = new object[] { "" };
            }
            try
            {
                return this.com.AS_DataRequest(ProviderName, pDataIN);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_DataRequest(ProviderName, pDataIN);
            }
            catch (TimeoutException exception2)
            {
                // A timeout is not retried here. It is reported with the type name followed by
                // `Message`.
                throw new COMException(exception2.GetType().FullName + this.Message);
            }
            catch (Exception exception3)
            {
                throw new COMException(exception3.GetType().FullName + exception3.Message);
            }
        }

        /// <summary>
        /// Same pattern as the other app-server calls: a lost connection means one reconnect and
        /// retry, while a timeout is reported without a retry.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException exception2)
            {
                throw new COMException(exception2.GetType().FullName + this.Message);
            }
            catch (Exception exception3)
            {
                throw new COMException(exception3.GetType().FullName + exception3.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exception2)
            {
                throw new COMException(exception2.GetType().FullName + this.Message);
            }
            catch (Exception exception3)
            {
                throw new COMException(exception3.GetType().FullName + exception3.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, [In] object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exception2)
            {
                throw new COMException(exception2.GetType().FullName + this.Message);
            }
            catch (Exception exception3)
            {
                throw new COMException(exception3.GetType().FullName + exception3.Message);
            }
        }

        /// <summary>
        /// No retry on any error. A lost connection is converted directly to a `COMException`
        /// carrying its own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception5)
            {
                throw new COMException(exception5.Message);
            }
            catch (TimeoutException exception2)
            {
                throw new COMException(exception2.GetType().FullName + this.Message);
            }
            catch (Exception exception3)
            {
                throw new COMException(exception3.GetType().FullName + exception3.Message);
            }
        }

        /// <summary>
        /// Receives the error text from the login replayed by `InicializaServer`.
        /// </summary>
        private string g_Txterror;

        /// <summary>
        /// Login input stored by `ProgramLogin` and replayed on every reconnect.
        /// </summary>
        private object g_data_in;

        /// <summary>
        /// Receives the output of the replayed login. Nothing else in the class reads it.
        /// </summary>
        private object g_data_out;

        /// <summary>
        /// Address and service name stored by `Set_Appserver` so `InicializaServer` can build a new
        /// channel to the same endpoint.
        /// </summary>
        private string g_address;
        private string g_serviceName;

        /// <summary>
        /// Rebuilds the session by calling `Set_Appserver` and `ProgramLogin` again with the stored
        /// values. It relies on `ProgramLogin` having been called once, because otherwise
        /// `g_data_in` is null.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_address, g_serviceName);

            // `ProgramLogin` returns 0 rather than throwing when the connection or timeout fails.
            // In that case no exception is raised here, and the caller goes on to retry.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Channel to the remote service. It stays null until `Set_Appserver` runs, and it is
        /// replaced on every reconnect.
        /// </summary>
        private IKNmMnoatWCF com;

        /// <summary>
        /// COM creation through the `ProgId` needs a public parameterless constructor. The channel
        /// is created later, in `Set_Appserver`.
        /// </summary>
        public KNmMnoat()
        {
        }

        /// <summary>
        /// Stores the endpoint values first, so they are available to reconnects even if building
        /// the channel throws.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_address = valueA;
            g_serviceName = valueB;

            // The new channel replaces the current one without closing it.
            com = new ServiceWrapper<IKNmMnoatWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Logs in on the current channel. The input must be an `object[]`, or the cast throws and
        /// is reported as a `COMException`.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call so a later reconnect can replay the same login, even if
                // this attempt fails.
                g_data_in = p_data_in;
                object[] pDataOUT;

                int result = this.com.ProgramLogin((object[]) p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                // Connection and timeout failures return 0 with the error text rather than
                // throwing. `p_data_out` is set to the boxed integer 0 rather than an array.
                p_data_out = 0;
                p_txtError = exception2.Message;
                return 0;
            }
            catch (TimeoutException exception3)
            {
                p_data_out = 0;
                p_txtError = exception3.Message;
                return 0;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.Message);
            }
        }

        /// <summary>
        /// Forwards a general request. No error is retried, and both connection failures and
        /// timeouts are reported with `Message`.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataIN_wcf;

            // `DBNull` is sent as {""}. Any other value must already be an `object[]`, or the cast
            // throws outside the `try`.
            if (pDataIN is DBNull)
                pDataIN_wcf = new object[] { "" };
            else
                pDataIN_wcf = (object[])pDataIN;

            try
            {
                object[] pDataOUT_wcf;
                int result = this.com.Generic(pDataIN_wcf, out pDataOUT_wcf);
                pDataOUT = pDataOUT_wcf;
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                throw new COMException(exception2.GetType().FullName + this.Message);
            }
            catch (TimeoutException exception3)
            {
                throw new COMException(exception3.GetType().FullName + this.Message);
            }
            catch (Exception exception4)
            {
                throw new COMException(exception4.GetType().FullName + exception4.Message);
            }
        }

        /// <summary>
        /// Returns the server's date. It is never retried, and the error text separates the type
        /// name from the message with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                throw new COMException(exception2.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception3)
            {
                throw new COMException(exception3.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception4)
            {
                throw new COMException(exception4.GetType().FullName + "  " + exception4.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                throw new COMException(exception2.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception3)
            {
                throw new COMException(exception3.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception4)
            {
                throw new COMException(exception4.GetType().FullName + "  " + exception4.Message);
            }
        }

        /// <summary>
        /// The array cast sits inside the `try`, so a non-array argument surfaces as a
        /// `COMException` carrying its type name.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOUT_wcf;
                this.com.BuscarPathProgramaArreglo((object[]) pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUT_wcf);
                pDataOUT = pDataOUT_wcf;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                throw new COMException(exception2.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception3)
            {
                throw new COMException(exception3.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception4)
            {
                throw new COMException(exception4.GetType().FullName + "  " + exception4.Message);
            }
        }

        /// <summary>
        /// Returns the server's status code unchanged. Every failure is converted to a
        /// `COMException` without a retry.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return this.com.GenerarRMT((object[]) pDataIN);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                throw new COMException(exception2.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception3)
            {
                throw new COMException(exception3.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception4)
            {
                throw new COMException(exception4.GetType().FullName + "  " + exception4.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                this.com.AsignaEmpresa((object[]) pDataIN);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception2)
            {
                throw new COMException(exception2.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception3)
            {
                throw new COMException(exception3.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception4)
            {
                throw new COMException(exception4.GetType().FullName + "  " + exception4.Message);
            }
        }

        /// <summary>
        /// Runs a statement on the server. It reconnects and resends after a lost connection, but
        /// after a timeout it resends only if the channel's whole timeout had not elapsed.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            DateTime started = DateTime.Now;
            try
            {
                object[] pDataOUT_wcf;
                int result = this.com.EjecutarSQL((object[]) pDataIN, out pDataOUT_wcf, out pStError);

                pDataOUT = pDataOUT_wcf;
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // A thrown `CommunicationException` is taken to mean the statement never ran, so
                // it is sent again after the login is replayed.
                this.InicializaServer();

                object[] pDataOUT_wcf;
                int result = this.com.EjecutarSQL((object[]) pDataIN, out pDataOUT_wcf, out pStError);

                pDataOUT = pDataOUT_wcf;
                return result;
            }
            catch (TimeoutException exception3)
            {
                // As in AS_ApplyUpdates: after the channel's whole time the server may have run the statement.
                bool mayHaveRun = DateTime.Now - started >= ((IContextChannel)this.com).OperationTimeout;
                this.InicializaServer();
                if (mayHaveRun)
                {
                    throw new COMException(exception3.GetType().FullName + "  " + this.Message);
                }

                object[] pDataOUT_wcf;
                int result = this.com.EjecutarSQL((object[]) pDataIN, out pDataOUT_wcf, out pStError);
                pDataOUT = pDataOUT_wcf;
                return result;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }
        /// <summary>
        /// Releases the channel. It may be called before `Set_Appserver`, in which case there is
        /// nothing to release.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Calling `Close` on a faulted channel throws, so a faulted channel is aborted
                // instead.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                    return;
                }

                ((IClientChannel)com).Close();
            }
        }

    }
}
