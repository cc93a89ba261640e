/*
 * Starts VPN connections through the app-wide controller in VPNApp.AppState, using the protocol
 * from the loaded Settings, and formats connection time and connection type names for display.
 */
using System;

using Utilizr;
using VPNShared;
using Engine.Mac;

namespace Util
{
	public static class ConnectionHelper
	{
		/// <summary>
		/// Returns without connecting while a connection is in progress, when the plan excludes the
		/// city, or when the city is already connected.
		/// </summary>
		public static void Connect (VPNCity city)
		{
			if (VPNApp.AppState.VPNController.ConnectionState == ConnectionState.CONNECTING) {
				return;
			}
			if (!city.CanUseWithPlan) {
				return;
			}
			// Throws InvalidCastException if the controller isn't a MacVPNController.
			if (((MacVPNController)VPNApp.AppState.VPNController).IsCityConnected (city)) {
				return;
			}

			VPNApp.AppState.VPNController.ConnectAsync (city.GetRandomUsableServer (), Loadable<Settings>.Instance.Protocol);
		}

		public static void Connect (VPNServer server)
		{
			VPNApp.AppState.VPNController.ConnectAsync (server, Loadable<Settings>.Instance.Protocol);
		}

		#region Duration
		public static String FormattedDuration {
			get {
				// HH wraps after 24 hours, so 25 hours shows "01:00:00".
				return new DateTime ().Add (VPNApp.AppState.VPNController.ConnectedDuration).ToString ("HH:mm:ss");
			}
		}
		#endregion

		public static String DisplayName (this VPNShared.ConnectionType type)
		{
			switch (type) {
			case VPNShared.ConnectionType.CISCO_IPSEC:
				return "Cisco IPSec";
			case VPNShared.ConnectionType.IKEV2:
				return "IKEv2";
			case VPNShared.ConnectionType.IPSEC:
				return "L2TP IPSec";
			case VPNShared.ConnectionType.PPTP:
				return "PPTP";
			case VPNShared.ConnectionType.SSTP:
				return "SSTP";

			default:
				// Other values fall back to the enum member's name.
				return type.ToString ("G");
			}
		}
	}
}
