/*
 * Exposes a COM-creatable object whose calls are forwarded to a session-based WCF service through
 * the channel held in com. A caller sets the endpoint with Set_Appserver and then logs in with
 * ProgramLogin. ProgramLogin keeps its input so that InicializaServer can rebuild the channel and
 * log in again with the same host, port and data. Some methods catch a dropped connection,
 * reconnect that way and repeat the call once. The rest report failures as a COMException, or in
 * ProgramLogin's case as a return code of 1. Dispose ends the channel, closing it or aborting it
 * if it has faulted.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using System.ServiceModel;
using KNmPaichBD.ServiceReference;
using KactusDiscovery;

namespace KNmPaichBD
{
    /// <summary>
    /// The fixed Guid and ComVisible give COM clients a stable interface identity, so changing the
    /// Guid or reordering members changes the interface that existing clients were built against.
    /// </summary>
    [Guid("61C6C80A-33B5-48D2-A296-AF4651BFB169")]
    [ComVisible(true)]
    public interface IKNmPaich
    {
        void Set_Appserver(string host, string port);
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
    /// AutoDual also publishes a class interface built from every public member, so COM clients can
    /// reach the IAppServer methods through it as well. The ProgId is the name used to create the
    /// object.
    /// </summary>
    [Guid("A412B451-1657-4AB9-B84E-E87942C17C39")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmPaichBD.KNmPaich")]
    public class KNmPaich : IKNmPaich, IAppServer, IDisposable
    {

        /// <summary>
        /// Null until Set_Appserver runs and replaced each time it runs again, so every forwarding
        /// method needs Set_Appserver to have been called first.
        /// </summary>
        private IKNmPaichWCF com;
        /// <summary>
        /// Login input remembered by ProgramLogin so that InicializaServer can send it again after
        /// a reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// This field and g_Txterror only receive the outputs of that re-login, and g_Txterror
        /// becomes the COMException text when the re-login fails.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint remembered by Set_Appserver so that InicializaServer can rebuild the channel
        /// against the same host and port.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Appended straight after an exception type name, for example "System.TimeoutException"
        /// followed by this text. The AS_ methods and Generic join the two with no separator, and
        /// the methods after Generic insert two spaces.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM activation through the ProgId needs this public parameterless constructor, and the
        /// channel stays null until Set_Appserver is called.
        /// </summary>
        public KNmPaich()
        {
        }

        /// <summary>
        /// Set_Appserver aborts the current channel and builds a new one on the stored endpoint,
        /// and then ProgramLogin replays g_data_in on it. ProgramLogin returns 1 for a
        /// communication or timeout failure, so a reconnect that cannot reach the server surfaces
        /// here as a COMException carrying that error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // Abort tears the previous channel down at once, without a graceful close, so an old
            // channel that has already faulted does not throw here.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new ServiceWrapper<IKNmPaichWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object ret;

            try
            {
                ret=com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value, which COM receives as a null variant
                // rather than an empty one.
                if (ret == null)
                    ret = DBNull.Value;

                return ret;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so this handler must come
                // first. A fault reported by the service is passed to the caller rather than
                // triggering a reconnect.
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A broken connection gets one reconnect and one repeat of the call. If the repeat
                // throws, that exception is not caught by this try and leaves the method as it is.
                InicializaServer();
                ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret == null)
                    ret = DBNull.Value;

                return ret;
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service always gets a string for the command text, with null becoming "".
            if (CommandText == null)
                CommandText = "";

            if (Params is DBNull)
                Params = "";

            object[] pDataIN;
            // The contract takes object[], so a single value is wrapped in an array; for example,
            // a DBNull Params ends up as a one-element array holding "". An array is passed
            // through as it is.
            if (Params is object[])
                pDataIN = (object[])Params;
            else
            {
                pDataIN = new object[1];
                pDataIN[0] = Params;
            }

            try
            {
                object aDataOut = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataIN, ref OwnerData);
                // Params is reset to "" after the call, so the caller's ref argument gets an empty
                // string, and any values the service wrote back into pDataIN are dropped.
                Params = "";
                return aDataOut;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                object aDataOut = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataIN, ref OwnerData);
                Params = "";
                return aDataOut;
            }
            catch (TimeoutException e)
            {
                // Only this method treats a timeout like a dropped connection: it reconnects and
                // repeats the call once.
                InicializaServer();
                object aDataOut = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pDataIN, ref OwnerData);
                Params = "";
                return aDataOut;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pDataIN;
            // Any value other than DBNull is cast to object[] outside the try, so a non-array
            // value leaves as an InvalidCastException rather than a COMException. DBNull becomes a
            // one-element array holding "".
            if (!(Data is DBNull))
                pDataIN = (object[])Data;
            else
            {
                pDataIN = new object[1];
                pDataIN[0] = "";
            }
            try
            { return com.AS_DataRequest(ProviderName, pDataIN); }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, pDataIN);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Follows the AS_ApplyUpdates pattern: faults become a COMException, a dropped connection
        /// is retried once after InicializaServer, and a timeout gets the fixed Message text.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// OwnerData goes by reference both times, so after a retry the caller sees what the second
        /// call wrote into it.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Unlike the other AS_ methods, a dropped connection is not retried here, and its
                // message is passed on as a COMException.
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, so later reconnects replay it even if this
                // login fails.
                g_data_in = p_data_in;
                // The cast sits inside the try, so a non-array input is caught by the last handler
                // and reported as a COMException.
                int respuesta = com.ProgramLogin((object[])p_data_in, out var pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return respuesta;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Connection and timeout failures come back as return code 1 with the error text
                // and a boxed 0 as output, not as exceptions. InicializaServer depends on that
                // code to detect a failed re-login.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] datoIN;
            // DBNull becomes a one-element array holding "". Any other non-array value makes the
            // cast below throw InvalidCastException outside the try.
            if (pDataIN is DBNull)
            {
                datoIN = new object[1];
                datoIN[0] = "";
            }
            else
                datoIN = (object[])pDataIN;

            try
            {
                int respuesta = com.Generic(datoIN, out object[] pDataOUT_obj);
                pDataOUT = pDataOUT_obj;
                return respuesta;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // No reconnect here: a dropped connection is reported using the fixed Message text
                // instead of the exception's own message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// Communication problems are not retried and come back only as a COMException.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The returned array is handed back as object, so COM receives it as a variant
                // holding an array.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out object[] pDataOUT_obj);
                pDataOUT = pDataOUT_obj;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }


        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The cast is inside the try, so a non-array input is reported as a COMException
                // whose text starts with the InvalidCastException type name.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        public void AsignaEmpresa(object pDataIN)
        {

            try
            {
                // Failures are converted to COMException without a reconnect, so after a dropped
                // connection the next call to any retrying method reconnects instead.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }


        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                int respuesta = com.EjecutarSQL((object[])pDataIN, out object[] pDataOUT_obj, out pStError);
                pDataOUT = pDataOUT_obj;

                return respuesta;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // As in the AS_ methods, a dropped connection gets one reconnect and one repeat,
                // and pDataIN is cast again for the second call.
                InicializaServer();
                int respuesta = com.EjecutarSQL((object[])pDataIN, out object[] pDataOUT_obj, out pStError);
                pDataOUT = pDataOUT_obj;
                return respuesta;
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }


        public void Dispose()
        {
            // com is still null when Set_Appserver was never called, and then there is nothing to
            // release.
            if (com != null)
            {
                // A faulted channel cannot be closed gracefully because Close would throw, so it
                // is aborted. Any other state goes through Close, which waits for work in progress
                // to finish.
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
    }

}
