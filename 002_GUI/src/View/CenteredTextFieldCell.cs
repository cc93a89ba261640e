/*
 * Draws a text field cell's text centred vertically. TitleRectForBounds moves the title rectangle
 * to the middle of the cell using the height of the attributed string, and drawing uses that
 * rectangle.
 */
using System;
using Foundation;
using AppKit;

namespace View
{
	[Register("CenteredTextFieldCell")]
	public class CenteredTextFieldCell : NSTextFieldCell
	{
		public CenteredTextFieldCell(IntPtr handle)
			: base(handle)
		{
		}

		#region Horizontal
		public override CoreGraphics.CGRect TitleRectForBounds(CoreGraphics.CGRect theRect)
		{
			var titleRect = base.TitleRectForBounds(theRect);

			var attrString = this.AttributedStringValue;

			var titleHeight = attrString.Size.Height;

        	// For bounds with Y 0 and height 30 and text height 16, the title Y becomes 7.
        	titleRect.Y = (nfloat)(theRect.Y + ((theRect.Height - titleHeight) / 2.0));

			return titleRect;
		}

		public override void DrawInteriorWithFrame(CoreGraphics.CGRect cellFrame, AppKit.NSView inView)
		{
			base.DrawInteriorWithFrame(this.TitleRectForBounds(cellFrame), inView);
		}
		#endregion
	}
}
