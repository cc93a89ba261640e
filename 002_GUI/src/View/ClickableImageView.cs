/*
 * Image view that raises Clicked, with null args, on mouse release; the empty MouseDown skips the
 * base press handling.
 */
using AppKit;
using System;

namespace View {

	[Foundation.Register("ClickableImageView")]
	public class ClickableImageView : NSImageView {
		public ClickableImageView(IntPtr handle) : base(handle) {
		}
		public event EventHandler Clicked;

		public override void MouseDown(NSEvent theEvent) {
		}
		public override void MouseUp(NSEvent theEvent)
		{
			base.MouseUp (theEvent);
			if (Clicked != null) {
				Clicked (this, null);
			}
		}
	}

}
