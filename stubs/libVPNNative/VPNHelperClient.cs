// Stand-in of libVPNNative's VPNHelperClient: the privileged helper tool and the system VPN behind it.
// Its state (installed flag, connections) is kept in the stand-in state folder, ~/.cyvinor-standin or
// $STANDIN_STATE_DIR, so that a connection outlives the app as a system VPN service does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Foundation;
using Newtonsoft.Json;

namespace libVPNNative
{
    public class VPNHelperClient : NSObject
    {
        const int CONNECT_DELAY_MS = 1000;
        static readonly object StateLock = new object();
        readonly Dictionary<string, List<StatusCallback>> _callbacks = new Dictionary<string, List<StatusCallback>>();

        public class Connection
        {
            public string Host { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
            public VPNConnectionType Type { get; set; }
            public string SharedSecret { get; set; }
            public VPNConnectionStatus Status { get; set; }
            public DateTime? Start { get; set; }
        }

        public class State
        {
            public bool Installed { get; set; }
            public Dictionary<string, Connection> Connections { get; set; } = new Dictionary<string, Connection>();
        }

        static string StatePath
        {
            get { return Path.Combine(StandInState.Directory, "helper.json"); }
        }

        /// <summary>Reads the state, lets change alter it, and writes it back.</summary>
        public static T WithState<T>(Func<State, T> change)
        {
            lock (StateLock)
            {
                var state = File.Exists(StatePath) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(StatePath)) : new State();
                var result = change(state);
                Directory.CreateDirectory(StandInState.Directory);
                var written = StatePath + "." + Process.GetCurrentProcess().Id;
                File.WriteAllText(written, JsonConvert.SerializeObject(state, Formatting.Indented));
                if (File.Exists(StatePath))
                    File.Replace(written, StatePath, null);
                else
                    File.Move(written, StatePath);
                return result;
            }
        }

        static NSError Error(string what, int code)
        {
            return new NSError(new NSString("VPNHelper: " + what), code);
        }

        /// <summary>The first time, asks for the administrator's approval on the console, as the system dialog does.</summary>
        public bool InstallHelperTool()
        {
            return WithState(state =>
            {
                if (!state.Installed)
                {
                    Console.Write("The VPN helper tool needs to be installed. Approve as administrator? [y/N] ");
                    var answer = Console.ReadLine();
                    state.Installed = answer != null && answer.Trim().Equals("y", StringComparison.OrdinalIgnoreCase);
                }
                return state.Installed;
            });
        }

        public void CreateConnectionWithHost(string host, string username, string password, VPNConnectionType connectionType, bool override_, string sharedSecret, string connectionName, Action<NSError> callback)
        {
            var error = WithState(state =>
            {
                if (state.Connections.ContainsKey(connectionName) && !override_)
                    return Error("a connection named " + connectionName + " exists", 17);
                state.Connections[connectionName] = new Connection
                {
                    Host = host, Username = username, Password = password, Type = connectionType,
                    SharedSecret = sharedSecret, Status = VPNConnectionStatus.Disconnected,
                };
                return null;
            });
            callback(error);
        }

        public void AddCallback(StatusCallback callback, string connectionName)
        {
            lock (_callbacks)
            {
                if (!_callbacks.ContainsKey(connectionName))
                    _callbacks[connectionName] = new List<StatusCallback>();
                _callbacks[connectionName].Add(callback);
            }
            callback(VPNConnectionStatus.RegisteredCallback, null);
        }

        void Report(string connectionName, VPNConnectionStatus status)
        {
            List<StatusCallback> callbacks;
            lock (_callbacks)
                callbacks = _callbacks.TryGetValue(connectionName, out var list) ? new List<StatusCallback>(list) : new List<StatusCallback>();
            foreach (var callback in callbacks)
                callback(status, null);
        }

        /// <summary>Sets the status when the connection exists and from holds; answers false otherwise.</summary>
        static bool SetStatus(string connectionName, VPNConnectionStatus status, params VPNConnectionStatus[] from)
        {
            return WithState(state =>
            {
                if (!state.Connections.TryGetValue(connectionName, out var connection) || (from.Length > 0 && Array.IndexOf(from, connection.Status) < 0))
                    return false;
                connection.Status = status;
                connection.Start = status == VPNConnectionStatus.Connected ? DateTime.UtcNow : (DateTime?)null;
                return true;
            });
        }

        public void ConnectServiceWithName(string connectionName, Action<NSError> callback)
        {
            if (!SetStatus(connectionName, VPNConnectionStatus.Connecting))
            {
                callback(Error("no connection named " + connectionName, 2));
                return;
            }
            Report(connectionName, VPNConnectionStatus.Connecting);
            callback(null);
            new Thread(() =>
            {
                Thread.Sleep(CONNECT_DELAY_MS);
                if (SetStatus(connectionName, VPNConnectionStatus.Connected, VPNConnectionStatus.Connecting))
                    Report(connectionName, VPNConnectionStatus.Connected);
            }) { IsBackground = true }.Start();
        }

        public void DisconnectServiceWithName(string connectionName, bool forceDisconnect, Action<NSError> callback)
        {
            if (!SetStatus(connectionName, VPNConnectionStatus.Disconnecting))
            {
                callback(Error("no connection named " + connectionName, 2));
                return;
            }
            Report(connectionName, VPNConnectionStatus.Disconnecting);
            SetStatus(connectionName, VPNConnectionStatus.Disconnected);
            Report(connectionName, VPNConnectionStatus.Disconnected);
            callback(null);
        }

        static Connection Find(string connectionName)
        {
            return WithState(state => state.Connections.TryGetValue(connectionName, out var connection) ? connection : null);
        }

        public void GetConnectionStatusForConnectionWithName(string connectionName, Action<VPNConnectionStatus, NSError> callback)
        {
            var connection = Find(connectionName);
            if (connection == null)
                callback(VPNConnectionStatus.InvalidService, Error("no connection named " + connectionName, 2));
            else
                callback(connection.Status, null);
        }

        public void GetConnectionHostnameForConnectionWithName(string connectionName, Action<NSString, NSError> callback)
        {
            var connection = Find(connectionName);
            if (connection == null)
                callback(null, Error("no connection named " + connectionName, 2));
            else
                callback(new NSString(connection.Host), null);
        }

        public void GetConnectionStartForConnectionWithName(string connectionName, Action<NSDate, NSError> callback)
        {
            var connection = Find(connectionName);
            if (connection?.Start == null)
                callback(null, Error("no started connection named " + connectionName, 2));
            else
                callback((NSDate)connection.Start.Value, null);
        }

        /// <summary>Runs the script detached with /bin/sh -c; it may end this process.</summary>
        public void RunShellWithScript(string script, Action<NSError> callback)
        {
            try
            {
                Process.Start(new ProcessStartInfo("/bin/sh", "-c '" + script.Replace("'", "'\\''") + "'") { UseShellExecute = false });
                callback(null);
            }
            catch (Exception)
            {
                callback(Error("could not run the script", 5));
            }
        }

        public void InvalidateHelperToolConnection()
        {
            lock (_callbacks)
                _callbacks.Clear();
        }
    }
}
