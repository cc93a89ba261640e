/*
 * Drives a macOS window that both logs in and creates accounts. AwakeFromNib styles the window,
 * wires the Return-key and button handlers, and starts in login mode; the IsSignup setter switches
 * the layout between the two modes. loginClicked checks the name (sign-up only), email and
 * password in that order and shows a tooltip beside the first field that fails. Otherwise it
 * starts the app state's async login or account creation. The LoggingIn flag blocks a second
 * submit and disables input while a request runs. The completion callback clears the flag, then
 * raises LoginCompleted on success or shows a modal alert with the exception message.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Util;
using Utilizr.Logging;
using Engine.Mac;
using Utilizr;
using VPNShared;
using VPNShared.Api;

namespace GUI.Mac
{
	/// <summary>
	/// Registers the class with the Objective-C runtime under this name, so the nib can create it
	/// and connect its outlets and actions.
	/// </summary>
	[Register("LoginWindowController")]
	public class LoginWindowController : NSWindowController, INSTextFieldDelegate
	{
		/// <summary>
		/// Hides the base Window with a typed view of it; the cast throws if the nib's window is
		/// not a LoginWindow.
		/// </summary>
		public new LoginWindow Window
		{
			get
			{
				return (LoginWindow)base.Window;
			}
		}

		[Outlet]
		NSImageView brandLogo { get; set; }

		[Outlet]
		NSButton createAccountButton { get; set; }

		[Outlet]
		NSTextField emailField { get; set; }

		[Outlet]
		NSView emailFieldBg { get; set; }

		[Outlet]
		NSImageView emailValidImage { get; set; }

		[Outlet]
		NSButton forgotPassButton { get; set; }

		[Outlet]
		View.ConnectButton loginButton { get; set; }

		[Outlet]
		NSView loginContainer { get; set; }

		[Outlet]
		NSTextField nameField { get; set; }

		[Outlet]
		NSView nameFieldBg { get; set; }

		[Outlet]
		NSImageView nameValidImage { get; set; }

		[Outlet]
		NSSecureTextField passwordField { get; set; }

		[Outlet]
		NSView passwordFieldBg { get; set; }

		[Outlet]
		NSImageView passwordValidImage { get; set; }

		[Outlet]
		NSTextField title { get; set; }

		bool _isSignup;

		/// <summary>
		/// The setter applies the whole layout each time it runs, even when the value has not
		/// changed. Sign-up puts the container at Y=56 with height 320, and login puts it at Y=92
		/// with height 284. Both top edges sit at 376, so the container grows 36 points downward to
		/// fit the name row. The secondary button is labelled with the other mode's action.
		/// </summary>
		bool IsSignup
		{
			get { return _isSignup; }
			set
			{
				_isSignup = value;
				if (_isSignup)
				{
					nameFieldBg.Hidden = false;
					loginButton.MakeSignupMode();
					title.StringValue = GetText.L._("Create your account");

					var frame = loginContainer.Frame;
					frame.Y = 56;
					frame.Height = 320;
					loginContainer.Frame = frame;
					createAccountButton.AttributedTitle = new NSAttributedString(
						GetText.L._("Log In"), createAccountButton.Font,
						NSColor.Clear.FromHex(Utilizr.Loadable<VPNShared.Config>.Instance.LoginSecondaryButtonTextColour));
				}
				else
				{
					nameFieldBg.Hidden = true;
					loginButton.MakeLoginMode();
					title.StringValue = GetText.L._("Log in to your account");


					var frame = loginContainer.Frame;
					frame.Y = 92;
					frame.Height = 284;
					loginContainer.Frame = frame;
					createAccountButton.AttributedTitle = new NSAttributedString(
						GetText.L._("Create Account"), createAccountButton.Font,
						NSColor.Clear.FromHex(Utilizr.Loadable<VPNShared.Config>.Instance.LoginSecondaryButtonTextColour));
				}
			}
		}

		/// <summary>
		/// Set only by the string constructor and copied into the email field in AwakeFromNib,
		/// because outlets are not connected until the nib loads.
		/// </summary>
		string _preFilledEmail;

		/// <summary>
		/// Used by the runtime when it wraps an existing native object.
		/// </summary>
		public LoginWindowController(IntPtr handle) : base(handle) { }

		[Export("initWithCoder:")]
		public LoginWindowController(NSCoder coder) : base(coder) { }

		/// <summary>
		/// Loads the nib named "LoginWindow"; a null email leaves the email field as the nib
		/// defines it.
		/// </summary>
		public LoginWindowController(string email = null) : base("LoginWindow")
		{
			_preFilledEmail = email;
		}

		/// <summary>
		/// Raised straight from the async completion callback with null event args, without a
		/// switch to the main thread.
		/// </summary>
		public event EventHandler LoginCompleted;

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			Window.Title = Utilizr.Loadable<VPNShared.Config>.Instance.BrandName;

			// The transparent, full-size titlebar style is applied only on Yosemite or later;
			// older systems keep the nib's titlebar.
			if (VersionHelper.IsYosemiteOrHigher())
			{
				Window.TitlebarAppearsTransparent = true;
				Window.StyleMask = NSWindowStyle.Closable | NSWindowStyle.Titled | NSWindowStyle.Miniaturizable | NSWindowStyle.FullSizeContentView;
				Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
				Window.MovableByWindowBackground = true;
			}

			Window.StandardWindowButton(NSWindowButton.ZoomButton).Hidden = true;

			Window.BackgroundColor = NSColor.Clear.FromHex(Loadable<VPNShared.Config>.Instance.LoginWindowBackground);

			// Layer is used directly, so the three background views must be layer-backed in the
			// nib.
			nameFieldBg.Layer.BackgroundColor = NSColor.White.CGColor;
			emailFieldBg.Layer.BackgroundColor = NSColor.White.CGColor;
			passwordFieldBg.Layer.BackgroundColor = NSColor.White.CGColor;

			nameFieldBg.Layer.CornerRadius = 3;
			emailFieldBg.Layer.CornerRadius = 3;
			passwordFieldBg.Layer.CornerRadius = 3;

			// Return in the name or email field moves focus to the password field, and Return in
			// the password field submits.
			nameField.Activated += (sender, e) =>
			{
				passwordField.BecomeFirstResponder();
			};
			// Setting the delegate routes controlTextDidChange: from this field to Changed.
			nameField.Delegate = this;

			emailField.Activated += (sender, e) =>
			{
				passwordField.BecomeFirstResponder();
			};
			emailField.Delegate = this;

			passwordField.Activated += (sender, e) =>
			{
				loginClicked();
			};
			passwordField.Delegate = this;


			brandLogo.Image = NSImage.ImageNamed("login_logo");


			loginButton.MakeLoginMode();
			loginButton.Clicked += (sender, e) =>
			{
				loginClicked();
			};

			forgotPassButton.AttributedTitle = new NSAttributedString(forgotPassButton.Title, forgotPassButton.Font,
				NSColor.Clear.FromHex(Utilizr.Loadable<VPNShared.Config>.Instance.LoginSecondaryButtonTextColour));

			// The text buttons take the window's background colour so they blend with it.
			createAccountButton.Cell.BackgroundColor = Window.BackgroundColor;
			forgotPassButton.Cell.BackgroundColor = Window.BackgroundColor;
			createAccountButton.SizeToFit();
			forgotPassButton.SizeToFit();
			// SizeToFit sets the width, and the height is then fixed at 26. The forgot-password
			// button is also moved so its right edge lines up with the login button's right edge.
			createAccountButton.Frame = new CGRect(createAccountButton.Frame.Location, new CGSize(createAccountButton.Frame.Size.Width, 26));
			forgotPassButton.Frame = new CGRect(
				loginButton.Frame.Right - forgotPassButton.Frame.Width,
				forgotPassButton.Frame.Location.Y,
				forgotPassButton.Frame.Size.Width,
				26);

			if (_preFilledEmail != null)
				emailField.StringValue = _preFilledEmail;

			// Assigning false runs the setter, which applies the login layout and title on first
			// display.
			IsSignup = false;
		}

		/// <summary>
		/// Any edit in any of the three fields clears all three validation errors, not just the
		/// edited field's.
		/// </summary>
		[Export("controlTextDidChange:")]
		public void Changed(NSNotification notification)
		{
			clearNameValidationError();
			clearEmailValidationError();
			clearPasswordValidationError();
		}

		[Action("createAccountClicked:")]
		void createAccountClicked(NSObject sender)
		{
			IsSignup = !IsSignup;
		}

		[Action("forgotPasswordClicked:")]
		void forgotPasswordClicked(NSObject sender)
		{
			// Forgot-password is handled on the website, not in this window.
			VPNApp.AppState.WebsiteLinks.LoginToWebsite(VPNShared.Website.VPN_URL.FORGOT_PASSWORD);
		}


		bool _loggingIn;
		/// <summary>
		/// The flag is stored at once on the calling thread, so re-entry checks see it right away.
		/// The control updates run through InvokeOnMainThread because the completion callbacks may
		/// set the flag off the main thread.
		/// </summary>
		bool LoggingIn
		{
			get
			{
				return _loggingIn;
			}
			set
			{
				_loggingIn = value;
				InvokeOnMainThread(() =>
				{
					if (_loggingIn)
					{
						createAccountButton.Enabled = false;
						emailField.Enabled = false;
						passwordField.Enabled = false;
						nameField.Enabled = false;

						var textColor = NSColor.Clear.FromHex(Utilizr.Loadable<VPNShared.Config>.Instance.LoginButtonTextColour);
						// The loading text follows the mode at the moment loading starts.
						if (IsSignup)
						{
							loginButton.StartLoading(GetText.L._("SIGNING UP"), textColor);
						}
						else
						{
							loginButton.StartLoading(GetText.L._("LOGGING IN"), textColor);
						}
					}
					else
					{
						createAccountButton.Enabled = true;
						emailField.Enabled = true;
						passwordField.Enabled = true;
						nameField.Enabled = true;
						// Puts the button back into the appearance of the current mode.
						if (IsSignup)
						{
							loginButton.MakeSignupMode();
						}
						else
						{
							loginButton.MakeLoginMode();
						}
					}
				});
			}
		}

		/// <summary>
		/// Holds the name tooltip currently shown, or null when none is shown; the email and
		/// password tooltips follow the same pattern.
		/// </summary>
		View.TooltipView NameTooltip;
		void clearNameValidationError()
		{
			if (NameTooltip != null)
			{
				NameTooltip.Hide();
				NameTooltip = null;
			}
			nameValidImage.Hidden = true;
		}

		/// <summary>
		/// An old tooltip is removed at once rather than hidden, so only one name tooltip can
		/// exist.
		/// </summary>
		void ShowNameValidationError(string message)
		{
			Log.Info("ShowNameValidationError: " + message);
			if (NameTooltip != null)
			{
				NameTooltip.RemoveFromSuperview();
				NameTooltip = null;
			}

			nameValidImage.Hidden = false;
			NameTooltip = new View.TooltipView(message);
			// The validity image's frame is in the background view's coordinates, so it is first
			// converted into that view's superview. The tooltip is then anchored at the converted
			// rectangle's horizontal centre and max-Y edge, in loginButton's superview.
			var tooltipPoint = nameFieldBg.ConvertRectToView(nameValidImage.Frame, nameFieldBg.Superview);
			NameTooltip.ShowAtPoint(new CGPoint(tooltipPoint.GetMidX(), tooltipPoint.GetMaxY()), loginButton.Superview);
		}

		View.TooltipView EmailTooltip;
		void clearEmailValidationError()
		{
			if (EmailTooltip != null)
			{
				EmailTooltip.Hide();
				EmailTooltip = null;
			}
			emailValidImage.Hidden = true;
		}

		void ShowEmailValidationError(string message)
		{
			if (EmailTooltip != null)
			{
				EmailTooltip.RemoveFromSuperview();
				EmailTooltip = null;
			}
			emailValidImage.Hidden = false;
			EmailTooltip = new View.TooltipView(message);
			var tooltipPoint = emailFieldBg.ConvertRectToView(emailValidImage.Frame, emailFieldBg.Superview);
			EmailTooltip.ShowAtPoint(new CGPoint(tooltipPoint.GetMidX(), tooltipPoint.GetMaxY()), loginButton.Superview);
		}


		View.TooltipView PasswordTooltip;
		void clearPasswordValidationError()
		{
			if (PasswordTooltip != null)
			{
				PasswordTooltip.Hide();
				PasswordTooltip = null;
			}
			passwordValidImage.Hidden = true;
		}

		void ShowPasswordValidationError(string message)
		{
			if (PasswordTooltip != null)
			{
				PasswordTooltip.RemoveFromSuperview();
				PasswordTooltip = null;
			}
			passwordValidImage.Hidden = false;
			PasswordTooltip = new View.TooltipView(message);
			var tooltipPoint = passwordFieldBg.ConvertRectToView(passwordValidImage.Frame, passwordFieldBg.Superview);
			PasswordTooltip.ShowAtPoint(new CGPoint(tooltipPoint.GetMidX(), tooltipPoint.GetMaxY()), loginButton.Superview);
		}

		/// <summary>
		/// LoggingIn is set before validation, so a repeat click or Return is ignored while a check
		/// or request is in progress. Each failed check clears the flag and returns, so only the
		/// first invalid field gets a tooltip. A failure with no messages still stops the submit
		/// but shows nothing.
		/// </summary>
		void loginClicked()
		{
			if (LoggingIn)
				return;

			LoggingIn = true;

			if (IsSignup)
			{
				var nameAllowRes = Validate.Name(nameField.StringValue);
				if (!nameAllowRes.IsValid)
				{
					if (nameAllowRes.Messages != null && nameAllowRes.Messages.Count > 0)
					{
						ShowNameValidationError(nameAllowRes.Messages[0]);
					}
					LoggingIn = false;
					return;
				}
			}

			var emailAllowRes = Validate.Email(emailField.StringValue);
			if (!emailAllowRes.IsValid)
			{
				if (emailAllowRes.Messages != null && emailAllowRes.Messages.Count > 0)
				{
					ShowEmailValidationError(emailAllowRes.Messages[0]);
				}
				LoggingIn = false;
				return;
			}

			var passAllowRes = Validate.Password(passwordField.StringValue);
			if (!passAllowRes.IsValid)
			{
				if (passAllowRes.Messages != null && passAllowRes.Messages.Count > 0)
				{
					ShowPasswordValidationError(passAllowRes.Messages[0]);
				}
				LoggingIn = false;
				return;
			}

			if (IsSignup)
			{
				// The callback clears LoggingIn before calling EndCreateAccount, so the inputs
				// come back on success and on failure. An exception from EndCreateAccount or from
				// a LoginCompleted handler is logged and then shown as an alert.
				VPNApp.AppState.CreateAccountAsync(
					nameField.StringValue,
					emailField.StringValue,
					passwordField.StringValue,
					(ar) =>
					{
                        Log.Info(VPNApp.AppState.APIClient.ServiceUrl);
						LoggingIn = false;
						try
						{
							VPNApp.AppState.EndCreateAccount(ar);
							if (LoginCompleted != null)
								LoginCompleted(this, null);
						}
						catch (Exception ex)
						{
							Log.Exception("LOGIN", ex);
							// The alert is built and run on the main thread; RunModal blocks until
							// the user presses OK.
							InvokeOnMainThread(() =>
							{
								Log.Info("LoggedOut: showing alert");
								var alert = new NSAlert();
								alert.MessageText = ex.Message;
								alert.AddButton(GetText.L._("OK"));
								alert.RunModal();
							});
							return;
						}
					}
				);
			}
			else
			{
				// Same flow as sign-up, except the email and password go to LoginAsync and the
				// result comes from EndLoginAsync.
				VPNApp.AppState.LoginAsync(
					emailField.StringValue,
					passwordField.StringValue,
					(ar) =>
					{
                        Log.Info(VPNApp.AppState.APIClient.ServiceUrl);
						LoggingIn = false;
						try
						{
							VPNApp.AppState.EndLoginAsync(ar);
							if (LoginCompleted != null)
								LoginCompleted(this, null);
						}
						catch (Exception ex)
						{
							Log.Exception("LOGIN", ex);
							InvokeOnMainThread(() =>
							{
								Log.Info("LoggedOut: showing alert");
								var alert = new NSAlert();
								alert.MessageText = ex.Message;
								alert.AddButton(GetText.L._("OK"));
								alert.RunModal();
							});
							return;
						}
					}
				);
			}
		}

		/// <summary>
		/// Disposes the managed wrapper of each non-null outlet and sets the property to null, so
		/// each one is released once.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (loginContainer != null)
			{
				loginContainer.Dispose();
				loginContainer = null;
			}

			if (brandLogo != null)
			{
				brandLogo.Dispose();
				brandLogo = null;
			}

			if (createAccountButton != null)
			{
				createAccountButton.Dispose();
				createAccountButton = null;
			}

			if (emailField != null)
			{
				emailField.Dispose();
				emailField = null;
			}

			if (emailFieldBg != null)
			{
				emailFieldBg.Dispose();
				emailFieldBg = null;
			}

			if (emailValidImage != null)
			{
				emailValidImage.Dispose();
				emailValidImage = null;
			}

			if (nameField != null)
			{
				nameField.Dispose();
				nameField = null;
			}

			if (nameValidImage != null)
			{
				nameValidImage.Dispose();
				nameValidImage = null;
			}

			if (nameFieldBg != null)
			{
				nameFieldBg.Dispose();
				nameFieldBg = null;
			}

			if (forgotPassButton != null)
			{
				forgotPassButton.Dispose();
				forgotPassButton = null;
			}

			if (loginButton != null)
			{
				loginButton.Dispose();
				loginButton = null;
			}

			if (passwordField != null)
			{
				passwordField.Dispose();
				passwordField = null;
			}

			if (passwordFieldBg != null)
			{
				passwordFieldBg.Dispose();
				passwordFieldBg = null;
			}

			if (passwordValidImage != null)
			{
				passwordValidImage.Dispose();
				passwordValidImage = null;
			}

			if (title != null)
			{
				title.Dispose();
				title = null;
			}
		}
	}
}
