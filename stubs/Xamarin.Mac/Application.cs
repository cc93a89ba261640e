// Stand-in of NSApplication: loads the main nib, runs the main loop, and takes the console as its screen,
// keyboard and mouse (show, click, type, select, click row, dblclick row, menu, mainmenu, wait, quit).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Foundation;

namespace AppKit
{
    public class NSApplication : NSResponder
    {
        public static readonly NSApplication SharedApplication = new NSApplication();

        public NSApplicationDelegate Delegate { get; set; }
        public NSMenu MainMenu { get; set; }
        public NSWindow KeyWindow { get; internal set; }

        /// <summary>Reads the console a byte at a time, so that no line past the one asked for is taken from standard
        /// input: a program that this one starts (a relaunch) goes on reading where it stopped.</summary>
        public static void Init()
        {
            // None of the native runtime set-up done by Xamarin.Mac's Init happens in this stub.
            Console.SetIn(new StreamReader(new UnbufferedStream(Console.OpenStandardInput()), new UTF8Encoding(false), false, 1));
        }

        class UnbufferedStream : Stream
        {
            readonly Stream _inner;

            public UnbufferedStream(Stream inner)
            {
                _inner = inner;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return _inner.Read(buffer, offset, Math.Min(count, 1));
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
            public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        }

        /// <summary>Info.plist's keys and string values.</summary>
        public static Dictionary<string, string> InfoPlist()
        {
            var dict = XDocument.Load(Path.Combine(NSBundle.MainBundle.ResourcePath, "Info.plist")).Root.Element("dict").Elements().ToList();
            var info = new Dictionary<string, string>();
            for (var i = 0; i + 1 < dict.Count; i += 2)
                info[dict[i].Value] = dict[i + 1].Value;
            return info;
        }

        public static void Main(string[] args)
        {
            NibLoader.Load(InfoPlist()["NSMainNibFile"], SharedApplication);
            MainLoop.Run(() =>
            {
                new Thread(ReadConsole) { IsBackground = true, Name = "Console" }.Start();
                SharedApplication.Delegate?.DidFinishLaunching(new NSNotification());
            });
        }

        /// <summary>
        /// Does nothing here; in AppKit it brings the application to the front.
        /// </summary>
        public void ActivateIgnoringOtherApps(bool flag)
        {
        }

        [System.Runtime.InteropServices.DllImport("libc")]
        static extern void exit(int status);

        /// <summary>Ends the process as Cocoa does, with the C library's exit (no managed shutdown).</summary>
        public void Terminate(NSObject sender)
        {
            if ((Delegate?.ApplicationShouldTerminate(this) ?? NSApplicationTerminateReply.Now) == NSApplicationTerminateReply.Now)
            {
                Console.Out.Flush();
                exit(0);
            }
        }

        [Export("terminate:")]
        void terminate(NSObject sender)
        {
            Terminate(sender);
        }

        [Export("orderFrontStandardAboutPanel:")]
        void orderFrontStandardAboutPanel(NSObject sender)
        {
            var info = InfoPlist();
            // Prints the name and version to the console instead of showing AppKit's About panel.
            Console.WriteLine("ABOUT: {0} {1}", info["CFBundleName"], info["CFBundleShortVersionString"]);
        }

        /// <summary>Sends the action to its target, or else along the chain: key window's controller, delegate, application.</summary>
        public void SendAction(string selector, NSObject target, NSObject sender)
        {
            // With no target, only the delegate and then the application itself are tried. AppKit
            // walks the responder chain, which starts at the key window's first responder.
            if (target != null)
                Send(target, selector, sender);
            else if (!Send(Delegate, selector, sender))
                Send(this, selector, sender);
        }

        static void ReadConsole()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "quit")
                    break;
                if (line.StartsWith("wait "))
                {
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(line.Substring(5), System.Globalization.CultureInfo.InvariantCulture)));
                    continue;
                }
                if (line.Split(' ')[0] == "menu")
                {
                    // the status-bar menu stays open a moment, as a menu a user opens does, so its delegate's timer can tick
                    MainLoop.Invoke(() => Send(NSStatusBar.SystemStatusBar.Item?.Menu?.Delegate, "menuWillOpen:", NSStatusBar.SystemStatusBar.Item?.Menu));
                    Thread.Sleep(1100);
                }
                if (line.Length > 0)
                    MainLoop.Invoke(() => Execute(line));
            }
            MainLoop.Invoke(() => SharedApplication.Terminate(SharedApplication));
        }

        /// <summary>One console command, on the main loop.</summary>
        public static void Execute(string line)
        {
            var words = line.Split(new[] { ' ' }, 2);
            var rest = words.Length > 1 ? words[1] : string.Empty;
            try
            {
                switch (words[0])
                {
                    case "show":
                        Show(SharedApplication.KeyWindow);
                        break;
                    case "click":
                    case "dblclick":
                        var parts = rest.Split(' ');
                        if (parts[0] == "row")
                        {
                            var row = FindAll(SharedApplication.KeyWindow?.ContentView).OfType<NSTableView>().First().Rows[int.Parse(parts[1])];
                            Click(parts.Length > 2 ? Find(row, parts[2]) : row, words[0] == "dblclick" ? 2 : 1);
                        }
                        else
                        {
                            Click(Find(SharedApplication.KeyWindow?.ContentView, rest), 1);
                        }
                        break;
                    case "type":
                        var typed = rest.Split(new[] { ' ' }, 2);
                        var field = (NSTextField)Find(SharedApplication.KeyWindow?.ContentView, typed[0]);
                        field.StringValue = typed.Length > 1 ? typed[1] : string.Empty;
                        Send(field.Delegate, "controlTextDidChange:", new NSNotification());
                        break;
                    case "select":
                        var chosen = rest.Split(new[] { ' ' }, 2);
                        var popup = (NSPopUpButton)Find(SharedApplication.KeyWindow?.ContentView, chosen[0]);
                        popup.SelectItem(popup.Menu.ItemArray().First(i => i.Title == chosen[1]));
                        popup.PerformClick();
                        break;
                    case "menu":
                        var menu = NSStatusBar.SystemStatusBar.Item?.Menu;
                        if (menu == null)
                            throw new InvalidOperationException("no status-bar menu");
                        Send(menu.Delegate, "menuWillOpen:", menu);
                        if (rest.Length == 0)
                            Console.Write(Describe(menu, "  "));
                        else
                            ClickItem(menu, rest);
                        Send(menu.Delegate, "menuDidClose:", menu);
                        break;
                    case "mainmenu":
                        ClickItem(SharedApplication.MainMenu, rest);
                        break;
                    default:
                        Console.WriteLine("unknown command: " + line);
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("cannot {0}: {1}", line, ex.InnerException?.Message ?? ex.Message);
            }
        }

        static IEnumerable<NSView> FindAll(NSView view)
        {
            if (view == null || view.Hidden)
                yield break;
            yield return view;
            foreach (var sub in view.Subviews.Reverse().SelectMany(FindAll))
                yield return sub;
        }

        static NSView Find(NSView root, string name)
        {
            var view = FindAll(root).FirstOrDefault(v => v.OutletName == name) ?? FindAll(root).FirstOrDefault(v => v.GetType().Name == name);
            if (view == null)
                throw new InvalidOperationException("no visible view named (or of class) " + name);
            return view;
        }

        /// <summary>A button or a text field's Enter performs its click; other views get the mouse down and up.</summary>
        public static void Click(NSView view, int count)
        {
            if (view is NSControl control && !control.Enabled)
                throw new InvalidOperationException(view.OutletName + " is disabled");
            if (view is NSButton button)
            {
                if (button.IsCheckBox)
                    button.State = button.State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
                button.PerformClick();
            }
            else if (view is NSTextField field && field.Editable)
            {
                field.PerformClick();
            }
            else
            {
                view.MouseDown(new NSEvent { ClickCount = count });
                view.MouseUp(new NSEvent { ClickCount = count });
            }
        }

        static void ClickItem(NSMenu menu, string path)
        {
            NSMenuItem item = null;
            foreach (var title in path.Split('/'))
            {
                item = menu?.ItemArray().FirstOrDefault(i => i.Title == title);
                if (item == null)
                    throw new InvalidOperationException("no menu item " + title);
                menu = item.Submenu;
            }
            if (!item.Enabled)
                throw new InvalidOperationException(item.Title + " is disabled");
            item.PerformClick();
        }

        static string Describe(NSMenu menu, string indent)
        {
            var text = new StringBuilder();
            foreach (var item in menu.ItemArray())
            {
                text.AppendLine(indent + (item.IsSeparator ? "-----" : item.Title + (item.State == NSCellStateValue.On ? " [on]" : "") + (item.Enabled ? "" : " [disabled]")));
                if (item.HasSubmenu)
                    text.Append(Describe(item.Submenu, indent + "  "));
            }
            return text.ToString();
        }

        static string Text(NSView view)
        {
            switch (view)
            {
                case NSPopUpButton popup:
                    return "\"" + popup.Title + "\" of " + string.Join(", ", popup.Menu.ItemArray().Select(i => i.Title));
                case NSButton button:
                    return ((button.Title.Length > 0 ? "\"" + button.Title + "\"" : "") + (button.Image != null ? " image " + button.Image.Name : "")
                        + (button.IsCheckBox ? (button.State == NSCellStateValue.On ? " [x]" : " [ ]") : "")).Trim();
                case NSImageView image:
                    return image.Image != null ? "image " + image.Image.Name : "";
                case NSTextField field:
                    var value = field.AttributedStringValue.Description;
                    return value.Length > 0 ? "\"" + (field is NSSecureTextField ? new string('*', value.Length) : value) + "\"" : "";
                case NSProgressIndicator progress:
                    return progress.Animating ? "animating" : "";
                default:
                    return "";
            }
        }

        /// <summary>Prints the window: each view with an outlet name or text, and table rows by index.</summary>
        static void Show(NSWindow window)
        {
            if (window == null)
            {
                Console.WriteLine("no window");
                return;
            }
            var text = new StringBuilder();
            text.AppendLine(string.Format("== {0} \"{1}\" ==", window.GetType().Name, window.Title));
            Show(window.ContentView, "", text);
            Console.Write(text);
        }

        static void Show(NSView view, string indent, StringBuilder text)
        {
            var description = Text(view);
            var shown = view.OutletName != null || description.Length > 0;
            if (shown)
            {
                text.AppendLine(string.Format("{0}{1}: {2}{3}{4}{5}", indent, view.OutletName ?? "-", view.GetType().Name, description.Length > 0 ? " " + description : "",
                    view.Hidden ? " [hidden]" : "", view is NSControl c && !c.Enabled ? " [disabled]" : ""));
            }
            if (view.Hidden)
                return;
            if (view is NSTableView table)
            {
                for (var i = 0; i < table.Rows.Length; i++)
                    text.AppendLine(string.Format("{0}  row {1}: {2}", indent, i, string.Join(" | ", FindAll(table.Rows[i]).Select(v => (v.OutletName != null ? v.OutletName + " " : "") + Text(v)).Where(t => t.Trim().Length > 0))));
            }
            foreach (var sub in view.Subviews)
                Show(sub, shown ? indent + "  " : indent, text);
        }
    }
}
