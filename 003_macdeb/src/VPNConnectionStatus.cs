/*
 * Status codes: negative values mark callback registration and failures, while zero and above
 * follow the connection lifecycle.
 */
using Foundation;
using AppKit;

namespace libVPNNative
{
	public enum VPNConnectionStatus : int {
		RegisteredCallback = -3,
		Error = -2,
		InvalidService = -1,
		Disconnected = 0,
		Connecting = 1,
		Connected = 2,
		Disconnecting = 3,
	}
}
