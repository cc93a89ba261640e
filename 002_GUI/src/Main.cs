/*
 * Starts the macOS app and manages which of its three windows is shown. Main sets the brand name,
 * loads native libraries, initialises AppKit and tries to install the VPN helper tool, storing the
 * result in InstalledHelper. Then it either relaunches the bundle or runs the AppKit loop. From
 * DidFinishLaunching on, AppDelegate reads that flag: it shows the helper prompt until the helper
 * is installed, and after that it runs the post-launch setup. Each Show method runs on the main
 * thread and closes the other two window controllers before it creates or raises its own, so only
 * one window controller is kept at a time.
 */
using System;
using System.Linq;
using System.Diagnostics;

using Utilizr.Logging;
using System.Runtime.InteropServices;
using AppKit;
using Engine.Mac;
using ObjCRuntime;
using System.IO;
using VPNShared;
using Utilizr.Info;
using System.Reflection;
using Foundation;
using Utilizr;

namespace GUI.Mac
{
	static class MainClass
	{
		/// <summary>
		/// Set once in Main before the run loop starts. DidFinishLaunching and LoadWindow read it
		/// to choose between the helper prompt and the login or main windows.
		/// </summary>
		public static bool InstalledHelper = false;

		static void Main(string[] args)
		{
			// The brand name is set before anything else runs, so later code that reads
			// AppInfo.AppName sees the branded value.
			AppInfo.AppName = Loadable<Config>.Instance.BrandName;
            NativeLibLoader.LoadLibs ();
            // AppKit has to be initialised before the helper install or any window code touches
            // Cocoa objects.
            NSApplication.Init ();

			InstalledHelper = Setup.InstallVPNHelperTool ();
	
			bool relaunch = args.Contains ("--relaunch");
			if (relaunch) {
				Console.WriteLine(Assembly.GetExecutingAssembly().Location);
				// Goes two directory levels above the app directory, with a trailing slash
				// removed. For example, /Applications/X.app/Contents/MacOS/ resolves to
				// /Applications/X.app, which is the bundle that open launches.
				var path = System.IO.Path.GetFullPath(AppInfo.AppDirectory + "./../../").TrimEnd('/');
				
				var pid = Process.GetCurrentProcess().Id;
				// The shell kills this process by pid, waits one second, and then opens the
				// bundle, so the new instance starts only after this one is gone.
				Shell.Exec("/bin/sh", "-c", string.Format("'kill {0}; sleep 1; open \"{1}\"'", pid, path));
				// Exits straight away, so the run loop never starts while the shell command is
				// pending.
				Environment.Exit(0);
			}

            // Blocks in the AppKit run loop, which calls DidFinishLaunching on the registered
            // delegate.
            NSApplication.Main(args);
        }
	}

    [Register("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
    	MainWindowController mainWindowController;
    	LoginWindowController loginWindowController;
		Window.HelperWindowController helperWindowController;
		static UNCShouldPresentNotification ab;

		
    	/// <summary>
    	/// Returns null if the shared application's delegate is not an AppDelegate.
    	/// </summary>
    	public static AppDelegate Instance
    	{
    		get
    		{
    			return NSApplication.SharedApplication.Delegate as AppDelegate;
    		}
    	}
    	
		/// <summary>
		/// Must run on the main thread; RunPostLaunch marshals every tray notification here with
		/// InvokeOnMainThread.
		/// </summary>
		private void HandleNotification(TrayNotificationEventArgs e)
		{
			NSUserNotification notification = new NSUserNotification();
			notification.Title = e.Title;
			notification.InformativeText = e.Text;
			notification.DeliveryDate = (NSDate)DateTime.Now;
			notification.SoundName =  NSUserNotification.NSUserNotificationDefaultSoundName;
			
			NSUserNotificationCenter notifyCenter = NSUserNotificationCenter.DefaultUserNotificationCenter;
			
			if (e.ClickAction != null) {
				// The handler is declared as null first, so the lambda can refer to itself and
				// unsubscribe.
				EventHandler<UNCDidActivateNotificationEventArgs> clicked = null;
				clicked = (object s, UNCDidActivateNotificationEventArgs n) => 
				{
					Console.WriteLine("Notification Clicked");
					// Every activation in the center reaches this handler, so it reacts only to
					// this exact notification object. It removes itself before running the action,
					// which makes the action run at most once.
					if (n.Notification == notification) {
						notifyCenter.DidActivateNotification -= clicked;
						e.ClickAction();
					}
				};
				notifyCenter.DidActivateNotification += clicked;
			}
			
			// Returning true makes the center show the notification even while the app is
			// frontmost, where it would otherwise be suppressed.
			notifyCenter.ShouldPresentNotification = new UNCShouldPresentNotification((NSUserNotificationCenter c, NSUserNotification n) =>
			{
				return true;
			});
			notifyCenter.ScheduleNotification(notification);
		}
		
    	/// <summary>
    	/// Recursively replaces "GUI.Mac" with the brand name in menu and item titles. Submenus are
    	/// visited only under items whose title is non-null.
    	/// </summary>
    	private void cleanMenu(NSMenu menu)
    	{
    		var items = menu.ItemArray();
    		if (menu.Title != null)
    			menu.Title = menu.Title.Replace("GUI.Mac", Loadable<Config>.Instance.BrandName);
    		foreach(var item in items)
    		{
    			if (item.Title != null)
    			{
    				item.Title = item.Title.Replace("GUI.Mac", Loadable<Config>.Instance.BrandName);
    				if (item.HasSubmenu)
    					cleanMenu(item.Submenu);
    			}
    		}
    	}
    	
		

    	public override void DidFinishLaunching(NSNotification notification)
        {
    		// The main menu is rebranded before any window shows.
    		cleanMenu(NSApplication.SharedApplication.MainMenu);
    		
    		if (!MainClass.InstalledHelper)
    			ShowHelperPrompt ();
    		else
    		    RunPostLaunch ();
        }

		/// <summary>
		/// Subscribes to notification and logout events, then decides from the login-launch and
		/// startup settings whether to show a window. It is reached either directly or through the
		/// helper window's HelperInstalled event.
		/// </summary>
		private void RunPostLaunch()
		{
			bool showWindow = true;

			VPNApp.AppState.NotificationManager.ShowTrayNotification += (sender, e) =>
			{
				this.InvokeOnMainThread(() =>
				{
					HandleNotification(e);
				});
			};

			VPNApp.AppState.LoggedOut += (sender, e) =>
			{
				// ShowLogin marshals itself to the main thread, so it can be called here from
				// whatever thread raises LoggedOut.
				ShowLogin(Loadable<Details>.Instance.EmailAddress);
				this.InvokeOnMainThread(() =>
				{
					// The alert appears only for server-initiated logouts that carry a message.
					if (e.Reason == LogoutReason.Server && e.Message != null)
					{
						NSAlert alert = new NSAlert();
						alert.MessageText = e.Message;
						alert.AddButton(GetText.L._("OK"));
						alert.RunModal();
					}
				});
			};

			if (Util.LoginLaunchHelper.LaunchingFromLogin())
			{
				if (!Loadable<Settings>.Instance.ShowAtStartup)
				{
					showWindow = false;
				}

				// Auto-connect needs a login, the ConnectAtStartup setting and a non-null
				// StartupCity. All three are checked only when launched from login.
				if (VPNApp.AppState.IsLoggedIn && Loadable<Settings>.Instance.ConnectAtStartup && Loadable<Settings>.Instance.StartupCity != null)
				{
					Util.ConnectionHelper.Connect(Loadable<Settings>.Instance.StartupCity);
				}
			}

			if (showWindow)
			{
				LoadWindow();
				NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
			}
			else
			{
				// With no window shown, a logged-in user can still reach the app through the
				// status menu.
				if (VPNApp.AppState.IsLoggedIn)
					MenuManager.Enable();
			}
		}
    	
		Util.StatusMenuManager MenuManager = new Util.StatusMenuManager();
		
		/// <summary>
		/// Disables the status menu while the helper is missing. The helper controller is created
		/// once, and its HelperInstalled event continues with RunPostLaunch.
		/// </summary>
		private void ShowHelperPrompt()
		{
			this.InvokeOnMainThread(() =>
			{
				MenuManager.Disable();

				if (loginWindowController != null)
				{
					loginWindowController.Close();
					loginWindowController = null;
				}


				if (mainWindowController != null)
				{
					mainWindowController.Close();
					mainWindowController = null;
				}

				if (helperWindowController == null)
				{
					helperWindowController = new Window.HelperWindowController();

	                helperWindowController.HelperInstalled += (sender, e) =>
	                {
						RunPostLaunch();
	                };
                }

				helperWindowController.Window.MakeKeyAndOrderFront(this);
				NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
			});		
		}
		
		/// <summary>
		/// Enables the status menu and reuses an existing main window controller if there is one.
		/// </summary>
		private void ShowMain()
		{
			this.InvokeOnMainThread(() =>
			{
				MenuManager.Enable();

				if (loginWindowController != null)
				{
					loginWindowController.Close();
					loginWindowController = null;
				}

				if (helperWindowController != null)
				{
					helperWindowController.Close();
					helperWindowController = null;
				}

				if (mainWindowController == null)
				{
	                mainWindowController = new MainWindowController();
				}
				
				mainWindowController.Window.MakeKeyAndOrderFront(this);
			});
		}
		
    	/// <summary>
    	/// The email address only pre-fills a newly created login controller; an existing one is
    	/// just brought forward. Completing login switches to the main window.
    	/// </summary>
    	private void ShowLogin(string email = null)
		{
			this.InvokeOnMainThread(() =>
			{
				MenuManager.Disable();

				if (mainWindowController != null)
				{
					mainWindowController.Close();
					mainWindowController = null;
				}

				if (helperWindowController != null)
				{
					helperWindowController.Close();
					helperWindowController = null;
				}
				if (loginWindowController == null)
				{
					loginWindowController = new LoginWindowController(email);
					
					loginWindowController.LoginCompleted += (sender, e) =>
					{
						this.InvokeOnMainThread(() =>
						{
							ShowMain();
						});
					};
				}
				
				loginWindowController.Window.MakeKeyAndOrderFront(this);
			});
		}
    	
		/// <summary>
		/// ShowMain creates the controller synchronously through InvokeOnMainThread. When the user
		/// is logged out, the controller is null, so only the login window appears.
		/// </summary>
		public void ShowSettings()
		{
			BringToFront();
			if (mainWindowController != null)
				mainWindowController.ShowSettings();
		}

		public void BringToFront()
		{
			LoadWindow();
			NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
		}

		/// <summary>
		/// Chooses helper prompt, main or login from InstalledHelper and IsLoggedIn.
		/// </summary>
		public void LoadWindow()
		{
			if (MainClass.InstalledHelper)
			{
				if (VPNApp.AppState.IsLoggedIn)
				{
					ShowMain();
				}
				else
				{
					ShowLogin();
				}
			}
			else
			{
				ShowHelperPrompt ();
			}
		}
		
		
		//open new windows when clicking dock icon
		public override bool ApplicationShouldHandleReopen (NSApplication sender, bool hasVisibleWindows)
		{
			// Recreates a window only when none is visible; a dock click with windows already open
			// changes nothing here.
			if (!hasVisibleWindows)
				LoadWindow ();
			
			return true;
		}

        /// <summary>
        /// Tears down VPNApp state before it allows immediate termination.
        /// </summary>
        public override NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender)
        {
        	Utilizr.Logging.Log.Info("ApplicationShouldTerminate");
        	var appState = VPNApp.AppState.VPNController as MacVPNController;

			VPNApp.PrepareToDestroy ();
			
			return NSApplicationTerminateReply.Now;
		}

		/// <summary>
		/// Bound to the showHelp: selector, so the Help menu item opens the help page through the
		/// website login link.
		/// </summary>
		[Action("showHelp:")]
		void showHelp(NSObject sender) 
		{
			VPNApp.AppState.WebsiteLinks.LoginToWebsite(VPNShared.Website.VPN_URL.HELP);
		}

		void ReleaseDesignerOutlets()
		{
		}
    }
}
