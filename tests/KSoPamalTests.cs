using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using KSoPamalBD;
using Xunit;

namespace KSoPamalBD.Tests
{
    /// <summary>
    /// Calls a KSoPamal as a COM client does, against the stand-in application server's service
    /// hosted in this process on a free loopback port.
    /// </summary>
    public class KSoPamalTests : IDisposable
    {
        private readonly int port;
        private ServiceHost host;

        public KSoPamalTests()
        {
            // Port 0 lets the system choose a free port, and the listener is stopped at once so
            // that the service host can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = AppServer.Program.Host(port);
        }

        public void Dispose()
        {
            // Abort drops open sessions immediately instead of waiting for them to close.
            host.Abort();
        }

        private KSoPamal Conectar(string usuario)
        {
            var cliente = new KSoPamal();
            cliente.Set_Appserver("localhost", port.ToString());
            if (usuario != null)
            {
                object datos;
                string error;
                // The test fails here if login does not return 0, rather than at a later faulted
                // call.
                Assert.Equal(0, cliente.ProgramLogin(new object[] { usuario }, out datos, out error));
            }
            return cliente;
        }

        /// <summary>
        /// Drops every session, as a restarted server does, and listens again at the same address.
        /// </summary>
        private void Reiniciar()
        {
            host.Abort();
            // The new host has no sessions, so every earlier login is gone while the address stays
            // the same.
            host = AppServer.Program.Host(port);
        }

        [Fact]
        public void CallBeforeSetAppserverEndsInComException()
        {
            IKSoPamal client = new KSoPamal();
            var ex = Assert.Throws<COMException>(() => client.BuscarFechaServidor());
            // With no address set there is no channel, and the resulting NullReferenceException
            // comes back as a COMException whose message starts with that type name.
            Assert.StartsWith("System.NullReferenceException", ex.Message);
        }

        [Fact]
        public void ProgramLoginReturnsServerResultAndCommunicationFailuresAsZero()
        {
            IKSoPamal cliente = Conectar(null);
            object datos;
            string error;
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "" }, out datos, out error));
            Assert.Equal("Falta el usuario", error);
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "maria" }, out datos, out error));
            Assert.Equal(new object[] { "maria" }, (object[])datos);
            Assert.Equal("", error);

            host.Abort();
            // Once the host is gone, the communication failure comes back as a return of 0, with
            // datos set to 0 and the error text filled in.
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "maria" }, out datos, out error));
            Assert.Equal(0, datos);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void MidasReadsBringServerAnswersBack()
        {
            Midas.IAppServer cliente = Conectar("maria");
            int recsOut;
            object parametros = 5, ownerData = "od";
            // The single value 5 reaches the server as a one-item Params array: RecsOut is 1, the
            // answer ends in 5, and Params comes back as an empty string.
            Assert.Equal("Empleados|SELECT 1|5", cliente.AS_GetRecords("Empleados", -1, out recsOut, 0, "SELECT 1", ref parametros, ref ownerData));
            Assert.Equal(1, recsOut);
            Assert.Equal("", parametros);
            parametros = DBNull.Value;
            // A DBNull Params and a null command each become an empty item, giving provider, empty
            // command and one empty parameter, so RecsOut is still 1.
            Assert.Equal("Cargos||", cliente.AS_GetRecords("Cargos", -1, out recsOut, 0, null, ref parametros, ref ownerData));
            Assert.Equal(1, recsOut);

            Assert.Equal("a|b", cliente.AS_DataRequest("Empleados", new object[] { "a", "b" }));
            Assert.Equal("", cliente.AS_DataRequest("Empleados", DBNull.Value));
            Assert.Equal("fila", cliente.AS_RowRequest("Areas", "fila", 0, ref ownerData));
            Assert.Equal("od", cliente.AS_GetParams("Areas", ref ownerData));
            // The server lists each provider named by an AS_* call once, in order of first use,
            // within this session.
            Assert.Equal("Empleados,Cargos,Areas", cliente.AS_GetProviderNames());
        }

        [Fact]
        public void MidasWritesReachServer()
        {
            Midas.IAppServer cliente = Conectar("maria");
            int errores;
            object ownerData = "", parametros = "p";
            // The server's null answer arrives as DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("Empleados", new byte[] { 1 }, 0, out errores, ref ownerData));
            Assert.Equal(0, errores);
            cliente.AS_Execute("Cargos", "DELETE FROM CARGOS", ref parametros, ref ownerData);
            Assert.Equal("Empleados,Cargos", cliente.AS_GetProviderNames());

            // An update that times out may have been applied already, so it is not sent again.
            // The server is held up writing its line until the call has timed out; the lines
            // after it go to a new writer and are not held up.
            var salida = new StringWriter();
            Console.SetOut(salida);
            // Console.SetOut installs a synchronized wrapper whose writes lock on the wrapper
            // itself, so holding a lock on retenida blocks the server's Console.WriteLine in this
            // process.
            TextWriter retenida = Console.Out;
            // Reads the private field com by reflection to cut the operation timeout to 2 seconds;
            // renaming that field breaks this test.
            var canal = (IContextChannel)typeof(KSoPamal).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cliente);
            canal.OperationTimeout = TimeSpan.FromSeconds(2);
            lock (retenida)
            {
                var llamada = Task.Factory.StartNew(() => cliente.AS_ApplyUpdates("Cargos", new byte[] { 1 }, 0, out errores, ref ownerData), TaskCreationOptions.LongRunning);
                // The wait gives the server thread time to block on the held writer; the second
                // SetOut installs a new wrapper so that any later line is not blocked.
                Thread.Sleep(1000);
                Console.SetOut(salida);
                // The timeout reaches the caller as a COMException, which the task wraps in an
                // AggregateException.
                Assert.IsType<COMException>(Assert.Throws<AggregateException>(() => llamada.Wait()).InnerException);
            }
            // Once the lock is released, the blocked line is written as well, and both wrappers
            // write to salida. Exactly one match therefore shows that the update was not sent a
            // second time.
            Thread.Sleep(500);
            Assert.Single(Regex.Matches(salida.ToString(), "AS_ApplyUpdates Cargos"));
        }

        [Fact]
        public void GenericSendsDataAndDBNullAsEmptyItem()
        {
            IKSoPamal cliente = Conectar("maria");
            object datos;
            Assert.Equal(2, cliente.Generic(new object[] { "uno", 2 }, out datos));
            Assert.Equal(new object[] { "uno", 2 }, (object[])datos);
            // A DBNull pDataIN goes out as a one-item array holding an empty item, so 1 comes back
            // along with that echo.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, (object[])datos);
        }

        [Fact]
        public void BuscarFechaServidorReturnsServerDate()
        {
            IKSoPamal cliente = Conectar("maria");
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ProgramCallsReachServer()
        {
            IKSoPamal cliente = Conectar("maria");
            cliente.ActualizarSalidas("P01");
            cliente.AsignaEmpresa(new object[] { "E1" });
            Assert.Equal(3, cliente.GenerarRMT(new object[] { 1, 2, 3 }));
            object datos;
            cliente.BuscarPathProgramaArreglo(new object[] { "P01", "P02" }, "", "A", "maria", out datos);
            Assert.Equal(new object[] { "P01", "P02" }, (object[])datos);

            // A string where an array is expected fails with an InvalidCastException, which comes
            // back as a COMException named after it.
            var ex = Assert.Throws<COMException>(() => cliente.BuscarPathProgramaArreglo("P01", "", "A", "maria", out datos));
            Assert.StartsWith("System.InvalidCastException", ex.Message);
        }

        [Fact]
        public void EjecutarSQLAndProcesarMatrizBringDataAndErrorBack()
        {
            IKSoPamal cliente = Conectar("maria");
            object datos;
            string error;
            Assert.Equal(1, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])datos);
            Assert.Equal("", error);
            Assert.Equal(2, cliente.ProcesarMatriz(new object[] { 1, 2 }, out datos, out error));
            Assert.Equal(new object[] { 1, 2 }, (object[])datos);
            Assert.Equal("", error);
        }

        [Fact]
        public void DroppedSessionReconnectsOnEjecutarSQLButNotOnASExecute()
        {
            IKSoPamal sql = Conectar("maria");
            Midas.IAppServer midas = Conectar("jose");
            object datos, ownerData = "", parametros = "p";
            string error;
            sql.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error);
            midas.AS_Execute("Cargos", "DELETE FROM CARGOS", ref parametros, ref ownerData);
            Reiniciar();

            // The restart erased both logins. EjecutarSQL still succeeds, so KSoPamal must have
            // opened a new session and logged in again, whereas AS_Execute on the dropped session
            // fails.
            Assert.Equal(1, sql.EjecutarSQL(new object[] { "SELECT 2" }, out datos, out error));
            Assert.Equal(new object[] { "SELECT 2" }, (object[])datos);
            Assert.Throws<COMException>(() => midas.AS_Execute("Cargos", "DELETE FROM CARGOS", ref parametros, ref ownerData));
        }

        [Fact]
        public void ServerFaultReachesClientAsComException()
        {
            IKSoPamal cliente = Conectar(null);
            object datos;
            var ex = Assert.Throws<COMException>(() => cliente.Generic(new object[] { "uno" }, out datos));
            // The server's fault text becomes the COMException message unchanged.
            Assert.Equal("La sesión no ha hecho ProgramLogin", ex.Message);
        }

        [Fact]
        public void DisposeClosesChannel()
        {
            // Disposing an object that never had an address set must not throw.
            new KSoPamal().Dispose();
            KSoPamal cliente = Conectar("maria");
            cliente.Dispose();
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }
    }
}
