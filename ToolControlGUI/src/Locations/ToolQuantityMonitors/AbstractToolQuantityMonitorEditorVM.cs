/*
 * Base view model for a grid of tool quantity monitors, each linking one location to one master
 * tool. ChangeSelection and CreateNew go through Refresh, which loads items with the subclass's
 * GetItems and fills display fields from cached database lookups. It then rebuilds a filtered,
 * sorted view on the UI thread. The add, edit and delete commands change the held items, raise
 * Changed and refresh the filter, and GetUpdate later collects the items flagged IsChanged.
 * Subclasses choose what the selected id means and how Add obtains the missing half of a new link
 * before calling OnNewSelectionPicked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.ToolQuantityMonitors
{
    public abstract class AbstractToolQuantityMonitorEditorVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI
    {
        /// <summary>
        /// Lookup caches keyed by location id or master tool id. Each id is filled once by
        /// LoadDisplayNames, and the caches are never cleared while this view model lives.
        /// </summary>
        private readonly Dictionary<int, string> mLocationPaths = new Dictionary<int, string>();
        /// <summary>
        /// Item1 is the part number and Item2 the description. mUnits gets an entry for the same id
        /// at the same moment, which the indexer read in LoadDisplayNames relies on.
        /// </summary>
        private readonly Dictionary<int, Tuple<string, string>> mMasterToolInfo = new Dictionary<int, Tuple<string, string>>();
        private readonly Dictionary<int, string> mUnits = new Dictionary<int, string>();
        private CollectionViewSource mQuantityMonitorCollection;
        private ObservableCollectionRange<WcfToolQuantityMonitor> mQuantityMonitors;
        private bool mShow;
        public ICollectionView QuantityMonitorView { get; private set; }

        protected abstract void AddCommandExecute();
        protected abstract bool AddCommandCanExecute();
        protected abstract List<WcfToolQuantityMonitor> GetItems(int id);
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public bool Show
        {
            get => mShow;
            set
            {
                mShow = value;
                OnPropertyChanged(nameof(Show));
            }
        }
        /// <summary>
        /// The editor is shown only when a service interface exists and the id is not negative; -1
        /// stands for no selection.
        /// </summary>
        private void RefreshShow(int selectedId)
        {
            Show = mInfo.ServiceInterface != null && selectedId >= 0;
        }

        protected int mSelectedId = -1;

        /// <summary>
        /// The master tool editor overrides this to false.
        /// </summary>
        public virtual bool ShowMasterToolColumns { get; } = true;
        public AbstractToolQuantityMonitorEditorVM(IDisplayManagerInfo info) : base(info)
        {
            // The collection must exist before any Refresh or OnNewComplete writes to it.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mQuantityMonitors = new ObservableCollectionRange<WcfToolQuantityMonitor>();
            });
            RefreshShow(-1);
            AddCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AddToolAssemblyTerminalGui,
                HandlerType.DisplayOverlay_Background) { CanExecuteDelegate = x => AddCommandCanExecute(), ExecuteDelegate = x => AddCommandExecute() };
            // A null row gives a null LocationID, which makes EditOrDeleteCommandCanExecute return
            // false.
            EditCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EditToolAssemblyTerminalGui,
                HandlerType.DisplayOverlay_Background) { CanExecuteDelegate = x => EditOrDeleteCommandCanExecute(((WcfToolQuantityMonitor)x)?.LocationID), ExecuteDelegate = x => EditCommandExecute((WcfToolQuantityMonitor)x) };
            DeleteCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DeleteToolAssemblyTerminalGui,
                HandlerType.DisplayOverlay_Background) { CanExecuteDelegate = x => EditOrDeleteCommandCanExecute(((WcfToolQuantityMonitor)x)?.LocationID), ExecuteDelegate = x => DeleteCommandExecute((WcfToolQuantityMonitor)x) };
        }

        public event Action Changed;
        public event Action ConflictingUpdate;

        public ICommand AddCommand { get; }
        /// <summary>
        /// Pickers call this with both halves of a new link, and a null for either is treated as a
        /// user cancel. The duplicate check scans every held item, including items marked deleted
        /// and hidden by the filter. For example, location 5 with master tool 12 already listed
        /// produces an already-in-use message instead of an overlay.
        /// </summary>
        protected void OnNewSelectionPicked(int? locationId, int? masterToolId)
        {
            if(masterToolId == null || locationId == null)
            {
                Log.Write("Cancelled by user");
                return;
            }

            var newLink = new WcfToolQuantityMonitor()
            {
                LocationID = locationId.Value,
                MasterToolID = masterToolId.Value,
            };
            // Names are loaded first because the duplicate message shows PartNumber and
            // LocationPath.
            LoadDisplayName(newLink);
            if ((from toolAssembly in mQuantityMonitors where toolAssembly.LocationID == locationId && toolAssembly.MasterToolID == masterToolId select toolAssembly).Any())
            {
                new MessageOverlayVM(GUIStrings.Invalid + ": " + newLink.PartNumber + " (" + newLink.LocationPath + ") \n" + GUIStrings.AlreadyInUse, mInfo).Launch();
            }
            else
            {
                // The link joins the collection only through OnNewComplete, after the overlay
                // closes.
                new ToolQuantityMonitorOverlayVM(mInfo, newLink, wasCancelled => OnNewComplete(newLink, wasCancelled)).Launch();
            }
        }
        protected void OnNewComplete(WcfToolQuantityMonitor item, bool wasCancelled)
        {
            // If the overlay was cancelled or the item was deleted inside it, the collection is
            // left unchanged.
            if (!item.IsDeleted && !wasCancelled)
            {
                mQuantityMonitors.Add(item);
                Changed?.Invoke();
                OnFilterRefresh();
            }
            else
            {
                Log.Write("User cancelled");
            }
        }

        public ICommand EditCommand { get; }
        private void EditCommandExecute(WcfToolQuantityMonitor item)
        {
            // The existing row object is handed to the overlay. On completion nothing is added or
            // replaced; only Changed and a filter refresh follow.
            new ToolQuantityMonitorOverlayVM(mInfo, item, OnEditComplete).Launch();
        }
        private void OnEditComplete(bool wasCancelled)
        {
            if (!wasCancelled)
            {
                Changed?.Invoke();
                OnFilterRefresh();
            }
        }

        public ICommand DeleteCommand { get; }
        private void DeleteCommandExecute(WcfToolQuantityMonitor qtyMonitor)
        {
            // The item stays in the collection, so GetUpdate can still see it, while the filter
            // hides rows whose IsDeleted is set.
            qtyMonitor.Delete();
            Changed?.Invoke();
            OnFilterRefresh();
        }

        /// <summary>
        /// Each call opens its own connection and returns the current employee's
        /// EditAvailableMasterTools permission at the given location.
        /// </summary>
        protected bool EditOrDeleteCommandCanExecute(int? locationId)
        {
            if (locationId == null)
            {
                return false;
            }
            using(var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                var db = new LocationTreeDb(conn);
                return db.PermissionCheck(mInfo.CurrentEmployee.Id, locationId.Value, Permissions.EditAvailableMasterTools);
            }
        }

        private Predicate<object> Filter
        {
            get
            {
                // Deleted items are always hidden, whatever the base FilterPredicate decides.
                return item =>
                {
                    var qtyMonitor = (WcfToolQuantityMonitor)item;
                    return !qtyMonitor.IsDeleted && FilterPredicate(item);
                };
            }
        }
        /// <summary>
        /// For a negative id, or when Show is false, the list is emptied. The view is rebuilt on
        /// every call and published through PropertyChanged, so bindings pick up the new view
        /// object.
        /// </summary>
        private void Refresh(int id)
        {
            RefreshShow(id);
            List<WcfToolQuantityMonitor> items;
            if (id >= 0 && Show)
            {
                items = GetItems(id);
                LoadDisplayNames(items);
            }
            else
            {
                items = new List<WcfToolQuantityMonitor>();
            }
            mQuantityMonitors.ClearAndAddRange(items);
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // This is null only while no view exists yet, which selects the PartNumber
                // ascending default. After that, the first sort description of the old view is
                // carried over.
                var oldSortDescription = QuantityMonitorView?.SortDescriptions.FirstOrDefault();
                mQuantityMonitorCollection = new CollectionViewSource() { Source = mQuantityMonitors };
                QuantityMonitorView = mQuantityMonitorCollection.View;
                QuantityMonitorView.Filter = Filter;
                OnPropertyChanged(nameof(QuantityMonitorView));
                if (oldSortDescription != null)
                {
                    QuantityMonitorView.SortDescriptions.Add((SortDescription)oldSortDescription);
                }
                else
                {
                    QuantityMonitorView.SortDescriptions.Add(new SortDescription(nameof(WcfToolQuantityMonitor.PartNumber), ListSortDirection.Ascending));
                }
            });
        }
        private void LoadDisplayName(WcfToolQuantityMonitor item)
        {
            LoadDisplayNames(new List<WcfToolQuantityMonitor> { item });
        }
        /// <summary>
        /// All lookups share one open connection, and the database is queried only for ids missing
        /// from the caches. Location paths are built relative to the current location.
        /// </summary>
        private void LoadDisplayNames(List<WcfToolQuantityMonitor> items)
        {
            using(var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                var locationDb = new LocationTreeDb(conn);
                var masterToolGetter = new WcfMasterToolGetter(conn, mInfo.UserDefinedFieldCache, null, null);
                var unitGetter = new WcfUnitGetter(conn, null, null);
                foreach (var link in items)
                {
                    if (!mLocationPaths.TryGetValue(link.LocationID, out var path))
                    {
                        path = locationDb.GetLocationPath(link.LocationID, mInfo.CurrentLocation.Id);
                        mLocationPaths.Add(link.LocationID, path);
                    }
                    link.LocationPath = path;
                    if (!mMasterToolInfo.TryGetValue(link.MasterToolID, out var toolInfo))
                    {
                        var tool = masterToolGetter.GetByPrimaryKey(link.MasterToolID);
                        toolInfo = new Tuple<string, string>(tool.PartNumber, tool.Description);
                        mMasterToolInfo.Add(link.MasterToolID, toolInfo);
                        // A tool without an issue unit caches null, so the mUnits indexer below
                        // still finds an entry.
                        if (tool.IssueUnit != null)
                        {
                            mUnits.Add(link.MasterToolID, unitGetter.GetByPrimaryKey(tool.IssueUnit.Value).DisplayName);
                        }
                        else
                        {
                            mUnits.Add(link.MasterToolID, null);
                        }
                    }
                    link.PartNumber = toolInfo.Item1;
                    link.Description = toolInfo.Item2;
                    link.Units = mUnits[link.MasterToolID];
                }
            }
        }
        public WcfToolQuantityMonitor[] GetUpdate()
        {
            // For example, three items with none flagged IsChanged produce an empty array, and
            // null is returned instead.
            var update = mQuantityMonitors.Where(x => x.IsChanged).ToArray();
            return update.Length == 0 ? null : update;
        }

        public virtual void ChangeSelection(int id, bool[] permissions)
        {
            Refresh(id);
        }

        /// <summary>
        /// A new parent record has no monitors yet, so Refresh(-1) empties the grid and hides it.
        /// </summary>
        public virtual void CreateNew(int locationId, bool[] permissions)
        {
            Refresh(-1);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Called after each add, edit and delete so that new rows appear and deleted rows drop out
        /// of the view.
        /// </summary>
        protected override void OnFilterRefresh()
        {
            ThreadHelper.RefreshOnUIThread(QuantityMonitorView);
        }
    }
}
