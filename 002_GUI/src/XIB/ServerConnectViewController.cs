/*
 * Drives a single shared screen for one chosen VPNCity: its flag, names, map pin, plan and
 * discount notices, and a ConnectButton whose behaviour follows the city and the VPN controller's
 * state. SetCity stores the city and calls UpdateUI, which places the pin, fills the labels and
 * then either shows upgrade mode or mirrors the current connection. AwakeFromNib records the title
 * container's starting frame and subscribes to the controller's connection events, each of which
 * goes through HandleStateChange. That method ignores servers outside the city and, when
 * connected, reveals the server and IP fields and starts a one-second duration timer. City must be
 * set before UpdateUI or PrepareLayout runs, since both read it without a null check.
 */
using AppKit;
using Foundation;
using System;
using Util;
using VPNShared;
using VPNShared.Utils;
using System.Net;
using CoreAnimation;
using Engine.Mac;
using View;
using Utilizr;
using Utilizr.Logging;
using CoreGraphics;

namespace XIB
{
	[Register("ServerConnectViewController")]
	public class ServerConnectViewController : NSViewController, IViewControllerDisplayer
	{
	    /// <summary>
	    /// Set lazily by Instance; every constructor is private, so Instance is how other code
	    /// obtains the controller.
	    /// </summary>
	    private static ServerConnectViewController _instance;
        private NSTimer _updateTimer;
        /// <summary>
        /// Both frames take the title container's nib frame in AwakeFromNib: _titleDefaultPos is
        /// the base for the upgrade offset in UpdateUI, and _initialTitleFrame is the base for the
        /// connected offset in HandleStateChange.
        /// </summary>
        private CGRect _titleDefaultPos;
        private CGRect _initialTitleFrame = CGRect.Empty;
		
		private VPNCity City { get; set; }

		NSView IViewControllerDisplayer.View { get { return base.View; } }

		public ServerConnectView View 
        {
            get
            {
                return (ServerConnectView)base.View;
            }
        }

		private ServerConnectViewController (IntPtr handle) : base (handle) { Initialize (); }

		[Export ("initWithCoder:")]
		private ServerConnectViewController (NSCoder coder) : base (coder) { Initialize (); }

		/// <summary>
		/// Loads the ServerConnectView nib from the main bundle; only Instance calls it.
		/// </summary>
		private ServerConnectViewController () : base ("ServerConnectView", NSBundle.MainBundle) { Initialize (); }

		void Initialize ()
		{
		}

        public static ServerConnectViewController Instance
        {
            get
            {
                return _instance ?? (_instance = new ServerConnectViewController());
            }
        }

        /// <summary>
        /// City is stored before anything else so a later AwakeFromNib can draw it, and
        /// auto-connect happens only when the plan allows the city. Any exception from UpdateUI,
        /// for instance while the outlets are still null, is discarded, so the city is kept even
        /// when the screen cannot yet be drawn.
        /// </summary>
        public void SetCity(VPNCity city, bool autoConnect = false)
        {
            City = city;

            if (autoConnect && City.CanUseWithPlan)
            {
                ConnectionHelper.Connect(City);
            }

            try
            {
                UpdateUI();
            }
            catch (Exception) { }
        }

        public void PrepareLayout()
        {
            updateDurationString();

            // MapUtil turns latitude and longitude into a point in the map image's pixel size,
            // which is then scaled to the image view's frame.
            var converter = new MapUtil();
            converter.MapWidth = mapImage.Image.Size.Width;
            converter.MapHeight = mapImage.Image.Size.Height;
            var pt = converter.ConvertLatLongToXY(City.Latitude, City.Longditude);

            // Except for the "pin" type, the pin's origin is shifted by minus half its height so
            // the pin's centre sits on the point. Example: a 1000x500 map shown in a 400x200 frame
            // with Bottom 200, a 20x30 pin and the point (500, 250) give x = 500/1000*400 - 10 =
            // 190 and y = 200 - 250/500*200 - 15 = 85, or 100 with the "pin" type.
            nfloat localOffset = -mapPin.Frame.Height / 2;

            if (Config.Instance.MapPinType == "pin")
            {
                localOffset = 0;
            }

            // Setting Frame through the Animator proxy animates the pin to its new place instead
            // of making it jump.
            var newPin = (NSImageView)mapPin.Animator;
            newPin.Frame = new CGRect(
                Math.Round(pt.X / converter.MapWidth * mapImage.Frame.Width - mapPin.Frame.Width / 2), 
                Math.Round(mapImage.Frame.Bottom - pt.Y / converter.MapHeight * mapImage.Frame.Height + localOffset), 
                Math.Round(mapPin.Frame.Size.Width),  
                Math.Round(mapPin.Frame.Height)
            );
        }
        /// <summary>
        /// Stops the duration timer; call this before the view goes away, because a repeating
        /// NSTimer keeps firing until it is invalidated.
        /// </summary>
        public void PrepareToRemoveLayout()
        {
            if (_updateTimer != null)
            {
                _updateTimer.Invalidate();
                _updateTimer = null;
            }
        }

        private void enableTimer(bool enable)
        {
            if (enable)
            {
                durationLabel.Hidden = false;
                durationTitle.Hidden = false;

                // The null check keeps a single timer even when the timer is enabled repeatedly.
                if (_updateTimer == null)
                {
                    _updateTimer = NSTimer.CreateRepeatingScheduledTimer(TimeSpan.FromSeconds(1), (timer) => {
                        updateDurationString();
                    });
                }
            }
            else
            {
                durationLabel.Hidden = true;
                durationTitle.Hidden = true;
                
                if (_updateTimer != null)
                {
                    _updateTimer.Invalidate();
                    _updateTimer = null;
                }
            }
        }

        private void updateDurationString()
        {
            // A negative Seconds component empties the label instead of showing a duration.
            if (VPNApp.AppState.VPNController.ConnectedDuration.Seconds >= 0)
            {
                durationLabel.StringValue = ConnectionHelper.FormattedDuration;
            }
            else
            {
                durationLabel.StringValue = string.Empty;
            }
        }

        public string NotInPlanMessage
        {
            get
            {
                return GetText.L._("To connect to this server location, you need to upgrade your {0} account." , Config.Instance.BrandName);
            }
        }

        public string DiscountMessage
        {
            get
            {
                // Dividing by 100 suits the {0:0%} pattern, which multiplies by 100 when
                // formatted: a DiscountPercentage of 25 passes 0.25, shown as 25%.
                return GetText.L._("Get {0:0%} off today", Account.Instance.DiscountPercentage/100d);
            }
        }

        /// <summary>
        /// Converts degrees to radians: 180 gives π and 90 gives π/2.
        /// </summary>
        public double ConvertToRadians(double angle)
        {
            return (Math.PI / 180) * angle;
        }

        public override async void AwakeFromNib()
        {
            base.AwakeFromNib();

            // This frame is read before any code moves the title container, so it holds the nib's
            // layout.
            _titleDefaultPos = titleContainer.Frame;

            View.Layer.BackgroundColor = NSColor.White.CGColor;
            // The pin view is sized to its image so the half-width and half-height offsets in
            // PrepareLayout match the drawn pin.
            mapPin.SetFrameSize(mapPin.Image.Size);

            // Handlers are added each time AwakeFromNib runs; ConnectError is only logged and does
            // not change the UI.
            connectButton.Clicked += BtnConnect_Click;

            VPNApp.AppState.VPNController.ConnectError += (object sender, VPNServer server, Exception error) =>  {
                Log.Info(error.ToString());
            };
            VPNApp.AppState.VPNController.Connecting += VPNController_Connecting;
            VPNApp.AppState.VPNController.Connected += VPNController_Connected;
            VPNApp.AppState.VPNController.Disconnecting += VPNController_Disconnecting;
            VPNApp.AppState.VPNController.Disconnected += VPNController_Disconnected;

            _initialTitleFrame = titleContainer.Frame;
            UpdateUI();
        }
        
        void UpdateUI()
        {
            PrepareLayout();

            // The flag asset name comes from the lower-cased country code, so GB gives
            // flag_gb_large.
            flagImage.Image = NSImage.ImageNamed(string.Format("flag_{0}_large", City.CountryCode.ToLower()));
            titleLabel.StringValue = City.City;
            subtitleLabel.StringValue = City.CountryName;

            // Server and IP start as N/A; populateIP replaces the IP only when the current server
            // belongs to this city.
            serverLabel.StringValue = GetText.L._("N/A");
            ipLabel.StringValue = GetText.L._("N/A");
            protocolLabel.StringValue = ConnectionHelper.DisplayName(Settings.Instance.Protocol);
            durationLabel.Hidden = true;
            durationTitle.Hidden = true;

            populateIP();

            // The upgrade note shows only for cities outside the plan, and the discount badge also
            // needs HasDiscount while staying hidden for cities the plan covers.
            upgradeMessageLbl.StringValue = NotInPlanMessage;
            discountLabel.StringValue = DiscountMessage.ToUpper();

            (upgradeMessageLbl.Animator as NSTextField).Hidden = City.CanUseWithPlan;
            (discountLabel.Animator as NSTextField).Hidden = City.CanUseWithPlan || !HasDiscount;

            fieldsContainer.Hidden = true;

            var newTitleContainer = (NSView)titleContainer.Animator;

            connectButton.AlphaValue = 1.0f;

            // For a city outside the plan, the button offers an upgrade and the title moves 50
            // points on Y from its nib position. Inside the plan, a current server in this city
            // hands over to HandleStateChange so the live state shows. Otherwise the button reads
            // as disconnected and is dimmed to half alpha while another connection is still in
            // progress.
            if (!City.CanUseWithPlan)
            {
                connectButton.SetUpgradeMode();
                CGRect newFrame = new CGRect(_titleDefaultPos.Location, _titleDefaultPos.Size);
                newFrame.Offset(0, 50);
                newTitleContainer.Frame = newFrame;
            } 
            else
            {
                var server = VPNApp.AppState.VPNController.CurrentServer();
                if (server != null && City.GetServers().Contains(server))
                {
                    HandleStateChange(VPNApp.AppState.VPNController.CurrentServer(), VPNApp.AppState.VPNController.ConnectionState);
                }
                else
                {
                    if (VPNApp.AppState.VPNController.ConnectionState == ConnectionState.CONNECTING)
                    {
                        connectButton.AlphaValue = 0.5f;
                    }

                    connectButton.setState(ConnectionState.DISCONNECTED);
                    newTitleContainer.Frame = _titleDefaultPos;
                }
            }
        }

        /// <summary>
        /// A city outside the plan opens the upgrade page. Otherwise a click disconnects when
        /// connected to this city, switches to this city when connected elsewhere, and connects
        /// when disconnected; clicks while connecting or disconnecting are ignored.
        /// </summary>
        void BtnConnect_Click(object sender, EventArgs e)
        {
            if (City.CanUseWithPlan)
            {
                switch (VPNApp.AppState.VPNController.ConnectionState)
                {
                    case ConnectionState.CONNECTED:
                        if (City.GetServers().Contains(VPNApp.AppState.VPNController.CurrentServer()))
                        {
                            VPNApp.AppState.VPNController.DisconnectAsync();
                        }
                        else
                        {
                            ConnectionHelper.Connect(City);
                        }
                        break;
                    case ConnectionState.CONNECTING:
                        break;
                    case ConnectionState.DISCONNECTED:
                        ConnectionHelper.Connect(City);
                        break;
                    case ConnectionState.DISCONNECTING:
                        break;
                }
            }
            else
            {
                VPNApp.AppState.WebsiteLinks.LoginToWebsite(VPNShared.Website.VPN_URL.UPGRADE);
            }
        }

        /// <summary>
        /// Each of the four controller events maps to a fixed ConnectionState and passes its server
        /// on to HandleStateChange.
        /// </summary>
        void VPNController_Connecting(object sender, VPNServer server, Exception error)
        {
            HandleStateChange(server, ConnectionState.CONNECTING);
        }

        void VPNController_Connected(object sender, VPNServer server, Exception error)
        {
            HandleStateChange(server, ConnectionState.CONNECTED);
        }

        void VPNController_Disconnecting(object sender, VPNServer server, Exception error)
        {
            HandleStateChange(server, ConnectionState.DISCONNECTING);
        }

        void VPNController_Disconnected(object sender, VPNServer server, Exception error)
        {
            HandleStateChange(server, ConnectionState.DISCONNECTED);
        }

        void HandleStateChange(VPNServer server, ConnectionState newState)
        {
            // Alpha is restored for every server, including other cities, and before the city
            // filter below, so the dimming set in UpdateUI clears once another connection stops
            // connecting.
            InvokeOnMainThread(() => 
            {
                if(newState != ConnectionState.CONNECTING)
                {
                    connectButton.AlphaValue = 1;
                }
            });

            if (!City.GetServers().Contains(server))
            {
                return;
            }
                
            if (!City.CanUseWithPlan)
            {
                return;
            }

            // AppKit views must be changed on the main thread, so the state-dependent UI is posted
            // there.
            InvokeOnMainThread(() => 
            { 
                connectButton.setState(newState);

                var newTitleContainer = (NSView)titleContainer.Animator;

                // When connected, the title moves 85 points on Y from its nib frame, the server
                // and IP fields appear and the server name is shown in capitals; any other state
                // puts the title back and hides the fields.
                if (newState == ConnectionState.CONNECTED)
                {
                    CGRect newFrame = new CGRect(_initialTitleFrame.Location, _initialTitleFrame.Size);
                    newFrame.Offset(0, 85);
                    newTitleContainer.Frame = newFrame;
                    fieldsContainer.Hidden = false;

                    serverLabel.StringValue = server.ServerName.ToUpper();
                    populateIP();
                } 
                else
                {
                    fieldsContainer.Hidden = true;
                    newTitleContainer.Frame = _initialTitleFrame;    
                }

                // The duration timer runs only while connected, and enableTimer also shows or
                // hides the duration labels.
                enableTimer(newState == ConnectionState.CONNECTED);
            });
        }

        /// <summary>
        /// Resolves the current server's host name through DNS and shows the first address. It
        /// returns early when no server is current or the server is outside this city. A
        /// SocketException is logged, and an empty address list leaves the label as it was.
        /// </summary>
        private async void populateIP()
        {
            var server = VPNApp.AppState.VPNController.CurrentServer();
            if (server == null || !City.GetServers().Contains(server))
            {
                return;
            }

            IPHostEntry hostEntry;
            try
            {
                hostEntry = await Dns.GetHostEntryAsync(server.ServerName);
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                Log.Exception("SERVER_CONNECT", ex);
                return;
            }
            
            if(hostEntry.AddressList.Length > 0)
            {
                var ip = hostEntry.AddressList[0];
                this.ipLabel.StringValue = ip.ToString();
            }
        }

        /// <summary>
        /// True for any discount above zero percent.
        /// </summary>
        public bool HasDiscount
        {
            get
            {
                return Account.Instance.DiscountPercentage > 0;
            }
        }

        /// <summary>
        /// These outlets are connected from the nib and stay null until it loads.
        /// </summary>
        [Outlet]
        private ConnectButton connectButton { get; set; }

        [Outlet]
        private NSTextField discountLabel { get; set; }

        [Outlet]
        private NSTextField durationLabel { get; set; }

        [Outlet]
        private NSTextField durationTitle { get; set; }

        [Outlet]
        private NSView fieldsContainer { get; set; }

        [Outlet]
        private NSImageView flagImage { get; set; }

        [Outlet]
        private NSTextField ipLabel { get; set; }

        [Outlet]
        private NSImageView mapImage { get; set; }

        [Outlet]
        private NSImageView mapPin { get; set; }

        [Outlet]
        private NSTextField protocolLabel { get; set; }

        [Outlet]
        private NSTextField serverLabel { get; set; }

        [Outlet]
        private NSTextField subtitleLabel { get; set; }

        [Outlet]
        private NSView titleContainer { get; set; }

        [Outlet]
        private NSTextField titleLabel { get; set; }

        [Outlet]
        private NSTextField upgradeMessageLbl { get; set; }

        /// <summary>
        /// Each outlet is disposed and set to null, and the null checks make repeated calls
        /// harmless.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (titleContainer != null)
            {
                titleContainer.Dispose();
                titleContainer = null;
            }

            if (connectButton != null)
            {
                connectButton.Dispose();
                connectButton = null;
            }

            if (discountLabel != null)
            {
                discountLabel.Dispose();
                discountLabel = null;
            }

            if (durationLabel != null)
            {
                durationLabel.Dispose();
                durationLabel = null;
            }

            if (durationTitle != null)
            {
                durationTitle.Dispose();
                durationTitle = null;
            }

            if (fieldsContainer != null)
            {
                fieldsContainer.Dispose();
                fieldsContainer = null;
            }

            if (flagImage != null)
            {
                flagImage.Dispose();
                flagImage = null;
            }

            if (ipLabel != null)
            {
                ipLabel.Dispose();
                ipLabel = null;
            }

            if (mapImage != null)
            {
                mapImage.Dispose();
                mapImage = null;
            }

            if (mapPin != null)
            {
                mapPin.Dispose();
                mapPin = null;
            }

            if (protocolLabel != null)
            {
                protocolLabel.Dispose();
                protocolLabel = null;
            }

            if (serverLabel != null)
            {
                serverLabel.Dispose();
                serverLabel = null;
            }

            if (subtitleLabel != null)
            {
                subtitleLabel.Dispose();
                subtitleLabel = null;
            }

            if (titleLabel != null)
            {
                titleLabel.Dispose();
                titleLabel = null;
            }

            if (upgradeMessageLbl != null)
            {
                upgradeMessageLbl.Dispose();
                upgradeMessageLbl = null;
            }
        }
	}
}
