/*
 * Button whose keyboard focus ring is drawn as a capsule: the mask fills a rounded rect over the
 * whole bounds, and the mask bounds equal the button bounds.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;

namespace View
{
	[Register ("FocusRingButton")]
	public class FocusRingButton : NSButton
	{
		public FocusRingButton (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created from unmanaged code
		[Export ("initWithCoder:")]
		public FocusRingButton (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}
		
		public override void DrawFocusRingMask ()
		{
			var path = new NSBezierPath ();

			// With both radii at half the height, a 30-point-high button gets 15-point corners, so
			// its ends are full semicircles.
			path.AppendPathWithRoundedRect (Bounds, Bounds.Size.Height / 2.0f, Bounds.Size.Height / 2.0f);
			path.Fill ();
		}

		public override CGRect FocusRingMaskBounds {
			get {
				return Bounds;
			}
		}
	}
}
