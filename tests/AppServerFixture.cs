using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KNmIcimfBD.Tests
{
    /// <summary>
    /// Runs the stand-in app server (stubs/AppServer) with mono on a free port for one test class.
    /// </summary>
    public class AppServerFixture : IDisposable
    {
        Process proceso;
        public string Port { get; }

        public AppServerFixture()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Port = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Iniciar();
        }

        void Iniciar()
        {
            string configuracion = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            string exe = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "stubs", "AppServer", "bin", configuracion, "net48", "AppServer.exe");
            proceso = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Port) { RedirectStandardOutput = true });
            if (proceso.StandardOutput.ReadLine() == null)
            {
                throw new InvalidOperationException("The stand-in app server did not start");
            }
        }

        /// <summary>
        /// A client as a caller makes one: connected to this server and logged in.
        /// </summary>
        public KNmIcimf Conectar()
        {
            KNmIcimf com = new KNmIcimf();
            com.Set_Appserver("localhost", Port);
            object dataOut;
            string error;
            if (com.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error) != 0)
            {
                throw new InvalidOperationException(error);
            }
            return com;
        }

        /// <summary>
        /// Ends the server process and starts a new one on the same port, so every session is lost.
        /// </summary>
        public void Reiniciar()
        {
            Dispose();
            Iniciar();
        }

        public void Dispose()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }
    }
}
