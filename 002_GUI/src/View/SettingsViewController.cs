/*
 * Runs the settings screen. It fills labels from the loaded Details, Config and Account
 * singletons, then wires buttons, checkboxes and pop-ups so that each change is written to
 * Loadable<Settings>.Instance and saved at once. AwakeFromNib calls the Setup methods after the
 * outlets are connected, and each one both sets the initial control state and attaches Activated
 * handlers. A password change is validated first, then sent asynchronously, and its callback is
 * moved back to the main thread to restore the button, spinner and fields.
 */
using System;
using System.Linq;

using Foundation;
using AppKit;
using CoreGraphics;

using Engine.Mac;

using Util;

using VPNShared;
using VPNShared.Api;

using Utilizr;
using Utilizr.Logging;

namespace View
{
	[Register ("SettingsViewController")]
	public partial class SettingsViewController : NSViewController, IViewControllerDisplayer
	{
		public SettingsViewController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created from unmanaged code
		[Export ("initWithCoder:")]
		public SettingsViewController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		// Call to load from the XIB/NIB file
		public SettingsViewController () : base ("SettingsView", NSBundle.MainBundle)
		{
			Initialize ();
		}
		
		// Shared initialization code
		void Initialize ()
		{
		}

		/// <summary>
		/// The explicit interface member hands out the untyped base view, because the public View
		/// property below hides it with a typed cast.
		/// </summary>
		NSView IViewControllerDisplayer.View { get { return base.View; } }

		//strongly typed view accessor
		public new SettingsView View
		{
			get
			{
				// The cast throws if the nib's root view is not a SettingsView.
				return (SettingsView)base.View;
			}
		}

		public void PrepareLayout()
		{
			var doc = this.scrollView.DocumentView as NSView;

			// Asks the clip view to scroll to the document view's maximum Y. AppKit clamps the
			// point, so the content ends up at its far Y edge.
			scrollView.ContentView.ScrollPoint (new CGPoint (0, doc.Frame.GetMaxY()));
		}

		public void PrepareToRemoveLayout()
		{
		}

		/// <summary>
		/// Outlets are only connected from this point on, and every Setup method below reads them.
		/// </summary>
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			// Details

			emailLabel.StringValue = Loadable<Details>.Instance.EmailAddress;
			// GetText.L._ fills the {0} and {1} placeholders, here with the brand name and then
			// the plan name.
			planLabel.StringValue = GetText.L._ ("{0} {1} Plan", Loadable<Config>.Instance.BrandName, Loadable<Account>.Instance.PlanName);

			SetupButtons ();
	                SetupProtocol ();
			SetupStartup ();
			SetupPassword ();
                        SetupNotifications ();
		}

		/// <summary>
		/// Builds a centered white title in the button's own font, so replacing the plain title
		/// keeps the button's text size.
		/// </summary>
		NSAttributedString ButtonTitleWithString (string title, NSFont font)
		{
			var paragraphStyle = new NSMutableParagraphStyle ();
			paragraphStyle.Alignment = NSTextAlignment.Center;

			return new NSAttributedString (title, font,
					       NSColor.White, null, null, null, null, NSUnderlineStyle.None, NSUnderlineStyle.None,
					       paragraphStyle);
		}

		void SetupButtons()
		{
			// Buttons
			var greenColor = ColorHelper.GREEN_COLOR;

			accountButton.Layer.BackgroundColor = greenColor.CGColor;
			// A corner radius of half the height gives rounded ends; for example, a 30-point-high
			// button gets a radius of 15.
			accountButton.Layer.CornerRadius = accountButton.Frame.Height / 2;

			accountButton.AttributedTitle = ButtonTitleWithString ("VIEW ACCOUNT", accountButton.Font);

			accountButton.Alignment = NSTextAlignment.Center;
			accountButton.Activated += (sender, e) => {
				VPNApp.AppState.WebsiteLinks.LoginToWebsite(VPNShared.Website.VPN_URL.ACCOUNT);
			};

			logoutButton.Layer.BackgroundColor = greenColor.CGColor;
			logoutButton.Layer.CornerRadius = logoutButton.Frame.Height / 2;

			logoutButton.AttributedTitle = ButtonTitleWithString ("LOGOUT", logoutButton.Font);

			logoutButton.Activated += (sender, e) => { 
				VPNApp.AppState.LogOut (true);
			};

			updatePasswordButton.Layer.BackgroundColor = greenColor.CGColor;
			updatePasswordButton.Layer.CornerRadius = updatePasswordButton.Frame.Height / 2;

			updatePasswordButton.AttributedTitle = ButtonTitleWithString ("UPDATE", updatePasswordButton.Font);

			updatePasswordButton.Activated += (sender, e) => {
				// The button's handler goes through the same method that the
				// updatePasswordPressed: action selector uses.
				updatePasswordPressed (updatePasswordButton);		
			};
		}

		void SetupProtocol ()
		{
			protocolSectionTitle.StringValue = GetText.L._ ("PROTOCOLS");

			protocolTitle.StringValue = GetText.L._ ("VPN Connection Protocol");

			#region Protocol

			var protocols = new NSMenu ();

			// Menu items carry only display names. Both the initial selection and the handler map
			// a title back to a protocol by comparing it with ConnectionHelper.DisplayName.
			foreach (var connectionType in VPNApp.AppState.VPNController.GetAvailableProtocols ()) {
				var item = new NSMenuItem (ConnectionHelper.DisplayName (connectionType));
				protocols.AddItem (item);	
			}

			protocolPopup.Menu = protocols;

			// If the saved protocol is not among the available ones, no item is selected here.
			foreach (var item in protocols.ItemArray()) {
				var protocol = Loadable<Settings>.Instance.Protocol;
				if (item.Title == ConnectionHelper.DisplayName (protocol)) {
					protocolPopup.SelectItem (item);
					break;
				}
			}

			protocolPopup.Activated += (sender, e) => {
				var selected = protocolPopup.SelectedItem;

				// Every available protocol whose display name matches the selected title is
				// assigned and saved; with unique names, that is exactly one.
				foreach (var connectionType in VPNApp.AppState.VPNController.GetAvailableProtocols()) {
					if (selected.Title == ConnectionHelper.DisplayName (connectionType)) {
						Loadable<Settings>.Instance.Protocol = connectionType;
						Loadable<Settings>.Instance.Save ();
					}
				}
			};
			#endregion
		}

		void SetupStartup()
		{
			// Only cities usable with the current plan, sorted by name. The same list fills the
			// menu and serves the reverse lookup in the pop-up handler.
			var cities = Loadable<ServerList>.Instance.Cities
							 .Where (arg => arg.CanUseWithPlan)
							 .OrderBy (arg => arg.City)
							 .ToList();

			startupSectionTitle.StringValue = GetText.L._ ("STARTUP");

			runStartupTitle.StringValue = GetText.L._ ("Run {0} on startup", Loadable<Config>.Instance.BrandName);

			showStartupTitle.StringValue = GetText.L._ ("Show {0} on startup", Loadable<Config>.Instance.BrandName);
			
			autoConnectTitle.StringValue = GetText.L._ ("Automatically connect on startup.");
			
			connectToTitle.StringValue = GetText.L._ ("Connect to on start");

			runStartupCheck.State = Loadable<Settings>.Instance.RunAtStartup ? NSCellStateValue.On : NSCellStateValue.Off;

			runStartupCheck.Activated += (sender, e) => {
				Loadable<Settings>.Instance.RunAtStartup = runStartupCheck.State == NSCellStateValue.On;				
				// The login-launch setting is updated from the stored value, so it stays in step
				// with the checkbox.
				LoginLaunchHelper.StartAtLogin = Loadable<Settings>.Instance.RunAtStartup;
				Loadable<Settings>.Instance.Save();
			};

			showStartupCheck.State = Loadable<Settings>.Instance.ShowAtStartup ? NSCellStateValue.On : NSCellStateValue.Off;

			showStartupCheck.Activated += (sender, e) => {
				Loadable<Settings>.Instance.ShowAtStartup = showStartupCheck.State == NSCellStateValue.On;				
				Loadable<Settings>.Instance.Save();
			};

			autoConnectCheck.State = Loadable<Settings>.Instance.ConnectAtStartup ? NSCellStateValue.On : NSCellStateValue.Off;

			autoConnectCheck.Activated += (sender, e) => {
				Loadable<Settings>.Instance.ConnectAtStartup = autoConnectCheck.State == NSCellStateValue.On;				
				Loadable<Settings>.Instance.Save();

				// The city pop-up is enabled only while auto-connect is on. The same rule sets its
				// initial state at the end of this method.
				connecToPopup.Enabled = Loadable<Settings>.Instance.ConnectAtStartup;
			};

			var citiesMenu = new NSMenu ();

			connecToPopup.Menu = citiesMenu;

			foreach (var city in cities) {
				// Titles are upper-cased, so a city "Paris" shows as "PARIS", and the handler
				// below compares against each city's ToUpper form.
				var item = new NSMenuItem (city.City.ToUpper ());
				citiesMenu.AddItem (item);

				// When no city equals StartupCity, no item is selected explicitly.
				if (city == Loadable<Settings>.Instance.StartupCity) {
					connecToPopup.SelectItem (item);
				}
			}

			connecToPopup.Activated += (sender, e) => {
				var selected = connecToPopup.SelectedItem;

				var city = cities.FirstOrDefault (obj => obj.City.ToUpper () == selected.Title);
				if (city != null) {
					// The city's own name is stored, not the upper-cased menu title.
					Loadable<Settings>.Instance.StartupCityName = city.City;
					Loadable<Settings>.Instance.Save();
				}
			};

			connecToPopup.Enabled = Loadable<Settings>.Instance.ConnectAtStartup;
		}

		void SetupPassword ()
		{
			passwordSectionTitle.StringValue = GetText.L._ ("CHANGE PASSWORD");
		
			// Bg
			passwordBg.Layer.CornerRadius = 4;
			passwordBg.Layer.BorderColor = NSColorExtensions.FromHex (NSColor.Clear, "#d3d3d3").CGColor;
			passwordBg.Layer.BorderWidth = 1;

			confirmPasswordBg.Layer.CornerRadius = 4;
			confirmPasswordBg.Layer.BorderColor = NSColorExtensions.FromHex (NSColor.Clear, "#d3d3d3").CGColor;
			confirmPasswordBg.Layer.BorderWidth = 1;

			passwordField.Cell.PlaceholderString = GetText.L._ ("New Password");
			confirmPasswordField.Cell.PlaceholderString = GetText.L._ ("Confirm New Password");
		}

		/// <summary>
		/// Blocks a second request while one is in flight. It is set before the asynchronous call
		/// and cleared inside its main-thread callback.
		/// </summary>
		bool IsUpdatingPassword { get; set; }

		[Action ("updatePasswordPressed:")]
		void updatePasswordPressed(NSObject sender)
		{
			Log.Info ("pwd");

			if (IsUpdatingPassword)
			   return;

			var password = passwordField.StringValue;
			var confirmPassword = confirmPasswordField.StringValue;
			
			// The password rules are checked before the confirmation, and only the first failing
			// result is reported.
			var result = Validate.Password (password);
			if (result.IsValid) {
						    
				result = Validate.PasswordConfirmation (password, confirmPassword);
				if (result.IsValid) {

					IsUpdatingPassword = true;
					passwordProgress.StartAnimation (this);
					updatePasswordButton.AlphaValue = 0.3f;

					// The completion callback is not assumed to run on the main thread, so all UI
					// updates are wrapped in InvokeOnMainThread.
					VPNApp.AppState.ChangePasswordAsync (password, o => {
						InvokeOnMainThread(() => {
							passwordProgress.StopAnimation (this);
							IsUpdatingPassword = false;
							updatePasswordButton.AlphaValue = 1.0f;
							try {
								// The fields are cleared only if EndChangePasswordAsync returns
								// without throwing. An exception skips the clearing and is
								// swallowed, so the entered text stays in place.
								VPNApp.AppState.EndChangePasswordAsync (o);
								passwordField.StringValue = string.Empty;
								confirmPasswordField.StringValue = string.Empty;	
							} catch (Exception) {
							}
						});
					});
				} else if (result.Messages != null && result.Messages.Count >= 0) {
					// Messages are joined with a comma and a line break, so "A" and "B" become
					// "A," followed by "B" on the next line.
					ReportValidationError (string.Join (",\n", result.Messages));				
				}
			} else if (result.Messages != null && result.Messages.Count >= 0) {
				ReportValidationError (string.Join (",\n", result.Messages));								
			}
		}

		void ReportValidationError (string message)
		{
			var alert = new NSAlert ();
			alert.MessageText = message;
			alert.AddButton (GetText.L._ ("OK"));
			// RunModal blocks until the user presses OK.
			alert.RunModal ();
		}

		void SetupNotifications()
		{
			notificationsSectionTitle.StringValue = GetText.L._ ("NOTIFICATIONS");			

			notifConnectTitle.StringValue = GetText.L._ ("Show connection notifications");

			notifMarketTitle.StringValue = GetText.L._ ("Show marketing messages");

			notifSecurityTitle.StringValue = GetText.L._ ("Show security tips");

			// Each notification checkbox mirrors one boolean setting and saves it on every toggle.
			notifConnectCheck.State = Loadable<Settings>.Instance.ShowNotifications ? NSCellStateValue.On : NSCellStateValue.Off;

			notifConnectCheck.Activated += (sender, e) => {
				Loadable<Settings>.Instance.ShowNotifications = notifConnectCheck.State == NSCellStateValue.On;
				Loadable<Settings>.Instance.Save();
			};


			notifMarketCheck.State = Loadable<Settings>.Instance.ShowMarketingMessages ? NSCellStateValue.On : NSCellStateValue.Off;

			notifMarketCheck.Activated += (sender, e) => {
				Loadable<Settings>.Instance.ShowMarketingMessages = notifMarketCheck.State == NSCellStateValue.On;
				Loadable<Settings>.Instance.Save();
			};

			notifSecurityCheck.State = Loadable<Settings>.Instance.ShowSecurityTips ? NSCellStateValue.On : NSCellStateValue.Off;

			notifSecurityCheck.Activated += (sender, e) => {
				Loadable<Settings>.Instance.ShowSecurityTips = notifSecurityCheck.State == NSCellStateValue.On;
				Loadable<Settings>.Instance.Save();
			};
		}
	}
}
