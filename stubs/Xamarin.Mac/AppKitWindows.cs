// Stand-in of Xamarin.Mac's AppKit: windows, controllers, menus, the status bar, alerts and the workspace.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSWindow : NSResponder
    {
        readonly Dictionary<NSWindowButton, NSButton> _buttons = new Dictionary<NSWindowButton, NSButton>();
        NSView _contentView;

        public NSWindow(IntPtr handle) : base(handle) { ContentView = new NSView(); }
        public NSWindow(NSCoder coder) : base(coder) { ContentView = new NSView(); }

        public event EventHandler DidMiniaturize;
        public event EventHandler WillClose;
        public event EventHandler DidBecomeKey;

        public string Title { get; set; } = string.Empty;
        public CGRect Frame { get; set; }
        public bool TitlebarAppearsTransparent { get; set; }
        public NSWindowStyle StyleMask { get; set; }
        public NSWindowTitleVisibility TitleVisibility { get; set; }
        public bool MovableByWindowBackground { get; set; }
        public bool ReleasedWhenClosed { get; set; }
        public NSColor BackgroundColor { get; set; }

        public NSView ContentView
        {
            get { return _contentView; }
            set
            {
                _contentView = value;
                value.OwnerWindow = this;
            }
        }

        public NSButton StandardWindowButton(NSWindowButton button)
        {
            lock (_buttons)
                return _buttons.TryGetValue(button, out var b) ? b : (_buttons[button] = new NSButton());
        }

        /// <summary>
        /// Returns a new NSTextView on each call and ignores both arguments. AppKit instead returns
        /// the window's single shared field editor, creating it only when createFlag asks for one.
        /// </summary>
        public NSText FieldEditor(bool createFlag, NSObject forObject)
        {
            return new NSTextView();
        }

        /// <summary>
        /// Only sets the key window and raises DidBecomeKey at once. Unlike AppKit, nothing is
        /// shown or brought to the front.
        /// </summary>
        public void MakeKeyAndOrderFront(NSObject sender)
        {
            NSApplication.SharedApplication.KeyWindow = this;
            DidBecomeKey?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only raises DidMiniaturize. Unlike AppKit, the window is not actually minimized to the
        /// Dock.
        /// </summary>
        public void Miniaturize(NSObject sender)
        {
            DidMiniaturize?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only raises WillClose and clears the key window. Unlike AppKit, nothing leaves the
        /// screen, and ReleasedWhenClosed has no effect.
        /// </summary>
        public void Close()
        {
            WillClose?.Invoke(this, EventArgs.Empty);
            if (NSApplication.SharedApplication.KeyWindow == this)
                NSApplication.SharedApplication.KeyWindow = null;
        }
    }

    public class NSWindowController : NSResponder
    {
        readonly string _nibName;
        bool _loaded;
        NSWindow _window;

        public NSWindowController(IntPtr handle) : base(handle) { }
        public NSWindowController(NSCoder coder) : base(coder) { }

        public NSWindowController(string windowNibName)
        {
            _nibName = windowNibName;
        }

        /// <summary>Loads the nib when first read.</summary>
        public NSWindow Window
        {
            get
            {
                if (!_loaded && _nibName != null)
                {
                    _loaded = true;
                    NibLoader.Load(_nibName, this);
                }
                return _window;
            }
            set { _window = value; }
        }

        public void Close()
        {
            Window?.Close();
        }
    }

    public class NSViewController : NSResponder
    {
        readonly string _nibName;
        bool _loaded;
        NSView _view;

        public NSViewController(IntPtr handle) : base(handle) { }
        public NSViewController(NSCoder coder) : base(coder) { }

        /// <summary>
        /// The bundle argument is ignored. In Xamarin.Mac it picks where the nib is looked up, with
        /// null meaning the main bundle.
        /// </summary>
        public NSViewController(string nibNameOrNull, NSBundle nibBundleOrNull)
        {
            _nibName = nibNameOrNull;
        }

        /// <summary>Loads the nib when first read.</summary>
        public NSView View
        {
            get
            {
                if (!_loaded && _nibName != null)
                {
                    _loaded = true;
                    NibLoader.Load(_nibName, this);
                }
                return _view;
            }
            set { _view = value; }
        }
    }

    public interface INSMenuDelegate
    {
    }

    public class NSMenu : NSObject
    {
        readonly List<NSMenuItem> _items = new List<NSMenuItem>();

        public NSMenu() { }
        public NSMenu(IntPtr handle) : base(handle) { }

        public string Title { get; set; }
        public bool AutoEnablesItems { get; set; }
        public NSObject Delegate { get; set; }

        public NSMenuItem[] ItemArray()
        {
            lock (_items)
                return _items.ToArray();
        }

        public void AddItem(NSMenuItem item)
        {
            lock (_items)
                _items.Add(item);
        }

        public void RemoveAllItems()
        {
            lock (_items)
                _items.Clear();
        }
    }

    public class NSMenuItem : NSObject
    {
        public NSMenuItem() { }
        public NSMenuItem(IntPtr handle) : base(handle) { }

        public NSMenuItem(string title)
        {
            Title = title;
        }

        public NSMenuItem(string title, EventHandler handler) : this(title)
        {
            Activated += handler;
        }

        public event EventHandler Activated;

        public static NSMenuItem SeparatorItem
        {
            get { return new NSMenuItem { Title = string.Empty, IsSeparator = true }; }
        }

        public string Title { get; set; }
        public NSMenu Submenu { get; set; }
        public bool HasSubmenu { get { return Submenu != null; } }
        public NSCellStateValue State { get; set; }
        public bool Enabled { get; set; } = true;
        public bool IsSeparator { get; private set; }
        public string ActionSelector { get; set; }
        public NSObject Target { get; set; }

        public void PerformClick()
        {
            Activated?.Invoke(this, EventArgs.Empty);
            if (ActionSelector != null)
                NSApplication.SharedApplication.SendAction(ActionSelector, Target, this);
        }
    }

    public class NSStatusItem : NSObject
    {
        public NSStatusBarButton Button { get; } = new NSStatusBarButton();
        public NSImage Image { get; set; }
        public NSMenu Menu { get; set; }
    }

    public class NSStatusBar : NSObject
    {
        public static readonly NSStatusBar SystemStatusBar = new NSStatusBar();

        public NSStatusItem Item { get; private set; }

        /// <summary>
        /// Ignores length, which sets the item's width in AppKit. It also remembers only the newest
        /// item, whereas AppKit keeps every item it created.
        /// </summary>
        public NSStatusItem CreateStatusItem(NSStatusItemLength length)
        {
            return Item = new NSStatusItem();
        }

        public void RemoveStatusItem(NSStatusItem item)
        {
            if (Item == item)
                Item = null;
        }
    }

    /// <summary>Prints the alert; RunModal answers with the first button.</summary>
    public class NSAlert : NSObject
    {
        readonly List<string> _buttons = new List<string>();

        public string MessageText { get; set; }

        public NSButton AddButton(string title)
        {
            _buttons.Add(title);
            return new NSButton { Title = title };
        }

        /// <summary>
        /// Unlike AppKit, no dialog is shown and no user choice is awaited.
        /// </summary>
        public nint RunModal()
        {
            Console.WriteLine("ALERT: {0} [{1}]", MessageText, string.Join("] [", _buttons));
            return 1000;
        }
    }

    public class NSRunningApplication : NSObject
    {
        public string BundleIdentifier { get; set; }
    }

    /// <summary>The running apps are those registered (a file named by bundle id) in the stand-in state folder.</summary>
    public class NSWorkspace : NSObject
    {
        public static readonly NSWorkspace SharedWorkspace = new NSWorkspace();

        public static string RunningAppsDirectory
        {
            get { return Path.Combine(StandInState.Directory, "running"); }
        }

        public NSRunningApplication[] RunningApplications
        {
            get
            {
                if (!Directory.Exists(RunningAppsDirectory))
                    return new NSRunningApplication[0];
                return Directory.GetFiles(RunningAppsDirectory).Select(f => new NSRunningApplication { BundleIdentifier = Path.GetFileName(f) }).ToArray();
            }
        }
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification) { }
        public virtual bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows) { return true; }
        public virtual NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender) { return NSApplicationTerminateReply.Now; }
    }
}

namespace Foundation
{
    /// <summary>The folder where the stand-ins keep what a Mac keeps for them: ~/.cyvinor-standin, or $STANDIN_STATE_DIR.</summary>
    public static class StandInState
    {
        public static string Directory
        {
            get
            {
                return Environment.GetEnvironmentVariable("STANDIN_STATE_DIR")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cyvinor-standin");
            }
        }
    }
}
