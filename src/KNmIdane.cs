/*
 * Exposes a COM object that forwards provider calls (the AS_ methods) and a set of login, query
 * and utility operations to a remote service over one WCF channel held in com. Set_Appserver must
 * run first to build that channel and record its address. ProgramLogin then records its input, so
 * InicializaServer can rebuild the channel and log in again later. Each method turns
 * FaultException and other failures into COMException for COM callers. Some methods also reconnect
 * once and repeat the call after a channel failure; the rest only report it.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;

namespace KNmIdaneBD
{
    /// <summary>
    /// With AutoDual, COM clients see a class interface that holds all public members, including
    /// the provider methods and Dispose, not only the members of IKNmIdane.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("A94713D5-5297-4EC0-95DF-39E6A230B23D")]
    [ProgId("KNmIdaneBD.KNmIdane")]
    public class KNmIdane : IKNmIdane, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The channel is built by Set_Appserver and replaced on each reconnect. It is null until
        /// then, so a forwarding method called earlier hits a NullReferenceException, which its
        /// general handler reports as a COMException.
        /// </summary>
        ServiceReference.IKNmIdaneWCF com;

        /// <summary>
        /// The server and service are kept by Set_Appserver so that InicializaServer can build an
        /// equivalent channel with no help from the caller.
        /// </summary>
        String g_server;
        String g_service;
        /// <summary>
        /// Fixed session-expired text, saying the inactivity time was exceeded and asking the user
        /// to log in again. It is appended to the exception type name in every timeout report and,
        /// in several methods, in communication-failure reports too.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// g_data_in is the input of the last ProgramLogin call, replayed by InicializaServer;
        /// g_data_out and g_Txterror only receive the outputs of that replayed login.
        /// </summary>
        Object g_data_in, g_data_out;
        String g_Txterror;

        public KNmIdane() { }

        #region Reinicio de conexion

        /// <summary>
        /// Reinicializa la conexion al servidor en caso de caerse.
        /// </summary>
        void InicializaServer()
        {
            // The channel is rebuilt before the login, so the login runs on the new channel,
            // reusing the input of the last ProgramLogin call.
            Set_Appserver(g_server, g_service);
            // Only a result of 1 is raised, carrying the error text the login returned. Any other
            // result returns normally, including the 0 that ProgramLogin gives when the channel
            // itself fails, and the caller then goes on with its retry.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        #endregion

        #region Midas.IAppServer Members

        /// <summary>
        /// On a communication failure, this reconnects once and repeats the update; on a timeout it
        /// reconnects and reports the timeout. A failure in the retry propagates out of the catch
        /// block unwrapped, not as a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM caller receives a Null variant
                // rather than an Empty one.
                return obj == null ? DBNull.Value : obj;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return obj == null ? DBNull.Value : obj;
            }
            catch (TimeoutException ex)
            {
                // The update may have been applied before the reply timed out, so it is not sent
                // again: the channel is rebuilt for the next call and the timeout is reported.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Any other exception, such as the NullReferenceException from a channel that was
                // never built, is reported as its type name followed directly by its message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike AS_ApplyUpdates, this method answers both a communication failure and a timeout
        /// with one reconnect and a repeated request.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] arrParams;

            // The service takes Params as an object array, so the inputs are normalised first: a
            // null CommandText becomes an empty string, and a Params that is not already an array
            // is wrapped. For example, DBNull becomes [""], 5 becomes [5], and {a, b} is passed on
            // as it is.
            if (CommandText == null)
                CommandText = "";

            // DBNull is swapped for an empty string first, so it ends up as the single element of
            // the wrapped array.
            if (Params is DBNull)
                Params = "";

            if (Params is Object[] && !(Params is DBNull))
                arrParams = (object[])Params;
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }

            try
            {
                var obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // On success the ref Params given back to the caller is an empty string; whatever
                // the service returned through arrParams is not copied back.
                Params = "";
                return obj;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                var obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var obj = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Any non-DBNull Data must already be an object array. Otherwise the cast, made before the
        /// try, throws an InvalidCastException that reaches the caller unwrapped.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrParams;
            if (!(Data is DBNull))
                arrParams = (object[])Data;
            else
            {
                arrParams = new object[1];
                arrParams[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arrParams);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrParams);
            }
            catch (TimeoutException ex)
            {
                // A timeout is only reported here. Unlike a communication failure, it does not
                // rebuild the channel or repeat the request.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Takes no input. A communication failure leads to one reconnect and a second request, and
        /// a failure of that second request leaves the method unwrapped.
        /// </summary>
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
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as AS_GetProviderNames: one reconnect and retry after a
        /// communication failure, and a plain report after a timeout.
        /// </summary>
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
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row and RequestType are passed on unchanged, with none of the DBNull or array handling
        /// that AS_DataRequest applies.
        /// </summary>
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
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other provider methods, a communication failure is only reported here, with
        /// its message alone. No reconnect or retry happens, so this method sends the command once.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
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
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        #region Login

        /// <summary>
        /// Returns the service's result code together with the output array and the error text.
        /// When the channel fails or times out, it returns 0 instead of throwing, with the
        /// exception message in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in; // Almaceno la referencia para reiniciar.
                // The input is stored before the cast, so an input that is not an object array is
                // still kept and replayed on reconnect. The failing cast reaches the general
                // handler, which reports only the message.
                Object[] arrParams = (Object[])p_data_in;
                Object[] arrParamsB;
                int value = com.ProgramLogin(arrParams, out arrParamsB, out p_txtError);
                p_data_out = arrParamsB;
                return value;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // On this path p_data_out is the boxed integer 0, not an array, so a caller that
                // reads it as an array gets an integer.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)// si cae por timeOut, login retorna 0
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


        #endregion

        #region Configuration

        /// <summary>
        /// Calling this again, as InicializaServer does, replaces the channel. The new channel
        /// starts a new session, so ProgramLogin has to run on it again.
        /// </summary>
        public void Set_Appserver(string server, string service)
        {
            g_server = server;
            g_service = service;
            // A new channel is created each time and the previous one, if any, is aborted.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The channel is taken from a wrapper built from the two address parts. Elsewhere it
            // is cast to IClientChannel for Abort, Close and State.
            com = new ServiceWrapper<KNmIdaneBD.ServiceReference.IKNmIdaneWCF>(server, service).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// A faulted channel is aborted, because Close on a faulted WCF channel throws; any other
        /// channel is closed gracefully. com is left set, so later calls reach a closed channel and
        /// fail through their general handlers.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }

        #endregion

        #region Metodos Nuevos

        /// <summary>
        /// DBNull is sent as [""]; any other input has to be an object array. The cast sits outside
        /// the try, so a wrong type throws an InvalidCastException unwrapped. Communication
        /// failures and timeouts are both reported with the session-expired text, and nothing
        /// reconnects.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] arrParams;
            if (pDataIN is DBNull)
            {
                arrParams = new object[1];
                arrParams[0] = "";
            }
            else
            {
                arrParams = (Object[])pDataIN;
            }

            try
            {
                object[] Temp;
                int Resultado = com.Generic(arrParams, out Temp);
                pDataOUT = Temp;
                return Resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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
        /// Returns the service's DateTime as it arrives. Failures are reported as the exception
        /// type name, two spaces and then the text, and no reconnect is attempted; the methods that
        /// follow report failures the same way.
        /// </summary>
        public DateTime BuscarFechaServidor()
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
        /// The program code is passed on as it is, and a channel failure is reported as an expired
        /// session, with no retry.
        /// </summary>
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
        /// Sends the program array and three strings, and returns the service's output array
        /// through pDataOUT as a plain object.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // pArrPrograma must be an object array; a different type fails the cast and is
                // reported through the general handler.
                Object[] Salida;

                com.BuscarPathProgramaArreglo((Object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out Salida);
                pDataOUT = Salida;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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
        /// The cast sits inside the try, so any input that is not an object array, DBNull included,
        /// is reported as a COMException naming InvalidCastException, rather than thrown raw as in
        /// Generic.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((Object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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
        /// Uses the same conversion as GenerarRMT but returns no result; DBNull is not turned into
        /// [""] here.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((Object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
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
        /// On communication failures this reconnects, logs in again and runs the SQL a second time;
        /// on a timeout it reconnects and reports the timeout. An exception from that retry is not
        /// wrapped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] Temp;
                // This cast is inside the try, so a wrong input type goes to the general handler.
                // The same cast in the retry below sits outside any try and would escape raw.
                int Resultado = com.EjecutarSQL((Object[])pDataIN, out Temp, out pStError);
                pDataOUT = Temp;
                return Resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The stored login input is replayed before the same input array is sent a second
                // time.
                InicializaServer();
                object[] Temp;
                int Resultado = com.EjecutarSQL((Object[])pDataIN, out Temp, out pStError);
                pDataOUT = Temp;
                return Resultado;
            }
            catch (TimeoutException ex)
            {
                // The statement may have run before the reply timed out, so it is not run again:
                // the channel is rebuilt for the next call and the timeout is reported.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

    }
}
