/*
 * An NSTextField that raises Clicked when the mouse button is released over it.
 */
using Foundation;
using System;
using AppKit;

namespace View
{
	[Register("ClickableLabel")]
	public class ClickableLabel : NSTextField
	{
		public event EventHandler Clicked;

		public ClickableLabel (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public ClickableLabel (NSCoder coder) : base (coder)
		{
		}

		/// <summary>
		/// Left empty, so the base press handling is skipped and the click is reported from
		/// MouseUp.
		/// </summary>
		public override void MouseDown (NSEvent theEvent)
		{
		}

		public override void MouseUp (NSEvent theEvent)
		{
			base.MouseUp (theEvent);
			// Handlers receive null as the event arguments.
			if (Clicked != null)
				Clicked (this, null);
		}
	}
}
