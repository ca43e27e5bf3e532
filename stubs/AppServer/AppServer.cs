// Stand-in app server: a plain replacement for the real app server, which can't be had here. It is
// not that server; it lets KNmIcimf's calls run against one in-memory SQLite database and computes
// every answer from its input. Run it with: mono AppServer.exe PORT
// A data packet here is a byte[] of UTF-8 text, a row a line, fields separated by tabs.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Threading;
using System.Xml;
using KNmIcimfBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmIcimfBD.AppServer
{
    /// <summary>
    /// One instance per session; the database is shared by every session of the process.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServer : IKNmIcimfWCF
    {
        static SqliteConnection db;
        string usuario, empresa;

        static void Main(string[] args)
        {
            db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            Consulta("CREATE TABLE SALIDAS (USUARIO, EMPRESA, PROGRAMA, FECHA)", new object[0]);

            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = Int32.MaxValue;
            binding.MaxBufferSize = Int32.MaxValue;
            binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            string address = "net.tcp://localhost:" + args[0] + "/IKNmIcimfWCF";
            ServiceHost host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKNmIcimfWCF), binding, address);
            host.Open();
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(new Fallas());
            }
            Console.WriteLine("AppServer listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Sends an operation's exception back as a fault with its text; Mono's own fault carries
        /// neither that text nor the RelatesTo header that the client needs to match it.
        /// </summary>
        class Fallas : IErrorHandler
        {
            public bool HandleError(Exception error)
            {
                return true;
            }

            public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
            {
                fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), "http://www.w3.org/2005/08/addressing/soap/fault");
                fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
            }
        }

        /// <summary>
        /// Runs sql with values as its ? parameters and returns the result rows; an SQL error
        /// becomes a FaultException with the error's text.
        /// </summary>
        static List<object[]> Consulta(string sql, IEnumerable<object> values)
        {
            lock (db)
            {
                try
                {
                    using (SqliteCommand cmd = new SqliteCommand(sql, db))
                    {
                        foreach (object value in values)
                        {
                            cmd.Parameters.Add(new SqliteParameter { Value = value });
                        }
                        List<object[]> rows = new List<object[]>();
                        using (IDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                object[] row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                rows.Add(row);
                            }
                        }
                        return rows;
                    }
                }
                catch (SqliteException e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }

        static byte[] Paquete(IEnumerable<object[]> rows)
        {
            return Encoding.UTF8.GetBytes(String.Concat(rows.Select(row =>
                String.Join("\t", row.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture))) + "\n")));
        }

        static IEnumerable<string[]> Filas(object paquete)
        {
            return Encoding.UTF8.GetString((byte[])paquete).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split('\t'));
        }

        /// <summary>
        /// The rows of a table whose first column, as text, is one of keys.
        /// </summary>
        static List<object[]> Buscar(string ProviderName, IEnumerable<object> keys)
        {
            HashSet<string> texts = new HashSet<string>(keys.Select(k => Convert.ToString(k, CultureInfo.InvariantCulture)));
            return Consulta("SELECT * FROM " + ProviderName, new object[0])
                .Where(row => texts.Contains(Convert.ToString(row[0], CultureInfo.InvariantCulture))).ToList();
        }

        void Sesion()
        {
            if (usuario == null)
            {
                throw new FaultException("Sesion sin ingreso: llame primero a ProgramLogin");
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            if (String.IsNullOrEmpty(Convert.ToString(pDataIN[0])) || String.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pStError = "Usuario o clave vacios";
                return 1;
            }
            usuario = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { usuario, OperationContext.Current.SessionId };
            pStError = "";
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            try
            {
                pDataOUT = new object[] { Paquete(Consulta((string)pDataIN[0], pDataIN.Skip(1))) };
                pStError = "";
                return 0;
            }
            catch (FaultException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            string sql = CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText;
            List<object[]> rows = Consulta(sql, Params);
            if (Count >= 0)
            {
                rows = rows.Take(Count).ToList();
            }
            RecsOut = rows.Count;
            return Paquete(rows);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            ErrorCount = 0;
            List<object[]> fallidas = new List<object[]>();
            foreach (string[] row in Filas(Delta))
            {
                try
                {
                    Consulta("INSERT INTO " + ProviderName + " VALUES (" + String.Join(",", row.Select(v => "?")) + ")", row);
                }
                catch (FaultException)
                {
                    ErrorCount++;
                    fallidas.Add(row);
                    if (MaxErrors >= 0 && ErrorCount > MaxErrors)
                    {
                        break;
                    }
                }
            }
            return fallidas.Count == 0 ? null : Paquete(fallidas);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            bool sinValor = Params == null || Params is DBNull || "".Equals(Params);
            Consulta(CommandText, sinValor ? new object[0] : new[] { Params });
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return String.Join("\n", Consulta("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", new object[0]).Select(row => row[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            return Paquete(new[] { Consulta("PRAGMA table_info(" + ProviderName + ")", new object[0]).Select(row => row[1]).ToArray() });
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            return Paquete(Buscar(ProviderName, new[] { Row }));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return Buscar(ProviderName, Data).Count;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Consulta("INSERT INTO SALIDAS VALUES (?, ?, ?, ?)", new object[] { usuario, empresa, pStCodProg, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            string carpeta = Path.GetDirectoryName(typeof(AppServer).Assembly.Location);
            pDataOUT = pArrPrograma.Select(p => (object)(Path.Combine(carpeta, p + ".exe") + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return pDataIN.Length;
        }
    }
}
