/*
 * Bridges a COM client to a sessionful WCF service. Each COM-visible method forwards its arguments
 * over one shared channel and maps results and errors back into COM terms. Loose object arguments
 * become object[], with DBNull often sent as a one-element array holding an empty string, and WCF
 * exceptions are rethrown as COMException. Set_Appserver must run first to open the channel, and
 * ProgramLogin records its input so a lost connection can be rebuilt. Some methods reconnect and
 * retry once on communication errors, others only report them, and Dispose closes or aborts the
 * channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using Midas;
using KactusDiscovery;
using System.Windows.Forms;
using KNmPasupBD.ServiceReference;
using System.ServiceModel.Channels;

namespace KNmPasupBD
{
    /// <summary>
    /// COM clients create this class by its ProgId. AutoDual exposes every public member, including
    /// the IAppServer ones, through a dual interface.
    /// </summary>
    [Guid("39E87372-E46D-4784-A95E-E3E287E7365E")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmPasupBD.KNmPasup")]
    public class KNmPasup:IKNmPasup, IAppServer, IDisposable
    {
        /// <summary>
        /// The one channel every forwarding method uses. It is null until Set_Appserver runs and is
        /// replaced on each reconnect.
        /// </summary>
        private IKNmPasupWCF com;
        /// <summary>
        /// Spanish text telling the user the inactivity time was exceeded and asking them to sign
        /// in again. It is appended to the exception type name when an error is reported instead of
        /// retried.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Last input passed to ProgramLogin, kept so InicializaServer can log in again on a new
        /// channel. It is null until ProgramLogin is first called.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the outputs of the replayed login. g_Txterror supplies the COMException text
        /// when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Endpoint kept so a reconnect targets the same server and port.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        public KNmPasup()
        {
        }

        /// <summary>
        /// Rebuilds the connection after a failure. It opens a new channel to the stored endpoint,
        /// then sends ProgramLogin again with the saved input, because the session-required
        /// contract makes each new channel a new session.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            // Only a result of 1 throws here. ProgramLogin turns its own communication errors and
            // timeouts into 0, so those do not stop the caller's retry.
            if(ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }
        /// <summary>
        /// Stores the endpoint before building the wrapper so a later reconnect can reuse it.
        /// InicializaServer calls this method itself, rewriting the same values.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;

            var wrapper = new ServiceWrapper<IKNmPasupWCF>(servidor, puerto);

            // The previous channel, often faulted after a lost connection, is aborted so channels
            // do not pile up over the session.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // From here on every method uses the new channel. The previous session is not carried
            // over, which is why InicializaServer logs in again after this call.
            com = wrapper.Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #region "AppServer"

        /// <summary>
        /// Applies a delta on the service and retries once after a reconnect on communication
        /// errors or timeouts.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // COM interop marshals DBNull.Value as a Null variant, whereas a null reference
                // would reach the COM client as Empty.
                if (retorno == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return retorno;
                }
            }
            catch (System.ServiceModel.FaultException exc)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // above the next one. A fault raised by the service keeps its message and never
                // triggers a reconnect.
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs inside this catch clause, so if it throws again, that exception
                // leaves the method directly instead of passing through the clauses below.
                InicializaServer();
                object retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retorno == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return retorno;
                }
            }
            catch (TimeoutException)
            {
                // TimeoutException is not a CommunicationException, so it needs its own clause to
                // get the same reconnect and retry.
                InicializaServer();
                object retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if(retorno == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return retorno;
                }
            }
            catch (Exception exc)
            {
                // Any other exception becomes a COMException whose text is the full type name
                // followed directly by the message.
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Normalizes the arguments, fetches records, and retries once after a reconnect on
        /// communication errors or timeouts.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull becomes an empty string, which the next check wraps, so the service receives
            // a one-element array holding an empty string.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] Params_ayuda;
            // An object[] is sent as it is, and any other value is wrapped. For example, Params =
            // 5 is sent as a one-element array holding 5.
            if (Params is object[] && !(Params is DBNull))
            {
                Params_ayuda = (object[])Params;
            }
            else
            {
                Params_ayuda = new object[1];
                Params_ayuda[0] = Params;
            }
            try
            {
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_ayuda, ref OwnerData);
                // The caller's Params always comes back as an empty string. The array returned by
                // reference in Params_ayuda is not copied back.
                Params = "";
                return retorno;
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_ayuda, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_ayuda, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Sends a data request. Communication errors get one reconnect and retry, while timeouts
        /// are reported with the inactivity message.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            
            object[] Data_ayuda;
            // Any value that is not DBNull must be an object[] or null. The cast runs before the
            // try, so an InvalidCastException reaches the COM caller unwrapped.
            if (!(Data is DBNull))
            {
                Data_ayuda = (object[])Data;
            }    
            else
            {
                Data_ayuda = new object[1];
                Data_ayuda[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, Data_ayuda);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Data_ayuda);
            }
            catch (TimeoutException tOe)
            {
                
                // A timeout is not retried here. The COM client gets the exception type name
                // joined directly to the inactivity message.
                throw new System.Runtime.InteropServices.COMException(tOe.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Uses the same error mapping as AS_DataRequest.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException tOe)
            {
                throw new System.Runtime.InteropServices.COMException(tOe.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// OwnerData goes to the service by reference, with the same error mapping as
        /// AS_DataRequest.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName,ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exc)
                {
                    throw new System.Runtime.InteropServices.COMException(exc.Message);
                }
            catch (CommunicationException)
                {
                    InicializaServer();
                    return com.AS_GetParams(ProviderName, ref OwnerData);
                }
            catch (TimeoutException tOe)
                {
                    throw new System.Runtime.InteropServices.COMException(tOe.GetType().FullName + Message);
                }
            catch (Exception exc)
                {
                    throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
                }
            
        }

        /// <summary>
        /// Row and RequestType pass through unchanged, with the same error mapping as
        /// AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException tOe)
            {
                throw new System.Runtime.InteropServices.COMException(tOe.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Unlike the other IAppServer members, this one never reconnects. Communication errors
        /// keep their own message, and timeouts get the inactivity message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.Message);
            }
            catch (TimeoutException tOe)
            {
                throw new System.Runtime.InteropServices.COMException(tOe.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        #endregion

        #region "Custom Methods"

        /// <summary>
        /// Logs in on the current channel and returns the service's integer result unchanged.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so the input is kept for replay even if this login fails
                // or throws.
                g_data_in = p_data_in;
                object[] data_out;
                // A p_data_in that is not an object[] throws InvalidCastException here, which the
                // last clause reports with its message only.
                int res = com.ProgramLogin((object[])p_data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return res;
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException ce)
            {
                // Communication errors and timeouts do not throw. The method returns 0, sets
                // p_data_out to a boxed 0, and passes the exception message out as the error text.
                p_data_out = 0;
                p_txtError = ce.Message;
                return 0;
            }
            catch (TimeoutException tOe)
            {
                p_data_out = 0;
                p_txtError = tOe.Message;
                return 0;
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
        }

        /// <summary>
        /// Runs the service's generic operation without any retry. Communication errors and
        /// timeouts are both reported with the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataIN_ayuda;
            // DBNull is sent as a one-element array holding an empty string. Any other value must
            // be an object[] or null, or the cast throws outside the try.
            if (pDataIN is DBNull)
            {
                pDataIN_ayuda = new object[1];
                pDataIN_ayuda[0] = "";
            }
            else
            {
                pDataIN_ayuda = (object[])pDataIN;
            }
            try
            {
                object[] data_out;
                int res = com.Generic(pDataIN_ayuda, out data_out);
                pDataOUT = data_out;
                return res;

            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + Message);
            }
            catch (TimeoutException tOe)
            {
                throw new System.Runtime.InteropServices.COMException(tOe.GetType().FullName + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + exc.Message);
            }
        }

        /// <summary>
        /// Returns the service's date and time. From here on, errors are not retried, and their
        /// texts separate the type name from the message with two spaces.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tOe)
            {
                throw new System.Runtime.InteropServices.COMException(tOe.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tOe)
            {
                throw new System.Runtime.InteropServices.COMException(tOe.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Sends an array and three strings, and hands the returned object[] back through the
        /// object out parameter.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOUT_temp;
                // A pArrPrograma that is not an object[] throws inside the try and is reported as
                // a COMException naming InvalidCastException.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUT_temp);
                pDataOUT = pDataOUT_temp;

            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tOe)
            {
                throw new System.Runtime.InteropServices.COMException(tOe.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged. A non-array input is reported like any
        /// other exception.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);

            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tOe)
            {
                throw new System.Runtime.InteropServices.COMException(tOe.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Uses the same conversion and error mapping as GenerarRMT, but returns no result.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);

            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException ce)
            {
                throw new System.Runtime.InteropServices.COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tOe)
            {
                throw new System.Runtime.InteropServices.COMException(tOe.GetType().FullName + "  " + Message);
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        /// <summary>
        /// Reconnects and retries once on communication errors and timeouts.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataOUT_temp;
                // A pDataIN that is not an object[] throws InvalidCastException here, which the
                // last clause reports as a COMException.
                int retorno = com.EjecutarSQL((object[])pDataIN, out pDataOUT_temp, out pStError);
                pDataOUT = pDataOUT_temp;
                return retorno;

            }
            catch (System.ServiceModel.FaultException exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.Message);
            }
            catch (CommunicationException)
            {
                // As in AS_ApplyUpdates, the retry sits inside the catch clause, so a second
                // failure leaves the method as thrown.
                InicializaServer();
                object[] pDataOUT_temp;
                int retorno = com.EjecutarSQL((object[])pDataIN, out pDataOUT_temp, out pStError);
                pDataOUT = pDataOUT_temp;
                return retorno;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] pDataOUT_temp;
                int retorno = com.EjecutarSQL((object[])pDataIN, out pDataOUT_temp, out pStError);
                pDataOUT = pDataOUT_temp;
                return retorno;
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }

        #endregion

        #region "Dispose"

        /// <summary>
        /// Releases the channel, and does nothing if Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted because Close on a faulted WCF channel throws. A
                // healthy channel is closed gracefully.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
        #endregion
    }
}
