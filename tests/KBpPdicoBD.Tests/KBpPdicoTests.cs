/*
 * xUnit tests that drive KBpPdico the way a COM client would, against ServidorKactus hosted in the
 * same process. xUnit builds a new instance for each test, so the constructor opens a host on a
 * free loopback port, connects a client and logs it in, and Dispose closes the client and aborts
 * the host. The server keeps providers, jobs and Salidas in static fields, which outlive both
 * instances and hosts. For that reason each instance uses its own provider name, and a restarted
 * host still finds the data. Aplicar and Leer wrap writing to and reading from that provider.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;

using KBpPdicoBD;
using KBpPdicoWCF;
using Xunit;

namespace KBpPdicoBD.Tests
{
    /// <summary>Llama a KBpPdico como lo hace el cliente COM, contra el servidor Kactus de prueba.</summary>
    public class KBpPdicoTests : IDisposable
    {
        /// <summary>
        /// Found once per instance and reused by ReabrirServidor, so a restarted host listens where
        /// the client already points.
        /// </summary>
        private readonly int g_puerto;
        private ServiceHost g_host;
        private readonly KBpPdico g_cliente;
        /// <summary>
        /// A unique name keeps this test's records apart from the records of other tests in the
        /// shared static table. It also ensures the provider is unknown until Aplicar runs, which
        /// ErrorDelServidor relies on.
        /// </summary>
        private readonly string g_proveedor = "Prov" + Guid.NewGuid().ToString("N");
        private object g_propietario = null;

        public KBpPdicoTests()
        {
            // Binding to port 0 lets the operating system choose a free port. The listener is
            // stopped before the host opens so that the port is released for it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            g_puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            g_host = ServidorKactus.Abrir(g_puerto);
            g_cliente = Conectar();
            object datos;
            string error;
            // The server refuses every call on a session before a successful ProgramLogin, so
            // every test starts with a logged-in client.
            Assert.Equal(0, g_cliente.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
        }

        public void Dispose()
        {
            g_cliente.Dispose();
            g_host.Abort();
        }

        /// <summary>
        /// Each call gives a new channel and so a new server session, which starts without a login.
        /// </summary>
        private KBpPdico Conectar()
        {
            KBpPdico cliente = new KBpPdico();
            cliente.Set_Appserver("localhost", g_puerto.ToString());
            return cliente;
        }

        /// <summary>
        /// The server splits the delta on newlines and drops empty entries, so each argument
        /// becomes one record.
        /// </summary>
        private object Aplicar(params string[] pArrRegistros)
        {
            int errores;
            return g_cliente.AS_ApplyUpdates(g_proveedor, Encoding.UTF8.GetBytes(string.Join("\n", pArrRegistros)), 0, out errores, ref g_propietario);
        }

        /// <summary>
        /// A count of 0 returns every record. pParametros is passed by ref as a local copy, so any
        /// change the call makes is discarded.
        /// </summary>
        private string Leer(int pInCantidad, object pParametros, out int pInEnviados)
        {
            return Encoding.UTF8.GetString((byte[])g_cliente.AS_GetRecords(g_proveedor, pInCantidad, out pInEnviados, 0, null, ref pParametros, ref g_propietario));
        }

        /// <summary>
        /// Closing the host ends g_cliente's session, while the static data on the server survives
        /// the restart.
        /// </summary>
        private void ReabrirServidor()
        {
            g_host.Close();
            g_host = ServidorKactus.Abrir(g_puerto);
        }

        [Fact]
        public void Set_Appserver_AbreUnCanalConSesionPropia()
        {
            // otro never logged in, so the server's "Sesión no iniciada" fault arrives as a
            // COMException. g_cliente's session is not affected.
            KBpPdico otro = Conectar();
            COMException ex = Assert.Throws<COMException>(() => otro.BuscarFechaServidor());
            Assert.Contains("Sesión no iniciada", ex.Message);
            otro.Dispose();
            g_cliente.BuscarFechaServidor();
        }

        [Fact]
        public void ProgramLogin_DevuelveLosDatosDelServidor_OElRechazoConSuTexto()
        {
            object datos;
            string error;
            Assert.Equal(0, g_cliente.ProgramLogin(new object[] { "luis", "secreta" }, out datos, out error));
            Assert.Equal("luis", ((object[])datos)[0]);
            Assert.Equal(1, g_cliente.ProgramLogin(new object[] { "luis", "" }, out datos, out error));
            Assert.Equal("Usuario o clave vacíos", error);
        }

        [Fact]
        public void ProveedoresMidas_LeenLosRegistros()
        {
            int enviados;
            Aplicar("1;Ana", "2;Luis", "3;Luisa");
            // A count of 0 gives all three records; the count of 2 below gives the first two.
            Assert.Equal("1;Ana\n2;Luis\n3;Luisa", Leer(0, new object[] { "" }, out enviados));
            Assert.Equal(3, enviados);
            Assert.Equal("1;Ana\n2;Luis", Leer(2, new object[] { "" }, out enviados));
            Assert.Equal(2, enviados);
            Assert.Contains(g_proveedor, ((string)g_cliente.AS_GetProviderNames()).Split(','));
            Assert.Equal(3, g_cliente.AS_GetParams(g_proveedor, ref g_propietario));
            Assert.Equal("2;Luis", g_cliente.AS_RowRequest(g_proveedor, 2, 0, ref g_propietario));
            // Counts the records whose text contains "Luis": "2;Luis" and "3;Luisa" match, giving
            // 2.
            Assert.Equal(2, g_cliente.AS_DataRequest(g_proveedor, new object[] { "Luis" }));
        }

        [Fact]
        public void ProveedoresMidas_EscribenYBorran()
        {
            // The server's apply returns null, and the client is expected to hand it back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, Aplicar("1;Ana", "2;Luis"));
            object parametros = null;
            // The server removes every record whose text contains the command text, so only
            // "2;Luis" remains.
            g_cliente.AS_Execute(g_proveedor, "Ana", ref parametros, ref g_propietario);
            int enviados;
            Assert.Equal("2;Luis", Leer(0, new object[] { "" }, out enviados));
        }

        [Fact]
        public void ValoresNullDeCom_SeSustituyenAntesDeViajar()
        {
            Aplicar("1;Ana", "2;Luis");
            int enviados;
            object parametros = DBNull.Value;
            Assert.Equal("1;Ana\n2;Luis", Encoding.UTF8.GetString((byte[])g_cliente.AS_GetRecords(g_proveedor, 0, out enviados, 0, null, ref parametros, ref g_propietario)));
            // A DBNull parameter comes back as "", and a non-array parameter is also accepted.
            // DBNull data for AS_DataRequest matches both records, which fits a search text of "",
            // since every record contains it. Generic with DBNull sends one element, "", and its
            // reversed array is that same element.
            Assert.Equal("", parametros);
            Assert.Equal("1;Ana\n2;Luis", Leer(0, "no es arreglo", out enviados));
            Assert.Equal(2, g_cliente.AS_DataRequest(g_proveedor, DBNull.Value));
            object salida;
            Assert.Equal(1, g_cliente.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
        }

        [Fact]
        public void Generic_DevuelveLosElementosDelServidor()
        {
            object salida;
            Assert.Equal(3, g_cliente.Generic(new object[] { "a", 2, "c" }, out salida));
            Assert.Equal(new object[] { "c", 2, "a" }, salida);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveElRelojDelServidor()
        {
            // The one-minute window allows for call time, since client and server share the clock.
            Assert.InRange(g_cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RegistraCadaPrograma()
        {
            // Salidas is a static list shared by all tests, so the port suffix keeps these program
            // names unique to this instance.
            g_cliente.ActualizarSalidas("NOMINA" + g_puerto);
            g_cliente.ActualizarSalidas("CONTAB" + g_puerto);
            Assert.Contains("NOMINA" + g_puerto, ServidorKactus.Salidas);
            Assert.Contains("CONTAB" + g_puerto, ServidorKactus.Salidas);
        }

        [Fact]
        public void AsignaEmpresa_DaLaCarpetaDeBuscarPathProgramaArreglo()
        {
            object salida;
            g_cliente.AsignaEmpresa(new object[] { "EMP01" });
            g_cliente.BuscarPathProgramaArreglo(new object[] { "NOMINA", "CONTAB" }, "/u ana", "A", "ana", out salida);
            // Each path is the company, a backslash, the program, ".exe " and the parameters, so
            // empty parameters leave a trailing space.
            Assert.Equal(new object[] { "EMP01\\NOMINA.exe /u ana", "EMP01\\CONTAB.exe /u ana" }, salida);
            g_cliente.AsignaEmpresa(new object[] { "EMP02" });
            g_cliente.BuscarPathProgramaArreglo(new object[] { "NOMINA" }, "", "A", "ana", out salida);
            Assert.Equal(new object[] { "EMP02\\NOMINA.exe " }, salida);
        }

        [Fact]
        public void GenerarRMT_DevuelveLaRespuestaDelServidor()
        {
            Assert.Equal(2, g_cliente.GenerarRMT(new object[] { "RMT01", "RMT02" }));
        }

        [Fact]
        public void EjecutarSQL_DevuelveResultado_OElErrorConSuTexto()
        {
            object salida;
            string error;
            // The server counts statements per session from 0, so the answers are 1 and then 2. An
            // empty statement also returns 1, and only the error text tells it apart from a
            // success.
            Assert.Equal(1, g_cliente.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(2, g_cliente.EjecutarSQL(new object[] { "SELECT 2" }, out salida, out error));
            Assert.Equal(new object[] { "SELECT 2" }, salida);
            Assert.Equal(1, g_cliente.EjecutarSQL(new object[] { "" }, out salida, out error));
            Assert.Equal("Sentencia vacía", error);
        }

        [Fact]
        public void Procesar_YProgresoLoSigue_OExplicaUnProcesoDesconocido()
        {
            object proceso, avance;
            string error;
            // The job's total is 2. Each Progreso advances one step, capped at the total, and the
            // unknown id -1 returns 1 with the error text.
            Assert.Equal(0, g_cliente.Procesar(new object[] { "Carga", 2 }, out proceso, out error));
            g_cliente.Progreso(proceso, out avance, out error);
            Assert.Equal(new object[] { 1, 2 }, avance);
            g_cliente.Progreso(proceso, out avance, out error);
            Assert.Equal(new object[] { 2, 2 }, avance);
            Assert.Equal(1, g_cliente.Progreso(new object[] { -1 }, out avance, out error));
            Assert.Equal("Proceso desconocido: -1", error);
        }

        [Fact]
        public void ErrorDelServidor_LlegaComoCOMExceptionConSuTexto()
        {
            int enviados;
            // Nothing was applied in this instance, so the server's "Proveedor desconocido" fault
            // reaches the client as a COMException carrying that text.
            COMException ex = Assert.Throws<COMException>(() => Leer(0, new object[] { "" }, out enviados));
            Assert.Equal("Proveedor desconocido: " + g_proveedor, ex.Message);
        }

        [Fact]
        public void SesionCaida_SeRecuperaConectandoEIngresandoDeNuevo()
        {
            Aplicar("1;Ana", "2;Luis");
            // The old session is gone, yet the read succeeds. The client is expected to reconnect
            // and log in again, and the records are still there because the server's table is
            // static.
            ReabrirServidor();
            int enviados;
            Assert.Equal("1;Ana\n2;Luis", Leer(0, new object[] { "" }, out enviados));
        }

        [Fact]
        public void SesionCaida_ConIngresoRechazado_LanzaCOMExceptionConSuTexto()
        {
            object datos, salida;
            string error;
            // The most recent login used an empty password. After the restart, the client's
            // renewed login is expected to use those credentials, and the rejection text arrives
            // as a COMException.
            g_cliente.ProgramLogin(new object[] { "ana", "" }, out datos, out error);
            ReabrirServidor();
            COMException ex = Assert.Throws<COMException>(() => g_cliente.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal("Usuario o clave vacíos", ex.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            // Calls after Dispose are expected to fail with a COMException whose message names
            // ObjectDisposedException.
            g_cliente.Dispose();
            object salida;
            COMException ex = Assert.Throws<COMException>(() => g_cliente.Generic(new object[] { "a" }, out salida));
            Assert.Contains("ObjectDisposedException", ex.Message);
        }
    }
}
