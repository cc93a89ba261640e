/*
 * Connection types as unsigned codes; members after Pptp implicitly take 1, 2 and 3.
 */
using Foundation;
using AppKit;

namespace libVPNNative
{
	public enum VPNConnectionType : uint {
		Pptp = 0,
		CiscoIPSEC,
		IPSec_TCP,
		IPSec_UDP,
	}
}
