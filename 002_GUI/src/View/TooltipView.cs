/*
 * Draws a red, rounded tooltip bubble with a single line of white text and a triangle at the
 * bottom that points at an anchor. The title constructor sizes the label first, fits the view
 * around it and centres the triangle. ShowAtPoint shrinks the font until the tooltip fits the host
 * view, adds it, places it at the point (moving the triangle when it is pushed left from the right
 * edge) and fades it in. Hide fades it out and removes it.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;

using Util;

namespace View
{
	[Register ("TooltipView")]
	public class TooltipView : NSView
	{
		NSTextField label;
		/// <summary>
		/// PADDING is the label's inset; WINDOW_PADDING is added to the width and height and is
		/// also the right-edge margin in ShowAtPoint; TRIANGLE_HEIGHT is the bottom strip kept for
		/// the pointer.
		/// </summary>
		const float PADDING = 5.0f;
		const float WINDOW_PADDING = 10.0f;
		/// <summary>
		/// X position of the triangle's tip in view coordinates; the title constructor sets it to
		/// the centre.
		/// </summary>
		float triangleXOffset = 0;
		const float TRIANGLE_HEIGHT = 12;

		/// <summary>
		/// The label is configured and sized before RecalcSize, and the triangle offset is taken
		/// from the resulting frame width.
		/// </summary>
		public TooltipView (string title) : base(CGRect.Empty)
		{
			this.WantsLayer = true;
			label = new NSTextField (CGRect.Empty);
			label.StringValue = title;
			label.Editable = false;
			label.DrawsBackground = false;
			label.TextColor = NSColor.White;
			label.Font = NSFont.SystemFontOfSize (14);
			label.Cell.UsesSingleLineMode = true;
			label.Alignment = NSTextAlignment.Center;
			label.Bordered = false;
			label.SizeToFit ();
			RecalcSize ();
			triangleXOffset = (float)Frame.Width / 2.0f;
			Initialize ();
		}

		public TooltipView (IntPtr handle) : base(handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public TooltipView (NSCoder coder) : base(coder)
		{
			
			Initialize ();
		}

		private void RecalcSize ()
		{
			// Example: an 80×17 label gives a 90×39 frame (17+10+12) and puts the label at (5,17),
			// above the triangle strip.
			Frame = new CGRect (CGPoint.Empty, new CGSize (label.Frame.Width + WINDOW_PADDING, label.Frame.Height + WINDOW_PADDING + TRIANGLE_HEIGHT));
			label.Frame = new CGRect (new CGPoint (PADDING, PADDING + TRIANGLE_HEIGHT), label.Frame.Size);
		}

		#region Methods
		public void ShowAtPoint (CGPoint point, NSView inView)
		{
			// Lowers the font one point at a time while the tooltip is wider than the host; it
			// stops at 5pt even if it still does not fit.
			while (Frame.Width > inView.Frame.Width && label.Font.PointSize > 5) {
				label.Font = NSFont.SystemFontOfSize (label.Font.PointSize - 1);
				label.SizeToFit ();
				RecalcSize ();
			}

			inView.AddSubview (this);
		
			// Example: host width 300, tooltip width 90, point.X 260: 260+45 > 290, so the frame X
			// becomes 200 and the triangle moves to 60, which keeps its tip at 260.
			if (point.X + (Frame.Width / 2) > inView.Frame.Width - WINDOW_PADDING) {
				Frame = new CGRect (inView.Frame.Width - WINDOW_PADDING - Frame.Width, point.Y, Frame.Width, Frame.Height);
				triangleXOffset = (float)point.X - (float)Frame.X;
			} else {
				// Centred on point.X; the frame's bottom edge, where the triangle tip is, sits at
				// point.Y.
				Frame = new CGRect (point.X - Frame.Width / 2, point.Y, Frame.Width, Frame.Height);
			}

			// Starts transparent and fades to opaque over 0.3s through the animator proxy; if the
			// animation throws, the tooltip is simply shown fully opaque.
			AlphaValue = 0;
			try {
				NSAnimationContext.BeginGrouping ();
				NSAnimationContext.CurrentContext.Duration = 0.3;
				var animator = Animator as NSView;
				animator.AlphaValue = 1;
				NSAnimationContext.EndGrouping ();
			} catch {
				AlphaValue = 1;
			}
		}

		public void Hide ()
		{
			NSAnimationContext.BeginGrouping ();
			NSAnimationContext.CurrentContext.Duration = 0.3;
			var animator = Animator as NSView;
			animator.AlphaValue = 0;
			// The completion handler is attached before EndGrouping so it belongs to this fade and
			// removes the view once the fade ends.
			NSAnimationContext.CurrentContext.CompletionHandler += () => {
				RemoveFromSuperview ();
			};
			NSAnimationContext.EndGrouping ();
		}
		void Initialize ()
		{
			this.AddSubview (label);
		}

		public override void DrawRect (CGRect dirtyRect)
		{
			base.DrawRect (dirtyRect);

			var color = NSColorExtensions.FromHex(NSColor.Clear, "#ed494d");

			// The rounded body (radius 8) starts above the triangle strip.
			var bg = NSBezierPath.FromRoundedRect (new CGRect (0, TRIANGLE_HEIGHT, Bounds.Size.Width, Bounds.Size.Height - TRIANGLE_HEIGHT), 8, 8);
			color.SetFill ();
			bg.Fill ();

			NSBezierPath triangle = new NSBezierPath ();
			// The triangle's base lies one point inside the body so no gap shows between them; its
			// tip is at y=0 and its base is 24 wide (twice TRIANGLE_HEIGHT).
			triangle.MoveTo (new CGPoint (triangleXOffset + TRIANGLE_HEIGHT, TRIANGLE_HEIGHT + 1));
			triangle.LineTo (new CGPoint (triangleXOffset, 0));
			triangle.LineTo (new CGPoint (triangleXOffset - TRIANGLE_HEIGHT, TRIANGLE_HEIGHT + 1));
			triangle.ClosePath ();

			color.SetFill ();
			triangle.Fill ();
		}
		#endregion
	}
}
