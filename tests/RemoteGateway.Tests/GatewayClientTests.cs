using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace RemoteGateway.Tests
{
    public class GatewayClientTests : IClassFixture<GatewayServerProcess>
    {
        /// <summary>
        /// Text the tests expect in the COMException when a call on a dropped or timed-out session
        /// fails and is not retried.
        /// </summary>
        const string LogInAgain = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly GatewayServerProcess server;

        public GatewayClientTests(GatewayServerProcess server) => this.server = server;

        static GatewayClient Connect(string port, string password = "secret")
        {
            var client = new GatewayClient();
            client.Set_Appserver("127.0.0.1", port);
            client.ProgramLogin(new object[] { "ana", password }, out _, out _);
            return client;
        }

        static object Apply(GatewayClient client, string provider, object delta)
        {
            object ownerData = "";
            return client.AS_ApplyUpdates(provider, delta, 0, out _, ref ownerData);
        }

        static object GetRecords(GatewayClient client, string provider, ref object param, out int recsOut)
        {
            object ownerData = "";
            return client.AS_GetRecords(provider, -1, out recsOut, 0, null, ref param, ref ownerData);
        }

        // A zero timeout on the client's channel, so that each call times out on the client.
        static void TimeOutCalls(GatewayClient client) =>
            ((IContextChannel)typeof(GatewayClient).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client)).OperationTimeout = TimeSpan.Zero;

        [Fact]
        public void LogsIn()
        {
            var client = new GatewayClient();
            client.Set_Appserver("127.0.0.1", server.Port);

            // A good login gives 0 and the user name as the only output element.
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out object dataOut, out string error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            Assert.Equal("", error);
            // An empty password gives code 1 and a non-empty error text.
            Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out _, out error));
            Assert.NotEqual("", error);
        }

        [Fact]
        public void ReadsThroughProviders()
        {
            var client = Connect(server.Port);
            Apply(client, "Read", "alpha");
            Apply(client, "Read", "beta");

            Assert.Contains("Read", (string)client.AS_GetProviderNames());
            object ownerData = "";
            // AS_GetParams answers with the record count, 2 for alpha and beta.
            Assert.Equal(2, client.AS_GetParams("Read", ref ownerData));
            object param = "bet";
            // The first param filters by substring: "bet" matches only "beta", so one record comes
            // back.
            Assert.Equal("beta", GetRecords(client, "Read", ref param, out int recsOut));
            Assert.Equal(1, recsOut);
            // AS_RowRequest gives the first record that contains the row text.
            Assert.Equal("alpha", client.AS_RowRequest("Read", "alp", 0, ref ownerData));
            // AS_DataRequest answers with the record count, a colon and the data joined with
            // commas.
            Assert.Equal("2:x,y", client.AS_DataRequest("Read", new object[] { "x", "y" }));
        }

        [Fact]
        public void WritesThroughProviders()
        {
            var client = Connect(server.Port);

            object ownerData = "";
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("Write", "first", 0, out int errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            object param = "";
            client.AS_Execute("Write", "second", ref param, ref ownerData);
            // AS_Execute adds the command text as a record and puts the new count in OwnerData:
            // "first", then "second", gives 2.
            Assert.Equal(2, ownerData);
            param = DBNull.Value;
            // A DBNull param filters nothing, so both records come back in order, joined with a
            // newline.
            Assert.Equal("first\nsecond", GetRecords(client, "Write", ref param, out _));
        }

        [Fact]
        public void CallsTheGatewaysOwnOperations()
        {
            var client = Connect(server.Port);

            // The company is kept per session and appears in the later answers.
            client.AsignaEmpresa(new object[] { "ACME" });
            // Generic returns the input length and echoes user, company and then the input.
            Assert.Equal(2, client.Generic(new object[] { "a", "b" }, out object dataOut));
            Assert.Equal(new object[] { "ana", "ACME", "a", "b" }, (object[])dataOut);
            Assert.Equal(0, client.EjecutarSQL(new object[] { "select 1" }, out dataOut, out string error));
            Assert.Equal(new object[] { "ACME", "select 1" }, (object[])dataOut);
            // Empty SQL gives -1 with an error text.
            Assert.Equal(-1, client.EjecutarSQL(new object[] { "" }, out _, out error));
            Assert.NotEqual("", error);
            // The server reads its clock on the same machine, so a minute either way is enough
            // room.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            client.ActualizarSalidas("S1");
            client.BuscarPathProgramaArreglo(new object[] { "prog" }, "p", "t", "u", out dataOut);
            // The path joins company, program, params, user type and code with the exit code S1
            // set just before.
            Assert.Equal(new object[] { "ACME/prog?p&t&u&S1" }, (object[])dataOut);
            Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void RecoversADroppedSessionByLoggingInAgain()
        {
            using var own = new GatewayServerProcess();
            var client = Connect(own.Port);

            own.Restart();
            Apply(Connect(own.Port), "Again", "kept");
            // The answering process is new, so its store holds only "Again" and it knows no
            // session of this client; the test expects the client to get a logged-in session back
            // and answer anyway.
            Assert.Equal("Again", client.AS_GetProviderNames());
            own.Restart();
            // A second restart checks that the recovery works more than once.
            Apply(Connect(own.Port), "Again", "kept");
            object param = DBNull.Value;
            Assert.Equal("kept", GetRecords(client, "Again", ref param, out _));
        }

        [Fact]
        public void ReportsAServerFaultWithTheServersText()
        {
            var client = Connect(server.Port);
            object param = "";
            var error = Assert.Throws<COMException>(() => GetRecords(client, "Missing", ref param, out _));
            Assert.Equal("Unknown provider: Missing", error.Message);

            var loggedOut = new GatewayClient();
            loggedOut.Set_Appserver("127.0.0.1", server.Port);
            Assert.Contains("Not logged in", Assert.Throws<COMException>(() => loggedOut.AS_GetProviderNames()).Message);
        }

        [Fact]
        public void ReleasesTheConnection()
        {
            var client = Connect(server.Port);
            client.Dispose();
            // After Dispose, a call is expected to fail with the disposal named in the message.
            Assert.Contains("ObjectDisposed", Assert.Throws<COMException>(() => client.AS_GetProviderNames()).Message);
        }

        [Fact]
        public void ConvertsParamsDataAndInputForTheContract()
        {
            var client = Connect(server.Port);
            Apply(client, "Convert", "one");
            Apply(client, "Convert", "two");

            object param = DBNull.Value;
            Assert.Equal("one\ntwo", GetRecords(client, "Convert", ref param, out int recsOut));
            Assert.Equal(2, recsOut);
            // The client is expected to leave "" in param after a DBNull param, and again after an
            // array.
            Assert.Equal("", param);
            param = new object[] { "tw" };
            Assert.Equal("two", GetRecords(client, "Convert", ref param, out _));
            Assert.Equal("", param);
            // DBNull data is expected to add nothing after the count and colon.
            Assert.Equal("2:", client.AS_DataRequest("Convert", DBNull.Value));
            // Generic returns 1 and echoes one "" after the user and an empty company, so DBNull
            // is expected to arrive as a one-element array holding "". The company is empty
            // because this session never set one.
            Assert.Equal(1, client.Generic(DBNull.Value, out object dataOut));
            Assert.Equal(new object[] { "ana", "", "" }, (object[])dataOut);
        }

        [Fact]
        public void ALoginToNoServerReturnsZeroWithTheError()
        {
            var client = new GatewayClient();
            // FreePort gives a port where nothing listens.
            client.Set_Appserver("127.0.0.1", GatewayServerProcess.FreePort());
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secret" }, out _, out string error));
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void ADropOnACallThatDoesNotRetryAsksToLogInAgain()
        {
            using var own = new GatewayServerProcess();
            var client = Connect(own.Port);
            // The restart ends this client's session with the old process.
            own.Restart();

            // Generic is expected not to be retried after the drop but to fail with the
            // log-in-again text.
            Assert.Contains(LogInAgain, Assert.Throws<COMException>(() => client.Generic(DBNull.Value, out _)).Message);
        }

        [Fact]
        public void ATimedOutWriteIsNotRetriedButAsksToLogInAgain()
        {
            using var own = new GatewayServerProcess();
            var client = Connect(own.Port);
            var sqlClient = Connect(own.Port);
            // With a zero timeout, each call below fails on the client.
            TimeOutCalls(client);
            TimeOutCalls(sqlClient);

            // A timed-out write, ApplyUpdates here and EjecutarSQL below, is expected not to be
            // retried but to ask for a new login.
            Assert.Contains(LogInAgain, Assert.Throws<COMException>(() => Apply(client, "Timeout", "once")).Message);
            Assert.Contains(LogInAgain, Assert.Throws<COMException>(() => sqlClient.EjecutarSQL(new object[] { "select 1" }, out _, out _)).Message);
        }

        [Fact]
        public void AFailedReplayedLoginReportsItsText()
        {
            using var own = new GatewayServerProcess();
            var client = Connect(own.Port);
            client.ProgramLogin(new object[] { "ana", "" }, out _, out string text);
            own.Restart();

            // After the restart the client is expected to repeat that failed login and report its
            // text exactly.
            Assert.Equal(text, Assert.Throws<COMException>(() => client.AS_GetProviderNames()).Message);
        }
    }
}
