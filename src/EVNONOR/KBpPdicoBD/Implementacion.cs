/*
 * Exposes a COM object that passes each call, both the Midas.IAppServer members and the IKBpPdico
 * members, to a WCF channel held in the com field. Set_Appserver must run first to build that
 * channel. ProgramLogin should run next, because it stores the login input that InicializaServer
 * replays when some methods rebuild the channel after a communication failure or timeout and then
 * retry once. Service faults become COMExceptions carrying the fault message. Any other unexpected
 * exception becomes a COMException whose text starts with the exception's full type name. Dispose
 * closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

using KBpPdicoBD.ServiceReference;

namespace KBpPdicoBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("0D2717E8-CE87-4A23-9749-19D335E621CF"), ProgId("KBpPdicoBD.KBpPdico")]
    public class KBpPdico : IKBpPdico, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs. A call made before that hits a
        /// NullReferenceException, which the catch-all handlers rethrow as a COMException.
        /// </summary>
        private IKBpPdicoWCF com;
        /// <summary>
        /// Holds the input of the last ProgramLogin call, which InicializaServer replays to log in
        /// again on a new channel.
        /// </summary>
        private object g_data_in = null;
        /// <summary>
        /// Receives the output of the replayed login in InicializaServer.
        /// </summary>
        private object g_data_out = null;
        /// <summary>
        /// Receives the replayed login's error text, which becomes the COMException message when
        /// that login returns 1.
        /// </summary>
        private string g_Txterror = "";
        /// <summary>
        /// Together with g_puerto, this is saved by Set_Appserver so InicializaServer can build a
        /// new channel to the same endpoint.
        /// </summary>
        private string g_servidor = "";
        private string g_puerto = "";

        /// <summary>
        /// Gets appended to an exception's full type name when a timeout, and in some methods a
        /// communication failure, is reported. In AS_DataRequest, AS_GetProviderNames,
        /// AS_GetParams, AS_RowRequest, AS_Execute and Generic there is no separator. From
        /// BuscarFechaServidor through AsignaEmpresa the separator is two spaces.
        /// </summary>
        private const string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Does nothing, so the object cannot be used until Set_Appserver has built the channel.
        /// </summary>
        public KBpPdico()
        {
        }

        #region Inicializa Servidor
        /// <summary>
        /// Builds a new channel from the stored server and port, then replays the stored login on
        /// it. If the replayed login itself hits a communication failure or timeout, ProgramLogin
        /// returns 0 instead of throwing. In that case no exception is raised here and the caller's
        /// retry goes ahead on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(this.g_servidor, this.g_puerto);
            // Only a return of exactly 1 counts as a failed login. Any other value lets the caller
            // retry its operation.
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(this.g_Txterror);
            }
        }
        #endregion
        #region Implementacion MIDAS.DLL


        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            // Each call replaces com with a new channel from ServiceWrapper, so the endpoint can
            // be switched by calling this again.
            com = new ServiceWrapper<IKBpPdicoWCF>(pStServidor, pStPuerto).Channel;
        }
        /// <summary>
        /// Passes the delta to the service. A null result is turned into DBNull.Value so the COM
        /// caller gets a Null variant. A communication failure or timeout triggers one reconnect
        /// and retry.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object objParamsOUT;
            try
            {
                objParamsOUT = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (objParamsOUT == null)
                    return System.DBNull.Value;
                else
                    return objParamsOUT;
            }
            catch (FaultException fault)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // ahead of the CommunicationException one. Otherwise service faults would trigger
                // a reconnect and a repeated call.
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs inside the catch block. If it fails again, that exception escapes
                // unwrapped, because sibling catch clauses do not handle exceptions thrown in a
                // handler.
                this.InicializaServer();
                objParamsOUT = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (objParamsOUT == null)
                    return System.DBNull.Value;
                else
                    return objParamsOUT;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                objParamsOUT = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (objParamsOUT == null)
                    return System.DBNull.Value;
                else
                    return objParamsOUT;
            }
            catch (Exception ex)
            {
                // The type name and message are joined with no separator, for example
                // "System.NullReferenceException" followed directly by its message text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the COM arguments before the call. A null CommandText becomes an empty
        /// string. DBNull Params becomes the one-element array {""}. Any other non-array value is
        /// wrapped, so Params = 5 is sent as {5}, while an object[] goes through as it is.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            // DBNull is replaced first, so it always reaches the service as a one-element array
            // holding an empty string.
            if (Params is System.DBNull)
                Params = "";

            object[] aParams;

            if (Params is object[] && !(Params is System.DBNull))
                aParams = (object[])Params;
            else
            {
                aParams = new object[1];
                aParams[0] = Params;
            }
            object objParamsOUT;
            try
            {
                objParamsOUT = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                // Params is reset to an empty string, so the caller never gets back the array the
                // service may have changed through ref aParams.
                Params = "";
                return objParamsOUT;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // After a communication failure, this reconnects and retries once with the same
                // normalized arguments. An error on the retry escapes unwrapped.
                this.InicializaServer();
                objParamsOUT = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = "";
                return objParamsOUT;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                objParamsOUT = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref aParams, ref OwnerData);
                Params = "";
                return objParamsOUT;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// A DBNull Data becomes {""}. Any other value is cast to object[] before the try, so a
        /// non-array input throws InvalidCastException without being converted to a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] aParams;
            if (!(Data is System.DBNull))
                aParams = (object[])Data;
            else
            {
                aParams = new object[1];
                aParams[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, aParams);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // Only communication failures are retried after a reconnect. Timeouts in this
                // method are reported instead of retried.
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, aParams);
            }
            catch (TimeoutException ex)
            {
                // Reported as the type name followed directly by the inactivity text, so the
                // caller sees a timeout as a request to log in again.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Follows the AS_DataRequest pattern with no input to normalize: a reconnect and retry on
        /// communication failure, and a report on timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by ref, so whatever the service sends back replaces the caller's
        /// value, including on the retry path.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row and OwnerData go to the service unchanged. A communication failure triggers one
        /// reconnect and retry, and a timeout is reported with the inactivity text.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never reconnects or retries. A communication failure is reported with its own message
        /// instead of the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException comm)
            {
                throw new COMException(comm.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        #region Metodos de la Interface
        /// <summary>
        /// Sends the login array and passes back the output array and error text. A communication
        /// failure or timeout does not throw: it returns 0, sets the output to 0 and puts the
        /// exception message in the error text.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // This is stored before the cast and the call, so InicializaServer replays this
                // input even if this login fails.
                this.g_data_in = p_data_in;
                // If the input is not an array, the cast throws inside the try. The catch-all then
                // reports only the message, without the type name the other methods add.
                object[] aData_in = (object[])p_data_in;
                object[] aData_out;

                int respuesta = com.ProgramLogin(aData_in, out aData_out, out p_txtError); //envia el array de objetos (params)
                p_data_out = aData_out; //asigna el array de bojetos (RETURN)

                return respuesta;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException e)
            {
                // The output becomes the boxed integer 0, not an array, so callers must check the
                // return value or error text before treating the output as an array.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// A DBNull input becomes {""}. Any other input is cast before the try, so a non-array
        /// throws InvalidCastException unconverted. This method never retries: a communication
        /// failure or timeout is reported with the inactivity text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] aParams;
            if (pDataIN is System.DBNull)
            {
                aParams = new object[1];
                aParams[0] = "";
            }
            else
                aParams = (object[])pDataIN;
            try
            {
                object[] aOut;
                int respuesta = com.Generic(aParams, out aOut);
                pDataOUT = aOut;
                return respuesta;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException comm)
            {
                throw new System.Runtime.InteropServices.COMException(comm.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);

            }
        }

        /// <summary>
        /// Returns the server's date and time. It has no retry, and every error is reported as the
        /// type name, two spaces, then the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException comm)
            {
                throw new System.Runtime.InteropServices.COMException(comm.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends a single string and returns nothing. Every failure is raised as a COMException,
        /// with no retry.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
                return;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException comm)
            {
                throw new System.Runtime.InteropServices.COMException(comm.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The cast is inside the try, so a non-array pArrPrograma is reported as a COMException
        /// prefixed with "System.InvalidCastException". The result array is passed back in
        /// pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                object[] aPrograma = (object[])pArrPrograma;
                object[] aOut;
                com.BuscarPathProgramaArreglo(aPrograma, pStParams, pStTipUsua, pStCodUsua, out aOut);
                pDataOUT = aOut;
                return;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException comm)
            {
                throw new System.Runtime.InteropServices.COMException(comm.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged. A cast failure or service error becomes
        /// a COMException, with no retry.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] aParams = (object[])pDataIN;
                return com.GenerarRMT(aParams);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException comm)
            {
                throw new System.Runtime.InteropServices.COMException(comm.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);

            }

        }

        /// <summary>
        /// Forwards the array and returns nothing. A communication failure or timeout is reported
        /// with the inactivity text rather than retried.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] aParams = (object[])pDataIN;
                com.AsignaEmpresa(aParams);
                return;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException comm)
            {
                throw new System.Runtime.InteropServices.COMException(comm.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        //Ejecutar SQL
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            // Runs the call once. After a communication failure or timeout, it reconnects through
            // InicializaServer and runs it again. pDataIN is cast again inside each handler
            // because aParams exists only within the try block.
            object[] aOut;
            int respuesta;
            try
            {
                object[] aParams = (object[])pDataIN;
                respuesta = com.EjecutarSQL(aParams, out aOut, out pStError);
                pDataOUT = aOut;
                return respuesta;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // If InicializaServer throws, or the second call fails, that exception leaves this
                // method as it is, without COMException wrapping.
                this.InicializaServer();
                object[] aParams = (object[])pDataIN;
                object[] aOutPut;
                int respuesta2 = com.EjecutarSQL(aParams, out aOutPut, out pStError);
                pDataOUT = aOutPut;
                return respuesta2;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                object[] aParams = (object[])pDataIN;
                object[] aOutPut;
                int respuesta2 = com.EjecutarSQL(aParams, out aOutPut, out pStError);
                pDataOUT = aOutPut;
                return respuesta2;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Behaves like ProgramLogin on failure. A communication failure or timeout returns 0, sets
        /// the output to the integer 0 and passes back the exception message. It never reconnects.
        /// </summary>
        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] aParams = (object[])pDataIn;
                object[] aOut;
                int respuesta = com.Procesar(aParams, out aOut, out pStError);
                pDataOut = aOut;
                return respuesta;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException e)
            {
                pDataOut = 0;
                pStError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                pDataOut = 0;
                pStError = e.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        
        /// <summary>
        /// Follows the same recovery as EjecutarSQL: one reconnect and one retry after a
        /// communication failure or timeout, with the input cast again because the first cast is
        /// scoped to the try.
        /// </summary>
        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            int respuesta;
            object[] aOut;
            try
            {
                object[] aParams = (object[])pDataIn;
                respuesta = com.Progreso(aParams, out aOut, out pStError);
                pDataOut = aOut;
                return respuesta;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                object[] aParams = (object[])pDataIn;
                object[] aOut2;
                int respuesta2 = com.Progreso(aParams, out aOut2, out pStError);
                pDataOut = aOut2;
                return respuesta2;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                object[] aParams = (object[])pDataIn;
                object[] aOut2;
                int respuesta2 = com.Progreso(aParams, out aOut2, out pStError);
                pDataOut = aOut2;
                return respuesta2;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #region Dispose
        /// <summary>
        /// A faulted WCF channel is aborted, because calling Close on it throws. Any other channel
        /// is closed normally. The casts assume the channel object implements IClientChannel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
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
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        #endregion        
        #endregion
    }
}
