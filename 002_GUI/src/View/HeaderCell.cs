/*
 * Table cell view with one title label. The recent-server list uses it for its RECENT and ALL
 * header rows, setting the text through SetTitle.
 */
using System;
using AppKit;
using Foundation;

namespace View
{
	[Register ("HeaderCell")]
	public class HeaderCell : NSTableCellView
	{
		public HeaderCell (IntPtr handle) : base (handle) {
			Initialize();
		}

		[Export ("initWithCoder:")]
		public HeaderCell (NSCoder coder) : base (coder) {
			Initialize();
		}

		void Initialize() {

		}

		public void SetTitle(string title)
		{
			this.title.StringValue = title;
		}

		[Outlet]
		NSTextField title { get; set; }

		void ReleaseDesignerOutlets()
		{
			if (title != null) {
				title.Dispose();
				title = null;
			}
		}
	}
}
