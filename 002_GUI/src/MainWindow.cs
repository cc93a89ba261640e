/*
 * Window class registered as MainWindow so a nib can create it. MainWindowController.Window casts
 * its window to this type.
 */
using System;
using AppKit;
using Foundation;
using Util;

using VPNShared;

namespace GUI.Mac
{
	[Register ("MainWindow")]
	public class MainWindow : NSWindow
	{
		public MainWindow (IntPtr handle) : base (handle) { }

		[Export ("initWithCoder:")]
		public MainWindow (NSCoder coder) : base (coder) { }
		public override void AwakeFromNib() {
			base.AwakeFromNib();
		}

		void ReleaseDesignerOutlets() {
		}
	}
}
