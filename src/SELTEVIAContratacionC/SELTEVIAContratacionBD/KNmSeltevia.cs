/*
 * Exposes a COM-callable object that forwards every call to a WCF service channel and turns WCF
 * failures into COMException for COM clients. Set_Appserver must run first to create the channel,
 * and ProgramLogin should run next because it saves its input for later reconnects. When a call
 * fails with a CommunicationException, several methods call InicializaServer, which rebuilds the
 * channel from the saved host and port, repeats the saved login, and then retries the call once.
 * Dispose closes the channel, or aborts it if it has faulted.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using Midas;
using System.ServiceModel;
using KNmSelteviaBD.ServiceReference;

namespace KNmSelteviaBD
{
    /// <summary>
    /// Registered for COM with a fixed class Guid and ProgId, and AutoDual generates a class
    /// interface, so COM clients can bind to these members by name or by dispatch slot.
    /// </summary>
    [Guid("70D80CCF-FF06-4586-A9D1-A562E8A0FA8A")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmSelteviaBD.KNmSeltevia")]
    [ComVisible(true)]
    public class KNmSeltevia : IKNmSeltevia, IAppServer, IDisposable
    {
        #region Variables

        /// <summary>
        /// Service proxy, which stays null until Set_Appserver runs and is replaced on every
        /// reconnect; while it is null, every call fails inside its try and reaches the caller as a
        /// COMException.
        /// </summary>
        private IKNmSelteviaWCF com;
        /// <summary>
        /// Text put after the exception's type name in the COMException raised for timeouts and, in
        /// some methods, for communication failures.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Input of the last ProgramLogin call, which InicializaServer sends again to log in on a
        /// new channel.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Login output from a reconnect; nothing in this class reads it.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Error text from a reconnect login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Host and port kept by Set_Appserver so that InicializaServer can rebuild the same
        /// endpoint.
        /// </summary>
        string g_host;
        string g_port;
        #endregion property

        #region Metodos

        /// <summary>
        /// FaultException is caught before CommunicationException because it derives from it. On a
        /// communication failure the method reconnects and retries once; on a timeout it reconnects
        /// but still throws.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a variant Null
                // instead of an empty reference.
                return result == null ? DBNull.Value : result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                // The retry runs outside any try, so an exception it throws reaches the caller
                // unconverted.
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
            }
            catch (TimeoutException tex)
            {
                InicializaServer();
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Before calling the service, CommandText and Params are normalised so that the contract
        /// always gets a string and an object[]. For example, a DBNull Params becomes "" and is
        /// then wrapped as { "" }, and a single value 5 becomes { 5 }. This method retries after
        /// both communication failures and timeouts.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] pParams;
            if (Params is object[] && !(Params is DBNull))
            {
                // An existing array is passed through without copying, so the ref call can write
                // into it.
                pParams = (object[]) Params;
            }
            else
            {
                pParams = new object[1];
                pParams[0] = Params;
            }
            try
            {
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
                // The caller's Params is set to "" after each successful call, so values the
                // service writes back into pParams never reach the caller.
                Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException tex)
            {
                // Unlike the other methods, a timeout here reconnects and retries the call instead
                // of throwing.
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[]. The cast sits before the try, so any other type
        /// throws InvalidCastException directly and not a COMException. A DBNull value is sent as {
        /// "" }.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] loData;
            if (!(Data is DBNull))
            {
                loData = (object[]) Data;
            }
            else
            {
                loData = new object[1];
                loData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, loData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Reconnects and logs in again, then retries once with the same array.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, loData);
            }
            catch (TimeoutException ex)
            {
                // A timeout here does not reconnect; the next call uses the same channel.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Lists the service's provider names, retrying once after a reconnect if the channel has
        /// failed.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Fetches the parameters of a provider. OwnerData is passed by ref through both the first
        /// attempt and the retry.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row request, with the same single reconnect-and-retry on communication failure as the
        /// other provider calls.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other provider calls, a communication failure is not retried and becomes a
        /// COMException carrying only its own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's status code. Communication failures and timeouts do not throw:
        /// they return 0, with the error text in p_txtError and the number 0 as output data.
        /// p_data_in must be an object[]; a wrong type is caught and rethrown as a COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the call, so a later reconnect can log in again even
                // if this first attempt fails.
                g_data_in = p_data_in;
                object[] pDataOUT;
                int ret = com.ProgramLogin((object[]) p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return ret;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Because this path returns 0 rather than 1, InicializaServer treats a login that
                // fails to reach the service as a success and goes on to its retry.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }
        
        /// <summary>
        /// A DBNull input is sent as { "" }; any other value must be an object[], and that cast
        /// sits outside the try. Communication failures and timeouts both throw with the inactivity
        /// text, and there is no reconnect.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] lArrObject;
            if (pDataIN is DBNull)
            {
                lArrObject = new object[1];
                lArrObject[0] = "";
            }
            else
            {
                lArrObject = (object[]) pDataIN;
            }
            try
            {
                object[] lArrDataOUT;
                int ret = com.Generic(lArrObject, out lArrDataOUT);
                pDataOUT = lArrDataOUT;
                return ret;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time. Every failure becomes a COMException whose message
        /// puts two spaces between the exception type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        /// <summary>
        /// Forwards the program code to the service; there is no reconnect on failure.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The array cast sits inside the try, so a non-array argument surfaces as a COMException
        /// that names InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] lArrDataOUT;
                com.BuscarPathProgramaArreglo((object[]) pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out lArrDataOUT);
                pDataOUT = lArrDataOUT;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result for the given object[] input, with no reconnect.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[]) pDataIN);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends an object[] to the service. Errors are converted the same way as in GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[]) pDataIN);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's status code along with its output rows and error text. On a
        /// communication failure it reconnects and retries once; on a timeout it reconnects but
        /// still throws.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] lArrDataOUT;
                var ret = com.EjecutarSQL((object[]) pDataIN, out lArrDataOUT, out pStError);
                pDataOUT = lArrDataOUT;
                return ret;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                object[] lArrDataOUT;
                var ret = com.EjecutarSQL((object[]) pDataIN, out lArrDataOUT, out pStError);
                pDataOUT = lArrDataOUT;
                return ret;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion Metodos
        #region Metodo de validacion
        /// <summary>
        /// Creates no channel; Set_Appserver must be called before any service method.
        /// </summary>
        public KNmSeltevia()
        {

        }

        /// <summary>
        /// Rebuilds the channel and replays the saved login. If that login returns 1, the error
        /// text it returned is thrown as a COMException. If Set_Appserver or ProgramLogin was never
        /// called, the saved host, port and input are null.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // ProgramLogin saves g_data_in again with the same value here, so the saved login
            // input does not change.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Saves the endpoint for reconnects and replaces the proxy with a new channel; the
        /// previous channel is not closed here.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            com = new ServiceWrapper<IKNmSelteviaWCF>(host, port).Channel;
        }

        

        private void OnChannelFaulted(object sender, EventArgs e)
        {
            
        }
        #endregion
        #region IDisposable Members
        public void Dispose()
        {
            if (com != null)
            {
                // The proxy is cast to IClientChannel to reach its state. A faulted WCF channel
                // throws if Close is called on it, so a faulted channel is aborted and only a
                // healthy one is closed gracefully.
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    //Matar el channel
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// COM interface for the non-provider operations; the AS_ provider calls are reached through
    /// IAppServer instead.
    /// </summary>
    [ComVisible(true)]
    [Guid("3857B8D2-E543-4387-A630-F063F9E7E3F1")]
    public interface IKNmSeltevia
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
}
