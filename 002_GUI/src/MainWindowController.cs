/*
 * Drives the main window. On nib load it styles the window, embeds a toolbar and a side city menu,
 * builds an updater overlay, and shows quick connect in the content area. Content screens (quick
 * connect, a city's connect screen, settings) are swapped through one helper that empties the
 * content view first. Choosing a city in the side menu or in quick connect goes through ShowCity,
 * and clearing SelectedCity refreshes the side menu. It also forwards update-manager events to the
 * updater panel on the main thread, and stops or restarts the RTMClient connection as the window
 * is minimized, closed or focused.
 */
using System;
using AppKit;
using CoreGraphics;
using Engine.Mac;
using Foundation;
using Util;
using Utilizr;
using View;
using VIewController;
using VPNShared;
using VPNShared.Servers;
using XIB;

namespace GUI.Mac
{
	[Register("MainWindowController")]
	public class MainWindowController : NSWindowController
	{
		/// <summary>
		/// Set only by the parameterless constructor. The nib-based constructors leave it
		/// unchanged, so Instance is null until a code-created controller exists.
		/// </summary>
		static MainWindowController _instance;

		public MainWindowController(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public MainWindowController(NSCoder coder) : base(coder)
		{
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="GUI.Mac.MainWindowController" /> class.
		/// </summary>
		public MainWindowController()
			: base("MainWindow")
		{
			_instance = this;
		}

		public static MainWindowController Instance {
			get {
				return _instance;
			}
		}

		/// <summary>
		/// Null until AwakeFromNib has built the side menu, which is why the SelectedCity setter
		/// tests it.
		/// </summary>
		SideMenuViewController SideMenu { get; set; }

		/// <summary>
		/// Backing field for ShowingQuickConnect. The setter compares it with the new value to
		/// decide which event to raise.
		/// </summary>
		bool _showingQuickConnect;

		public event EventHandler QuickConnectDidShow;

		public event EventHandler QuickConnectDidHide;

		/// <summary>
		///     Awakes the from nib.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			Window.Title = Loadable<Config>.Instance.BrandName;

			// The transparent, hidden-title, full-size-content styling is applied only on Yosemite
			// or later; older systems keep the nib's title bar.
			if(VersionHelper.IsYosemiteOrHigher()) {
				Window.TitlebarAppearsTransparent = true;
				Window.StyleMask = NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Miniaturizable | NSWindowStyle.FullSizeContentView;
				Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
				Window.MovableByWindowBackground = true;
			}

			// Only the zoom button is hidden; close and minimize stay available.
			Window.StandardWindowButton(NSWindowButton.ZoomButton).Hidden = true;

			// Keeps the window object alive after it is closed, so the same controller and window
			// can be shown again.
			Window.ReleasedWhenClosed = false;

			var toolbar = new ToolbarViewController();
			toolbar.View.Frame = toolbarView.Bounds;
			toolbarView.AddSubview(toolbar.View);

			// The overlay is a half-transparent black layer that starts hidden. It is detached
			// from its nib parent and re-added to the side view's superview so it sits above the
			// side view.
			updateOverlay.Layer.BackgroundColor = NSColor.FromDeviceWhite(0f, .5f).CGColor;
			updateOverlay.Hidden = true;
			updateOverlay.RemoveFromSuperview();

			sideView.Superview.AddSubview(updateOverlay);

			// The white rounded update box also starts hidden; ShowUpdater moves it into the same
			// superview above the overlay.
			updateBox.WantsLayer = true;
			updateBox.Layer.BackgroundColor = NSColor.White.CGColor;
			updateBox.Layer.CornerRadius = 6;
			updateBox.Hidden = true;

			// A city clicked in the side menu opens that city's screen without connecting, since
			// ShowCity's connect flag defaults to false.
			var sideController = new SideMenuViewController();
			sideController.CitySelected += (sender, e) => {
				ShowCity(e);
			};
			sideController.View.Frame = sideView.Bounds;
			sideView.AddSubview(sideController.View);
			sideController.PrepareLayout();
			SideMenu = sideController;
			
			// The side menu colour is a hex string from Config; the content area is white.
			sideView.Layer.BackgroundColor = NSColor.Clear.FromHex(Loadable<Config>.Instance.SideMenuBackground).CGColor;
			contentView.Layer.BackgroundColor = NSColor.White.CGColor;

			// Quick connect is the first content screen. This also raises QuickConnectDidShow,
			// since the flag goes from false to true.
			ShowQuickConnect();

			// Each update handler marshals onto the main thread with InvokeOnMainThread before
			// touching views, because AppKit views must be updated there.
			VPNApp.AppState.UpdateManager.UpdateStatusChanged += (sender, e) => {
				InvokeOnMainThread(() => {
					updateSubtitle.StringValue = e.Status;
					updateProgressBar.Progress = (float)e.Progress;
				});
			};

			// Success always shows a modal alert. RunModal blocks until the user dismisses it, and
			// only then does the updater panel close.
			VPNApp.AppState.UpdateManager.UpdatedSuccessfully += (sender, e) => {
				InvokeOnMainThread(() => {
					NSAlert alert = new NSAlert();
					alert.MessageText = GetText.L._("{0} was updated successfully", Loadable<Config>.Instance.BrandName);
					alert.AddButton(GetText.L._("OK"));
					alert.RunModal();

					HideUpdater();
				});
			};

			// The failure alert, like the no-update alert below, appears only when userAction is
			// true; otherwise the panel closes silently.
			VPNApp.AppState.UpdateManager.UpdateFailed += (sender, e, userAction) => {
				InvokeOnMainThread(() => {
					if(userAction) {
						NSAlert alert = new NSAlert();
						alert.MessageText = GetText.L._("Update failed. Please try again later.");
						alert.AddButton(GetText.L._("OK"));
						alert.RunModal();
					}
					HideUpdater();
				});
			};

			VPNApp.AppState.UpdateManager.NoUpdateRequired += (sender, userAction) => {
				InvokeOnMainThread(() => {
					if(userAction) {
						NSAlert alert = new NSAlert();
						alert.MessageText = GetText.L._("{0} is up to date", Loadable<Config>.Instance.BrandName);
						alert.AddButton(GetText.L._("OK"));
						alert.RunModal();
					}
					HideUpdater();
				});
			};

			// Minimizing or closing the window stops the RTMClient connection; the window becoming
			// key again restarts it.
			Window.DidMiniaturize += (sender, e) => {
				VPNApp.AppState.RTMClient.StopConnection();
			};

			Window.WillClose += (sender, e) => {
				VPNApp.AppState.RTMClient.StopConnection();
			};

			// When not connected, an account request is sent first. Its callback ignores the
			// response and leaves the decision to StartConnectionIfValid.
			Window.DidBecomeKey += (object sender, EventArgs e) => {
				if(!VPNApp.AppState.RTMClient.IsConnected) {
					VPNApp.AppState.APIClient.BeginExecuteRequest(new GetAccountRequest(), r => {
						VPNApp.AppState.RTMClient.StartConnectionIfValid();
					});
				}
			};
		}

		/// <summary>
		/// Resets the texts and reveals the updater. Removing and re-adding the overlay, then the
		/// box, puts both on top of any views added to that superview since, with the box above the
		/// overlay.
		/// </summary>
		public void ShowUpdater()
		{
			updateTitle.StringValue = GetText.L._("Checking for updates...");
			updateSubtitle.StringValue = string.Empty;

			updateOverlay.RemoveFromSuperview();
			sideView.Superview.AddSubview(updateOverlay);

			updateBox.RemoveFromSuperview();
			sideView.Superview.AddSubview(updateBox);

			updateOverlay.Hidden = false;
			updateBox.Hidden = false;
		}

		/// <summary>
		/// Only hides both views; they stay in the view tree for the next ShowUpdater.
		/// </summary>
		public void HideUpdater()
		{
			updateOverlay.Hidden = true;
			updateBox.Hidden = true;
		}

		public bool ShowingQuickConnect {
			get {
				return _showingQuickConnect;
			}
			// Events fire only on a change. False to true raises QuickConnectDidShow, true to
			// false raises QuickConnectDidHide, and setting the same value raises nothing; both
			// are sent with null event args.
			set {

				bool currentValue = _showingQuickConnect;
				_showingQuickConnect = value;

				if(_showingQuickConnect && !currentValue) {
					if(QuickConnectDidShow != null)
						QuickConnectDidShow(this, null);

				} else if(!_showingQuickConnect && currentValue) {
					if(QuickConnectDidHide != null)
						QuickConnectDidHide(this, null);
				}
		
			}
		}

		/// <summary>
		///     Shows the settings.
		/// </summary>
		public void ShowSettings()
		{
			// Clearing SelectedCity refreshes the side menu. A new settings controller is built on
			// every call.
			SelectedCity = null;
			var settingsController = new View.SettingsViewController();
			ReplaceContentView(settingsController);
			settingsController.PrepareLayout();

			ShowingQuickConnect = false;
		}

		/// <summary>
		///     Shows the city.
		/// </summary>
		/// <param name="city">City.</param>
		public void ShowCity(VPNCity city, bool connect = false)
		{
			// The connect screen is one shared ServerConnectViewController, which is given the
			// city and the connect flag before being shown. Quick connect passes true, the side
			// menu false.
			SelectedCity = city;
			ServerConnectViewController.Instance.SetCity(city, connect);
			ReplaceContentView(ServerConnectViewController.Instance);

			ShowingQuickConnect = false;
		}

		/// <summary>
		///     Shows the quick connect.
		/// </summary>
		public void ShowQuickConnect()
		{
			SelectedCity = null;

			// Each call builds a new QuickConnectViewController; choosing a city there opens it
			// with connect set to true.
			var quickConnectController = new QuickConnectViewController();
			quickConnectController.CitySelected += delegate(object sender, VPNCity e) {
				ShowCity(e, true);
			};
			ReplaceContentView(quickConnectController);

			ShowingQuickConnect = true;
		}

		VPNCity _selectedCity;

		public VPNCity SelectedCity {
			get {
				return _selectedCity;
			}
			set {
				_selectedCity = value;
				// Only clearing the selection triggers a side menu refresh, and only once the menu
				// exists; setting a city refreshes nothing here.
				if(_selectedCity == null && SideMenu != null)
					SideMenu.RefreshAllMainThread();
			}

		}

		/// <summary>
		///     Replaces the content view.
		/// </summary>
		/// <param name="view">The view.</param>
		private void ReplaceContentView(Util.IViewControllerDisplayer view)
		{
			// Sizes the incoming view to the content area, removes every current subview, and adds
			// the new one. PrepareLayout is called only after that, so layout runs with the view
			// already in the hierarchy.
			view.View.Frame = contentView.Bounds;
			foreach(NSView subview in contentView.Subviews) {
				subview.RemoveFromSuperview();
			}

			contentView.AddSubview(view.View);
			view.PrepareLayout();
		}


		/// <summary>
		///     Strongly typed window accessor.
		/// </summary>
		/// <value>The window.</value>
		public new MainWindow Window {
			// The cast throws InvalidCastException if the nib's window is of another class.
			get {
				return (MainWindow)base.Window;
			}
		}

		[Outlet]
		NSView contentView { get; set; }

		[Outlet]
		NSView sideView { get; set; }

		[Outlet]
		NSView toolbarView { get; set; }

		[Outlet]
		NSView updateBox { get; set; }

		[Outlet]
		NSView updateOverlay { get; set; }

		[Outlet]
		ProgressBarView updateProgressBar { get; set; }

		[Outlet]
		NSTextField updateSubtitle { get; set; }

		[Outlet]
		NSTextField updateTitle { get; set; }

		/// <summary>
		/// Disposes each designer outlet that is set and nulls the property, so it is not disposed
		/// twice.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (contentView != null) {
				contentView.Dispose();
				contentView = null;
			}

			if (sideView != null) {
				sideView.Dispose();
				sideView = null;
			}

			if (toolbarView != null) {
				toolbarView.Dispose();
				toolbarView = null;
			}

			if (updateBox != null) {
				updateBox.Dispose();
				updateBox = null;
			}

			if (updateOverlay != null) {
				updateOverlay.Dispose();
				updateOverlay = null;
			}

			if (updateTitle != null) {
				updateTitle.Dispose();
				updateTitle = null;
			}

			if (updateSubtitle != null) {
				updateSubtitle.Dispose();
				updateSubtitle = null;
			}

			if (updateProgressBar != null) {
				updateProgressBar.Dispose();
				updateProgressBar = null;
			}
		}
	}
}
