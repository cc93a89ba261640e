/*
 * A table view that lets the base draw its background first, then fills the whole clip rectangle
 * with BackgroundColor.
 */
using System;
using Foundation;
using AppKit;

namespace View
{
	//from http://stackoverflow.com/questions/7921781/coloring-nstableview-background-doesnt-set-rows-background-color-on-mac-os-x
	[Register("ColorBackgroundTableView")]
	public class ColorBackgroundTableView : NSTableView
	{
		public ColorBackgroundTableView (IntPtr handle) : base(handle) {}

		public override void DrawBackground (CoreGraphics.CGRect clipRect)
		{
			base.DrawBackground (clipRect);

			// Sets the current fill color that RectFill then uses.
			BackgroundColor.Set();

			NSGraphics.RectFill (clipRect);
		}
	}
}
