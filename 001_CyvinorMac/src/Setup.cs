/*
 * Installs the VPN helper tool via a new client, returning success.
 */
using libVPNNative;
using Utilizr;

namespace Engine.Mac
{
	public static class Setup
	{
		public static bool InstallVPNHelperTool()
		{
			var tool = new VPNHelperClient();
			return tool.InstallHelperTool();
		}
    }
}
