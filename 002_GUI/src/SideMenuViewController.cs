/*
 * Drives a Cocoa side panel that lists VPN cities in a single table view. Three list adapters (all
 * cities with recents, favourites, and search results) take turns owning that table, chosen by the
 * favourites toggle and the search text. AwakeFromNib wires adapter, connection, account and
 * list-update events, sending the singleton updates to the main thread before the lists are
 * refilled. Picks are forwarded through CitySelected, and a double click also starts a connection.
 * Trial accounts get an upgrade banner above the table, and the scroll view is resized to make
 * room for it.
 */
using System;

using Foundation;
using AppKit;

using Util;


using Engine.Mac;

using VPNShared;
using Utilizr;
using Utilizr.Logging;
using View;

using System.Linq;

namespace GUI.Mac
{
	[Register ("SideMenuViewController")]
	public class SideMenuViewController : NSViewController, INSTextFieldDelegate, IViewControllerDisplayer
	{
		#region Members

		[Outlet]
		NSView spacerView { get; set; }
		[Outlet]
		NSButton favButton { get; set; }
		[Outlet]
		NSScrollView scrollView { get; set; }
		[Outlet]
		NSTextField searchBar { get; set; }
		[Outlet]
		NSView searchContainer { get; set; }

		[Outlet]
		NSTableView tableView { get; set; }

		/// <summary>
		/// Rebuilt on every UpdateBannerStatus call and null while no banner is shown.
		/// </summary>
		BannerView Banner;

		/// <summary>
		/// Bound to the table when the search is empty and favourites are off; it is fed with the
		/// whole city list plus the recent cities.
		/// </summary>
		RecentServerListAdapter ListAdapter;
		ServerListAdapter FavouritesAdapter;

		ServerSearchListAdapter SearchAdapter;

		/// <summary>
		/// Null whenever the search box is empty, so ShowFavourites can use a null check to tell
		/// whether a search is active.
		/// </summary>
		string _searchTerm;
		bool _favourites;

		#endregion
		// Called when created from unmanaged code
		public SideMenuViewController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SideMenuViewController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		// Call to load from the XIB/NIB file
		public SideMenuViewController () : base ("SideMenuView", NSBundle.MainBundle)
		{
			Initialize ();
		}

		public event EventHandler<VPNCity> CitySelected;

		void Initialize ()
		{
		}
			
		public void PrepareLayout ()
		{
			UpdateBannerStatus ();

			// The window's shared field editor draws the caret in the search field. This needs
			// searchBar to be in a window already, so PrepareLayout must run after the view is
			// shown.
			var textEditor = searchBar.Window.FieldEditor (true, searchBar) as NSTextView;
			textEditor.InsertionPointColor = NSColor.White;
		}

		public void PrepareToRemoveLayout ()
		{
			
		}

		void UpdateBannerStatus ()
		{
			// The old banner is removed first, because this runs on every account save and banners
			// would otherwise stack.
			if (Banner != null) {
				Banner.RemoveFromSuperview ();
				Banner = null;
			}

			var scrollParent = tableView.EnclosingScrollView;
			if (ShowUpgradeBanner) {
				// The banner is at y=20 with height 32, so Banner.Frame.Bottom is 52. The scroll
				// view then starts at y=62 and its height is spacerView's Y minus 52.
				Banner = new BannerView (new CoreGraphics.CGRect (0, 20, View.Frame.Width - 10, 32), UpgradeBannerText);
				Banner.AutoresizingMask = NSViewResizingMask.MinXMargin | NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin;
				Banner.Clicked += (object sender, EventArgs e) => {
					VPNApp.AppState.WebsiteLinks.LoginToWebsite (VPNShared.Website.VPN_URL.UPGRADE);
				};
				View.AddSubview (Banner);
				scrollParent.Frame = new CoreGraphics.CGRect (scrollParent.Frame.X, Banner.Frame.Bottom + 10, scrollParent.Frame.Width, spacerView.Frame.Top - Banner.Frame.Bottom);
			} else {
				// Without a banner, the scroll view starts at 0 and reaches up to the spacer's Y.
				scrollParent.Frame = new CoreGraphics.CGRect (scrollParent.Frame.X, 0, scrollParent.Frame.Width, spacerView.Frame.Top);
			}
		}

		public string UpgradeBannerText {
			get {
				// The discount is a whole percent, and dividing by 100.0 suits the {0:0%} format,
				// so 25 gives 0.25 and then "25% OFF". A value of zero or less falls back to the
				// plan-name text.
				if (Account.Instance.DiscountPercentage <= 0) {
					return GetText.L._ ("Upgrade your {0} account", Account.Instance.PlanName).ToUpper();
				} else {
					return GetText.L._ ("Upgrade now {0:0%} off", Account.Instance.DiscountPercentage / 100.0).ToUpper();
				}
			}
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			// Saves may not arrive on the main thread, and the banner touches views, so it is
			// marshalled there.
			Account.Instance.Saved += (object sender, EventArgs args) => {
				InvokeOnMainThread(() => {
					UpdateBannerStatus();
				});
			};

			View.Layer.BackgroundColor = NSColor.Clear.FromHex (Config.Instance.SideMenuBackground, 1.0f).CGColor;

			scrollView.BackgroundColor = NSColor.Clear.FromHex (Config.Instance.SideMenuBackground, 1.0f);

			tableView.BackgroundColor = NSColor.Clear.FromHex (Config.Instance.SideMenuBackground, 1.0f);

			// All three adapters send a pick and a double click to the same handlers. Each one
			// reloads the shared table on UpdateList, whichever adapter is bound at the time.
			ListAdapter = new RecentServerListAdapter ();
			ListAdapter.CityPicked += delegate(object sender, VPNShared.VPNCity e) {
				OnCitySelected (e);
			};
			ListAdapter.CityDoubleClicked += delegate(object sender, VPNShared.VPNCity e) {
				OnCityDoubleClicked (e);
			};
			ListAdapter.UpdateList += delegate(object sender, EventArgs e) {
				tableView.ReloadData ();
			};

			SearchAdapter = new ServerSearchListAdapter ();
			SearchAdapter.CityPicked += delegate(object sender, VPNShared.VPNCity e) {
				OnCitySelected (e);
			};
			SearchAdapter.CityDoubleClicked += delegate(object sender, VPNShared.VPNCity e) {
				OnCityDoubleClicked (e);
			};
			SearchAdapter.UpdateList += delegate(object sender, EventArgs e) {
				tableView.ReloadData ();
			};
			FavouritesAdapter = new ServerListAdapter();
			FavouritesAdapter.CityPicked += delegate (object sender, VPNShared.VPNCity e) {
				OnCitySelected (e);
			};
			FavouritesAdapter.CityDoubleClicked += delegate (object sender, VPNShared.VPNCity e) {
				OnCityDoubleClicked (e);
			};
			FavouritesAdapter.UpdateList += delegate(object sender, EventArgs e) {
				tableView.ReloadData ();
			};

			// _searchTerm is still null at this point, so this sets the button image and binds
			// ListAdapter as the first data source.
			ShowFavourites = false;

			searchBar.Cell.PlaceholderAttributedString = new NSAttributedString (GetText.L._ ("Search Locations"), searchBar.Font, NSColor.Clear.FromHex ("#7a8082", 1.0f));
			// Setting the delegate lets controlTextDidChange: reach Changed.
			searchBar.Delegate = this;

			searchContainer.Layer.BackgroundColor = NSColor.Clear.FromHex ("#313a43", 1.0f).CGColor;
			searchContainer.Layer.BorderWidth = 1;
			searchContainer.Layer.BorderColor = NSColor.Black.CGColor;
			searchContainer.Layer.CornerRadius = 4;

			var controller = VPNApp.AppState.VPNController;
			// The server and error arguments are ignored, and both events just reload the table on
			// the main thread.
			controller.Connected += (object sender, VPNServer server, Exception error) => {
				HandleStateChange (ConnectionState.CONNECTED);
			};
			controller.Disconnected += (object sender, VPNServer server, Exception error) => {
				HandleStateChange (ConnectionState.DISCONNECTED);
			};

			// The adapters are filled once here, before the update events below start refilling
			// them.
			UpdateMainList ();
			UpdateFavouritesList ();

			ServerList.Instance.ServerListUpdated += delegate(object sender, EventArgs e) {
				InvokeOnMainThread(delegate() {
					UpdateMainList();
				});
			};
			Recents.Instance.RecentServersUpdated += delegate(object sender, EventArgs e) {
				InvokeOnMainThread(delegate() {
					UpdateMainList();
				});
			};
			// Any favourites change refreshes both lists, unlike server-list and recents updates,
			// which only refill the main list.
			Favourites.Instance.Updated += delegate(object sender, EventArgs e) {
				RefreshAllMainThread();
			};
			Favourites.Instance.CityAdded += delegate(object sender, VPNCity city) {
				RefreshAllMainThread();
			};
			Favourites.Instance.CityRemoved += delegate(object sender, VPNCity city) {
				RefreshAllMainThread();
			};
		}

		public void RefreshAllMainThread()
		{
			InvokeOnMainThread (delegate() {
				UpdateFavouritesList();
				UpdateMainList();
			});
		}

		void UpdateMainList ()
		{
			// The second OrderBy becomes the primary key. Because LINQ sorting is stable, the
			// cities are ordered by City, and CountryName only breaks ties, for example between
			// two cities with the same name.
			ListAdapter.Update (ServerList.Instance.Cities.OrderBy (i => i.CountryName).OrderBy(i => i.City).ToList (), Recents.Instance.RecentCities.ToList ());
		}

		void UpdateFavouritesList ()
		{
			FavouritesAdapter.Update (Favourites.Instance.FavouriteCities.OrderBy (i => i.CountryName).OrderBy (i => i.City).ToList ());
		}

		[Export ("controlTextDidChange:")]
		public void Changed (NSNotification notification)
		{
			// Runs on every keystroke, so the search results are filtered again as the user types.
			SearchTerm = searchBar.StringValue;
		}

		public string SearchTerm {
			get {
				return _searchTerm;
			}
			set {
				_searchTerm = value;
				// An empty string is stored as null, and the table goes back to whichever list the
				// favourites toggle selects.
				if (string.IsNullOrEmpty (_searchTerm)) {
					_searchTerm = null;
					if (_favourites) {
						FavouritesAdapter.BindTable (tableView);
					} else {
						ListAdapter.BindTable (tableView);
					}
				} else {
					// A non-empty term always shows search results, even when favourites are on.
					SearchAdapter.BindTable (tableView);
					SearchAdapter.Update (ServerList.Instance.SearchCities (_searchTerm).ToList (), _searchTerm);
				}
			}
		}

		[Action ("searchAction:")]
		void searchAction (Foundation.NSObject sender)
		{
			// This only logs the text; the filtering happens in Changed.
			Log.Info (searchBar.StringValue);
		}

		void HandleStateChange (ConnectionState newState)
		{
			InvokeOnMainThread (delegate() {
				tableView.ReloadData ();
			});
		}

		#region UI Events

		/// <summary>
		/// The interface gets the plain NSView. The public View hides the base property with a
		/// cast, which throws if the loaded view is not a SideMenuView.
		/// </summary>
		NSView IViewControllerDisplayer.View { get { return base.View; } }

		public new SideMenuView View {
			get {
				return (SideMenuView)base.View;
			}
		}

		[Action ("favAction:")]
		void favAction (Foundation.NSObject sender)
		{
			ShowFavourites = !ShowFavourites;
		}

		bool ShowFavourites {
			get { return _favourites; }
			set {
				_favourites = value;

				favButton.Image = _favourites ? NSImage.ImageNamed ("menu_fav_on") : NSImage.ImageNamed ("menu_fav_off");

				// While a search is active, only the image changes here. The new list is bound
				// once the search is cleared through SearchTerm.
				if (_searchTerm == null) {
					if (_favourites) {
						FavouritesAdapter.BindTable (tableView);
					} else {
						ListAdapter.BindTable (tableView);
					}
				}
			}
		}

		public bool ShowUpgradeBanner {
			get { return Account.Instance.IsTrial; }
		}

		#endregion

		#region Events

		protected virtual void OnCityDoubleClicked (VPNCity city)
		{
			// The connection starts before listeners are told about the city.
			Util.ConnectionHelper.Connect (city);

			if (CitySelected != null) {
				CitySelected (this, city);
			}
		}

		protected virtual void OnCitySelected (VPNCity city)
		{
			if (CitySelected != null) {
				CitySelected (this, city);
			}
		}

		#endregion

		/// <summary>
		/// Each outlet that is set is disposed and then cleared, so a second call does nothing.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (spacerView != null) {
				spacerView.Dispose ();
				spacerView = null;
			}

			if (favButton != null) {
				favButton.Dispose ();
				favButton = null;
			}

			if (scrollView != null) {
				scrollView.Dispose ();
				scrollView = null;
			}

			if (searchBar != null) {
				searchBar.Dispose ();
				searchBar = null;
			}

			if (searchContainer != null) {
				searchContainer.Dispose ();
				searchContainer = null;
			}

			if (tableView != null) {
				tableView.Dispose ();
				tableView = null;
			}
		}

	}
}
