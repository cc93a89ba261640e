/*
 * View that absorbs mouse clicks. MouseDown and MouseUp are overridden with empty bodies and never
 * call the base, so presses on it do nothing.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;

namespace View
{
    

	[Register ("TouchBlockView")]
	public class TouchBlockView : NSView
	{
		public TouchBlockView (IntPtr handle) : base (handle) 
		{
			Initialize ();
		}
		
		// Called when created from unmanaged code
		[Export ("initWithCoder:")]
		public TouchBlockView (NSCoder coder) : base(coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		public override void MouseDown (NSEvent theEvent)
		{
		}

		public override void MouseUp (NSEvent theEvent)
		{
		}
	}
}
