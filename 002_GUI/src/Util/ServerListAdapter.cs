/*
 * Adapts a list of VPNCity to an NSTableView. The adapter owns the city list, plus a nested data
 * source and delegate that read it through their Controller back-reference. These are wired in the
 * constructor so subclasses can supply their own pair. Update replaces the list and raises
 * UpdateList so the owner reloads the table. Clicks and double-clicks on cells raise CityPicked or
 * CityDoubleClicked, followed by UpdateList.
 */
using System;
using AppKit;
using VPNShared;
using System.Collections.Generic;
using Foundation;
using Utilizr.Logging;
using View;

namespace Util
{
    public class ServerListAdapter : NSObject
    {
        internal ServerTableViewDelegate TableDelegate;
        internal ServerTableViewDataSource TableDataSource;

        public event EventHandler<VPNCity> CityPicked;

        /// <summary>
        /// Both helpers need Controller set before the table queries them, so it is set here.
        /// </summary>
        public ServerListAdapter(ServerTableViewDelegate tableDelegate, ServerTableViewDataSource source)
        {
            TableDelegate = tableDelegate;
            TableDataSource = source;

            TableDelegate.Controller = this;
            TableDataSource.Controller = this;
        }

        public ServerListAdapter() : this(new ServerTableViewDelegate(), new ServerTableViewDataSource())
        {}

        internal List<VPNCity> Cities = new List<VPNCity>();

        /// <summary>
        /// Assigns the helpers and reloads at once, so the table reflects the current Cities.
        /// </summary>
        public void BindTable(NSTableView table)
        {
            table.DataSource = TableDataSource;
            table.Delegate = TableDelegate;
            table.ReloadData();
        }

        /// <summary>
        /// Cells are dequeued by the "ServerCell" identifier, so a reused cell may already carry
        /// handlers. The Has...Handler checks skip adding another when the cell reports one.
        /// </summary>
        public virtual ServerCell GetCell(NSTableView tableView, VPNCity city)
        {
            var cell = tableView.MakeView("ServerCell", this) as ServerCell;
            cell.City = city;

            if (!cell.HasClickHandler)
            {
                cell.ServerCellClicked += (sender, e) =>
                {
                    OnCityPicked(e);
                    UpdateList(this, null);
                };
            }

            if (!cell.HasDoubleClickHandler)
            {
                cell.ServerCellDoubleClicked += (sender, e) =>
                {
                    Log.Info("ServerCellDoubleClicked");
                    CityDoubleClicked?.Invoke(this, e);
                    UpdateList(this, null);
                };
            }
            return cell;
        }

        public class ServerTableViewDataSource : NSTableViewDataSource
        {
            internal ServerListAdapter Controller;

            public override nint GetRowCount(NSTableView tableView)
            {
                return Controller.Cities.Count;
            }
        }

        public class ServerTableViewDelegate : NSTableViewDelegate
        {
            internal ServerListAdapter Controller;

            public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
            {
                return Controller.GetCell(tableView, Controller.Cities[(int)row]);
            }

        }

        public event EventHandler UpdateList;

        /// <summary>
        /// Copies the contents of cities into the adapter's own list, so later changes to the
        /// caller's list are not seen. UpdateList is raised only if someone listens.
        /// </summary>
        public void Update(List<VPNCity> cities)
        {
            Cities.Clear();
            Cities.AddRange(cities);

            if (UpdateList == null)
                return;
            UpdateList(this, null);
        }

        protected virtual void OnCityDoubleClicked(VPNCity city)
        {
            if (CityDoubleClicked == null)
                return;

            CityDoubleClicked(this, city);
        }

        public event EventHandler<VPNCity> CityDoubleClicked;

        /// <summary>
        /// Raises UpdateList with empty event args, whereas Update and the click handlers pass
        /// null.
        /// </summary>
        protected virtual void OnUpdateList()
        {
            if (UpdateList == null)
                return;

            UpdateList(this, new EventArgs());
        }

        protected virtual void OnCityPicked(VPNCity city)
        {
            if (CityPicked == null)
                return;
            
            CityPicked(this, city);
        }
    }
}
