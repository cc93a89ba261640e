/*
 * Window class registered with the Objective-C runtime as LoginWindow so a nib can create it; it
 * adds no behavior.
 */
using System;
using AppKit;
using Foundation;
using VPNShared;

namespace GUI.Mac
{
	[Register ("LoginWindow")]
	public class LoginWindow : NSWindow
	{
		public LoginWindow (IntPtr handle) : base (handle) { }

		[Export ("initWithCoder:")]
		public LoginWindow (NSCoder coder) : base (coder) { }


		public override void AwakeFromNib() {
			base.AwakeFromNib();
		}
	}
}
