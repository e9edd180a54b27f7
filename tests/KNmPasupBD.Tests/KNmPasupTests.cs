using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using KNmPasupBD;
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
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            host = KNmPasupServer.Program.Start("127.0.0.1", port, "ana", "secreto");
            pasup.Set_Appserver("127.0.0.1", port);
        }

        public void Dispose()
        {
            host.Abort();
        }

        private int Login(IKNmPasup client, string password, out object dataOut, out string txtError)
        {
            return client.ProgramLogin(new object[] { "ana", password }, out dataOut, out txtError);
        }

        [Fact]
        public void ProgramLogin_AcceptsOnlyTheServersUserAndPassword()
        {
            object dataOut;
            string txtError;
            Assert.Equal(1, Login(pasup, "mala", out dataOut, out txtError));
            Assert.Contains("incorrectos", txtError);
            Assert.Equal(0, Login(pasup, "secreto", out dataOut, out txtError));
            Assert.Equal(new object[] { "ana" }, dataOut);
        }
    }
}
