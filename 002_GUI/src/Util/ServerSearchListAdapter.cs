/*
 * Server list for search results. It remembers the current search term and builds ServerSearchCell
 * views that highlight it, reusing the base adapter's list, events and row mapping.
 */
using System.Collections.Generic;
using AppKit;
using View;
using VPNShared;

namespace Util
{
    public class ServerSearchListAdapter : ServerListAdapter
    {
        public ServerSearchListAdapter() { }

        private string _searchTerm;

        public void Update(List<VPNCity> cities, string searchTerm)
        {
            // The term is stored before base.Update raises UpdateList, so the reload builds cells
            // with the new term.
            _searchTerm = searchTerm;
            base.Update(cities);
        }

        public override ServerCell GetCell(NSTableView tableView, VPNCity city)
        {
            ServerSearchCell cell = tableView.MakeView("ServerSearchCell", this) as ServerSearchCell;
            cell.City = city;
            // City is set before SearchTerm because the SearchTerm setter reads City to redraw
            // both labels.
            cell.SearchTerm = _searchTerm;
           
            if (!cell.HasClickHandler)
            {
                cell.ServerCellClicked += (sender, e) =>
                {
                    OnCityPicked(e);
                    OnUpdateList();
                };
            }
            if(!cell.HasDoubleClickHandler)
            {
                cell.ServerCellDoubleClicked += (sender, e) =>
                {
                    Utilizr.Logging.Log.Info("ServerCellDoubleClicked");
                    this.OnCityDoubleClicked(e);
                    OnUpdateList();
                };
            }
            return cell;
        }
    }
}
