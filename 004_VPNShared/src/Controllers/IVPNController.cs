/*
 * Declares the connection states and protocol types, and the contract a platform's VPN controller
 * implements. ConnectAsync and DisconnectAsync start and stop a connection, and five events report
 * its stages, each passing the sender, the server and an error. The controller also exposes the
 * current server, state, connected time, usage and the protocols it offers.
 */
using System;
using System.Collections.Generic;

namespace VPNShared
{
    public enum ConnectionState
    {
        DISCONNECTED,
        CONNECTING,
        CONNECTED,
        DISCONNECTING
    }

    public enum ConnectionType
    {
        Tcp,
        Udp,
        CISCO_IPSEC,
        IKEV2,
        IPSEC,
        PPTP,
        SSTP
    }

    public delegate void ConnectionStateHandler(object sender, VPNServer server, Exception error);

    /// <summary>
    /// Bytes sent and received by a connection
    /// </summary>
    public class BandwidthUsage
    {
    }

    /// <summary>
    /// The platform's VPN controller
    /// </summary>
    public interface IVPNController
    {
        event ConnectionStateHandler Connecting;
        event ConnectionStateHandler Connected;
        event ConnectionStateHandler Disconnecting;
        event ConnectionStateHandler Disconnected;
        event ConnectionStateHandler ConnectError;

        void ConnectAsync(VPNServer server, ConnectionType connectionType);

        void DisconnectAsync();

        VPNServer CurrentServer();

        bool IsConnected { get; }

        TimeSpan ConnectedDuration { get; }

        BandwidthUsage Usage { get; }

        ConnectionState ConnectionState { get; }

        IEnumerable<ConnectionType> GetAvailableProtocols();
    }
}
