using System;
using Foundation;
using AppKit;
using System.Collections.Concurrent;
using QuartzCore;
using Utilizr.Logging;
using Utilizr.NonUI;
using Utilizr;
using CoreGraphics;
using Utilizr.Licence;
using Utilizr.Ntp;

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
