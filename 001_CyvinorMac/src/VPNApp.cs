/*
 * Holds the app version and lazily creates the shared AppState and helper client on first access.
 * The version string is built from the three constants, giving 1.0.65.
 */
using System;
using libVPNNative;
using Utilizr.Conversion;
using VPNShared;

namespace Engine.Mac
{
	public static class VPNApp
	{
		public const int VERSION_MAJOR = 1;
		public const int VERSION_MINOR = 0;
		public const int VERSION_BUILD = 65;

		public static string VERSION_STRING
		{
			get { return "{0}.{1}.{2}".format(VERSION_MAJOR, VERSION_MINOR, VERSION_BUILD); }
		}


		private static AppState _appState;

		public static AppState AppState
        {
            get
            {
                if (_appState == null)
				    _appState = new AppState(new MacVPNController(), new MacUpdateHandler(), new Version(VERSION_MAJOR, VERSION_MINOR, VERSION_BUILD));
                return _appState;
            }
        }

		private static VPNHelperClient _helperClient;

		public static VPNHelperClient HelperClient
		{
			get
			{
				// Created once and reused, so every caller shares the same helper connection.
				return _helperClient ?? (_helperClient = new VPNHelperClient());
			}
		}

		/// <summary>
		/// Invalidates the helper connection only if one was ever created; otherwise it does
		/// nothing.
		/// </summary>
		public static void PrepareToDestroy()
		{
			if (_helperClient != null)
				_helperClient.InvalidateHelperToolConnection();
		}

	}
}
