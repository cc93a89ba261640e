/*
 * Nib-registered view class for the quick connect screen; both constructors call an empty
 * Initialize and add no behavior.
 */
using System;
using AppKit;
using Foundation;
using Util;

namespace VIewController
{
	[Register ("QuickConnectView")]
	public class QuickConnectView : NSView
	{
		public QuickConnectView (IntPtr handle) : base (handle) {
			Initialize();
		}

		[Export ("initWithCoder:")]
		public QuickConnectView (NSCoder coder) : base (coder) {
			Initialize();
		}

		void Initialize() {
		}

	}
}
