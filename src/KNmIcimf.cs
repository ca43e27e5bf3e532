/*
 * Exposes a COM class that forwards each IKNmIcimf call and each AS_ provider call to a WCF
 * channel of IKNmIcimfWCF. Along the way it converts COM variants such as DBNull and plain objects
 * into the object[] shapes the contract expects. All forwarding methods use the channel in com, so
 * Set_Appserver must run before any of them. Server faults and unexpected errors reach the caller
 * as COMException. AS_ApplyUpdates, AS_GetRecords, EjecutarSQL and the AS_ read calls handle a
 * lost connection by reconnecting through InicializaServer, which reuses the endpoint and login
 * data stored in the g_ fields, and then repeating the call once. The remaining methods report the
 * failure instead, and ProgramLogin reports it as a 0 result.
 */
using System;
using System.Runtime.InteropServices;
using KNmIcimfBD.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmIcimfBD
{
    /// <summary>
    /// AutoDual gives COM clients both early and late binding to every public member, and the
    /// ProgId lets them create the object by name. Changing the Guid or ProgId breaks existing COM
    /// registrations.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("DA984800-959B-4A38-AF05-3FCA3804A242")]
    [ProgId("KNmIcimfBD.KNmIcimf")]
    public class KNmIcimf : IKNmIcimf, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// WCF channel proxy to the server. It is null until Set_Appserver runs and is replaced on
        /// every reconnect.
        /// </summary>
        IKNmIcimfWCF com = null;
        /// <summary>
        /// Fixed inactivity text. It is appended to the exception type name when a timeout, or in
        /// some methods a lost connection, is reported instead of retried.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// g_data_in keeps the last array passed to ProgramLogin so that InicializaServer can log
        /// in again with it. g_data_out and g_Txterror only receive the outputs of that replay.
        /// </summary>
        object g_data_in, g_data_out;
        /// <summary>
        /// The endpoint last given to Set_Appserver, reused by InicializaServer to build a fresh
        /// channel.
        /// </summary>
        string g_Txterror, g_host, g_port;

        //CONSTRUCTOR

        public KNmIcimf()
        {
        }

        /// <summary>
        /// Rebuilds the channel at the stored endpoint and replays the last login, throwing the
        /// server's error text only when ProgramLogin returns 1. Any other result, including the 0
        /// that ProgramLogin returns after a communication failure, lets the caller go on to its
        /// retry.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        /// <summary>
        /// Stores the host (valueA) and port (valueB) for later reconnects and opens a new channel;
        /// calling it again aborts the previous channel, which is often faulted by then, so that its
        /// connection is released.
        /// </summary>
        public void Set_Appserver(String valueA, String valueB)
        {
            g_host = valueA;
            g_port = valueB;
            // The channel is cast to IClientChannel to reach Abort, which unlike Close does not
            // throw on a faulted channel.
            if (com != null)
                ((IClientChannel)com).Abort();
            //Se crea el chanel para invocar los metodos 
            com = new ServiceWrapper<IKNmIcimfWCF>(valueA, valueB).Channel;
        }

        /// <summary>
        /// Sends a delta of changes to the provider. A null result becomes DBNull.Value on both the
        /// first call and the retry.
        /// </summary>
        public Object AS_ApplyUpdates(String ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                Object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                //Se define en null porque de lo contrario envía NaN en la info de retorno y no se distingue si es string
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so it must be caught first.
                // If it were caught later, a server-side error would trigger a reconnect and a
                // second call.
                throw new COMException(e.Message);
            }

            catch (CommunicationException)
            {
                // Reconnect and repeat the call once. An exception thrown by this retry leaves the
                // method unwrapped, because sibling catch clauses do not cover code running inside
                // a catch block.
                this.InicializaServer();

                Object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                //Se define en null porque de lo contrario envía NaN en la info de retorno y no se distingue si es string
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (TimeoutException)
            {
                // TimeoutException is not a CommunicationException, so it needs its own clause to
                // get the same reconnect and single retry.
                this.InicializaServer();

                Object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                //Se define en null porque de lo contrario envía NaN en la info de retorno y no se distingue si es string
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (Exception e)
            {
                // The full type name and the message are joined without a separator here, whereas
                // the later methods put two spaces between them.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Fetches records from a provider. CommandText null becomes an empty string, and Params is
        /// normalized into the object[] the contract requires.
        /// </summary>
        public Object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull first becomes "", so the branch below wraps it. DBNull ends up as {""}, a
            // scalar 5 as {5}, and an existing object[] is passed through unchanged.
            if (Params is System.DBNull)
            {
                Params = "";
            }

            object[] Params_Out;
            if ((Params is object[]) && !(Params is System.DBNull))
            {
                Params_Out = (Object[])Params;
            }
            else
            {
                Params_Out = new object[1];
                Params_Out[0] = Params;
            }
            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_Out, ref OwnerData);
                // Params is reset to "" after the call, so the COM caller never receives the array
                // the server returns in Params_Out.
                Params = "";
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();

                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_Out, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();

                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params_Out, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Data must be DBNull or an object[]. The cast runs before the try, so any other value
        /// throws InvalidCastException directly to the caller rather than a COMException.
        /// </summary>
        public Object AS_DataRequest(String ProviderName, Object Data)
        {
            object[] Data_Out;
            if (!(Data is System.DBNull))
            {
                Data_Out = (Object[])Data;
            }
            else
            {
                // DBNull is sent as a one-element array holding an empty string.
                Data_Out = new object[1] { "" };
            }
            try
            {
                return com.AS_DataRequest(ProviderName, Data_Out);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // A lost connection gets one reconnect and retry, while a timeout is reported with
                // Message and not retried. The same split applies in AS_GetProviderNames,
                // AS_GetParams and AS_RowRequest.
                this.InicializaServer();

                return com.AS_DataRequest(ProviderName, Data_Out);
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
        /// Asks the server for its provider names, taking no input to normalize.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();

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
        public Object AS_GetParams(String ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by reference, so the server's value comes back to the COM
                // caller when the call succeeds.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();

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
        public Object AS_RowRequest(String ProviderName, Object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is passed as received, with no DBNull or array conversion.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();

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
        /// <summary>
        /// Runs a provider command without any retry. A lost connection is reported with the
        /// channel's own message rather than Message.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref object Params, ref object OwnerData)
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
        /// <summary>
        /// Logs in to the server. p_data_in is cast to object[], and it is stored before the call
        /// so that InicializaServer can replay the same login after a reconnect.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;

                Object[] auxp_data_out;
                int resul = com.ProgramLogin((Object[])p_data_in, out auxp_data_out, out p_txtError);
                p_data_out = auxp_data_out;

                return resul;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A communication failure or timeout comes back as result 0, with the message in
                // p_txtError and p_data_out set to 0, instead of as an exception.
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
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }
        /// <summary>
        /// DBNull becomes {""} before the try. Any other non-array value fails the cast there,
        /// raising an InvalidCastException that is not wrapped.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] pData_In;
            if (pDataIN is System.DBNull)
            {
                pData_In = new object[1] { "" };
            }
            else
            {
                pData_In = (Object[])pDataIN;
            }
            try
            {
                Object[] pData_Out;
                int resul = com.Generic(pData_In, out pData_Out);
                pDataOUT = pData_Out;

                return resul;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // This method does not reconnect. Both a lost connection and a timeout are
                // reported as the exception type name followed by Message.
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
        /// Returns the server's date and time. From here on, errors are reported as the type name,
        /// two spaces, then the text.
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
        /// <summary>
        /// Sends the program code to the server and returns nothing; there is no reconnect on any
        /// error.
        /// </summary>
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
                Object[] pData_Out;
                // pArrPrograma is cast inside the try, so a non-array value surfaces as a
                // COMException whose text starts with the InvalidCastException type name.
                com.BuscarPathProgramaArreglo((Object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pData_Out);
                pDataOUT = pData_Out;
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
                // Returns the server's int result unchanged; no reconnect is attempted on any
                // error.
                return com.GenerarRMT((Object[])pDataIN);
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
                // pDataIN is cast inside the try, so a bad value is wrapped like any other error.
                com.AsignaEmpresa((Object[])pDataIN);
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
        /// <summary>
        /// Runs SQL on the server, with the same single reconnect and retry on a lost connection or
        /// timeout as AS_ApplyUpdates.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            int resul;
            Object[] pData_Out;

            try
            {
                resul = com.EjecutarSQL((Object[])pDataIN, out pData_Out, out pStError);
                pDataOUT = pData_Out;
                return resul;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();

                // pDataIN is cast again for the retry, and the out values are written only by
                // whichever call succeeds.
                resul = com.EjecutarSQL((Object[])pDataIN, out pData_Out, out pStError);
                pDataOUT = pData_Out;
                return resul;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();

                resul = com.EjecutarSQL((Object[])pDataIN, out pData_Out, out pStError);
                pDataOUT = pData_Out;
                return resul;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);

            }
        }

        /// <summary>
        /// Empty handler; nothing attaches it to the channel.
        /// </summary>
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closes the channel if one was opened, aborting it instead when it is faulted, because
        /// Close on a faulted channel throws. com stays set afterwards.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                    ((IClientChannel)this.com).Abort();
                else
                    ((IClientChannel)this.com).Close();
        }
    }
}
