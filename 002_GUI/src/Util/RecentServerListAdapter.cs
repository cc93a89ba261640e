/*
 * Extends the server list with a recent-cities section. When recents exist, the table shows a
 * RECENT header, the recent cities, an ALL header, then all cities. The nested data source and
 * delegate reach the adapter through the base Controller reference and map table rows onto these
 * sections. With no recents, the layout falls back to the plain city list.
 */
using System;
using System.Collections.Generic;
using AppKit;
using View;
using VPNShared;

namespace Util
{	
	public class RecentServerListAdapter : ServerListAdapter
	{
	    public class RecentServerTableViewDataSource : ServerTableViewDataSource
        {
            internal RecentServerListAdapter RecentController { get { return Controller as RecentServerListAdapter; } }

            public override nint GetRowCount(NSTableView tableView)
            {
                // Example: 2 recents and 5 cities give 1 + 2 + 1 + 5 = 9 rows.
                if (RecentController.Recents.Count > 0)
                {
                    //recents will have header row + data
                    //cities will have header row + data
                    return 1 + RecentController.Recents.Count + 1 + Controller.Cities.Count;
                }
                return Controller.Cities.Count;
            }
        }

        public class RecentServerTableViewDelegate : ServerTableViewDelegate
        {
            internal RecentServerListAdapter RecentController { get { return Controller as RecentServerListAdapter; } }

            /// <summary>
            /// Called only for non-header rows. With 2 recents, rows 1 and 2 map to Recents[0] and
            /// Recents[1]; row 3 is the ALL header; row 4 maps to Cities[4 - 2 - 2] = Cities[0].
            /// </summary>
            private VPNCity GetCityForRow(int row)
            {
                if (RecentController.Recents.Count > 0)
                {
                    if (row < RecentController.Recents.Count + 1)
                    {
                        return RecentController.Recents[row - 1];
                    }
                    return Controller.Cities[row - RecentController.Recents.Count - 2];
                }
                return Controller.Cities[row];
            }

            public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
            {
                if (RecentController.Recents.Count > 0)
                {
                    // The header rows are 0 and 1 + Recents.Count. Their cells are made from the
                    // table's HeaderCell identifier.
                    if (row == 0 || row == (1 + RecentController.Recents.Count))
                    {
                        HeaderCell cell = tableView.MakeView("HeaderCell", this) as HeaderCell;
                        if (row == 0)
                            cell.SetTitle(GetText.L._("RECENT"));
                        else
                            cell.SetTitle(GetText.L._("ALL"));
                        return cell;
                    }
                }

                return Controller.GetCell(tableView, GetCityForRow((int)row));
            }
        }
        
	    internal List<VPNCity> Recents = new List<VPNCity>();

        public RecentServerListAdapter() : base( new RecentServerTableViewDelegate(), new RecentServerTableViewDataSource()) { }

        /// <summary>
        /// Recents are replaced before the base Update, so the UpdateList event it raises reloads
        /// with both lists already current.
        /// </summary>
        public void Update(List<VPNCity> all, List<VPNCity> recent)
        {
            Recents.Clear();
            Recents.AddRange(recent);

            Update(all);
        }

	}
}
