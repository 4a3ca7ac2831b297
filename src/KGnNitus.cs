/*
 * Exposes a remote application server to COM clients by forwarding each call to a WCF channel of
 * type IKGnNitusWCF. Set_Appserver must run first to build the channel. ProgramLogin then logs in
 * and keeps its input, so that InicializaServer can later rebuild the channel and log in again
 * with the same host, port and data. Methods reshape COM-style arguments (DBNull, single values)
 * into the object[] the contract expects, and they turn caught exceptions into COMException. Some
 * calls log in again and retry once when the connection is lost, while the rest report the failure
 * with the inactivity message.
 */
using System;
using System.ServiceModel;
using Midas;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KGnNitusBD.ServiceReference;

namespace KGnNitusBD
{
    [ComVisible(true)]
    [Guid("97875974-372D-432F-A125-05AD5D3306A5")]
    [ProgId("KGnNitusBD.KGnNitus")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KGnNitus : IKGnNitus, IAppServer, IDisposable
    {
        /// <summary>
        /// Appended to the exception type name when a call fails on timeout or, in several methods,
        /// on a lost connection. The COM caller sees the type and this text with no separator, or
        /// with two spaces in the later methods.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Null until Set_Appserver runs. A service call made before then throws
        /// NullReferenceException inside the try, which the general catch turns into a
        /// COMException.
        /// </summary>
        private IKGnNitusWCF com;

        /// <summary>
        /// Last login input, kept so that InicializaServer can repeat the same login after the
        /// connection is lost.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the outputs of an automatic re-login. Only g_Txterror is read afterwards, as
        /// the text of the COMException thrown when that login fails.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Host and port are kept so that a re-login can rebuild the channel to the same server.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// Does no work, so the object can be created through COM before any server is known.
        /// Set_Appserver creates the channel.
        /// </summary>
        public KGnNitus()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the stored host and port, then repeats the last login. Callers
        /// use it before their single retry, so the retry runs on a fresh session.
        /// </summary>
        private void InicializaServer()
        {

            this.Set_Appserver(g_host, g_port);
            // ProgramLogin returns 0 rather than throwing on communication or timeout failures.
            // Only a result of 1 stops the retry here; 0 or any other value lets the caller go
            // ahead on the new channel.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        #region IAppserver Members

        #region Client

        #region util

        /// <summary>
        /// Each call releases the old channel and builds a new one. The values are stored first so
        /// that later re-logins use them.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {

            g_host = host;
            g_port = port;
            // On the first call com is still null, so Dispose does nothing and only the new
            // channel is created.
            this.Dispose();
            com = new ServiceWrapper<IKGnNitusWCF>(host, port).Channel;

        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }
        #endregion

        /// <summary>
        /// Retries once after re-login on a lost connection. A timeout is reported with the
        /// inactivity message and not retried, since the server may already have applied the update.
        /// An exception thrown by the retry is not caught here and reaches the caller as is.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch has to stay ahead
            // of the CommunicationException catch. Otherwise the code would not compile, and a
            // service-side fault would never be reported as such.
            try
            {
                var retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced with DBNull.Value so that the COM caller receives a
                // Null variant rather than an empty one.
                return retorno ?? DBNull.Value;

            }
            catch (FaultException fex)
            {
                // A fault reported by the service keeps only its own message, with no type name
                // prefixed.
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // If the re-login fails, the COMException from InicializaServer replaces the
                // original error and the update is not sent again.
                this.InicializaServer();
                var retorno2 = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return retorno2 ?? DBNull.Value;

            }
            catch (System.TimeoutException tex)
            {
                //Session Timeout
                throw new COMException(tex.GetType().FullName + this.Message);
            }
            catch (System.Exception ex)
            {
                // The type name and message are joined with no separator. For example, a failed
                // cast arrives as "System.InvalidCastException" followed directly by its message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalises CommandText and Params before the call, because the contract takes a string
        /// and an object[].
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                // A null CommandText is sent as an empty string.
                CommandText = "";
            }

            // DBNull Params becomes an empty string, which is then wrapped below, so the server
            // receives { "" }.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] tmpParams;
            // An array is passed as is. Any other single value is wrapped into a one-element
            // array, so Params = 5 is sent as { 5 }.
            if (Params is object[])
            {
                tmpParams = (object[])Params;
            }
            else
            {
                tmpParams = new object[1];
                tmpParams[0] = Params;
            }
            try
            {
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmpParams, ref OwnerData);
                // Params is reset to an empty string after the call. Values the service writes
                // back into tmpParams are not copied back to the caller's Params.
                Params = "";
                return retorno;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                object retorno2 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmpParams, ref OwnerData);
                Params = "";
                return retorno2;
            }
            catch (System.TimeoutException)
            {
                //Session Timeout
                this.InicializaServer();
                // Here a timeout also triggers a re-login and one retry, as a lost connection
                // does. An exception from either retry leaves the method unwrapped.
                object retorno3 = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref tmpParams, ref OwnerData);
                Params = "";
                return retorno3;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] tmpData;

            // Data other than DBNull must already be an object[]. The cast runs outside the try,
            // so an InvalidCastException from it reaches the caller as is, not as a COMException.
            if (!(Data is DBNull))
            {
                tmpData = (object[])Data;
            }
            else
            {
                // DBNull is sent as the one-element array { "" }.
                tmpData = new object[1];
                tmpData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, tmpData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();

                // The same tmpData is reused for the retry after re-login.
                return com.AS_DataRequest(ProviderName, tmpData);
            }

            catch (System.TimeoutException tex)
            {
                //Session Timeout
                throw new COMException(tex.GetType().FullName + this.Message);
            }
            catch (System.Exception ex)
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
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();

                // A second lost connection during the retry is not caught and reaches the caller
                // unwrapped.
                return com.AS_GetProviderNames();
            }


            catch (System.TimeoutException tex)
            {
                //Session Timeout
                throw new COMException(tex.GetType().FullName + this.Message);
            }
            catch (System.Exception ex)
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
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();

                // OwnerData is passed by reference again on the retry, so the caller ends up with
                // whatever the second call leaves in it.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }

            catch (System.TimeoutException tex)
            {
                //Session Timeout
                throw new COMException(tex.GetType().FullName + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {



            try
            {
                // Row is forwarded unchanged as object; it is neither checked for DBNull nor cast
                // to an array.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }

            catch (System.TimeoutException tex)
            {
                //Session Timeout
                throw new COMException(tex.GetType().FullName + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// No re-login or retry happens here. A lost connection is reported with the exception's
        /// own message rather than the inactivity message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);

            }
            catch (FaultException _fex)
            {
                throw new COMException(_fex.Message);
            }
            catch (System.ServiceModel.CommunicationException _comex)
            {
                throw new COMException(_comex.Message);
            }

            catch (System.TimeoutException _timex)
            {
                //Session Timeout
                throw new COMException(_timex.GetType().FullName + this.Message);
            }
            catch (System.Exception _ex)
            {
                throw new COMException(_ex.GetType().FullName + _ex.Message);
            }

        }

        #endregion Client
        #endregion IAppserver Members

        #region Metodos
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast so that later re-logins reuse this input. It is stored
                // even when the cast below fails.
                g_data_in = p_data_in;
                // p_data_in must be an object[]. Any other type throws InvalidCastException, which
                // the last catch turns into a COMException carrying only the message.
                object[] tmpData = (object[])p_data_in;

                object[] pDataOUT;
                int iRetorno = com.ProgramLogin(tmpData, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;

                return iRetorno;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                // Communication and timeout failures do not throw. The out values must still be
                // assigned, so p_data_out gets a boxed 0, the error text goes to p_txtError, and
                // the method returns 0.
                p_data_out = 0;
                p_txtError = cex.Message;
                return 0;

            }
            catch (System.TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 0;

            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.Message);
            }

        }

        /// <summary>
        /// Forwards a generic request. DBNull becomes { "" }, and any other input must be an
        /// object[]; that cast runs before the try, so a wrong type escapes without conversion to a
        /// COMException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] tmpData;
            if (pDataIN is DBNull)
            {
                tmpData = new object[1];
                tmpData[0] = "";
            }
            else
            {
                tmpData = (object[])pDataIN;
            }
            try
            {
                object[] pDataOUT_Tmp;
                int iRetorno = com.Generic(tmpData, out pDataOUT_Tmp);
                pDataOUT = pDataOUT_Tmp;
                return iRetorno;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {


                // No re-login or retry happens here; a lost connection is reported as if the
                // session had expired.
                throw new COMException(cex.GetType().FullName + this.Message);
            }

            catch (System.TimeoutException tex)
            {
                //Session Timeout
                throw new COMException(tex.GetType().FullName + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }


        }

        /// <summary>
        /// Returns the date and time supplied by the server. From here on, error texts separate the
        /// type name from the message with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException tex)
            {
                //Session Timeout
                throw new COMException(tex.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Sends the program code unchanged; there is no retry on any failure.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + this.Message);
            }

            catch (System.TimeoutException tex)
            {
                //Session Timeout
                throw new COMException(tex.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }


        } 

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast runs inside the try, so a wrong input type reaches the caller as a
                // COMException such as "System.InvalidCastException  " followed by the message.
                object[] tmpArrPrograma = (object[])pArrPrograma;
                object[] pDataOUT_Tmp;
                com.BuscarPathProgramaArreglo(tmpArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUT_Tmp);
                // The output array from the service is handed back as an object for the COM
                // caller.
                pDataOUT = pDataOUT_Tmp;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + this.Message);
            }

            catch (System.TimeoutException tex)
            {
                //Session Timeout
                throw new COMException(tex.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The input must be an object[], and the service's integer result is returned
                // unchanged.
                object[] tmpData = (object[])pDataIN;
                return com.GenerarRMT(tmpData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException tex)
            {
                //Session Timeout
                throw new COMException(tex.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The input must be an object[]. There is no result, and failures are only
                // reported, never retried.
                object[] tmpData = (object[])pDataIN;
                com.AsignaEmpresa(tmpData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException tex)
            {
                //Session Timeout
                throw new COMException(tex.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The only Metodos call that re-logs in and retries once, on a lost connection. A timeout
        /// is reported with the inactivity message and not retried, since the statement may already
        /// have run. An exception from the retry reaches the caller unwrapped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] tmpData = (object[])pDataIN;
                object[] pDataOUT_Tmp;
                int iRetorno = com.EjecutarSQL(tmpData, out pDataOUT_Tmp, out pStError);
                pDataOUT = pDataOUT_Tmp;
                return iRetorno;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer();
                // The original input is cast again for the retry. pStError and pDataOUT come only
                // from the second call.
                object[] tmpData2 = (object[])pDataIN;
                object[] pDataOUT_Tmp2;
                int iRetorno2 = com.EjecutarSQL(tmpData2, out pDataOUT_Tmp2, out pStError);
                pDataOUT = pDataOUT_Tmp2;
                return iRetorno2;
            }
            catch (System.TimeoutException tex)
            {
                //Session Timeout
                throw new COMException(tex.GetType().FullName + "  " + this.Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion Metodos

        #region IDisposable Members

        /// <summary>
        /// Releases the current channel. Set_Appserver also calls this before it replaces the
        /// channel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted WCF channel is aborted, because Close on a faulted channel throws. A
                // channel in any other state is closed normally.
                if (((IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
        #endregion
    }
}
