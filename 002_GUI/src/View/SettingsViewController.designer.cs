using Foundation;

namespace View
{
	partial class SettingsViewController
	{
		[Outlet]
		AppKit.NSButton accountButton { get; set; }

		[Outlet]
		AppKit.NSButton autoConnectCheck { get; set; }

		[Outlet]
		AppKit.NSTextField autoConnectTitle { get; set; }

		[Outlet]
		AppKit.NSView confirmPasswordBg { get; set; }

		[Outlet]
		AppKit.NSSecureTextField confirmPasswordField { get; set; }

		[Outlet]
		AppKit.NSPopUpButton connecToPopup { get; set; }

		[Outlet]
		AppKit.NSTextField connectToTitle { get; set; }

		[Outlet]
		AppKit.NSTextField emailLabel { get; set; }

		[Outlet]
		AppKit.NSButton logoutButton { get; set; }

		[Outlet]
		AppKit.NSButton notifConnectCheck { get; set; }

		[Outlet]
		AppKit.NSTextField notifConnectTitle { get; set; }

		[Outlet]
		AppKit.NSTextField notificationsSectionTitle { get; set; }

		[Outlet]
		AppKit.NSButton notifMarketCheck { get; set; }

		[Outlet]
		AppKit.NSTextField notifMarketTitle { get; set; }

		[Outlet]
		AppKit.NSButton notifSecurityCheck { get; set; }

		[Outlet]
		AppKit.NSTextField notifSecurityTitle { get; set; }

		[Outlet]
		AppKit.NSView passwordBg { get; set; }

		[Outlet]
		AppKit.NSSecureTextField passwordField { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator passwordProgress { get; set; }

		[Outlet]
		AppKit.NSTextField passwordSectionTitle { get; set; }

		[Outlet]
		AppKit.NSTextField planLabel { get; set; }

		[Outlet]
		AppKit.NSPopUpButton protocolPopup { get; set; }

		[Outlet]
		AppKit.NSTextField protocolSectionTitle { get; set; }

		[Outlet]
		AppKit.NSTextField protocolTitle { get; set; }

		[Outlet]
		AppKit.NSButton runStartupCheck { get; set; }

		[Outlet]
		AppKit.NSTextField runStartupTitle { get; set; }

		[Outlet]
		AppKit.NSScrollView scrollView { get; set; }

		[Outlet]
		AppKit.NSButton showStartupCheck { get; set; }

		[Outlet]
		AppKit.NSTextField showStartupTitle { get; set; }

		[Outlet]
		AppKit.NSTextField startupSectionTitle { get; set; }

		[Outlet]
		FocusRingButton updatePasswordButton { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (accountButton != null) {
				accountButton.Dispose ();
				accountButton = null;
			}

			if (autoConnectCheck != null) {
				autoConnectCheck.Dispose ();
				autoConnectCheck = null;
			}

			if (autoConnectTitle != null) {
				autoConnectTitle.Dispose ();
				autoConnectTitle = null;
			}

			if (confirmPasswordBg != null) {
				confirmPasswordBg.Dispose ();
				confirmPasswordBg = null;
			}

			if (confirmPasswordField != null) {
				confirmPasswordField.Dispose ();
				confirmPasswordField = null;
			}

			if (connecToPopup != null) {
				connecToPopup.Dispose ();
				connecToPopup = null;
			}

			if (connectToTitle != null) {
				connectToTitle.Dispose ();
				connectToTitle = null;
			}

			if (emailLabel != null) {
				emailLabel.Dispose ();
				emailLabel = null;
			}

			if (logoutButton != null) {
				logoutButton.Dispose ();
				logoutButton = null;
			}

			if (notifConnectCheck != null) {
				notifConnectCheck.Dispose ();
				notifConnectCheck = null;
			}

			if (notifConnectTitle != null) {
				notifConnectTitle.Dispose ();
				notifConnectTitle = null;
			}

			if (notificationsSectionTitle != null) {
				notificationsSectionTitle.Dispose ();
				notificationsSectionTitle = null;
			}

			if (notifMarketCheck != null) {
				notifMarketCheck.Dispose ();
				notifMarketCheck = null;
			}

			if (notifMarketTitle != null) {
				notifMarketTitle.Dispose ();
				notifMarketTitle = null;
			}

			if (notifSecurityCheck != null) {
				notifSecurityCheck.Dispose ();
				notifSecurityCheck = null;
			}

			if (notifSecurityTitle != null) {
				notifSecurityTitle.Dispose ();
				notifSecurityTitle = null;
			}

			if (passwordBg != null) {
				passwordBg.Dispose ();
				passwordBg = null;
			}

			if (passwordField != null) {
				passwordField.Dispose ();
				passwordField = null;
			}

			if (passwordProgress != null) {
				passwordProgress.Dispose ();
				passwordProgress = null;
			}

			if (passwordSectionTitle != null) {
				passwordSectionTitle.Dispose ();
				passwordSectionTitle = null;
			}

			if (planLabel != null) {
				planLabel.Dispose ();
				planLabel = null;
			}

			if (protocolPopup != null) {
				protocolPopup.Dispose ();
				protocolPopup = null;
			}

			if (protocolSectionTitle != null) {
				protocolSectionTitle.Dispose ();
				protocolSectionTitle = null;
			}

			if (protocolTitle != null) {
				protocolTitle.Dispose ();
				protocolTitle = null;
			}

			if (runStartupCheck != null) {
				runStartupCheck.Dispose ();
				runStartupCheck = null;
			}

			if (runStartupTitle != null) {
				runStartupTitle.Dispose ();
				runStartupTitle = null;
			}

			if (scrollView != null) {
				scrollView.Dispose ();
				scrollView = null;
			}

			if (showStartupCheck != null) {
				showStartupCheck.Dispose ();
				showStartupCheck = null;
			}

			if (showStartupTitle != null) {
				showStartupTitle.Dispose ();
				showStartupTitle = null;
			}

			if (startupSectionTitle != null) {
				startupSectionTitle.Dispose ();
				startupSectionTitle = null;
			}

			if (updatePasswordButton != null) {
				updatePasswordButton.Dispose ();
				updatePasswordButton = null;
			}
		}
	}
}
