/*
 * Window class registered under the name HelperWindow; it adds no behaviour, and AwakeFromNib only
 * forwards to NSWindow.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;

namespace Window
{
	[Register ("HelperWindow")]
	public class HelperWindow : NSWindow
	{
		#region Constructors

		public HelperWindow (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created from unmanaged code
		[Export ("initWithCoder:")]
		public HelperWindow (NSCoder coder) : base (coder)
		{
		}

		#endregion	

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
