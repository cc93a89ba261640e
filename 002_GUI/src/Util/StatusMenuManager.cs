/*
 * Runs the menu-bar status item and its dropdown menu. The constructor subscribes to favourites
 * changes and to the VPN controller's connection events, and every one of them calls Refresh on
 * the main thread. Refresh builds the menu the first time it runs. It then sets the Connect and
 * Disconnect items from the connection state and rebuilds the favourites submenu. Enable creates
 * the status item and attaches the menu, and Disable removes the item. While the menu is open, a
 * one-second timer keeps the connected item's duration text up to date.
 */
using System;
using System.Linq;

using Foundation;
using AppKit;

using Timer = System.Timers.Timer;

using Utilizr;

using VPNShared;

namespace Util
{
	/// <summary>
	/// Receives the menu's open and close callbacks because BuildMenu makes this object the menu's
	/// delegate.
	/// </summary>
	public class StatusMenuManager : NSObject, INSMenuDelegate
	{
		public StatusMenuManager ()
		{
			Loadable<Favourites>.Instance.CityAdded += Favourites_Instance_Changed;
			Loadable<Favourites>.Instance.CityRemoved += Favourites_Instance_Changed;
			// Updated calls Refresh directly; CityAdded and CityRemoved go through
			// Favourites_Instance_Changed, which does the same.
			Loadable<Favourites>.Instance.Updated += (sender, e) => InvokeOnMainThread (() => {
				Refresh ();
			});

			Engine.Mac.VPNApp.AppState.VPNController.Connected += VPNApp_AppState_VPNController_Changed;
			Engine.Mac.VPNApp.AppState.VPNController.Connecting += VPNApp_AppState_VPNController_Changed;
			Engine.Mac.VPNApp.AppState.VPNController.Disconnected += VPNApp_AppState_VPNController_Changed;
			Engine.Mac.VPNApp.AppState.VPNController.Disconnecting += VPNApp_AppState_VPNController_Changed;
		}

		/// <summary>
		/// Exists only while the menu is open: MenuWillOpen creates it and MenuDidClose disposes
		/// it.
		/// </summary>
		private Timer Timer;

		public void MenuWillHighlightItem (NSMenu menu, NSMenuItem item)
		{

		}

		/// <summary>
		/// The Export attribute lets the Objective-C runtime deliver this delegate selector. A
		/// timer is created only if none exists, so opening the menu again does not add a second
		/// timer.
		/// </summary>
		[Export ("menuWillOpen:")]
		public void MenuWillOpen (NSMenu menu)
		{
			if (Timer == null) {
				Timer = new Timer (1000);
				Timer.AutoReset = true;
				// System.Timers.Timer fires on a pool thread, so the menu item is changed on the
				// main thread.
				Timer.Elapsed += (sender, e) => InvokeOnMainThread (() => {
					if (ConnectItem != null) {
						// Only the connected title ticks; in any other state the item keeps the
						// title that Refresh set.
						if (Engine.Mac.VPNApp.AppState.VPNController.IsConnected) {
							ConnectItem.Title = ConnectedTitle;
						}
					}
				});
				Timer.Enabled = true;
			}
		}

		[Export ("menuDidClose:")]
		public void MenuDidClose (NSMenu menu)
		{
			// Stops, disposes and clears the timer so the next open starts a fresh one.
			if (Timer != null) {
				Timer.Stop ();
				Timer.Dispose ();
				Timer = null;
			}
		}

		NSStatusItem StatusItem;
		NSMenu Menu;
		NSMenuItem ConnectItem;
		NSMenuItem DisconnectItem;
		NSMenu FavouritesMenu;
		NSMenuItem FavouritesMenuItem;
		NSMenuItem CheckForUpdatesMenuItem;

		/// <summary>
		/// Matches the controller's event signature; the server and error are ignored and the whole
		/// menu is refreshed.
		/// </summary>
		void VPNApp_AppState_VPNController_Changed (object sender, VPNServer server, Exception error)
		{
			InvokeOnMainThread (() => {
				Refresh ();
			});
		}

		void Favourites_Instance_Changed (object sender, VPNCity city)
		{
			InvokeOnMainThread (() => {
				Refresh ();
			});
		}

		#region Methods
		/// <summary>
		/// Can be called more than once; the status item is created only once. Refresh must run
		/// before Menu is assigned, because Refresh builds Menu on its first call and Menu would
		/// otherwise still be null.
		/// </summary>
		public void Enable ()
		{
			if (StatusItem == null) {
				StatusItem = NSStatusBar.SystemStatusBar.CreateStatusItem (NSStatusItemLength.Square);

				NSImage image = NSImage.ImageNamed ("status_bar_icon");
				// A template image lets the system tint the icon to suit the menu bar's
				// appearance.
				image.Template = true;
				// On 10.10 and later the image goes on the item's button; older systems set it on
				// the item itself.
				if (VersionHelper.IsYosemiteOrHigher ()) {
					StatusItem.Button.Image = image;
				} else {
					StatusItem.Image = image;
				}
			}
			Refresh ();
			StatusItem.Menu = Menu;
		}

		/// <summary>
		/// Removes only the status item; Menu is kept, so a later Enable reattaches the same menu.
		/// </summary>
		public void Disable ()
		{
			if (StatusItem != null) {
				NSStatusBar.SystemStatusBar.RemoveStatusItem (StatusItem);
				StatusItem = null;
			}
		}

		public void Refresh ()
		{
			if (Menu == null) {
				BuildMenu ();
			}

			// DISCONNECTING is treated like DISCONNECTED and allows Connect; during CONNECTING
			// both items are disabled.
			switch (Engine.Mac.VPNApp.AppState.VPNController.ConnectionState) {
			case VPNShared.ConnectionState.DISCONNECTED:
			case VPNShared.ConnectionState.DISCONNECTING:
				ConnectItem.Title = GetText.L._ ("Connect");
				ConnectItem.State = NSCellStateValue.Off;
				DisconnectItem.Enabled = false;
				ConnectItem.Enabled = true;
				break;
			case VPNShared.ConnectionState.CONNECTING:
				ConnectItem.Title = GetText.L._ ("Connecting...");
				ConnectItem.State = NSCellStateValue.On;
				DisconnectItem.Enabled = false;
				ConnectItem.Enabled = false;
				break;
			case VPNShared.ConnectionState.CONNECTED:
				ConnectItem.Title = ConnectedTitle;
				ConnectItem.State = NSCellStateValue.On;
				DisconnectItem.Enabled = true;
				ConnectItem.Enabled = false;
				break;
			}

			// The submenu is cleared and filled again on every refresh, so it always matches the
			// current favourites.
			FavouritesMenu.RemoveAllItems ();

			var FavouriteCities = Loadable<Favourites>.Instance.FavouriteCities.ToList ();
			// For example, with two favourites and the state CONNECTED, the submenu is enabled and
			// gets two items; with none, or while connecting, it is disabled and empty.
			if (FavouriteCities.Count > 0 && Engine.Mac.VPNApp.AppState.VPNController.ConnectionState != VPNShared.ConnectionState.CONNECTING) {
				FavouritesMenuItem.Enabled = true;
				foreach (var city in Loadable<Favourites>.Instance.FavouriteCities) {
					// Each item's delegate captures the city from its own loop pass and connects
					// to that city. The check mark is on when the current server belongs to the
					// city, and the item is disabled when the city's CanUseWithPlan is false.
					NSMenuItem current = new NSMenuItem (city.City, delegate(object sender, EventArgs e) {
						ConnectionHelper.Connect (city);
					}) {
						State = (city.GetServers ().Contains (Engine.Mac.VPNApp.AppState.VPNController.CurrentServer ())) ? NSCellStateValue.On : NSCellStateValue.Off,
						Enabled = city.CanUseWithPlan
					};
					FavouritesMenu.AddItem (current);
				}
			} else {
				FavouritesMenuItem.Enabled = false;
			}
		}

		/// <summary>
		/// Localized "Connected" text with the connection duration from ConnectionHelper filled in.
		/// </summary>
		string ConnectedTitle {
			get {
				return string.Format (GetText.L._ ("Connected {0}", ConnectionHelper.FormattedDuration));
			}
		}

		private void BuildMenu ()
		{
			Menu = new NSMenu ();
			// Auto-enabling is turned off so the Enabled flags that Refresh sets are not
			// overridden by AppKit's item validation.
			Menu.AutoEnablesItems = false;
			Menu.Delegate = this;

			Menu.AddItem (new NSMenuItem (GetText.L._ ("Bring to Front"), delegate(object sender, EventArgs e) {
				GUI.Mac.AppDelegate.Instance.BringToFront ();
			}));
			Menu.AddItem (NSMenuItem.SeparatorItem);


			// Reconnects to the current server only when disconnected or disconnecting and a
			// current server exists; otherwise the click is ignored.
			ConnectItem = new NSMenuItem (GetText.L._ ("Connect"), 
				                            delegate(object s, EventArgs e) {
				VPNShared.ConnectionState connectionState = Engine.Mac.VPNApp.AppState.VPNController.ConnectionState;
				if (connectionState == VPNShared.ConnectionState.DISCONNECTED || connectionState == VPNShared.ConnectionState.DISCONNECTING) {
					if (Engine.Mac.VPNApp.AppState.VPNController.CurrentServer () != null) {
						ConnectionHelper.Connect (Engine.Mac.VPNApp.AppState.VPNController.CurrentServer ());
					}
				}
			});
			Menu.AddItem (ConnectItem);

			// Acts only when the state is CONNECTED and there is a current server; DisconnectAsync
			// is started and not awaited.
			DisconnectItem = new NSMenuItem (GetText.L._ ("Disconnect"), 
				                                delegate(object s, EventArgs e) {
				VPNShared.ConnectionState connectionState = Engine.Mac.VPNApp.AppState.VPNController.ConnectionState;
				if (connectionState != VPNShared.ConnectionState.CONNECTED) {
					return;
				}
				if (Engine.Mac.VPNApp.AppState.VPNController.CurrentServer () != null) {
					Engine.Mac.VPNApp.AppState.VPNController.DisconnectAsync ();
				}
			});
			Menu.AddItem (DisconnectItem);

			FavouritesMenu = new NSMenu ();
			// The submenu also opts out, so each city's Enabled value from Refresh holds.
			FavouritesMenu.AutoEnablesItems = false;
			FavouritesMenuItem = new NSMenuItem (GetText.L._ ("Favourites"));
			FavouritesMenuItem.Submenu = FavouritesMenu;
			Menu.AddItem (FavouritesMenuItem);

			Menu.AddItem (new NSMenuItem (GetText.L._ ("{0} Settings", Loadable<Config>.Instance.BrandName), delegate(object sender, EventArgs e) {
				GUI.Mac.AppDelegate.Instance.ShowSettings ();
			}));
				
			Menu.AddItem (new NSMenuItem (GetText.L._ ("About"), delegate(object sender, EventArgs e) {
				// Sends the standard orderFrontStandardAboutPanel: action to the shared
				// application so it shows its About panel.
				ObjCRuntime.Selector s = new ObjCRuntime.Selector ("orderFrontStandardAboutPanel:");
				NSApplication.SharedApplication.PerformSelector (s, this, 0.0);
			}));
			
			// Brings the window to the front and starts an update check on the configured release
			// stream; the updater view opens when the call returns a non-null result.
			CheckForUpdatesMenuItem = new NSMenuItem (GetText.L._ ("Check For Updates.."), delegate(object sender, EventArgs args) {
				GUI.Mac.AppDelegate.Instance.BringToFront ();
				var result = Engine.Mac.VPNApp.AppState.UpdateManager.CheckForUpdatesAsync (Loadable<VPNShared.Settings>.Instance.ReleaseStream, true, null);
				if (result != null) {
					GUI.Mac.MainWindowController.Instance.ShowUpdater ();
				}
			});
			Menu.AddItem(CheckForUpdatesMenuItem);

			Menu.AddItem(new NSMenuItem(GetText.L._("Exit"), delegate(object sender, EventArgs e) {
				NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
			}));
		}
		#endregion
	}
}
