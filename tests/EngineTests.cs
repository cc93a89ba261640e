/*
 * Exercises the Mac VPN controller against the helper, reading the stored connection record back
 * through VPNHelperClient.WithState. The constructor fills the shared Loadable singletons with a
 * premium plan, the test servers and the credentials that end up in that record. Events turns each
 * controller event into a line in a blocking collection, which TestEnv.Next reads in order. One
 * fact connects to Paris and disconnects again. The other checks that helper errors and an
 * unsupported protocol raise events without creating a record.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Engine.Mac;
using libVPNNative;
using Utilizr;
using VPNShared;
using Xunit;

namespace Tests
{
    public class EngineTests
    {
        const string CONNECTION_NAME = "Cyvinor";

        public EngineTests()
        {
            TestEnv.Init();
            Loadable<Account>.Instance.PlanCode = "premium";
            ServerList.Instance.Update(SharedLogicTests.Servers());
            Loadable<Details>.Instance.Username = "user-42";
            Loadable<Secure>.Instance.Pwd("secret-password");
            Loadable<Keys>.Instance.CiscoPresharedKey = "pre-shared";
        }

        static VPNHelperClient.Connection Record()
        {
            return VPNHelperClient.WithState(s => s.Connections.TryGetValue(CONNECTION_NAME, out var c) ? c : null);
        }

        static BlockingCollection<string> Events(IVPNController controller)
        {
            var events = new BlockingCollection<string>();
            controller.Connecting += (s, server, e) => events.Add("Connecting " + server?.ServerName);
            controller.Connected += (s, server, e) => events.Add("Connected " + server?.ServerName);
            controller.Disconnected += (s, server, e) => events.Add("Disconnected " + server?.ServerName);
            controller.ConnectError += (s, server, e) => events.Add("Error " + e.Message);
            return events;
        }

        [Fact]
        public void Controller_ConnectsThroughTheHelperAndDisconnects()
        {
            var controller = VPNApp.AppState.VPNController;
            var events = Events(controller);
            var server = ServerList.Instance.FindServerByHostname("paris.vpn.test");

            controller.ConnectAsync(server, ConnectionType.Tcp);

            Assert.Equal("Connecting paris.vpn.test", TestEnv.Next(events));
            Assert.Equal("Connected paris.vpn.test", TestEnv.Next(events));
            Assert.True(controller.IsConnected);
            Assert.Equal(server, controller.CurrentServer());
            var record = Record();
            // The expected values are the ones the constructor stored: the username, the password
            // given to Pwd and the pre-shared key. The connection type is IPSec_TCP, matching the
            // ConnectionType.Tcp asked for above.
            Assert.Equal(new object[] { "paris.vpn.test", "user-42", "secret-password", "pre-shared", VPNConnectionType.IPSec_TCP },
                new object[] { record.Host, record.Username, record.Password, record.SharedSecret, record.Type });
            Assert.Contains(server, Loadable<Recents>.Instance.RecentCities.Single(c => c.City == "Paris").GetServers());

            controller.DisconnectAsync();

            Assert.Equal("Disconnected paris.vpn.test", TestEnv.Next(events));
            Assert.Equal(ConnectionState.DISCONNECTED, controller.ConnectionState);
            Assert.Equal(TimeSpan.Zero, controller.ConnectedDuration);
        }

        [Fact]
        public void Controller_ReportsHelperErrorsAndRefusesUnsupportedProtocols()
        {
            // With every stored connection cleared, the disconnect below finds no connection in
            // the helper, so the test expects an Error event from it.
            VPNHelperClient.WithState(s => { s.Connections.Clear(); return 0; });
            var controller = new MacVPNController();
            var events = Events(controller);

            controller.DisconnectAsync();
            Assert.StartsWith("Error ", TestEnv.Next(events));

            controller.ConnectAsync(ServerList.Instance.FindServerByHostname("paris.vpn.test"), ConnectionType.PPTP);
            Assert.Equal("Connecting paris.vpn.test", TestEnv.Next(events));
            // The PPTP request still raises Connecting, but half a second later there is still no
            // connection record, so the request never created one in the helper.
            Thread.Sleep(500);
            Assert.Null(Record());
        }
    }
}
