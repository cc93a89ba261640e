/*
 * Server cell that shows the search term in bold inside the city name and the country name, using
 * NSStringUtil.highlightedString. The adapter sets City first and SearchTerm second, and the
 * second setter redraws both labels with the new term.
 */
using System;
using AppKit;
using Foundation;
using VPNShared;
using Util;

namespace View
{
    [Register ("ServerSearchCell")]
    public class ServerSearchCell : ServerCell
    {
        private string _searchTerm;

        public ServerSearchCell (IntPtr handle) : base (handle) {
            Initialize();
        }

        void Initialize() {
        }

        public override VPNCity City {
            get {
                return base.City;
            }
            set {
                base.City = value;
                // Redraws only the country line, using whatever term the cell already holds; the
                // title is highlighted only when SearchTerm is set.
                subtitle.AttributedStringValue = NSStringUtil.highlightedString(City.CountryName, _searchTerm, NSFont.BoldSystemFontOfSize(subtitle.Font.PointSize));
            }
        }

        public string SearchTerm {
            get {
                return _searchTerm;
            }
            set {
                _searchTerm = value;
                // Reads City, so City must be set first. The bold font keeps each label's current
                // point size.
                Title.AttributedStringValue = NSStringUtil.highlightedString(City.City, _searchTerm, NSFont.BoldSystemFontOfSize(Title.Font.PointSize));
                subtitle.AttributedStringValue = NSStringUtil.highlightedString(City.CountryName, _searchTerm, NSFont.BoldSystemFontOfSize(subtitle.Font.PointSize));
            }
        }

        [Outlet]
        NSTextField subtitle { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (subtitle != null) {
                subtitle.Dispose();
                subtitle = null;
            }
        }
    }
}
