/*
 * Overlay-style scroller that hides its slot and draws the knob as a pill filled with translucent
 * white. A tracking area set up at construction switches the fill between 20% and 40% alpha white
 * as the pointer enters and leaves. Each switch then requests a redraw, so DrawKnob picks up the
 * new color.
 */
using AppKit;
using CoreGraphics;
using System;

namespace View {
	[Foundation.Register("NoBackgroundScroller")]
	public class NoBackgroundScroller : NSScroller {
		public NoBackgroundScroller(IntPtr handle) : base(handle) {
			this.Initialize ();
		}

		[Foundation.Export("initWithCoder:")]
		public NoBackgroundScroller(Foundation.NSCoder coder) : base(coder) {
			this.Initialize ();
		}

		private static NSColor BaseColor = NSColor.FromDeviceWhite(1, 0.2f);
		private static NSColor HighlightedColor = NSColor.FromDeviceWhite(1, 0.4f);

		NSColor Color = BaseColor;

		private void Initialize(){
			// InVisibleRect makes the area follow the visible rect, so Bounds at construction need
			// not be final.
			NSTrackingArea trackingArea = new NSTrackingArea (this.Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.InVisibleRect, this, null);
			this.AddTrackingArea (trackingArea);
			this.KnobStyle = NSScrollerKnobStyle.Light;
			this.ScrollerStyle = NSScrollerStyle.Overlay;
		}

		public override void ViewWillMoveToWindow (NSWindow newWindow)
		{
			base.ViewWillMoveToWindow (newWindow);
		}
		public override void MouseEntered (NSEvent theEvent)
		{
			base.MouseEntered (theEvent);
			this.Color = HighlightedColor;
			//do a redraw here if needed
			this.NeedsDisplay = true;
		}

		public override void MouseExited (NSEvent theEvent)
		{
			base.MouseExited (theEvent);
			this.Color = BaseColor;
			//do a redraw here if needed
			this.NeedsDisplay = true;
		}

		public override void DrawKnob ()
		{
			// Narrows the knob by 4 points on each side and rounds it with half its width; a
			// 15-point knob becomes 7 wide with radius 3.5.
			CGRect knobRect = RectForPart (NSScrollerPart.Knob).Inset (4, 0);
			var path = new NSBezierPath ();
			path.AppendPathWithRoundedRect (knobRect, knobRect.Width / 2, knobRect.Width / 2);
			Color.SetFill ();
			path.Fill ();
		}

		public override void DrawKnobSlot (CGRect slotRect, bool highlight)
		{
			//do nothing, since we want to make the slot invisible
		}
	}
}
