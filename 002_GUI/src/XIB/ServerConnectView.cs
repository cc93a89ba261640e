/*
 * Registers the NSView type that ServerConnectViewController loads from its nib and exposes as
 * View; it adds no behaviour beyond the two constructors.
 */
using System;

using Foundation;
using AppKit;

namespace XIB
{
	[Register ("ServerConnectView")]
    public class ServerConnectView : NSView
    {
		public ServerConnectView (IntPtr handle) : base (handle) { Initialize (); }

        [Export ("initWithCoder:")]
        public ServerConnectView(NSCoder coder) : base(coder) { Initialize(); }

        // Shared initialization code
        void Initialize() { }

    }
}
