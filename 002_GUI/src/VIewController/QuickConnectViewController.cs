/*
 * Shows up to three quick-connect cities as flag buttons, with a pill-shaped highlight behind the
 * chosen one. When the connect button is clicked, it raises CitySelected for that city.
 * AwakeFromNib builds the highlight, wires the connect button and loads the cities, then reloads
 * them whenever the QuickConnects list reports an update. Flag clicks and PrepareLayout move the
 * selection by index 0 to 2, and that index picks the city from the loaded list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using AppKit;
using Foundation;
using CoreGraphics;
using Util;
using Utilizr;
using View;
using VPNShared;
using VPNShared.Servers;
using Utilizr.Logging;

namespace VIewController
{
    [Register ("QuickConnectViewController")]
    public class QuickConnectViewController : NSViewController, IViewControllerDisplayer
    {

        /// <summary>
        /// Raised with the city at the selected index when the connect button is clicked.
        /// </summary>
        public event EventHandler<VPNCity> CitySelected;

        /// <summary>
        /// Highlight drawn behind the selected flag. It is created in AwakeFromNib, so Selection
        /// must not be set before then.
        /// </summary>
        NSView _selectionView;
        /// <summary>
        /// Index 0 to 2 into _quickConnects and the flag buttons; starts at 0.
        /// </summary>
        int _selectedIndex;

        public QuickConnectViewController (IntPtr handle) : base (handle) {
            Initialize();
        }

        [Export ("initWithCoder:")]
        public QuickConnectViewController (NSCoder coder) : base (coder) {
            Initialize();
        }

        /// <summary>
        /// Holds at most three cities in flag order; stays empty if the server list has no cities.
        /// </summary>
        List<VPNCity> _quickConnects = new List<VPNCity>();

        public QuickConnectViewController() : base("QuickConnectView", NSBundle.MainBundle) {
            Initialize();
        }

        private void Initialize() {
        }

        /// <summary>
        /// Called after the view is placed in the content area; resets the highlight to the first
        /// flag.
        /// </summary>
        public void PrepareLayout()
        {
            Selection = 0;
        }

        public void PrepareToRemoveLayout()
        {
            
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            _selectionView = new NSView();
            // An inset of -2 grows the frame by 2 points on each side. A corner radius of half the
            // height then rounds it into a pill around the flag.
            _selectionView.Frame = flagOne.Frame.Inset(-2, -2);
            _selectionView.WantsLayer = true;
            _selectionView.AutoresizingMask =  NSViewResizingMask.MinXMargin | NSViewResizingMask.MaxXMargin;
            _selectionView.Layer.BackgroundColor = NSColor.White.CGColor;
            _selectionView.Layer.BorderWidth = 2;
            _selectionView.Layer.BorderColor = NSColor.White.CGColor;

            var shadow = new NSShadow();
            shadow.ShadowColor = NSColor.Clear.FromHex("#369af5");
            shadow.ShadowOffset = CGSize.Empty;
            shadow.ShadowBlurRadius = 3;
            _selectionView.Shadow = shadow;

            _selectionView.Layer.CornerRadius = _selectionView.Frame.Height / 2;
            // Ordering Below with no relative view places the highlight behind every other
            // subview, so the flags draw on top.
            View.AddSubview(_selectionView, NSWindowOrderingMode.Below, null);

            // The bounds check covers a list shorter than three, where the selected index may have
            // no city.
            connectButton.Clicked += (sender, e) => {
                if(_selectedIndex < _quickConnects.Count)
                    OnCitySelected(_quickConnects[_selectedIndex]);
            };


            // Loaded once now and again on every QuickConnectsUpdated. A reload that fails inside
            // the event is logged rather than thrown back to the event's sender.
            ReloadQuickConnects();


            Loadable<QuickConnects>.Instance.QuickConnectsUpdated += (sender, args) => {
                try
                {
                    ReloadQuickConnects();
                }
                catch (Exception ex)
                {
                    Log.Exception("QUICK_CONNECTS", ex);
                }
            };

        }

        NSView IViewControllerDisplayer.View { get { return base.View; } }

        new public QuickConnectView View {
            get {
                return (QuickConnectView)base.View;
            }
        }

        [Action("clickedOne:")]
        void clickedOne(NSObject sender)
        {
             Selection = 0;
        }

        [Action("clickedTwo:")]
        void clickedTwo(NSObject sender)
        {
            Selection = 1;
        }

        [Action("clickedThree:")]
        void clickedThree(NSObject sender)
        {
            Selection = 2;
        }


        /// <summary>
        /// Maps 0, 1 and 2 to the three flag buttons and moves the highlight onto that button's
        /// frame, recomputing the corner radius for its height.
        /// </summary>
        int Selection {
            get {
                return _selectedIndex;
            }
            set {
                _selectedIndex = value;

                NSButton button = null;
                switch (_selectedIndex)
                { 
                    case 0:
                        button = flagOne;
                        break;
                    case 1:
                        button = flagTwo;
                        break;
                    case 2:
                        button = flagThree;
                        break;
                }

                _selectionView.Frame = button.Frame.Inset(-2, -2);
                _selectionView.Layer.CornerRadius = _selectionView.Frame.Height / 2;
            }
        }



        /// <summary>
        /// With no server cities it returns without touching the current list or images.
        /// </summary>
        void ReloadQuickConnects()
        {
            var cities = Loadable<ServerList>.Instance.Cities?.ToList();
            if(cities == null || cities.Count == 0)
                return;

            // Takes the first three configured quick connects. If there are fewer, it fills the
            // rest with server cities not already chosen, in server-list order; for example, one
            // configured city adds the first two other cities.
            var newQuickConnects = Loadable<QuickConnects>.Instance.QuickConnectCities.Take(3).ToList();

            if (newQuickConnects?.Count < 3)
            {
                Log.Warning("QUICK_CONNECTS", "Not enough quick connects in list, adding some randoms :S");
                newQuickConnects.AddRange(cities.Where(i => !newQuickConnects.Contains(i)).Take(3 - newQuickConnects.Count).ToList());

            }

            // The list is replaced only after the new set is complete.
            _quickConnects.Clear();
            _quickConnects.AddRange(newQuickConnects);


            int index = 0;
            // Buttons are filled in order, and the image name uses the lower-cased country code: a
            // code "DE" gives "flag_de_large". Buttons past the list length keep their old images.
            foreach(var city in _quickConnects) {
                NSButton button = null;
                switch (index)
                {
                    case 0:
                        button = flagOne;
                        break;
                    case 1:
                        button = flagTwo;
                        break;
                    case 2:
                        button = flagThree;
                        break;
                }

                button.Image = NSImage.ImageNamed(string.Format("flag_{0}_large", city.CountryCode.ToLower()));
                index ++;
            }
        }

        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        protected virtual void OnCitySelected(VPNCity city)
        {
            if(CitySelected == null)
                return;

            CitySelected(this, city);
        }

        [Outlet]
        NSTextField allLocationsLabel { get; set; }

        [Outlet]
        NSImageView brandLogo { get; set; }

        [Outlet]
        NSTextField clickSomewhereLabel { get; set; }

        [Outlet]
        ConnectButton connectButton { get; set; }

        [Outlet]
        NSButton flagOne { get; set; }

        [Outlet]
        NSButton flagThree { get; set; }

        [Outlet]
        NSButton flagTwo { get; set; }

        [Outlet]
        NSTextField welcomeLabel { get; set; }

        /// <summary>
        /// Disposes each outlet that is set and nulls it.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (allLocationsLabel != null) {
                allLocationsLabel.Dispose();
                allLocationsLabel = null;
            }

            if (brandLogo != null) {
                brandLogo.Dispose();
                brandLogo = null;
            }

            if (clickSomewhereLabel != null) {
                clickSomewhereLabel.Dispose();
                clickSomewhereLabel = null;
            }

            if (connectButton != null) {
                connectButton.Dispose();
                connectButton = null;
            }

            if (flagOne != null) {
                flagOne.Dispose();
                flagOne = null;
            }

            if (flagThree != null) {
                flagThree.Dispose();
                flagThree = null;
            }

            if (flagTwo != null) {
                flagTwo.Dispose();
                flagTwo = null;
            }

            if (welcomeLabel != null) {
                welcomeLabel.Dispose();
                welcomeLabel = null;
            }
        }
    }
}
