/*
 * Exposes a COM-visible object that forwards each call from a COM client to a WCF service channel
 * and turns errors into COMException. Set_Appserver must run first to build the channel from two
 * stored values, and ProgramLogin records its input. Together these let InicializaServer rebuild
 * the channel and replay the login. AS_ApplyUpdates, AS_GetRecords and EjecutarSQL retry once
 * after a connection or timeout failure. AS_DataRequest, AS_GetProviderNames, AS_GetParams and
 * AS_RowRequest retry only after a connection failure, and the other methods never retry. Dispose
 * closes or aborts the channel.
 */
using Midas;
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using KactusDiscovery;
using System.ServiceModel;

namespace KNmCmacoBD
{
    /// <summary>
    /// AutoDual generates a class interface usable by both early- and late-bound COM clients, and
    /// the fixed Guid and ProgId let clients create the object by name.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("A8005B14-C85F-47EC-AAB6-75C51C67B7D2"), ProgId("KNmCmacoBD.KNmCmaco")]
    public class KNmCmaco : IKNmCmaco, IAppServer, IDisposable
    {
        /// <summary>
        /// Fixed text saying the idle time was exceeded and the user must log in again. It is
        /// appended to the exception type name whenever a communication or timeout failure is
        /// reported instead of retried.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Stays null until Set_Appserver runs, so a call made before that fails inside its try
        /// with NullReferenceException and reaches the client as a COMException carrying that type
        /// name.
        /// </summary>
        ServiceReference.IKNmCmacoWCF com;
        /// <summary>
        /// Last login input, saved by ProgramLogin so InicializaServer can replay it. g_data_out
        /// and g_Txterror only receive the outputs of that replay.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint arguments from the latest Set_Appserver, reused whenever the channel is
        /// rebuilt.
        /// </summary>
        string g_valueA;
        string g_valueB;

        public KNmCmaco() {}

        //Helper para reinicializar appserver 
        private void InicializaServer()
        {
            // Aborts the current channel and opens a fresh one, then repeats the login with the
            // saved input.
            Set_Appserver(g_valueA, g_valueB);

            // Only a return of 1 counts as failure. ProgramLogin returns 0 on a connection or
            // timeout failure, so if the replayed login cannot reach the server this method still
            // returns normally and the caller's retry runs anyway.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public object  AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object  OwnerData)
        {
            try
            {
                object _result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, so the COM client receives a Null variant.
                return (_result == null) ? DBNull.Value : _result;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so this clause must come
                // before the next one. Otherwise a service-side fault would trigger a reconnect
                // instead of being reported with its own message.
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                // Rebuilds the channel and login, then repeats the call once. An exception thrown
                // inside this block is not handled by the sibling catch clauses, so it reaches the
                // client as the raw WCF or COM exception.
                this.InicializaServer();

                object _result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (_result == null) ? DBNull.Value : _result;
            }
            catch (TimeoutException ex)
            {
                // TimeoutException is not a CommunicationException, so it needs its own clause. It
                // gets the same single rebuild-and-retry.
                this.InicializaServer();
                object _result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (_result == null) ? DBNull.Value : _result;
            }
            catch (Exception e)
            {
                // The type name is joined to the message with no separator, e.g.
                // "System.InvalidCastException" followed directly by the text.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Normalizes COM input: a null command text becomes an empty string.
            if (CommandText == null) {
                CommandText = "";
            }
            // DBNull becomes "", and the branch below then wraps it like any non-array value, so
            // DBNull reaches the service as [""].
            if (Params is System.DBNull) {
                Params = "";
            }

            object[] pArQryParams1;
            // An object[] is sent as is, while a single value such as 5 is sent as [5].
            if (Params is object[]){
                pArQryParams1 = (object[])Params;
            }else{
                pArQryParams1 = new object[1];
                pArQryParams1[0] = Params;
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pArQryParams1, ref OwnerData);

                // After a successful call Params is reset to "". The values the service returns
                // through the ref array are not handed back to the client.
                Params = "";
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                // Re-sends the same normalized array and command text after rebuilding the
                // channel.
                this.InicializaServer();

                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pArQryParams1, ref OwnerData);
                Params = "";

                return result;
            }
            catch (TimeoutException ex)
            {
                this.InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pArQryParams1, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] pArQryParams1;
            // Any value other than DBNull is cast here, outside the try. A non-array therefore
            // throws InvalidCastException without a COMException wrapper, and DBNull becomes [""].
            if (!(Data is System.DBNull)){
                pArQryParams1 = (object[])Data;
            }else{
                pArQryParams1 = new object[1];
                pArQryParams1[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, pArQryParams1);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                // Only connection failures are retried here. A timeout is reported with the fixed
                // message.
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, pArQryParams1);
            }
            catch (TimeoutException ex)
            {
                // For example, "System.TimeoutException" followed directly by the fixed inactivity
                // text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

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
            catch (CommunicationException ex)
            {
                // Same single rebuild-and-retry as AS_DataRequest, with no input normalization.
                this.InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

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
            catch (CommunicationException ex)
            {
                this.InicializaServer();
                // The retry passes the client's OwnerData reference through again unchanged.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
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
            catch (CommunicationException ex)
            {
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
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
                // There is no retry path. A connection failure surfaces with the WCF message, and
                // a timeout surfaces with the fixed message.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// This aborts and replaces the channel and stores the values so that InicializaServer can
        /// recreate the same endpoint later.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            // The values are stored before the channel is created, so they are in place even if
            // channel creation throws.
            this.g_valueA = valueA;
            this.g_valueB = valueB;

            // The old channel is aborted rather than closed. Abort does not throw on a faulted
            // channel and ends its session at once.
            if (this.com != null)
            {
                ((IClientChannel)this.com).Abort();
            }
            // The contract requires a session, so this new channel starts a fresh one. That is why
            // InicializaServer logs in again right after calling this method.
            com = new ServiceWrapper<ServiceReference.IKNmCmacoWCF>(valueA, valueB).Channel;
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call so a later rebuild can send the same login input.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException here. The final catch rethrows it
                // as a COMException carrying only the message.
                object[] envio = (object[])p_data_in;
                object[] salida;
                int result = com.ProgramLogin(envio, out salida, out p_txtError);
                p_data_out = salida;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ce)
            {
                // Connection and timeout failures do not throw. The method returns 0, sets the
                // output to a boxed 0 and sets the error text to the exception message.
                p_data_out = 0;
                p_txtError = ce.Message;
                return 0;
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pArrDatIn;
            // DBNull becomes [""]. Other values are cast outside the try, so a non-array throws
            // InvalidCastException unwrapped.
            if (pDataIN is DBNull){
                pArrDatIn = new object[1];
                pArrDatIn[0]="";
            }else{
                pArrDatIn = (object[])pDataIN;
            }

            try
            {
                object[] ds;
                int result = com.Generic(pArrDatIn, out ds);
                pDataOUT = ds;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ce)
            {
                // No reconnect: the error is reported as the type name followed directly by the
                // fixed message.
                throw new COMException(ce.GetType().FullName + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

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
            catch (CommunicationException ce)
            {
                // From here on, two spaces separate the type name from the text, e.g.
                // "System.TimeoutException" + two spaces + the fixed message.
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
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
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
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
                object[] salida;
                // The cast is inside the try, so a non-array argument becomes a COMException
                // starting with "System.InvalidCastException".
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out salida);
                pDataOUT = salida;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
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
                // A non-array input is cast inside the try and is reported the same way as in
                // BuscarPathProgramaArreglo.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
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
                // Same casting and error reporting as GenerarRMT. The service call returns
                // nothing.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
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
                object[] salida;
                // The out values are copied only after the service call returns. The catch clauses
                // below assign them again on their own paths.
                int result = com.EjecutarSQL((object[])pDataIN, out salida, out pStError);
                pDataOUT = salida;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }            
            catch (CommunicationException ce)
            {
                // Rebuilds and retries once for connection failures. Timeouts below get the same
                // treatment.
                this.InicializaServer();

                object[] salida;
                int result = com.EjecutarSQL((object[])pDataIN, out salida, out pStError);
                pDataOUT = salida;
                return result;
            }
            catch (TimeoutException te)
            {
                this.InicializaServer();

                object[] salida;
                int result = com.EjecutarSQL((object[])pDataIN, out salida, out pStError);
                pDataOUT = salida;
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            // The channel is cast to IClientChannel to read its state and end its session.
            if (this.com != null)
            {
                // Close throws on a faulted channel, so a faulted channel is aborted and any other
                // is closed gracefully.
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)this.com).Abort();
                }
                else
                {
                    ((IClientChannel)this.com).Close();
                }
            }
        }
    }

    /// <summary>
    /// COM interface for the connection, login and business operations. The provider-style AS_
    /// methods are not declared in it.
    /// </summary>
    [ComVisible(true), Guid("3DCBC11D-0F63-4560-8F59-54DAAE21D488")]
    public interface IKNmCmaco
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
}
