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

        [Theory]
        [InlineData(ConnectionType.Tcp, VPNConnectionType.IPSec_TCP)]
        [InlineData(ConnectionType.Udp, VPNConnectionType.IPSec_UDP)]
        public void Controller_ConnectsThroughTheHelperAndDisconnects(ConnectionType protocol, VPNConnectionType helperType)
        {
            var controller = VPNApp.AppState.VPNController;
            var events = Events(controller);
            var server = ServerList.Instance.FindServerByHostname("paris.vpn.test");

            controller.ConnectAsync(server, protocol);

            Assert.Equal("Connecting paris.vpn.test", TestEnv.Next(events));
            Assert.Equal("Connected paris.vpn.test", TestEnv.Next(events));
            Assert.True(controller.IsConnected);
            Assert.Equal(server, controller.CurrentServer());
            var record = Record();
            Assert.Equal(new object[] { "paris.vpn.test", "user-42", "secret-password", "pre-shared", helperType },
                new object[] { record.Host, record.Username, record.Password, record.SharedSecret, record.Type });
            Assert.Contains(server, Loadable<Recents>.Instance.RecentCities.Single(c => c.City == "Paris").GetServers());

            controller.DisconnectAsync();

            Assert.Equal("Disconnected paris.vpn.test", TestEnv.Next(events));
            Assert.Equal(ConnectionState.DISCONNECTED, controller.ConnectionState);
            Assert.Equal(TimeSpan.Zero, controller.ConnectedDuration);
        }

        [Fact]
        public void NewController_ReportsAConnectionLeftConnected()
        {
            var connected = new ManualResetEventSlim();
            VPNApp.HelperClient.CreateConnectionWithHost("london.vpn.test", "user-42", "pw", VPNConnectionType.IPSec_TCP, true, "psk", CONNECTION_NAME, e => { });
            VPNApp.HelperClient.AddCallback((status, e) => { if (status == VPNConnectionStatus.Connected) connected.Set(); }, CONNECTION_NAME);
            VPNApp.HelperClient.ConnectServiceWithName(CONNECTION_NAME, e => { });
            Assert.True(connected.Wait(10000));

            var controller = new MacVPNController();

            Assert.Equal(ConnectionState.CONNECTED, controller.ConnectionState);
            Assert.Equal("london.vpn.test", controller.CurrentServer().ServerName);
            Assert.True(controller.ConnectedDuration > TimeSpan.Zero);
            VPNApp.HelperClient.DisconnectServiceWithName(CONNECTION_NAME, true, e => { });
        }

        [Fact]
        public void Controller_ReportsHelperErrorsAndRefusesUnsupportedProtocols()
        {
            VPNHelperClient.WithState(s => { s.Connections.Clear(); return 0; });
            var controller = new MacVPNController();
            var events = Events(controller);

            controller.DisconnectAsync();
            Assert.StartsWith("Error ", TestEnv.Next(events));

            controller.ConnectAsync(ServerList.Instance.FindServerByHostname("paris.vpn.test"), ConnectionType.PPTP);
            Assert.Equal("Connecting paris.vpn.test", TestEnv.Next(events));
            Thread.Sleep(500);
            Assert.Null(Record());
        }
    }
}
