/*
 * Connects to the app server named by the first two arguments and logs in with the next two. It
 * then creates a CLIENTES table and adds one row by SQL and one through AS_ApplyUpdates. Finally
 * it reads the table back as one packet and prints it with the server's date.
 */
using System;
using System.Text;
using KNmIcimfBD;

namespace Example
{
    /// <summary>
    /// The client's part: dotnet run --project example -- HOST PORT USER PASSWORD
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            KNmIcimf server = new KNmIcimf();
            server.Set_Appserver(args[0], args[1]);

            object dataOut;
            string error;
            if (server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) != 0)
            {
                Console.WriteLine("Login refused: " + error);
                return 1;
            }

            server.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS CLIENTES (CODIGO, NOMBRE)" }, out dataOut, out error);
            server.EjecutarSQL(new object[] { "INSERT INTO CLIENTES VALUES (?, ?)", 1, "Ana" }, out dataOut, out error);

            int errores;
            object owner = null;
            server.AS_ApplyUpdates("CLIENTES", Encoding.UTF8.GetBytes("2\tLuis\n"), -1, out errores, ref owner);

            int filas;
            object parametros = DBNull.Value;
            object paquete = server.AS_GetRecords("CLIENTES", -1, out filas, 0, null, ref parametros, ref owner);
            Console.WriteLine(filas + " rows:");
            Console.Write(Encoding.UTF8.GetString((byte[])paquete));

            Console.WriteLine("Server date: " + server.BuscarFechaServidor());
            server.Dispose();
            return 0;
        }
    }
}
