/*
 * Tests KNmPasup, both through its own methods and through IAppServer, against KNmPasupServer
 * hosted in this process. For each test, the constructor opens that host on a free loopback port,
 * and Dispose aborts it. The server keeps one in-memory SQLite database in a static field, so
 * tables survive from test to test, and each test uses its own table name. Tests run one at a time
 * because Start overwrites the static user and password that every session's login is checked
 * against.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KNmPasupBD;
using Midas;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KNmPasupBD.Tests
{
    /// <summary>
    /// Each test drives KNmPasup as a COM host does, against the stand-in server opened in-process
    /// on a free loopback port.
    /// </summary>
    public class KNmPasupTests : IDisposable
    {
        private readonly string port;
        private ServiceHost host;
        private readonly KNmPasup pasup = new KNmPasup();

        public KNmPasupTests()
        {
            // Binding to port 0 lets the system pick a free port. The listener is stopped straight
            // away so that the service host can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            host = KNmPasupServer.Program.Start("127.0.0.1", port, "ana", "secreto");
            // No session exists yet, so tests that call checked operations call Login first.
            pasup.Set_Appserver("127.0.0.1", port);
        }

        public void Dispose()
        {
            // Abort closes the host at once. The reconnect test replaces host, so this aborts
            // whichever host was opened last.
            host.Abort();
        }

        /// <summary>
        /// Returns the server's result: 0 when both user and password match the values given to
        /// Start, otherwise 1.
        /// </summary>
        private int Login(IKNmPasup client, string password, out object dataOut, out string txtError)
        {
            return client.ProgramLogin(new object[] { "ana", password }, out dataOut, out txtError);
        }

        private void Login()
        {
            object dataOut;
            string txtError;
            Assert.Equal(0, Login(pasup, "secreto", out dataOut, out txtError));
        }

        /// <summary>
        /// dataIn holds the SQL first and then the values for its ? placeholders. The helper
        /// asserts a result of 0 and returns the rows, each of which is an object[].
        /// </summary>
        private object[] Sql(params object[] dataIn)
        {
            object dataOut;
            string stError;
            Assert.Equal(0, pasup.EjecutarSQL(dataIn, out dataOut, out stError));
            return (object[])dataOut;
        }

        [Fact]
        public void ProgramLogin_AcceptsOnlyTheServersUserAndPassword()
        {
            object dataOut;
            string txtError;
            Assert.Equal(1, Login(pasup, "mala", out dataOut, out txtError));
            Assert.Contains("incorrectos", txtError);
            Assert.Equal(0, Login(pasup, "secreto", out dataOut, out txtError));
            // On success the server answers with an array holding only the user name.
            Assert.Equal(new object[] { "ana" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersClock()
        {
            Login();
            DateTime before = DateTime.Now;
            // InRange is inclusive, so the server's clock reading has to fall between the two
            // local readings.
            Assert.InRange(pasup.BuscarFechaServidor(), before, DateTime.Now);
        }

        [Fact]
        public void EjecutarSQL_RunsStatementsWithTheirValuesAsParameters()
        {
            Login();
            Sql("CREATE TABLE sql_t (a, b)");
            Sql("INSERT INTO sql_t VALUES (?, ?)", "x", 2);
            // SQLite hands integers back as Int64, so the expected row holds 2L rather than 2.
            Assert.Equal(new object[] { new object[] { "x", 2L } }, Sql("SELECT a, b FROM sql_t"));
        }

        [Fact]
        public void AS_ApplyUpdates_SavesRowsThatAS_GetRecordsReadsBack()
        {
            Login();
            Sql("CREATE TABLE upd_t (a, b)");
            IAppServer provider = pasup;
            object ownerData = null;
            int errorCount;
            var rows = new object[] { new object[] { 1L, "uno" }, new object[] { 2L, "dos" } };
            // The server returns null and always reports 0 errors. The test expects that null to
            // reach the caller as DBNull.Value.
            Assert.Equal(DBNull.Value, provider.AS_ApplyUpdates("upd_t", rows, -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);

            int recsOut;
            // The server selects the whole table only when CommandText is "". The test therefore
            // expects a null command text to arrive as "", and the DBNull parameters to come back
            // as "".
            object parameters = DBNull.Value;
            Assert.Equal(rows, provider.AS_GetRecords("upd_t", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(2, recsOut);
            Assert.Equal("", parameters);

            // A lone value rather than an array is passed here. The expected row shows it bound to
            // the single ? as 2.
            parameters = 2;
            Assert.Equal(new object[] { new object[] { "dos" } },
                provider.AS_GetRecords("upd_t", -1, out recsOut, 0, "SELECT b FROM upd_t WHERE a = ?", ref parameters, ref ownerData));
        }

        [Fact]
        public void AS_Execute_RunsTheCommandWithItsParameters()
        {
            Login();
            Sql("CREATE TABLE exe_t (a)");
            IAppServer provider = pasup;
            // The server casts Params to object[], so the parameters are given as an array.
            object parameters = new object[] { "z" };
            object ownerData = null;
            provider.AS_Execute("exe_t", "INSERT INTO exe_t VALUES (?)", ref parameters, ref ownerData);
            Assert.Equal(new object[] { new object[] { "z" } }, Sql("SELECT a FROM exe_t"));
        }

        [Fact]
        public void AS_GetProviderNames_NamesTheTables()
        {
            Login();
            Sql("CREATE TABLE prov_t (a)");
            // Names come from sqlite_master, and tables from earlier tests are still present, so
            // this checks for membership instead of equality.
            Assert.Contains("prov_t", (object[])((IAppServer)pasup).AS_GetProviderNames());
        }

        [Fact]
        public void ProviderRequests_GetTheirAnswersBack()
        {
            Login();
            IAppServer provider = pasup;
            object ownerData = "datos";
            // AS_DataRequest echoes Data. A DBNull argument is expected to arrive as { "" }, the
            // same as in the Generic test.
            Assert.Equal(new object[] { "" }, provider.AS_DataRequest("p", DBNull.Value));
            Assert.Equal("fila", provider.AS_RowRequest("p", "fila", 0, ref ownerData));
            // The server returns OwnerData unchanged.
            Assert.Equal("datos", provider.AS_GetParams("p", ref ownerData));
        }

        [Fact]
        public void Generic_SendsDBNullAsAnEmptyString()
        {
            Login();
            object dataOut;
            // The server returns the length of what it receives. DBNull sent as { "" } gives a
            // length of 1.
            Assert.Equal(1, pasup.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void ProgramCalls_ReachTheServerAndComeBack()
        {
            Login();
            object dataOut;
            pasup.BuscarPathProgramaArreglo(new object[] { "PROG" }, "", "U", "ana", out dataOut);
            Assert.Equal(new object[] { "PROG" }, dataOut);
            Assert.Equal(2, pasup.GenerarRMT(new object[] { "a", "b" }));
            // On the server these two calls only print, so they pass as long as nothing is thrown.
            pasup.ActualizarSalidas("PROG");
            pasup.AsignaEmpresa(new object[] { "01" });
        }

        [Fact]
        public void EjecutarSQL_AfterALostConnection_ReconnectsAndLogsInAgain()
        {
            Login();
            // The new host starts sessions that are not logged in, while the static database
            // remains open. The query is expected to succeed anyway, which means KNmPasup has to
            // reconnect and log in again with the stored user and password.
            host.Abort();
            host = KNmPasupServer.Program.Start("127.0.0.1", port, "ana", "secreto");
            Assert.Equal(new object[] { new object[] { "otra vez" } }, Sql("SELECT ?", "otra vez"));

            host.Abort();
            // Now the stored password no longer matches, so the repeated login fails. Its error
            // text is expected to surface as a COMException.
            host = KNmPasupServer.Program.Start("127.0.0.1", port, "ana", "cambiada");
            object dataOut;
            string stError;
            var error = Assert.Throws<COMException>(() => pasup.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out stError));
            Assert.Contains("incorrectos", error.Message);
        }

        [Fact]
        public void Dispose_ReleasesTheChannel()
        {
            Login();
            pasup.Dispose();
            // Once the client is disposed, any further call is expected to fail as a COMException.
            Assert.Throws<COMException>(() => pasup.BuscarFechaServidor());
        }

        [Fact]
        public void Errors_ComeBackAsCOMException()
        {
            object dataOut;
            string stError;
            var dataIn = new object[] { "SELEC 1" };
            // This KNmPasup was never given a server address, so the call is expected to fail.
            Assert.Throws<COMException>(() => new KNmPasup().EjecutarSQL(dataIn, out dataOut, out stError));
            // With no login yet, the server's Check fault names ProgramLogin.
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => pasup.EjecutarSQL(dataIn, out dataOut, out stError)).Message);
            Login();
            // Once logged in, the statement reaches SQLite, and its parse error message is passed
            // back inside the COMException.
            Assert.Contains("syntax error", Assert.Throws<COMException>(() => pasup.EjecutarSQL(dataIn, out dataOut, out stError)).Message);
        }
    }
}
