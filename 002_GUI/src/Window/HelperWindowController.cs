/*
 * Controller for the window that asks the user to install a helper tool needed to change network
 * configurations. Once the nib is loaded, AwakeFromNib styles the window from the loaded Config,
 * sets the message label, and wires the install button. A successful install sets
 * MainClass.InstalledHelper and raises HelperInstalled.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;
using Engine.Mac;

using GUI.Mac;

using Util;

using Utilizr;
using VPNShared;

namespace Window
{
	[Register ("HelperWindowController")]
	public partial class HelperWindowController : NSWindowController
	{
		#region Constructors

		public HelperWindowController (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created from unmanaged code
		[Export ("initWithCoder:")]
		public HelperWindowController (NSCoder coder) : base (coder)
		{
		}
		
		// Call to load from the XIB/NIB file
		public HelperWindowController () : base ("HelperWindow")
		{
		}

		#endregion

		//strongly typed window accessor
		public new HelperWindow Window
		{
			get
			{
				return (HelperWindow)base.Window;
			}
		}

		public event EventHandler HelperInstalled;

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			// Older systems keep the nib's title bar. On newer ones the content runs under a
			// transparent bar with no title, and the window can be dragged by its background.
			if( VersionHelper.IsYosemiteOrHigher () )
			{
				Window.TitlebarAppearsTransparent = true;
				Window.StyleMask = NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Miniaturizable | NSWindowStyle.FullSizeContentView;
				Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
				Window.MovableByWindowBackground = true;
			}

			// The background and label colours both come from hex values in Config.
			Window.BackgroundColor = NSColorExtensions.FromHex (NSColor.Clear, Loadable<Config>.Instance.LoginWindowBackground);
			Window.Title = Loadable<Config>.Instance.BrandName;

			installButton.MakeInstallMode ();
			installButton.Clicked += (sender, e) => {
				// On failure nothing is recorded or raised, so the button can be clicked again.
				bool success = Setup.InstallVPNHelperTool ();
				if( success ) {
				    // The flag is set before the event fires, so handlers already see it.
				    MainClass.InstalledHelper = true;
					HelperInstalled (this, null);
				}
			};

			// The brand name goes into {0} of the localised message.
			messageLabel.StringValue = GetText.L._ ("{0} requires a helper tool to be installed, in order to control network configurations. Please install to continue.", Loadable<Config>.Instance.BrandName);
			messageLabel.TextColor = NSColorExtensions.FromHex (NSColor.Clear, Loadable<Config>.Instance.LoginSecondaryButtonTextColour);
		}
	}
}
