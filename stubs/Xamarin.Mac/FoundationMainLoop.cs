// Stand-in of Xamarin.Mac's Foundation: the main loop, timers, bundles, text and notifications.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CoreGraphics;
using CoreText;

namespace Foundation
{
    /// <summary>The main loop: queued work and timer ticks, on the thread that runs it.</summary>
    public static class MainLoop
    {
        static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        internal static readonly List<NSTimer> Timers = new List<NSTimer>();
        static Thread _thread;

        public static bool IsMainThread
        {
            get { return _thread == null || Thread.CurrentThread == _thread; }
        }

        public static void Invoke(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }
            var done = new ManualResetEventSlim();
            Queue.Add(() =>
            {
                try
                {
                    action();
                }
                finally
                {
                    done.Set();
                }
            });
            done.Wait();
        }

        public static void Post(Action action)
        {
            if (_thread == null)
                action();
            else
                Queue.Add(action);
        }

        /// <summary>Runs start, then the loop, on this thread.</summary>
        public static void Run(Action start)
        {
            _thread = Thread.CurrentThread;
            RunSafely(start);
            while (true)
            {
                var now = DateTime.UtcNow;
                NSTimer[] due;
                lock (Timers)
                    due = Timers.Where(t => t.Due <= now).ToArray();
                foreach (var timer in due)
                    RunSafely(timer.Tick);
                DateTime next;
                lock (Timers)
                    next = Timers.Count == 0 ? now.AddSeconds(1) : Timers.Min(t => t.Due);
                var wait = Math.Max(0, Math.Min(1000, (int)(next - DateTime.UtcNow).TotalMilliseconds));
                if (Queue.TryTake(out var action, wait))
                    RunSafely(action);
            }
        }

        static void RunSafely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Unhandled exception on the main loop: " + ex);
            }
        }
    }

    public class NSTimer : NSObject
    {
        readonly TimeSpan _interval;
        readonly Action<NSTimer> _action;
        internal DateTime Due;

        NSTimer(TimeSpan interval, Action<NSTimer> action)
        {
            _interval = interval;
            _action = action;
            Due = DateTime.UtcNow + interval;
        }

        public static NSTimer CreateRepeatingScheduledTimer(TimeSpan interval, Action<NSTimer> action)
        {
            var timer = new NSTimer(interval, action);
            lock (MainLoop.Timers)
                MainLoop.Timers.Add(timer);
            return timer;
        }

        internal void Tick()
        {
            Due = DateTime.UtcNow + _interval;
            _action(this);
        }

        public void Invalidate()
        {
            lock (MainLoop.Timers)
                MainLoop.Timers.Remove(this);
        }
    }

    public class NSCoder : NSObject
    {
    }

    public class NSNotification : NSObject
    {
    }

    public class NSNumber : NSObject
    {
        public double DoubleValue { get; private set; }

        public static NSNumber FromDouble(double value)
        {
            return new NSNumber { DoubleValue = value };
        }

        public static NSNumber FromFloat(float value)
        {
            return new NSNumber { DoubleValue = value };
        }
    }

    public struct NSRange
    {
        public NSRange(nint location, nint length)
        {
            Location = location;
            Length = length;
        }

        public nint Location { get; set; }
        public nint Length { get; set; }
    }

    public class NSBundle : NSObject
    {
        public static readonly NSBundle MainBundle = new NSBundle();

        /// <summary>The bundle's Contents/Resources, beside the MonoBundle folder that holds the program.</summary>
        public string ResourcePath
        {
            get { return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Resources")); }
        }

        public string PathForResource(string name, string type)
        {
            var path = Path.Combine(ResourcePath, name + "." + type);
            return File.Exists(path) ? path : null;
        }
    }

    public class NSAttributedString : NSObject
    {
        protected readonly List<NSRange> Highlights = new List<NSRange>();

        public NSAttributedString(string str, AppKit.NSFont font = null, AppKit.NSColor foregroundColor = null, AppKit.NSColor backgroundColor = null,
            AppKit.NSColor strokeColor = null, AppKit.NSColor underlineColor = null, AppKit.NSColor strikethroughColor = null,
            AppKit.NSUnderlineStyle underlineStyle = AppKit.NSUnderlineStyle.None, AppKit.NSUnderlineStyle strikethroughStyle = AppKit.NSUnderlineStyle.None,
            AppKit.NSParagraphStyle paragraphStyle = null, float strokeWidth = 0, AppKit.NSShadow shadow = null, object link = null,
            bool superscript = false, object attachment = null, AppKit.NSLigatureType ligature = AppKit.NSLigatureType.Default, float baselineOffset = 0)
        {
            // Every attribute argument is dropped and only the string is kept, whereas
            // Xamarin.Mac's NSAttributedString stores the font, colours and other attributes with
            // the text.
            Value = str;
        }

        public string Value { get; private set; }

        public CGSize Size
        {
            // A fixed 7 points per character by 17 high, unlike Xamarin.Mac, which measures the
            // text with its fonts.
            get { return new CGSize(Value.Length * 7, 17); }
        }

        /// <summary>The text with its attributed (bold) ranges in brackets.</summary>
        public override string Description
        {
            get
            {
                var text = new StringBuilder(Value);
                foreach (var range in Highlights.OrderByDescending(r => (long)r.Location))
                {
                    text.Insert((int)(range.Location + range.Length), "]");
                    text.Insert((int)range.Location, "[");
                }
                return text.ToString();
            }
        }
    }

    public class NSMutableAttributedString : NSAttributedString
    {
        public NSMutableAttributedString(string str) : base(str)
        {
        }

        public void AddAttributes(CTStringAttributes attributes, NSRange range)
        {
            // Only the range is recorded and the attributes are ignored, whereas Xamarin.Mac
            // applies them to the characters in that range.
            Highlights.Add(range);
        }
    }

    public delegate bool UNCShouldPresentNotification(NSUserNotificationCenter center, NSUserNotification notification);

    public class UNCDidActivateNotificationEventArgs : EventArgs
    {
        public NSUserNotification Notification { get; set; }
    }

    public class NSUserNotification : NSObject
    {
        public const string NSUserNotificationDefaultSoundName = "DefaultSoundName";

        public string Title { get; set; }
        public string InformativeText { get; set; }
        public NSDate DeliveryDate { get; set; }
        public string SoundName { get; set; }
    }

    /// <summary>Prints each scheduled notification on the console.</summary>
    public class NSUserNotificationCenter : NSObject
    {
        public static readonly NSUserNotificationCenter DefaultUserNotificationCenter = new NSUserNotificationCenter();

        public event EventHandler<UNCDidActivateNotificationEventArgs> DidActivateNotification;

        public UNCShouldPresentNotification ShouldPresentNotification { get; set; }

        public void ScheduleNotification(NSUserNotification notification)
        {
            // The notification is printed at once, and DeliveryDate and SoundName go unused,
            // unlike Xamarin.Mac, which hands it to the system for delivery at its delivery date.
            if (ShouldPresentNotification == null || ShouldPresentNotification(this, notification))
                Console.WriteLine("NOTIFICATION: {0}: {1}", notification.Title, notification.InformativeText);
        }
    }

    public class NSNotificationCenter : NSObject
    {
    }

    /// <summary>Notifications to other apps: "&lt;id&gt;/KILL" ends that app's registration in the stand-in state folder.</summary>
    public class NSDistributedNotificationCenter : NSNotificationCenter
    {
        public static readonly NSNotificationCenter DefaultCenter = new NSDistributedNotificationCenter();

        public void PostNotificationName(string name, string anObject)
        {
            // Only names ending in /KILL have an effect here, deleting the file named by anObject,
            // whereas Xamarin.Mac posts the notification to observers in other processes.
            if (name.EndsWith("/KILL"))
                File.Delete(Path.Combine(AppKit.NSWorkspace.RunningAppsDirectory, anObject));
        }
    }
}

namespace ObjCRuntime
{
    public class Selector
    {
        public Selector(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
