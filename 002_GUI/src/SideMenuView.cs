/*
 * Registers a SideMenuView for nib loading; both the handle and coder constructors call
 * Initialize, which does nothing yet.
 */
using System;
using Foundation;
using AppKit;
using System.Collections.Concurrent;
using Utilizr.Logging;
using Utilizr;
using CoreGraphics;

namespace GUI.Mac
{
	[Register("SideMenuView")]
	public class SideMenuView : NSView
	{
		public SideMenuView(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public SideMenuView(NSCoder coder) : base(coder)
		{
			Initialize();
		}
		
		void Initialize()
		{

		}
	}
}
