/*
 * Shows the VPN connection state in the toolbar at the top of the main window, as a coloured
 * status label and a light image, and hosts the help, settings and home buttons. AwakeFromNib
 * colours the views, paints the controller's current state once, and then subscribes to the
 * controller's four connection events. Each event goes through HandleStateChange, which moves the
 * UI update onto the main thread. Clicking the label or the light opens the city of the current
 * server, but only while connecting or connected.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;

using Util;
using Utilizr;

using VPNShared;

using Engine.Mac;

using View;

namespace GUI.Mac
{
	/// <summary>
	/// Root view class for the toolbar nib; the controller's View property casts base.View to this
	/// type, so the nib's root view must be a ToolbarView.
	/// </summary>
	[Register ("ToolbarView")]
	public class ToolbarView : NSView
	{
		#region Constructors
		public ToolbarView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public ToolbarView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}
		#endregion
	}

	[Register ("ToolbarViewController")]
	public class ToolbarViewController : NSViewController
	{
		#region Constructors
		public ToolbarViewController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		[Export ("initWithCoder:")]
		public ToolbarViewController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		/// <summary>
		/// Loads the controller and its view from the ToolbarView nib in the main bundle.
		/// </summary>
		public ToolbarViewController () : base ("ToolbarView", NSBundle.MainBundle)
		{
			Initialize ();
		}
		void Initialize ()
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			// The view and divider are expected to be layer-backed by the nib, because their
			// layers are written to directly here.
			View.Layer.BackgroundColor = NSColor.White.CGColor;
			dividerView.Layer.BackgroundColor = NSColorExtensions.FromHex (NSColor.Clear, "#e4e4e4").CGColor;

			var controller = VPNApp.AppState.VPNController;
			// Paints the state that exists right now, since the event handlers below only react to
			// later changes.
			HandleStateChange (controller.CurrentServer (), controller.ConnectionState);
			// Each handler passes a fixed state rather than re-reading ConnectionState, so the
			// label follows the order in which events are raised; the error argument is not used.
			controller.Connecting += (sender, server, error) => HandleStateChange (server, VPNShared.ConnectionState.CONNECTING);
			controller.Connected += (sender, server, error) => HandleStateChange (server, VPNShared.ConnectionState.CONNECTED);
			controller.Disconnecting += (sender, server, error) => HandleStateChange (server, VPNShared.ConnectionState.DISCONNECTING);
			controller.Disconnected += (sender, server, error) => HandleStateChange (server, VPNShared.ConnectionState.DISCONNECTED);

			// The label and the light share one handler, so either one can be clicked.
			statusTitle.Clicked += OnStatusClicked;
			lightImage.Clicked += OnStatusClicked;

			homeButton.FocusRingType = NSFocusRingType.None;
			settingButton.FocusRingType = NSFocusRingType.None;
			helpButton.FocusRingType = NSFocusRingType.None;
		}

		/// <summary>
		/// Reads the state and server at click time and looks up their city; if there is no city,
		/// or the state is DISCONNECTED or DISCONNECTING, the click does nothing.
		/// </summary>
		void OnStatusClicked (object sender, EventArgs e)
		{
			var state = VPNApp.AppState.VPNController.ConnectionState;
			var server = VPNApp.AppState.VPNController.CurrentServer ();
			var city = Loadable<ServerList>.Instance.GetCityForServer (server);
			if (city != null) {
				if (state == VPNShared.ConnectionState.CONNECTED || state == VPNShared.ConnectionState.CONNECTING) {
					MainWindowController.Instance.ShowCity (city);
				}
			}
		}

		#endregion

		public new ToolbarView View {
			get {
				return (ToolbarView)base.View;
			}
		}

		/// <summary>
		/// Controller events can arrive off the main thread, so all AppKit updates run inside
		/// InvokeOnMainThread. A CONNECTED event with a null server still shows the "CONNECTING"
		/// text, but in green with the connected light.
		/// </summary>
		void HandleStateChange (VPNShared.VPNServer server, VPNShared.ConnectionState newState)
		{
			InvokeOnMainThread (() => {
				switch (newState) {
				case VPNShared.ConnectionState.CONNECTED:
					if (server == null) {
						statusTitle.StringValue = GetText.L._ ("CONNECTING");
					} else {
						// The city is upper-cased into the localized template, for example "Paris"
						// becomes "CONNECTED TO PARIS".
						statusTitle.StringValue = GetText.L._ ("CONNECTED TO {0}", server.City.ToUpper ());
					}
					statusTitle.TextColor = ColorHelper.GREEN_COLOR;
					lightImage.Image = NSImage.ImageNamed ("light_connected");
					break;
				case VPNShared.ConnectionState.CONNECTING:
					if (server == null) {
						statusTitle.StringValue = GetText.L._ ("CONNECTING");
					} else {
						statusTitle.StringValue = GetText.L._ ("CONNECTING TO {0}", server.City.ToUpper ());
					}
					
					statusTitle.TextColor = ColorHelper.AMBER_COLOR;
					lightImage.Image = NSImage.ImageNamed ("light_connecting");
					break;
				case VPNShared.ConnectionState.DISCONNECTED:
					statusTitle.StringValue = GetText.L._ ("NOT CONNECTED");
					statusTitle.TextColor = ColorHelper.RED_COLOR;
					lightImage.Image = NSImage.ImageNamed ("light_not_connected");
					break;
				// Disconnecting keeps the red colour and not-connected light and changes only the
				// text.
				case VPNShared.ConnectionState.DISCONNECTING:
					statusTitle.StringValue = GetText.L._ ("DISCONNECTING...");
					statusTitle.TextColor = ColorHelper.RED_COLOR;
					lightImage.Image = NSImage.ImageNamed ("light_not_connected");
					break;
				}

			});
		}

		#region Fields
		/// <summary>
		/// The outlets below are set when the nib loads and are null before that.
		/// </summary>
		[Outlet]
		NSView dividerView { get; set; }

		[Outlet]
		NSButton helpButton { get; set; }

		[Outlet]
		ClickableImageView lightImage { get; set; }

		[Outlet]
		NSButton settingButton { get; set; }

		[Outlet]
		ClickableLabel statusTitle { get; set; }

		[Outlet]
		NSButton homeButton { get; set; }

		/// <summary>
		/// Disposes each outlet that is not null and then sets it to null, so later code sees null
		/// instead of a disposed wrapper.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (dividerView != null) {
				dividerView.Dispose ();
				dividerView = null;
			}

			if (helpButton != null) {
				helpButton.Dispose ();
				helpButton = null;
			}

			if (lightImage != null) {
				lightImage.Dispose ();
				lightImage = null;
			}

			if (settingButton != null) {
				settingButton.Dispose ();
				settingButton = null;
			}

			if (homeButton != null) {
				homeButton.Dispose ();
				homeButton = null;
			}

			if (statusTitle != null) {
				statusTitle.Dispose ();
				statusTitle = null;
			}
		}
		#endregion

		#region Events
		[Action ("helpClicked:")]
		void helpClicked (Foundation.NSObject sender)
		{
			// Sends the help page of the website through the app's website-login links helper.
			VPNApp.AppState.WebsiteLinks.LoginToWebsite (VPNShared.Website.VPN_URL.HELP);
		}

		[Action ("settingsClicked:")]
		void settingsClicked (Foundation.NSObject sender)
		{
			// Switches the main window to the settings view.
			MainWindowController.Instance.ShowSettings ();
		}

		[Action ("homeClicked:")]
		void homeClicked (NSObject sender)
		{
			// Switches the main window back to the quick-connect view.
			MainWindowController.Instance.ShowQuickConnect ();
		}
		#endregion
	}
}
