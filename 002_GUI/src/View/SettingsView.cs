/*
 * Registers SettingsView under that name so a nib can create it; both constructors call an empty
 * Initialize.
 */
using System;

using Foundation;
using AppKit;

namespace View
{
	[Register ("SettingsView")]
	public class SettingsView : NSView
	{
		#region Constructors
		public SettingsView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public SettingsView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}
		#endregion
	}
}
