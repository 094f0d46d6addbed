using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KNmCmacoBD;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test hosts the stand-in application server on a free localhost port and uses
    /// KNmCmaco as the desktop client does. The stand-in prints each call it receives; the
    /// tests read that output to see what reached the server.
    /// </summary>
    public class KNmCmacoTests : IDisposable
    {
        const string Service = "KNmCmacoWCF";
        const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly string address;
        readonly StringWriter output = new StringWriter();
        ServiceHost host;

        public KNmCmacoTests()
        {
            Console.SetOut(TextWriter.Synchronized(output));
            // Binding to port 0 lets the system pick a free loopback port; the listener is stopped
            // at once so the host can open that port, which then stays fixed in address for the
            // test, including the restart in ReconnectAfterDroppedSession.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            address = "localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = AppServer.Program.Start(address, Service);
        }

        public void Dispose()
        {
            // Abort tears the host down at once, without waiting on sessions left open by clients
            // the test never disposed.
            host.Abort();
        }

        /// <summary>
        /// Returns a client connected and logged in as user with password "clave"; the login must
        /// return 0. ReconnectAfterDroppedSession searches the output for exactly these login
        /// values.
        /// </summary>
        KNmCmaco Client(string user)
        {
            KNmCmaco client = new KNmCmaco();
            client.Set_Appserver(address, Service);
            object data;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { user, "clave" }, out data, out error));
            return client;
        }

        static object Records(KNmCmaco client, string provider, out int recsOut)
        {
            object parameters = DBNull.Value, owner = null;
            return client.AS_GetRecords(provider, -1, out recsOut, 0, "select", ref parameters, ref owner);
        }

        static object ApplyUpdates(KNmCmaco client, string provider, string delta, out int errorCount)
        {
            object owner = null;
            return client.AS_ApplyUpdates(provider, delta, 0, out errorCount, ref owner);
        }

        [Fact]
        public void ConnectAndLogIn()
        {
            KNmCmaco client = new KNmCmaco();
            client.Set_Appserver(address, Service);
            object data;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "usuario", "clave" }, out data, out error));
            Assert.Equal("usuario", ((object[])data)[0]);
            Assert.Equal("", error);

            Assert.Equal(1, client.ProgramLogin(new object[] { "", "clave" }, out data, out error));
            Assert.Equal("Usuario requerido", error);

            // Reads KNmCmaco's private field "com" by reflection, so renaming that field breaks
            // this test; calling Set_Appserver again on the same client is expected to close the
            // first channel.
            IClientChannel first = (IClientChannel)typeof(KNmCmaco).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            client.Set_Appserver(address, Service);
            Assert.Equal(CommunicationState.Closed, first.State);
        }

        [Fact]
        public void ApplyUpdatesThenGetRecords()
        {
            KNmCmaco client = Client("usuario");
            int errorCount, recsOut;
            Assert.Equal(DBNull.Value, ApplyUpdates(client, "ventas", "uno\ndos", out errorCount));
            Assert.Equal(0, errorCount);

            Assert.Equal("uno\ndos", Encoding.UTF8.GetString((byte[])Records(client, "ventas", out recsOut)));
            Assert.Equal(2, recsOut);
        }

        [Fact]
        public void ProviderNamesAndParams()
        {
            KNmCmaco client = Client("usuario");
            int errorCount;
            ApplyUpdates(client, "clientes", "uno\ndos\ntres", out errorCount);
            object owner = null;

            Assert.Contains("clientes", ((string)client.AS_GetProviderNames()).Split('\n'));
            Assert.Equal(3, client.AS_GetParams("clientes", ref owner));
        }

        [Fact]
        public void RowDataRequestAndExecute()
        {
            KNmCmaco client = Client("usuario");
            object owner = null, parameters = "antes";

            Assert.Equal("fila", client.AS_RowRequest("ventas", "fila", 1, ref owner));
            Assert.Equal("a\nb", client.AS_DataRequest("ventas", new object[] { "a", "b" }));
            client.AS_Execute("ventas", "update ventas", ref parameters, ref owner);
            Assert.Equal("update ventas", parameters);
        }

        [Fact]
        public void Generic()
        {
            KNmCmaco client = Client("usuario");
            object data;
            Assert.Equal(2, client.Generic(new object[] { "a", 7 }, out data));
            Assert.Equal(new object[] { "a", 7 }, data);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            Assert.InRange(Client("usuario").BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasAndAsignaEmpresa()
        {
            KNmCmaco client = Client("usuario");
            client.ActualizarSalidas("PRG01");
            client.AsignaEmpresa(new object[] { "EMP01" });

            Assert.Contains("ActualizarSalidas \"PRG01\"", output.ToString());
            Assert.Contains("AsignaEmpresa { \"EMP01\" }", output.ToString());
        }

        [Fact]
        public void PathRmtAndSql()
        {
            KNmCmaco client = Client("usuario");
            object data;
            string error;
            client.BuscarPathProgramaArreglo(new object[] { "PRG01" }, "params", "tipo", "codigo", out data);
            // The three strings are appended to the one-element array, giving four; GenerarRMT and
            // EjecutarSQL return the input length.
            Assert.Equal(new object[] { "PRG01", "params", "tipo", "codigo" }, data);

            Assert.Equal(3, client.GenerarRMT(new object[] { "a", "b", "c" }));

            Assert.Equal(1, client.EjecutarSQL(new object[] { "select 1" }, out data, out error));
            Assert.Equal(new object[] { "select 1" }, data);
            Assert.Equal("", error);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            KNmCmaco client = Client("usuario");
            client.Dispose();
            // After Dispose the next call is expected to fail with a COMException rather than
            // reconnect.
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }

        [Fact]
        public void GetRecordsSendsEmptyTextAndParamsAndReturnsParamsEmpty()
        {
            KNmCmaco client = Client("usuario");
            int errorCount, recsOut;
            ApplyUpdates(client, "pedidos", "uno", out errorCount);
            object parameters = DBNull.Value, owner = null;

            client.AS_GetRecords("pedidos", 1, out recsOut, 0, null, ref parameters, ref owner);
            // A null CommandText is expected to arrive as "" and DBNull params as an array holding
            // one "", with owner data still null.
            Assert.Contains("AS_GetRecords \"pedidos\" 1 0 \"\" { \"\" } null", output.ToString());
            // Params is expected to come back as "" whatever it held before; the second call
            // checks this with a real array.
            Assert.Equal("", parameters);

            parameters = new object[] { "a", 2 };
            client.AS_GetRecords("pedidos", 1, out recsOut, 0, "select", ref parameters, ref owner);
            Assert.Contains("AS_GetRecords \"pedidos\" 1 0 \"select\" { \"a\", 2 } null", output.ToString());
            Assert.Equal("", parameters);
        }

        [Fact]
        public void GenericAndDataRequestInputs()
        {
            KNmCmaco client = Client("usuario");
            object data;
            Assert.Equal(1, client.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "" }, data);

            // A plain string is expected to fail in the client with InvalidCastException, for
            // Generic and AS_DataRequest alike.
            Assert.Throws<InvalidCastException>(() => client.Generic("texto", out data));
            Assert.Throws<InvalidCastException>(() => client.AS_DataRequest("ventas", "texto"));
        }

        [Fact]
        public void ServerFaultReachesCallerAsComException()
        {
            int recsOut;
            COMException e = Assert.Throws<COMException>(() => Records(Client("usuario"), "desconocido", out recsOut));
            Assert.Equal("Proveedor desconocido: desconocido", e.Message);
        }

        [Fact]
        public void ReconnectAfterDroppedSession()
        {
            // Each client logs in under its own user so its re-login can be found in the output;
            // anonymous connects but never logs in.
            KNmCmaco records = Client("lector"), updates = Client("escritor"), sql = Client("consulta");
            KNmCmaco generic = Client("generico"), fecha = Client("fecha"), login = Client("login");
            KNmCmaco anonymous = new KNmCmaco();
            anonymous.Set_Appserver(address, Service);
            int errorCount, recsOut;
            ApplyUpdates(records, "compras", "uno", out errorCount);

            // Aborting drops every session; a new host takes the same address, and clearing the
            // output leaves only what follows the restart.
            host.Abort();
            host = AppServer.Program.Start(address, Service);
            output.GetStringBuilder().Clear();

            // The row written before the restart survives in the static store; these three clients
            // are expected to log in again with their stored user, as the loop below checks, and
            // then succeed.
            Assert.Equal("uno", Encoding.UTF8.GetString((byte[])Records(records, "compras", out recsOut)));
            Assert.Equal(DBNull.Value, ApplyUpdates(updates, "compras", "dos", out errorCount));
            object data;
            string error;
            Assert.Equal(1, sql.EjecutarSQL(new object[] { "select 1" }, out data, out error));
            foreach (string user in new[] { "lector", "escritor", "consulta" })
            {
                Assert.Contains("ProgramLogin { \"" + user + "\", \"clave\" }", output.ToString());
            }
            Assert.Equal("uno\ndos", Encoding.UTF8.GetString((byte[])Records(records, "compras", out recsOut)));

            // Generic and BuscarFechaServidor are expected not to recover, failing with the
            // inactivity text, while an explicit ProgramLogin succeeds yet returns a non-empty
            // error.
            Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => generic.Generic(new object[] { "a" }, out data)).Message);
            Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => fecha.BuscarFechaServidor()).Message);
            Assert.Equal(0, login.ProgramLogin(new object[] { "login", "clave" }, out data, out error));
            Assert.NotEqual("", error);

            Assert.Equal("Usuario requerido", Assert.Throws<COMException>(() => Records(anonymous, "compras", out recsOut)).Message);
        }
    }
}
