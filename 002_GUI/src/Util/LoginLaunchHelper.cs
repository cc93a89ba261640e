using System;
using System.Runtime.InteropServices;

using Foundation;
using Utilizr;
using VPNShared;
using AppKit;
using ObjCRuntime;

namespace Util
{
	public static class LoginLaunchHelper
	{
		[DllImport ("/System/Library/Frameworks/ServiceManagement.framework/ServiceManagement")]
		private static extern bool SMLoginItemSetEnabled (
			IntPtr aId,
			bool aEnabled
		);

		[DllImport ("/System/Library/Frameworks/ServiceManagement.framework/ServiceManagement")]
		private static extern IntPtr SMJobCopyDictionary (
			IntPtr aDomain,
			IntPtr aId
		);

		[DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
		private static extern void CFRelease (
			IntPtr aObject
		);

		/// <summary>
		/// Gets or sets a value indicating whether to launch the app on user log in.
		/// </summary>
		/// <value><c>true</c> if start app on login; otherwise, <c>false</c>.</value>
		public static bool StartAtLogin {
			get {
				using (CoreFoundation.CFString jobDomain = new CoreFoundation.CFString ("kSMDomainUserLaunchd"))
				using (CoreFoundation.CFString appIdentifier = new CoreFoundation.CFString (HELPER_BUNDLE_ID)) {
					// SMJobCopyDictionary follows the CoreFoundation Copy rule: a non-null result
					// is owned here and must be released. Null means no job is registered under
					// the helper identifier.
					var jobsDict = SMJobCopyDictionary (jobDomain.Handle, appIdentifier.Handle);
					if (jobsDict == IntPtr.Zero) {
						return false;
					}
					// Only the dictionary's presence matters, so it is released unread.
					CFRelease (jobsDict);
					return true;
				}
			}
			set {
				using (CoreFoundation.CFString appIdentifier = new CoreFoundation.CFString (HELPER_BUNDLE_ID))
					SMLoginItemSetEnabled (appIdentifier.Handle, value);
			}
		}

		private const string HELPER_BUNDLE_ID = "com.pelsarex.vpn.LaunchHelper";
		private const string HELPER_APP_KILL_NOTIFICATION = "com.pelsarex.vpn.LaunchHelper/KILL";

		/// <summary>
		/// Checks whether the helper application is running, and shuts it down.
		/// </summary>
		/// <returns><c>true</c> when the main application was launched as a login item<c>false</c> otherwise.</returns>
		public static bool LaunchingFromLogin ()
		{
			// The login item is re-registered on every launch while the setting is on, before the
			// helper check below.
			if (Loadable<Settings>.Instance.RunAtStartup) {
				StartAtLogin = true;
			}

			bool wasLiveAtLogin = false;
			
			//Check if the helper application was alive when the main application launched.
			NSRunningApplication[] runningAppCollection = NSWorkspace.SharedWorkspace.RunningApplications;
			if (runningAppCollection != null) {
				foreach (var app in runningAppCollection) {
					if (app.BundleIdentifier == HELPER_BUNDLE_ID) {
						wasLiveAtLogin = true;
						break;
					}
				}
			}
			 
			//To shut down helper - notification must be sent and acted upon in the helper application
			NSDistributedNotificationCenter center = NSDistributedNotificationCenter.DefaultCenter as NSDistributedNotificationCenter;
			// The notification is posted even when no helper was found. The helper must observe it
			// and quit itself.
			center.PostNotificationName (HELPER_APP_KILL_NOTIFICATION, HELPER_BUNDLE_ID);

			return wasLiveAtLogin;
		}
	}
}
