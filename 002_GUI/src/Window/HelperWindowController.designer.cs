using Foundation;

namespace Window
{
	partial class HelperWindowController
	{
		[Outlet]
		View.ConnectButton installButton { get; set; }

		[Outlet]
		AppKit.NSTextField messageLabel { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (messageLabel != null) {
				messageLabel.Dispose ();
				messageLabel = null;
			}

			if (installButton != null) {
				installButton.Dispose ();
				installButton = null;
			}
		}
	}
}
