/*
 * Displays one VPNCity in a table cell. Setting City fills the nib outlets: name, text color by
 * plan, super-server badge, favourite icon, selection highlight and flag. Mouse-ups raise the
 * click and double-click events with the city. Clicking the favourite image adds the city to
 * Favourites or removes it, then refreshes the icon.
 */
using System;
using Foundation;
using AppKit;
using Utilizr.Logging;
using Util;

namespace View
{
	[Register("ServerCell")]
	public class ServerCell : NSTableCellView
	{
		VPNShared.VPNCity _city;
		
		[Outlet]
		ClickableImageView favImage { get; set; }

        [Outlet]
        NSImageView flagImage { get; set; }

        [Outlet]
        NSImageView superImage { get; set; }

        [Outlet]
        NSTextField title { get; set; }

		public event EventHandler<VPNShared.VPNCity> ServerCellClicked;
		public event EventHandler<VPNShared.VPNCity> ServerCellDoubleClicked;
		/// <summary>
		/// Reports whether any handler is subscribed, so callers can check before subscribing.
		/// </summary>
		public bool HasClickHandler { get {return ServerCellClicked != null;} }
		public bool HasDoubleClickHandler { get { return ServerCellDoubleClicked != null;} }

		public ServerCell (IntPtr handle) : base(handle) {}
		
		public override void AwakeFromNib ()
		{
        	base.AwakeFromNib ();
        	// IsFavourite is read again after Add or Remove, so the icon shows the new state.
        	favImage.Clicked += (sender, e) =>
        	{
				if (City.IsFavourite)
					Utilizr.Loadable<VPNShared.Favourites>.Instance.Remove(City);
				else
					Utilizr.Loadable<VPNShared.Favourites>.Instance.Add(City);
        			
				if (City.IsFavourite)
					favImage.Image = NSImage.ImageNamed("menu_fav_on");
				else
					favImage.Image = NSImage.ImageNamed("menu_fav_off");
			};

			Layer.BackgroundColor = NSColor.Clear.CGColor;
        }
			
		/// <summary>
		/// Overridden with an empty body so the base mouse-down handling does not run; clicks are
		/// acted on in MouseUp.
		/// </summary>
		public override void MouseDown(NSEvent theEvent)
		{
		}

		public override void MouseUp(NSEvent theEvent)
		{
			base.MouseUp(theEvent);

			// In a double click, AppKit delivers a ClickCount of 1 and then 2, so both events
			// fire. Counts above 2 are ignored.
			if (theEvent.ClickCount == 1)
			{
				if (ServerCellClicked != null)
					ServerCellClicked(this, City);
			}
			else if (theEvent.ClickCount == 2)
			{
				Log.Info("dbl click");
				if (ServerCellDoubleClicked != null)
					ServerCellDoubleClicked(this, City);
			}
		}

		public NSTextField Title
		{
			get
			{
				 return title; 
			}
		}

    	/// <summary>
    	/// The setter expects the outlets to be connected and a non-null value. Cities the plan
    	/// can't use get grey #888888 text.
    	/// </summary>
    	public virtual VPNShared.VPNCity City
    	{
    		get { return _city; }
    		set
    		{
    			_city = value;
    			title.StringValue = _city.City;
				title.TextColor = _city.CanUseWithPlan ? NSColor.White : NSColor.Clear.FromHex("#888888");
				superImage.Hidden = !City.ContainsUsableSuperServer;
				if (City.IsFavourite)
					favImage.Image = NSImage.ImageNamed("menu_fav_on");
				else
					favImage.Image = NSImage.ImageNamed("menu_fav_off");
    			// The cell is tinted when it holds the main window's selected city, compared with
    			// ==. Otherwise it is cleared, so reused cells keep no stale highlight.
    			if (GUI.Mac.MainWindowController.Instance.SelectedCity == _city)
    			{
    				Layer.BackgroundColor = NSColor.FromDeviceWhite(1f, 0.1f).CGColor;
    			}
    			else
    			{
    				Layer.BackgroundColor = NSColor.Clear.CGColor;
    			}
    			// For example, country code "US" loads the image "flag_us".
    			flagImage.Image = AppKit.NSImage.ImageNamed("flag_" + _city.CountryCode.ToLower());
    		}
    	}

		void ReleaseDesignerOutlets()
		{
			if (favImage != null)
			{
				favImage.Dispose();
				favImage = null;
			}

			if (flagImage != null)
			{
				flagImage.Dispose();
				flagImage = null;
			}

			if (superImage != null)
			{
				superImage.Dispose();
				superImage = null;
			}

			if (title != null)
			{
				title.Dispose();
				title = null;
			}
		}
	}
}
