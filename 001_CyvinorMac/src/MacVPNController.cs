/*
 * Drives a single named VPN connection through the native helper client. The name comes from the
 * brand name, and the helper uses it to find the service. At construction it asks the helper
 * whether a connection by that name already exists. If that host is in the server list, it adopts
 * the server and subscribes to status callbacks. Every helper status goes through HandleCallback
 * into the ConnectionState setter, which is the one place that raises the Connecting, Connected,
 * Disconnecting and Disconnected events. Connecting follows a fixed order: create the connection,
 * register for callbacks, wait for the registration acknowledgement, then start the service.
 */
using Utilizr;
using System;
using Utilizr.Async;
using System.Linq;
using Utilizr.Logging;
using Utilizr.Conversion;
using System.Threading;
using Foundation;
using Utilizr.Info;
using System.Collections.Generic;
using System.Runtime.Versioning;
using libVPNNative;
using VPNShared;


namespace Engine.Mac
{
    public class MacVPNController : IVPNController
    {
        private static MacVPNController _instance;
        public ConnectionType CurrentConnectionType { get; private set; } = ConnectionType.Tcp;
        /// <summary>
        /// Set from the brand name. When it is null, the constructor skips the check for an
        /// existing connection.
        /// </summary>
        private string connectionName;
        private VPNServer _currentServer;
        private DateTime? _connectionStart;
        private ConnectionState _connectionState;

        public MacVPNController()
        {
            connectionName = Loadable<Config>.Instance.BrandName;
            if (connectionName != null)
            {
                // Callbacks are registered only when an existing connection maps to a known
                // server. Otherwise registration waits until startConnection.
                checkForExistingConnections((found) =>
                {
                    if (found)
                        registerCallbacks();
                });
            }
        }

        /// <summary>
        /// Created on first access. VPNApp.AppState builds its own separate MacVPNController rather
        /// than using this one.
        /// </summary>
        public static MacVPNController Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new MacVPNController();
                return _instance;
            }
        }


        public bool IsCityConnected(VPNCity city)
        {
            // True only while connected and only if the city's server list contains the server
            // currently in use. A null city gives false.
            if (ConnectionState == ConnectionState.CONNECTED && city != null && city.GetServers().Contains(_currentServer))
                return true;
            else
                return false;
        }

        private void checkForExistingConnections(Action<bool> found)
        {
            VPNApp.HelperClient.GetConnectionHostnameForConnectionWithName(connectionName, new Action<NSString, NSError>((hostname, error) =>
            {
                // An empty or null hostname means there is no existing connection, and in that
                // case found is never invoked.
                if (hostname != null && hostname.ToString().Length > 0)
                {
                    Log.Info("Current connection host: " + hostname.ToString());
                    // The helper's hostname is cast to string and matched against the loaded
                    // server list. An unknown host reports found(false).
                    _currentServer = Loadable<ServerList>.Instance.FindServerByHostname((string)hostname);
                    if (_currentServer != null)
                    {
                        if (found != null)
                            found(true);

                        VPNApp.HelperClient.GetConnectionStatusForConnectionWithName(connectionName, new Action<VPNConnectionStatus, NSError>((stat, e) =>
                        {
                            // Only Connected and Connecting statuses are passed on at startup. Any
                            // other current status leaves the state at its default.
                            if (stat == VPNConnectionStatus.Connected || stat == VPNConnectionStatus.Connecting)
                                HandleCallback(stat, e);
                        }));
                    }
                    else
                    {
                        if (found != null)
                            found(false);
                    }
                }
            }));
        }

        /// <summary>
        /// Apple's reference date is 2001-01-01. The result has Unspecified kind, and ToLocalTime
        /// treats that as UTC, so for example 3600 seconds becomes 01:00 UTC on that date, shown in
        /// local time.
        /// </summary>
        public static DateTime NSDateToDateTime(NSDate date)
        {
            //apple epoch
            DateTime reference = new DateTime(2001, 1, 1, 0, 0, 0);
            DateTime UTCTime = reference.AddSeconds(date.SecondsSinceReferenceDate);
            DateTime localTime = UTCTime.ToLocalTime();
            return localTime;
        }
        /// <summary>
        /// Adds seconds to 1970-01-01 with no time-zone conversion, e.g. 86400 gives 1970-01-02
        /// 00:00.
        /// </summary>
        public static DateTime ConvertFromUnixTimestamp(double timestamp)
        {
            var origin = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return origin.AddSeconds(timestamp);
        }

        /// <summary>
        /// The helper answers registration with a RegisteredCallback status. That status only
        /// triggers complete, and every later status goes to HandleCallback.
        /// </summary>
        private void registerCallbacks(Action complete = null)
        {
            VPNApp.HelperClient.AddCallback(new StatusCallback((status, error) =>
            {
                if (status == VPNConnectionStatus.RegisteredCallback)
                {
                    Log.Info("callback registered");
                    if (complete != null)
                        complete();
                }
                else
                {
                    HandleCallback(status, error);
                }
            }), connectionName);
        }

        /// <summary>
        /// Maps helper statuses onto ConnectionState. InvalidService and Error leave the state
        /// unchanged and raise ConnectError only when an NSError is present. Statuses not listed
        /// are ignored.
        /// </summary>
        private void HandleCallback(VPNConnectionStatus connectionStatus, NSError error)
        {
            Log.Info("HandleCallback: " + connectionStatus.ToString("G", null));
            switch (connectionStatus)
            {
                case VPNConnectionStatus.InvalidService:
                case VPNConnectionStatus.Error:
                    {
                        if (error != null)
                        {
                            Log.Info(error.ToString());
                            if (ConnectError != null)
                                ConnectError(this, _currentServer, new Exception(error.ToString()));
                        }
                        break;
                    }
                case VPNConnectionStatus.Disconnecting:
                    ConnectionState = ConnectionState.DISCONNECTING;
                    break;
                case VPNConnectionStatus.Connecting:
                    ConnectionState = ConnectionState.CONNECTING;
                    break;
                case VPNConnectionStatus.Connected:
                    ConnectionState = ConnectionState.CONNECTED;
                    break;
                case VPNConnectionStatus.Disconnected:
                    ConnectionState = ConnectionState.DISCONNECTED;
                    break;
            }
        }

        public event ConnectionStateHandler Connecting;
        public event ConnectionStateHandler Connected;
        public event ConnectionStateHandler Disconnecting;
        public event ConnectionStateHandler Disconnected;
        public event ConnectionStateHandler ConnectError;

        /// <summary>
        /// Fire-and-forget: the async result is not returned, so failures surface only through
        /// events.
        /// </summary>
        public void ConnectAsync(VPNServer server, ConnectionType connectionType)
        {
            AsyncHelper.BeginExecute(() =>
            {
                Connect(server, connectionType);
            });
        }

        private void Connect(VPNServer server, ConnectionType connectionType)
        {
            if (server == null)
                return;
            // An active connection is torn down first, followed by a fixed 3-second pause. The
            // pause is not tied to the Disconnected status arriving.
            if (ConnectionState == ConnectionState.CONNECTED)
            {
                Disconnect();
                Thread.Sleep(TimeSpan.FromSeconds(3f));
            }

            // The server and type are stored before the state changes, so the Connecting event
            // reports the new server.
            CurrentConnectionType = connectionType;
            _currentServer = server;
            ConnectionState = ConnectionState.CONNECTING;


            VPNConnectionType vpnConnectionType;

            // Only Tcp and Udp are mapped, to their IPSec variants, which matches
            // GetAvailableProtocols. Any other type throws.
            switch (connectionType)
            {
                case ConnectionType.Tcp:
                    vpnConnectionType = VPNConnectionType.IPSec_TCP;
                    break;
                case ConnectionType.Udp:
                    vpnConnectionType = VPNConnectionType.IPSec_UDP;
                    break;
                default:
                    throw new ArgumentException(connectionType + "Is not currently supported on the mac platform");
            }

            Log.Info("start connect: " + _currentServer.ServerName);

            startConnection(server, vpnConnectionType);
        }

        private void startConnection(VPNServer server, VPNConnectionType vpnConnectionType)
        {

            // The connection is created under connectionName with the stored username, the
            // password converted from its secure form, and the Cisco pre-shared key. Errors go to
            // ConnectError with the requested server.
            VPNApp.HelperClient.CreateConnectionWithHost(server.ServerName, Loadable<Details>.Instance.Username, Loadable<Secure>.Instance.Pwd().ToUnsecureString(), vpnConnectionType, true, Loadable<Keys>.Instance.CiscoPresharedKey, connectionName, new Action<NSError>((error) =>
            {
                Log.Info("CreateConnectionWithHost called back");
                if (error != null)
                {
                    Log.Info("CreateConnectionWithHost received error");
                    if (ConnectError != null)
                        ConnectError(this, server, new Exception(error.ToString()));
                    return;
                }
                else
                {
                    Log.Info("CreateConnectionWithHost succeeded");
                    // The service is started only after registration is acknowledged, so the
                    // status callback is in place before any status changes arrive.
                    registerCallbacks(() =>
                    {
                        VPNApp.HelperClient.ConnectServiceWithName(connectionName, new Action<NSError>((conError) =>
                        {
                            if (conError != null)
                            {
                                if (ConnectError != null)
                                    ConnectError(this, server, new Exception(conError.ToString()));
                            }
                            else
                            {
                                // A provisional local start time. Once CONNECTED is reached,
                                // UpdateConnectionStart replaces it with the helper's own start
                                // date.
                                _connectionStart = DateTime.Now;
                            }
                        }));

                    });
                }
            }));
        }

        /// <summary>
        /// Asynchronous. When the helper returns no date, the current _connectionStart is kept.
        /// </summary>
        private void UpdateConnectionStart()
        {
            VPNApp.HelperClient.GetConnectionStartForConnectionWithName(connectionName, new Action<NSDate, NSError>((date, startError) =>
            {
                if (date != null)
                    _connectionStart = NSDateToDateTime(date);
            }));
        }

        public void DisconnectAsync()
        {
            AsyncHelper.BeginExecute(() =>
            {
                Disconnect();
            });
        }
        /// <summary>
        /// Only requests the disconnect. The state changes later, when the helper reports
        /// Disconnecting or Disconnected through the callback.
        /// </summary>
        private void Disconnect()
        {
            VPNApp.HelperClient.DisconnectServiceWithName(connectionName, true, new Action<NSError>((error) =>
            {
                if (error != null)
                {
                    if (ConnectError != null)
                        ConnectError(this, _currentServer, new Exception(error.ToString()));
                }
            }));
        }

        public VPNServer CurrentServer()
        {
            return _currentServer;

        }

        public bool IsConnected
        {
            get
            {
                return ConnectionState == ConnectionState.CONNECTED;
            }
        }

        /// <summary>
        /// Zero when there is no start time. The start time is cleared on DISCONNECTED, so the
        /// duration resets after each disconnect.
        /// </summary>
        public TimeSpan ConnectedDuration
        {
            get
            {
                if (_connectionStart == null)
                    return TimeSpan.FromSeconds(0);
                else
                {
                    return DateTime.Now - _connectionStart.Value;
                }
            }
        }

        public BandwidthUsage Usage
        {
            // Bandwidth usage is not available on this platform, and any read throws.
            get { throw new NotSupportedException(); }
        }

        public ConnectionState ConnectionState
        {
            get
            {
                return _connectionState;
            }
            // The new value is stored before the equality check, so events fire only on a real
            // change. Each state raises its matching event with the current server.
            private set
            {
                var prevState = _connectionState;
                var newState = value;
                _connectionState = value;

                if (prevState == newState)
                    return;

                switch (_connectionState)
                {
                    case ConnectionState.CONNECTED:
                        // Connected refreshes the start time from the helper before raising the
                        // event.
                        UpdateConnectionStart();
                        if (Connected != null)
                            Connected(this, _currentServer, null);
                        break;
                    case ConnectionState.CONNECTING:
                        if (Connecting != null)
                            Connecting(this, _currentServer, null);
                        break;
                    case ConnectionState.DISCONNECTED:
                        _connectionStart = null;
                        if (Disconnected != null)
                            Disconnected(this, _currentServer, null);
                        break;
                    case ConnectionState.DISCONNECTING:
                        // The stored state goes back to its previous value, so Disconnecting is
                        // raised but ConnectionState stays, for example, CONNECTED until
                        // Disconnected arrives. Because of this, a repeated Disconnecting status
                        // raises the event again.
                        _connectionState = prevState;

                        if (Disconnecting != null)
                            Disconnecting(this, _currentServer, null);
                        break;
                }
            }
        }

        public IEnumerable<ConnectionType> GetAvailableProtocols()
        {
            return new List<ConnectionType> { ConnectionType.Tcp, ConnectionType.Udp };
        }
    }
}
