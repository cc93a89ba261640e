/*
 * Draws a fixed-height clickable banner: a single-line title label over a filled shape, with the
 * text and fill colors read from Loadable<Config>.Instance. The title constructor builds and fits
 * the label, then Initialize attaches it. The coder and handle constructors reach Initialize
 * before any label exists, so they attach nothing. Releasing the mouse raises Clicked.
 */
using System;
using AppKit;
using CoreGraphics;
using VPNShared;
using Util;
using Utilizr;

namespace View
{
    [Foundation.Register ("BannerView")]
    public class BannerView : NSView
    {
        public event EventHandler Clicked;

        [Foundation.Export ("initWithCoder:")]
        public BannerView (Foundation.NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        public BannerView (System.IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        NSTextField label;

        private const float LABEL_X_PADDING_LEFT = 7.0F;
        private const float LABEL_X_PADDING_RIGHT = 12.0F;
        private const float HEIGHT = 32.0F;
        /// <summary>
        /// Whatever height the caller passes is replaced by HEIGHT, so the banner is always 32
        /// points tall.
        /// </summary>
        public BannerView(CGRect frame, string title) : base(new CGRect(frame.Location, new CGSize(frame.Size.Width, HEIGHT)))
        {
            this.WantsLayer = true;
            this.label = new NSTextField (Frame.Inset(LABEL_X_PADDING_LEFT,0));
            label.StringValue = title;
            label.Editable = false;
            label.DrawsBackground = false;
            label.TextColor = NSColorExtensions.FromHex (NSColor.Clear, Loadable<Config>.Instance.BannerTextColor, 1.0f);
            if (VersionHelper.IsElCapitanOrHigher ()) {
                label.Font = NSFont.SystemFontOfSize (14, 0.1F);
            } else {
                label.Font = NSFont.SystemFontOfSize (14);
            }
            label.Cell.UsesSingleLineMode = true;
            label.Alignment = NSTextAlignment.Left;
            label.Bordered = false;
            label.SizeToFit ();
            // Shrinks the font one point at a time until the label fits between the paddings or
            // reaches 5 points; for a 250-point banner the limit is 250 - 7 - 12 = 231.
            nfloat maxToWidth = this.Frame.Width - LABEL_X_PADDING_LEFT - LABEL_X_PADDING_RIGHT;
            while (label.Frame.Width > maxToWidth && label.Font.PointSize > 5) {
                label.Font = NSFont.SystemFontOfSize (label.Font.PointSize - 1);
                label.SizeToFit ();
            }
            // Centers the label vertically, then widens it to the full padded width whatever its
            // fitted width; a 17-point label lands at y = 16 - 8.5 = 7.5.
            label.Frame = new CGRect (LABEL_X_PADDING_LEFT, ((Frame.Height / 2) - (label.Frame.Height / 2)), ((Frame.Width - LABEL_X_PADDING_LEFT) - LABEL_X_PADDING_RIGHT), label.Frame.Height);
            this.Initialize ();
            this.AcceptsTouchEvents = true;
        }

        private void Initialize(){
            if (label != null)
                this.AddSubview (label);
        }

        /// <summary>
        /// Clicked receives null event args.
        /// </summary>
        public override void MouseUp (NSEvent theEvent)
        {
            if (this.Clicked != null) {
                this.Clicked (this, null);
            }
        }

        /// <summary>
        /// Left empty so the base class does not handle the press.
        /// </summary>
        public override void MouseDown (NSEvent theEvent)
        {

        }

        public override bool AcceptsFirstResponder ()
        {
            return true;
        }

        public override void DrawRect (CGRect dirtyRect)
        {
            base.DrawRect (dirtyRect);

            // Draw the Background
            NSColor backgroundColor = NSColorExtensions.FromHex (NSColor.Clear, Loadable<Config>.Instance.BannerBackgroundColor, 1.0f);
            NSBezierPath rectangleInRects = new NSBezierPath ();
            rectangleInRects.MoveTo (new CGPoint (0f, 0f));
            rectangleInRects.LineTo (new CGPoint (0f, Bounds.Height));
            rectangleInRects.LineTo (new CGPoint (Bounds.Width, Bounds.Height));
            // This point is pulled 8 points in at half height, which cuts a V notch into the right
            // edge.
            rectangleInRects.LineTo (new CGPoint (Bounds.Width - 8f, Bounds.Height / 2f));
            rectangleInRects.LineTo (new CGPoint (Bounds.Width, 0f));
            rectangleInRects.ClosePath ();
            backgroundColor.SetFill ();
            rectangleInRects.Fill ();
        }
    }
}
