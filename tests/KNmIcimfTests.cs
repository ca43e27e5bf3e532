using System;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace KNmIcimfBD.Tests
{
    /// <summary>
    /// Each job of KNmIcimf through a logged-in client against the stand-in app server.
    /// </summary>
    public class KNmIcimfTests : IClassFixture<AppServerFixture>
    {
        readonly AppServerFixture servidor;

        public KNmIcimfTests(AppServerFixture servidor)
        {
            this.servidor = servidor;
        }

        static string Texto(object paquete)
        {
            return Encoding.UTF8.GetString((byte[])paquete);
        }

        /// <summary>
        /// Runs a statement through EjecutarSQL and fails the test unless it returns 0, then
        /// decodes the single packet in dataOut. The first of datos is the SQL, and the rest fill
        /// its ? marks in order. It is internal so that ReconnectTests can use it.
        /// </summary>
        internal static string Sql(KNmIcimf com, params object[] datos)
        {
            object dataOut;
            string error;
            Assert.Equal(0, com.EjecutarSQL(datos, out dataOut, out error));
            return Texto(((object[])dataOut)[0]);
        }

        /// <summary>
        /// A table named tabla with the rows 1 Ana and 2 Luis.
        /// </summary>
        static void Tabla(KNmIcimf com, string tabla)
        {
            // INTEGER PRIMARY KEY makes CODIGO unique, so a second row with key 1 fails, as the
            // AS_ApplyUpdates test relies on.
            Sql(com, "CREATE TABLE " + tabla + " (CODIGO INTEGER PRIMARY KEY, NOMBRE TEXT)");
            Sql(com, "INSERT INTO " + tabla + " VALUES (?, ?), (?, ?)", 1, "Ana", 2, "Luis");
        }

        [Fact]
        public void ProgramLogin_AcceptsRefusesAndReportsTransportFailure()
        {
            using KNmIcimf com = new KNmIcimf();
            com.Set_Appserver("localhost", servidor.Port);
            object dataOut;
            string error;

            Assert.Equal(1, com.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
            Assert.Equal("Usuario o clave vacios", error);

            Assert.Equal(0, com.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal("ana", ((object[])dataOut)[0]);
            // The second output value is the WCF session id, so only its presence is checked.
            Assert.False(String.IsNullOrEmpty((string)((object[])dataOut)[1]));

            using KNmIcimf sinServidor = new KNmIcimf();
            // Nothing listens on port 1, so the call fails in transport. KNmIcimf still returns 0,
            // puts 0 in dataOut and reports the failure only through error.
            sinServidor.Set_Appserver("localhost", "1");
            Assert.Equal(0, sinServidor.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.False(String.IsNullOrEmpty(error));
        }

        [Fact]
        public void EjecutarSQL_RunsWithValuesAndReportsSqlError()
        {
            using KNmIcimf com = servidor.Conectar();
            Tabla(com, "SQL_T");
            // Only NOMBRE of row 2 is selected, so the packet is the single line Luis followed by
            // a newline.
            Assert.Equal("Luis\n", Sql(com, "SELECT NOMBRE FROM SQL_T WHERE CODIGO = ?", 2));

            object dataOut;
            string error;
            Assert.Equal(1, com.EjecutarSQL(new object[] { "SELECT * FROM NO_EXISTE" }, out dataOut, out error));
            Assert.Contains("NO_EXISTE", error);
            Assert.Empty((object[])dataOut);
        }

        [Fact]
        public void AS_GetRecords_FixesArgumentsAndEmptiesParams()
        {
            using KNmIcimf com = servidor.Conectar();
            Tabla(com, "REC_T");
            int filas;
            object owner = null;

            object parametros = DBNull.Value;
            Assert.Equal("1\tAna\n2\tLuis\n", Texto(com.AS_GetRecords("REC_T", -1, out filas, 0, null, ref parametros, ref owner)));
            Assert.Equal(2, filas);
            Assert.Equal("", parametros);

            // A single value, not an array, serves as the one ? parameter.
            parametros = 2;
            Assert.Equal("Luis\n", Texto(com.AS_GetRecords("REC_T", -1, out filas, 0, "SELECT NOMBRE FROM REC_T WHERE CODIGO = ?", ref parametros, ref owner)));
            Assert.Equal("", parametros);

            parametros = new object[] { 0, "Ana" };
            // Both rows match, but Count 1 keeps only the first row the query returns, Ana, so
            // RecsOut is 1.
            Assert.Equal("Ana\n", Texto(com.AS_GetRecords("REC_T", 1, out filas, 0, "SELECT NOMBRE FROM REC_T WHERE CODIGO > ? OR NOMBRE = ?", ref parametros, ref owner)));
            Assert.Equal(1, filas);
        }

        [Fact]
        public void AS_ApplyUpdates_ReturnsDBNullWhenEveryRowGoesIn()
        {
            using KNmIcimf com = servidor.Conectar();
            Tabla(com, "UPD_T");
            int errores;
            object owner = null;

            Assert.Equal(DBNull.Value, com.AS_ApplyUpdates("UPD_T", Encoding.UTF8.GetBytes("3\tEva\n"), -1, out errores, ref owner));
            Assert.Equal(0, errores);
            Assert.Equal("Eva\n", Sql(com, "SELECT NOMBRE FROM UPD_T WHERE CODIGO = 3"));

            // Key 1 already exists, so that row fails and comes back as the packet of failed rows.
            // MaxErrors -1 sets no limit, so row 4 is still inserted.
            object fallidas = com.AS_ApplyUpdates("UPD_T", Encoding.UTF8.GetBytes("1\tOtra\n4\tJuan\n"), -1, out errores, ref owner);
            Assert.Equal("1\tOtra\n", Texto(fallidas));
            Assert.Equal(1, errores);
        }

        [Fact]
        public void AS_GetProviderNames_ListsTheTables()
        {
            using KNmIcimf com = servidor.Conectar();
            Tabla(com, "PROV_T");
            // The names come as one newline-separated string that also holds SALIDAS and the other
            // tests' tables, so only membership is checked.
            Assert.Contains("PROV_T", ((string)com.AS_GetProviderNames()).Split('\n'));
        }

        [Fact]
        public void AS_GetParams_ReturnsTheColumnNames()
        {
            using KNmIcimf com = servidor.Conectar();
            Tabla(com, "PAR_T");
            object owner = null;
            // A single row holding the column names in table order.
            Assert.Equal("CODIGO\tNOMBRE\n", Texto(com.AS_GetParams("PAR_T", ref owner)));
        }

        [Fact]
        public void AS_RowRequest_ReturnsTheRowOfTheKey()
        {
            using KNmIcimf com = servidor.Conectar();
            Tabla(com, "ROW_T");
            object owner = null;
            // The key is matched as text against the first column, so 2 finds the Luis row.
            Assert.Equal("2\tLuis\n", Texto(com.AS_RowRequest("ROW_T", 2, 0, ref owner)));
        }

        [Fact]
        public void AS_DataRequest_CountsTheKeysAndTakesDBNull()
        {
            using KNmIcimf com = servidor.Conectar();
            Tabla(com, "DATA_T");
            // Keys 1 and 2 exist and 7 does not, so the count is 2. DBNull.Value is accepted and
            // matches no row.
            Assert.Equal(2, com.AS_DataRequest("DATA_T", new object[] { 1, 2, 7 }));
            Assert.Equal(0, com.AS_DataRequest("DATA_T", DBNull.Value));
        }

        [Fact]
        public void AS_Execute_RunsTheCommandWithItsValue()
        {
            using KNmIcimf com = servidor.Conectar();
            Tabla(com, "EXE_T");
            object parametros = 1;
            object owner = null;
            // The single value in Params becomes the one ? parameter, so only row 1 is deleted and
            // Luis is left.
            com.AS_Execute("EXE_T", "DELETE FROM EXE_T WHERE CODIGO = ?", ref parametros, ref owner);
            Assert.Equal("2\tLuis\n", Sql(com, "SELECT * FROM EXE_T"));
        }

        [Fact]
        public void Generic_EchoesItsInputAndTakesDBNull()
        {
            using KNmIcimf com = servidor.Conectar();
            object dataOut;
            Assert.Equal(2, com.Generic(new object[] { 5, "a" }, out dataOut));
            Assert.Equal(new object[] { 5, "a" }, dataOut);
            // DBNull.Value reaches the server as an array holding one empty string, so the echo
            // has length 1.
            Assert.Equal(1, com.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersDate()
        {
            using KNmIcimf com = servidor.Conectar();
            Assert.InRange(com.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AsignaEmpresa_IsRecordedWithActualizarSalidas()
        {
            using KNmIcimf com = servidor.Conectar();
            com.AsignaEmpresa(new object[] { "EMP01" });
            com.ActualizarSalidas("NOMINA");
            // ActualizarSalidas writes the user from this session's login and the company set just
            // before into SALIDAS.
            Assert.Equal("ana\tEMP01\n", Sql(com, "SELECT USUARIO, EMPRESA FROM SALIDAS WHERE PROGRAMA = ?", "NOMINA"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsAPathForEachProgram()
        {
            using KNmIcimf com = servidor.Conectar();
            object dataOut;
            com.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTAB" }, "-x", "A", "ana", out dataOut);
            object[] rutas = (object[])dataOut;
            Assert.Equal(2, rutas.Length);
            Assert.EndsWith("/NOMINA.exe -x", (string)rutas[0]);
            Assert.EndsWith("/CONTAB.exe -x", (string)rutas[1]);
        }

        [Fact]
        public void GenerarRMT_CountsItsValues()
        {
            using KNmIcimf com = servidor.Conectar();
            Assert.Equal(3, com.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void ServerFault_ReachesTheCallerAsCOMException()
        {
            using KNmIcimf com = new KNmIcimf();
            com.Set_Appserver("localhost", servidor.Port);
            object dataOut;
            COMException e = Assert.Throws<COMException>(() => com.Generic(new object[] { 1 }, out dataOut));
            Assert.Equal("Sesion sin ingreso: llame primero a ProgramLogin", e.Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            // Disposing a client that never connected must not throw.
            new KNmIcimf().Dispose();

            KNmIcimf com = servidor.Conectar();
            com.Dispose();
            object dataOut;
            // A call after Dispose gives a COMException whose message starts with the
            // ObjectDisposedException's text.
            COMException e = Assert.Throws<COMException>(() => com.Generic(new object[] { 1 }, out dataOut));
            Assert.StartsWith("System.ObjectDisposedException", e.Message);
        }
    }

    /// <summary>
    /// The stand-in is restarted, so every session is lost; it gets a server of its own.
    /// </summary>
    public class ReconnectTests : IClassFixture<AppServerFixture>
    {
        readonly AppServerFixture servidor;

        public ReconnectTests(AppServerFixture servidor)
        {
            this.servidor = servidor;
        }

        [Fact]
        public void AfterRestart_ReconnectingMembersReplayTheLogin_GenericReportsInactivity()
        {
            using KNmIcimf nombres = servidor.Conectar();
            using KNmIcimf sql = servidor.Conectar();
            // Each client holds its own session, and the restart loses all three.
            KNmIcimf generico = servidor.Conectar();
            servidor.Reiniciar();

            object dataOut;
            // Generic does not reconnect and reports the lost session with this text at the end of
            // the message.
            COMException e = Assert.Throws<COMException>(() => generico.Generic(new object[] { 1 }, out dataOut));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);

            // This member reconnects and logs in again, so it succeeds on the new server, whose
            // database holds only SALIDAS.
            Assert.Equal("SALIDAS", nombres.AS_GetProviderNames());
            // SELECT ? returns its single value as a one-line packet.
            Assert.Equal("ana\n", KNmIcimfTests.Sql(sql, "SELECT ?", "ana"));
        }
    }
}
