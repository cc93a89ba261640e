// Stand-in of Xamarin.Mac's AppKit: views and controls keep their values and raise their events; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public enum NSWindowStyle { Titled = 1, Closable = 2, Miniaturizable = 4, FullSizeContentView = 1 << 15 }
    public enum NSWindowTitleVisibility { Hidden }
    public enum NSWindowButton { ZoomButton }
    public enum NSFocusRingType { None }
    public enum NSCellStateValue { Off = 0, On = 1 }
    public enum NSTextAlignment { Left, Center }
    public enum NSViewResizingMask { MinXMargin = 1, WidthSizable = 2, MaxXMargin = 4, MinYMargin = 8, HeightSizable = 16, MaxYMargin = 32 }
    public enum NSWindowOrderingMode { Below = -1 }
    public enum NSCompositingOperation { SourceAtop = 5 }
    public enum NSUnderlineStyle { None = 0 }
    public enum NSLigatureType { Default }
    public enum NSTrackingAreaOptions { MouseEnteredAndExited = 1, ActiveInActiveApp = 0x40, InVisibleRect = 0x200 }
    public enum NSScrollerKnobStyle { Light }
    public enum NSScrollerStyle { Overlay }
    public enum NSScrollerPart { Knob }
    public enum NSApplicationTerminateReply { Now }
    public enum NSStatusItemLength { Square = -2 }

    public class NSColor : NSObject
    {
        public static readonly NSColor Clear = FromDeviceRgba(0, 0, 0, 0);
        public static readonly NSColor White = FromDeviceRgba(1, 1, 1, 1);
        public static readonly NSColor Black = FromDeviceRgba(0, 0, 0, 1);
        public static readonly NSColor Blue = FromDeviceRgba(0, 0, 1, 1);
        public static readonly NSColor Green = FromDeviceRgba(0, 1, 0, 1);
        public static readonly NSColor Red = FromDeviceRgba(1, 0, 0, 1);
        public static readonly NSColor LightGray = FromDeviceWhite(2 / 3f, 1);

        nfloat _red, _green, _blue, _alpha;

        public CGColor CGColor
        {
            // Each call gives a new CGColor that holds none of this color's components, unlike
            // AppKit, where CGColor matches the color.
            get { return new CGColor(); }
        }

        public static NSColor FromDeviceRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha)
        {
            return new NSColor { _red = red, _green = green, _blue = blue, _alpha = alpha };
        }

        public static NSColor FromDeviceWhite(nfloat white, nfloat alpha)
        {
            return FromDeviceRgba(white, white, white, alpha);
        }

        public NSColor ColorWithAlphaComponent(nfloat alpha)
        {
            return FromDeviceRgba(_red, _green, _blue, alpha);
        }

        /// <summary>
        /// Set and SetFill do nothing in this stub; in AppKit they set the current drawing color.
        /// </summary>
        public void Set() { }
        public void SetFill() { }
    }

    public class NSFont : NSObject
    {
        public string FontName { get; private set; }
        public nfloat PointSize { get; private set; }

        /// <summary>
        /// The weight is ignored here, so every weight gives the same font; AppKit picks the system
        /// font of that weight.
        /// </summary>
        public static NSFont SystemFontOfSize(nfloat size, nfloat weight = default(nfloat))
        {
            return new NSFont { FontName = "SystemFont", PointSize = size };
        }

        public static NSFont BoldSystemFontOfSize(nfloat size)
        {
            return new NSFont { FontName = "BoldSystemFont", PointSize = size };
        }
    }

    public class NSImage : NSObject
    {
        public string Name { get; private set; }
        public CGSize Size { get; private set; }
        public bool Template { get; set; }

        /// <summary>Resources/&lt;name&gt;.png with its size from the PNG header, or null when there is none.</summary>
        public static NSImage ImageNamed(string name)
        {
            // Only a PNG resource of the main bundle is found here, sized from the width and
            // height in the PNG header. AppKit's ImageNamed also finds other image types and named
            // system images.
            var path = NSBundle.MainBundle.PathForResource(name, "png");
            if (path == null)
                return null;
            var header = new byte[24];
            using (var file = File.OpenRead(path))
                file.Read(header, 0, header.Length);
            Func<int, int> read = i => (header[i] << 24) | (header[i + 1] << 16) | (header[i + 2] << 8) | header[i + 3];
            return new NSImage { Name = name, Size = new CGSize(read(16), read(20)) };
        }

        public void LockFocus() { }
        public void UnlockFocus() { }

        public override string Description
        {
            get { return Name; }
        }
    }

    public class NSParagraphStyle : NSObject
    {
        public NSTextAlignment Alignment { get; set; }
    }

    public class NSMutableParagraphStyle : NSParagraphStyle
    {
    }

    public class NSShadow : NSObject
    {
        public NSColor ShadowColor { get; set; }
        public CGSize ShadowOffset { get; set; }
        public nfloat ShadowBlurRadius { get; set; }
    }

    public class NSBezierPath : NSObject
    {
        /// <summary>
        /// These path methods record nothing, FromRoundedRect ignores its arguments, and Fill draws
        /// nothing; in AppKit they build and paint a path.
        /// </summary>
        public static NSBezierPath FromRoundedRect(CGRect rect, nfloat xRadius, nfloat yRadius) { return new NSBezierPath(); }
        public void AppendPathWithRoundedRect(CGRect rect, nfloat xRadius, nfloat yRadius) { }
        public void MoveTo(CGPoint point) { }
        public void LineTo(CGPoint point) { }
        public void ClosePath() { }
        public void Fill() { }
    }

    public static class NSGraphics
    {
        public static void RectFill(CGRect rect) { }
    }

    public class NSAnimationContext : NSObject
    {
        static readonly Stack<NSAnimationContext> Groups = new Stack<NSAnimationContext>();

        public double Duration { get; set; }
        public Action CompletionHandler { get; set; }

        public static NSAnimationContext CurrentContext
        {
            // With no grouping open, this gives a new context on each call, so values set on it
            // are lost; AppKit always has a current context.
            get { lock (Groups) return Groups.Count > 0 ? Groups.Peek() : new NSAnimationContext(); }
        }

        public static void BeginGrouping()
        {
            lock (Groups)
                Groups.Push(new NSAnimationContext());
        }

        public static void EndGrouping()
        {
            NSAnimationContext context;
            lock (Groups)
                context = Groups.Pop();
            // The completion handler runs as soon as the grouping ends, where AppKit runs it when
            // the group's animations finish.
            context.CompletionHandler?.Invoke();
        }
    }

    public class NSEvent : NSObject
    {
        public nint ClickCount { get; set; }
    }

    public class NSTrackingArea : NSObject
    {
        public NSTrackingArea(CGRect rect, NSTrackingAreaOptions options, NSObject owner, object userInfo) { }
    }

    public class NSResponder : NSObject
    {
        public NSResponder() { }
        public NSResponder(IntPtr handle) : base(handle) { }
        public NSResponder(NSCoder coder) : base(coder) { }

        public virtual bool BecomeFirstResponder() { return true; }
        public virtual bool AcceptsFirstResponder() { return false; }
        public virtual void MouseDown(NSEvent theEvent) { }
        public virtual void MouseUp(NSEvent theEvent) { }
        public virtual void MouseEntered(NSEvent theEvent) { }
        public virtual void MouseExited(NSEvent theEvent) { }
    }

    public class NSView : NSResponder
    {
        readonly List<NSView> _subviews = new List<NSView>();
        CALayer _layer;
        CGRect _frame;

        public NSView() { }
        public NSView(IntPtr handle) : base(handle) { }
        public NSView(NSCoder coder) : base(coder) { }

        public NSView(CGRect frame)
        {
            _frame = frame;
        }

        /// <summary>The name of the nib outlet that holds this view, if any (the console's handle on it).</summary>
        public string OutletName { get; set; }

        public virtual CGRect Frame
        {
            get { return _frame; }
            set { _frame = value; }
        }

        public CGRect Bounds
        {
            get { return new CGRect(CGPoint.Empty, Frame.Size); }
        }

        public void SetFrameSize(CGSize size)
        {
            Frame = new CGRect(Frame.Location, size);
        }

        public NSView[] Subviews
        {
            get { lock (_subviews) return _subviews.ToArray(); }
        }

        public NSView Superview { get; private set; }

        internal NSWindow OwnerWindow { get; set; }

        public NSWindow Window
        {
            get { return OwnerWindow ?? Superview?.Window; }
        }

        public NSScrollView EnclosingScrollView
        {
            get
            {
                for (var view = Superview; view != null; view = view.Superview)
                {
                    if (view is NSScrollView scroll)
                        return scroll;
                }
                return null;
            }
        }

        public virtual void AddSubview(NSView view)
        {
            view.RemoveFromSuperview();
            lock (_subviews)
                _subviews.Add(view);
            view.Superview = this;
        }

        public void AddSubview(NSView view, NSWindowOrderingMode place, NSView otherView)
        {
            view.RemoveFromSuperview();
            // otherView is ignored here: Below puts the view before all subviews and any other
            // mode puts it last, where AppKit places it next to otherView.
            lock (_subviews)
                _subviews.Insert(place == NSWindowOrderingMode.Below ? 0 : _subviews.Count, view);
            view.Superview = this;
        }

        public void RemoveFromSuperview()
        {
            if (Superview == null)
                return;
            lock (Superview._subviews)
                Superview._subviews.Remove(this);
            Superview = null;
        }

        public bool Hidden { get; set; }
        public nfloat AlphaValue { get; set; } = 1;
        public bool WantsLayer { get; set; }
        public bool NeedsDisplay { get; set; }
        public bool AcceptsTouchEvents { get; set; }
        public bool AutoresizesSubviews { get; set; }
        public NSViewResizingMask AutoresizingMask { get; set; }
        public NSShadow Shadow { get; set; }
        public NSFocusRingType FocusRingType { get; set; }

        /// <summary>Every view here has a layer, as the layer-backed views of the nibs do.</summary>
        public CALayer Layer
        {
            // The layer takes the view's frame once, on first access, and later frame changes do
            // not reach it, unlike a layer-backed view in AppKit.
            get { return _layer ?? (_layer = new CALayer { Frame = Frame }); }
            set { _layer = value; }
        }

        /// <summary>The view itself: animations end at once.</summary>
        public NSObject Animator
        {
            get { return this; }
        }

        public CGRect ConvertRectToView(CGRect rect, NSView view)
        {
            // The rect comes back unchanged; AppKit converts it between the two views' coordinate
            // systems.
            return rect;
        }

        /// <summary>
        /// Tracking areas are dropped, so this stub never calls MouseEntered or MouseExited.
        /// </summary>
        public void AddTrackingArea(NSTrackingArea area) { }
        public virtual void DrawRect(CGRect dirtyRect) { }
        public virtual void DrawFocusRingMask() { }
        public virtual CGRect FocusRingMaskBounds { get { return Bounds; } }
        public virtual void ViewWillMoveToWindow(NSWindow newWindow) { }
    }

    public class NSVisualEffectView : NSView
    {
    }

    public class NSAlignmentFeedbackFilter : NSObject
    {
    }

    public class NSCell : NSObject
    {
        public NSCell() { }
        public NSCell(IntPtr handle) : base(handle) { }

        public NSColor BackgroundColor { get; set; }
        public bool UsesSingleLineMode { get; set; }
        public string PlaceholderString { get; set; }
        public NSAttributedString PlaceholderAttributedString { get; set; }
        public NSAttributedString AttributedStringValue { get; set; }

        public virtual CGRect TitleRectForBounds(CGRect theRect) { return theRect; }
        public virtual void DrawInteriorWithFrame(CGRect cellFrame, NSView inView) { }
    }

    public class NSTextFieldCell : NSCell
    {
        public NSTextFieldCell() { }
        public NSTextFieldCell(IntPtr handle) : base(handle) { }
    }

    public class NSControl : NSView
    {
        NSAttributedString _attributedStringValue;

        public NSControl() { }
        public NSControl(IntPtr handle) : base(handle) { }
        public NSControl(NSCoder coder) : base(coder) { }
        public NSControl(CGRect frame) : base(frame) { }

        public event EventHandler Activated;

        /// <summary>The action of the nib's &lt;action&gt; (selector and target), sent after Activated.</summary>
        public string ActionSelector { get; set; }
        public NSObject Target { get; set; }

        public NSCell Cell { get; set; } = new NSTextFieldCell();
        public bool Enabled { get; set; } = true;
        public NSFont Font { get; set; } = NSFont.SystemFontOfSize(13);
        public NSTextAlignment Alignment { get; set; }
        public virtual string StringValue { get; set; } = string.Empty;

        public NSAttributedString AttributedStringValue
        {
            get { return _attributedStringValue ?? new NSAttributedString(StringValue); }
            set
            {
                _attributedStringValue = value;
                StringValue = value?.Value ?? string.Empty;
            }
        }

        public void SizeToFit()
        {
            var text = (this as NSButton)?.Title ?? StringValue ?? string.Empty;
            // The size is estimated from the text length, not measured: "Connect" at 13 points
            // gives 7 × 13 × 0.6 + 4 = 58.6 wide and 17 high.
            SetFrameSize(new CGSize(text.Length * Font.PointSize * 0.6 + 4, Font.PointSize + 4));
        }

        /// <summary>What a click (or Enter in a text field) does: Activated, then the action.</summary>
        public void PerformClick()
        {
            Activated?.Invoke(this, EventArgs.Empty);
            if (ActionSelector != null)
                NSApplication.SharedApplication.SendAction(ActionSelector, Target, this);
        }
    }

    public interface INSTextFieldDelegate
    {
    }

    public class NSTextField : NSControl
    {
        public NSTextField(IntPtr handle) : base(handle) { }
        public NSTextField(NSCoder coder) : base(coder) { }
        public NSTextField(CGRect frame) : base(frame) { }

        public bool Editable { get; set; } = true;
        public bool Bordered { get; set; }
        public bool DrawsBackground { get; set; }
        public NSColor TextColor { get; set; }
        public NSObject Delegate { get; set; }
    }

    public class NSSecureTextField : NSTextField
    {
        public NSSecureTextField(IntPtr handle) : base(handle) { }
    }

    public class NSText : NSView
    {
    }

    public class NSTextView : NSText
    {
        public NSColor InsertionPointColor { get; set; }
    }

    public class NSButton : NSControl
    {
        NSAttributedString _attributedTitle;

        public NSButton() { }
        public NSButton(IntPtr handle) : base(handle) { }
        public NSButton(NSCoder coder) : base(coder) { }
        public NSButton(CGRect frame) : base(frame) { }

        public string Title { get; set; } = string.Empty;
        public NSImage Image { get; set; }
        public NSCellStateValue State { get; set; }
        public bool Bordered { get; set; }

        /// <summary>A check box (the nib's type="check") flips its state when clicked.</summary>
        public bool IsCheckBox { get; set; }

        public NSAttributedString AttributedTitle
        {
            get { return _attributedTitle ?? new NSAttributedString(Title); }
            set
            {
                _attributedTitle = value;
                Title = value?.Value ?? string.Empty;
            }
        }
    }

    public class NSStatusBarButton : NSButton
    {
    }

    public class NSPopUpButton : NSButton
    {
        public NSPopUpButton(IntPtr handle) : base(handle) { }

        public NSMenu Menu { get; set; } = new NSMenu();
        public NSMenuItem SelectedItem { get; private set; }

        public void SelectItem(NSMenuItem item)
        {
            SelectedItem = item;
            Title = item?.Title ?? string.Empty;
        }
    }

    public class NSImageView : NSControl
    {
        public NSImageView(IntPtr handle) : base(handle) { }
        public NSImageView(NSCoder coder) : base(coder) { }

        public NSImage Image { get; set; }
    }

    public class NSProgressIndicator : NSView
    {
        public NSProgressIndicator(IntPtr handle) : base(handle) { }

        public bool Animating { get; private set; }
        public void StartAnimation(NSObject sender) { Animating = true; }
        public void StopAnimation(NSObject sender) { Animating = false; }
    }

    public class NSClipView : NSView
    {
        public void ScrollPoint(CGPoint point) { }
    }

    public class NSScrollView : NSView
    {
        public NSScrollView(IntPtr handle) : base(handle) { }

        public NSColor BackgroundColor { get; set; }
        public NSClipView ContentView { get; } = new NSClipView();

        /// <summary>The scrolled view: the first subview.</summary>
        public NSObject DocumentView
        {
            get { return Subviews.FirstOrDefault(); }
        }
    }

    public class NSScroller : NSControl
    {
        public NSScroller(IntPtr handle) : base(handle) { }
        public NSScroller(NSCoder coder) : base(coder) { }

        public NSScrollerKnobStyle KnobStyle { get; set; }
        public NSScrollerStyle ScrollerStyle { get; set; }
        /// <summary>
        /// Every part gets the whole bounds here; AppKit gives the rectangle of the requested part.
        /// </summary>
        public CGRect RectForPart(NSScrollerPart part) { return Bounds; }
        public virtual void DrawKnob() { }
        public virtual void DrawKnobSlot(CGRect slotRect, bool highlight) { }
    }

    public class NSTableColumn : NSObject
    {
    }

    public class NSTableCellView : NSView
    {
        public NSTableCellView(IntPtr handle) : base(handle) { }
        public NSTableCellView(NSCoder coder) : base(coder) { }
    }

    public class NSTableViewDataSource : NSObject
    {
        public virtual nint GetRowCount(NSTableView tableView) { return 0; }
    }

    public class NSTableViewDelegate : NSObject
    {
        public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) { return null; }
    }

    /// <summary>ReloadData asks the data source and the delegate for every row and keeps the row views.</summary>
    public class NSTableView : NSControl
    {
        readonly NSTableColumn _column = new NSTableColumn();

        public NSTableView(IntPtr handle) : base(handle) { }

        public NSTableViewDataSource DataSource { get; set; }
        public NSTableViewDelegate Delegate { get; set; }
        public NSColor BackgroundColor { get; set; }
        public NSView[] Rows { get; private set; } = new NSView[0];

        /// <summary>The nib's cell views by identifier, made anew for each row.</summary>
        internal Func<string, NSObject, NSView> CellMaker { get; set; }

        public void ReloadData()
        {
            var count = DataSource == null ? 0 : (int)DataSource.GetRowCount(this);
            // Every row view is built at once and gets the same single column, where AppKit asks
            // only for the rows it displays.
            Rows = Enumerable.Range(0, count).Select(row => Delegate?.GetViewForItem(this, _column, row)).ToArray();
        }

        public NSView MakeView(string identifier, NSObject owner)
        {
            return CellMaker?.Invoke(identifier, owner);
        }

        public virtual void DrawBackground(CGRect clipRect) { }
    }
}
