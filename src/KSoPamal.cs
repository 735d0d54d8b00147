/*
 * Exposes a WCF service to COM clients. KSoPamal implements the Midas IAppServer calls and a set
 * of application calls, and forwards each one over an IKSoPamalWCF channel. On the way it turns
 * COM variants such as DBNull and untyped objects into the object arrays the contract takes.
 * Set_Appserver must run first: it saves host and port and creates the channel, and ProgramLogin
 * saves its input so InicializaServer can later rebuild the channel and log in again. Several
 * methods react to a transport error by doing that and repeating the call once. Most other
 * failures reach the COM caller as a COMException whose text often starts with the exception type
 * name.
 */
using Midas;
using System;
using System.ServiceModel.Channels;
using System.Runtime.InteropServices;
using KSoPamalBD.ServiceReference;
using System.ServiceModel;
using System.Runtime.InteropServices.Expando;
using Microsoft.Win32;
using KactusDiscovery;

namespace KSoPamalBD
{
    /// <summary>
    /// COM-visible contract for the application calls; the AS_ members reach COM through
    /// Midas.IAppServer and the AutoDual class interface instead.
    /// </summary>
    [Guid("707D1451-D017-45F5-985D-F30534B74D63")]
    [ComVisible(true)]
    public interface IKSoPamal
    {
        /// <summary>
        /// Must be called before any other member, because it creates the channel they all use.
        /// </summary>
        void Set_Appserver(string host, string port);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int ProcesarMatriz(object pDataIn, out object pDataOut, out string pStError);
    }

    /// <summary>
    /// AutoDual makes COM generate a class interface with every public member, and the ProgId lets
    /// late-bound clients create the object by name.
    /// </summary>
    [Guid("C09BE349-FC1B-4EDB-9D8F-9AC80E9EB3C7")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KSoPamalBD.KSoPamal")]
    [ComVisible(true)]
    public class KSoPamal : IKSoPamal, Midas.IAppServer, IDisposable
    {        
        /// <summary>
        /// Channel to the service. It is null until Set_Appserver runs and is replaced each time
        /// that runs, including during reconnects.
        /// </summary>
        IKSoPamalWCF com;
        /// <summary>
        /// Appended to the exception type name in the COMException raised for timeouts and, in
        /// several methods, for transport errors, so the COM caller sees this text instead of the
        /// transport message.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Last input given to ProgramLogin, replayed by InicializaServer to log in again on a new
        /// channel; g_data_out and g_Txterror only receive that replay's results.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused to rebuild the channel.
        /// </summary>
        private string g_host;
        private string g_port;

        public KSoPamal()
        {
        }

        /// <summary>
        /// Rebuilds the channel and logs in again with the saved host, port and login input. The
        /// contract requires a session, so a new channel starts a new session and the login is
        /// repeated before a call is retried. A result of 1 becomes a COMException with the
        /// server's error text, while ProgramLogin reports transport errors as 0, which this check
        /// lets through.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(this.g_host, this.g_port);
            if (this.ProgramLogin(this.g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(this.g_Txterror);
        }

        /// <summary>
        /// Sends a delta to the service and returns its result, with null mapped to DBNull.Value so
        /// the COM caller receives a null variant.
        /// </summary>
        public Object AS_ApplyUpdates(String ProviderName, Object Delta, Int32 MaxErrors, out Int32 ErrorCount, ref Object OwnerData)
        {
            try
            {
                Object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result != null ? result : DBNull.Value;
            }
            catch (FaultException fex)
            {
                // This catch sits before CommunicationException because FaultException derives
                // from it; in the other order a fault sent by the server would trigger a reconnect
                // and a resend.
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                // After a transport error the channel is rebuilt and the update sent once more. An
                // exception from this second attempt is not wrapped, since sibling catch clauses
                // do not cover code inside a catch block.
                InicializaServer();

                Object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result != null ? result : DBNull.Value;
            }
            catch (TimeoutException e)
            {
                InicializaServer();

                // Not sent again: the server may already have applied the delta.
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                // Other errors, including a NullReferenceException when Set_Appserver has not run,
                // become a COMException whose text is the type name followed directly by the
                // message.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Before the call, a null CommandText becomes an empty string and Params is shaped into
        /// the array the contract takes. An array passes unchanged, DBNull becomes {""}, and any
        /// other value is wrapped, so Params = 5 becomes {5}.
        /// </summary>
        public Object AS_GetRecords(String ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options, String CommandText, ref Object Params, ref Object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            Object[] ArrParams;
            if (Params is Object[] && !(Params is DBNull))
                ArrParams = (Object[])Params;
            else
            {
                ArrParams = new Object[1];
                ArrParams[0] = Params;
            }
            try
            {
                Object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ArrParams, ref OwnerData);
                // Params is reset to an empty string, not to ArrParams, so values the service
                // writes back into the array do not reach the caller.
                Params = "";
                return result;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                Object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ArrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here is followed by a reconnect and a repeated
                // fetch.
                InicializaServer();

                Object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ArrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data is cast outside the try block, so a non-array value raises InvalidCastException
        /// directly instead of a COMException; DBNull becomes {""}.
        /// </summary>
        public Object AS_DataRequest(String ProviderName, Object Data)
        {
            Object[] objData;
            if (!(Data is DBNull))
                objData = (Object[])Data;
            else
            {
                objData = new Object[1];
                objData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                // Only transport errors lead to a reconnect and one retry; a timeout is reported
                // with the inactivity text.
                InicializaServer();

                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Error handling matches AS_DataRequest: one reconnect and retry on a transport error, the
        /// inactivity text on timeout.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Any change the service makes to OwnerData on either attempt is passed back through the
        /// ref parameter.
        /// </summary>
        public Object AS_GetParams(String ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_RowRequest(String ProviderName, Object Row, Int32 RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// There is no reconnect here: a transport error is reported with its own message, and the
        /// command is not sent again.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);

            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.Message);
                
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The input is saved before the cast so InicializaServer can replay it. Transport errors
        /// and timeouts are not thrown: they return 0 with p_data_out set to a boxed 0 and
        /// p_txtError set to the exception message. Faults and other errors become COMExceptions.
        /// </summary>
        public Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError)
        {
            try
            {
                this.g_data_in = p_data_in;
                Object[] pObjDataIn = (Object[])p_data_in;
                Object[] pObjDataOut;
                Int32 pDblDevuelve = com.ProgramLogin(pObjDataIn, out pObjDataOut, out p_txtError);
                p_data_out = pObjDataOut;

                return pDblDevuelve;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                p_data_out = 0;
                p_txtError = cex.Message;
                return 0;
            }
            catch (TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input becomes {""}, and any other value is cast outside the try block. Transport
        /// errors and timeouts are not retried but reported with the inactivity text after the type
        /// name.
        /// </summary>
        public Int32 Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] psngDatIn;
            if (pDataIN is System.DBNull) { psngDatIn = new Object[1]; psngDatIn[0] = ""; }
            else
                psngDatIn = (Object[])pDataIN;
            try
            {
                Object[] psngDatOut;
                Int32 pDblDevuelve = com.Generic(psngDatIn, out psngDatOut);

                pDataOUT = psngDatOut;
                return pDblDevuelve;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + this.Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the DateTime the service reports. This call and the following ones separate the
        /// type name from the message with two spaces and never reconnect.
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
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + this.Message);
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
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pDataOUT receives the service's array only when the call succeeds; on any failure a
        /// COMException is thrown instead.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                Object[] obj = (Object[])pArrPrograma;
                Object[] pDataOUTAux;
                com.BuscarPathProgramaArreglo(obj, pStParams, pStTipUsua, pStCodUsua, out pDataOUTAux);
                pDataOUT = pDataOUTAux;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Casts the input to an object array and returns the service's integer result unchanged.
        /// </summary>
        public Int32 GenerarRMT(object pDataIN)
        {
            try
            {
                Object[] parmt = (Object[])pDataIN;
                return com.GenerarRMT(parmt);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + this.Message);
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
                Object[] pasempresa = (Object[])pDataIN;
                com.AsignaEmpresa(pasempresa);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's code, output array and error text. Both transport errors and
        /// timeouts lead to a reconnect and one repeated call with the same input; if
        /// InicializaServer throws, no second call is made.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                Object[] psngDatIn = (Object[])pDataIN;
                Object[] psngDatOut;
                Int32 intRet = com.EjecutarSQL(psngDatIn, out psngDatOut, out pStError);
                pDataOUT = psngDatOut;
                return intRet;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                Object[] psngDatIn = (Object[])pDataIN;
                Object[] psngDatOut;
                Int32 intRet = com.EjecutarSQL(psngDatIn, out psngDatOut, out pStError);
                pDataOUT = psngDatOut;
                return intRet;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                Object[] psngDatIn = (Object[])pDataIN;
                Object[] psngDatOut;
                Int32 intRet = com.EjecutarSQL(psngDatIn, out psngDatOut, out pStError);
                pDataOUT = psngDatOut;
                return intRet;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Same shape as EjecutarSQL but without a reconnect, so every failure becomes a
        /// COMException.
        /// </summary>
        public int ProcesarMatriz(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] ObjDataIn = (object[])pDataIn;
                object[] ObjDataOut;

                int intRetVal = com.ProcesarMatriz(ObjDataIn, out ObjDataOut, out pStError);
                pDataOut = ObjDataOut;
                return intRetVal;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Saves host and port for later reconnects and sets the channel to the one ServiceWrapper
        /// exposes for them.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            this.g_host = host;
            this.g_port = port;
            com = new ServiceWrapper<IKSoPamalWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        #region IDisposable Members

        /// <summary>
        /// A faulted WCF channel has to be aborted, because Close on it throws, while a healthy one
        /// is closed gracefully. The casts assume the channel object implements IClientChannel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
        }

        #endregion
    }
}
