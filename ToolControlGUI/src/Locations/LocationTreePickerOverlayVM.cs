using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI.Shared;
using ToolControlOperations.EventLog;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Locations
{
    /// <summary>
    /// Overlay showing a location tree to pick one location from. Every location of the tree is
    /// shown; only the nodes that IsNodeValid accepts can be picked. The callback gets the picked
    /// location, or null when the overlay is cancelled.
    /// </summary>
    public class LocationTreePickerOverlayVM : AbstractOverlayVM
    {
        private readonly Action<LocationTreeDisplay> mCallback;
        private readonly Func<LocationTypes, bool> mLocationTypeFilter;
        private readonly HashSet<int> mPermittedIds;

        /// <summary>
        /// The whole tree from the root; a node can be picked where the current employee holds
        /// the permission and its type passes locationTypeFilter (when given).
        /// </summary>
        public LocationTreePickerOverlayVM(IDisplayManagerInfo info, Permissions permission, string msg, int? startIndex = null,
            Action<LocationTreeDisplay> callback = null, Func<LocationTypes, bool> locationTypeFilter = null)
            : this(info, GetWholeTree, (db, nodeId) => db.PermissionCheck(info.CurrentEmployee.Id, nodeId, permission), msg, startIndex, callback, locationTypeFilter)
        {
        }

        /// <summary>
        /// The whole tree from the root; a node can be picked where the employee (the current one
        /// unless employeeId is given) holds any profile.
        /// </summary>
        public LocationTreePickerOverlayVM(IDisplayManagerInfo info, string msg, int? startIndex, Action<LocationTreeDisplay> callback, int? employeeId = null)
            : this(info, GetWholeTree, (db, nodeId) => db.ProfileCheck(employeeId ?? info.CurrentEmployee.Id, nodeId), msg, startIndex, callback)
        {
        }

        /// <summary>
        /// The tree treeGetter reads; a node can be picked where the current employee holds the
        /// permission.
        /// </summary>
        public LocationTreePickerOverlayVM(IDisplayManagerInfo info, Func<LocationTreeDb, List<LocationTreeDisplay>> treeGetter, Permissions permission,
            string msg, int? startIndex, Action<LocationTreeDisplay> callback)
            : this(info, treeGetter, (db, nodeId) => db.PermissionCheck(info.CurrentEmployee.Id, nodeId, permission), msg, startIndex, callback)
        {
        }

        /// <summary>
        /// The tree treeGetter reads; a node can be picked where nodeValidator accepts its id.
        /// </summary>
        public LocationTreePickerOverlayVM(IDisplayManagerInfo info, Func<LocationTreeDb, List<LocationTreeDisplay>> treeGetter,
            Func<LocationTreeDb, int, bool> nodeValidator, string msg, int? startIndex, Action<LocationTreeDisplay> callback,
            Func<LocationTypes, bool> locationTypeFilter = null)
            : base(info)
        {
            mCallback = callback;
            mLocationTypeFilter = locationTypeFilter;
            Msg = msg;
            List<LocationTreeDisplay> locations;
            using (var conn = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                conn.Open();
                var db = new LocationTreeDb(conn);
                locations = treeGetter(db);
                mPermittedIds = new HashSet<int>(locations.Where(l => nodeValidator(db, l.Id)).Select(l => l.Id));
            }
            TreeView = TreeBuilder.BuildEnabledNodeTree(locations, IsNodeValid);
            foreach (var root in TreeView.ToList())
            {
                SelectStartNode(root, startIndex);
            }
            AcceptCommand = new SimpleCommand
            {
                CanExecuteDelegate = x => (x as LocationTreeNode)?.Location.Enabled ?? false,
                ExecuteDelegate = x => Finish(((LocationTreeNode)x).Location)
            };
            CancelCommand = new SimpleCommand { ExecuteDelegate = x => Finish(null) };
        }

        public string Msg { get; }

        public ObservableCollectionRange<LocationTreeNode> TreeView { get; }

        /// <summary>
        /// Takes the picked node as its parameter.
        /// </summary>
        public ICommand AcceptCommand { get; }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// Whether the node can be picked; pickers that take only some location types narrow it.
        /// </summary>
        protected virtual bool IsNodeValid(LocationTreeNode node)
        {
            return mPermittedIds.Contains(node.Location.Id) && (mLocationTypeFilter?.Invoke(node.Location.LocationType) ?? true);
        }

        private static List<LocationTreeDisplay> GetWholeTree(LocationTreeDb db)
        {
            return db.GetLocationTreeDisplay(EventLog.ROOT_LOCATION_ID, false);
        }

        /// <summary>
        /// Selects the node of the start location and opens the nodes above it.
        /// </summary>
        private static bool SelectStartNode(LocationTreeNode node, int? startIndex)
        {
            if (node.Location.Id == startIndex)
            {
                node.IsSelected = true;
                return true;
            }
            if (node.Children.Any(child => SelectStartNode(child, startIndex)))
            {
                node.IsExpanded = true;
                return true;
            }
            return false;
        }

        private void Finish(LocationTreeDisplay picked)
        {
            FinishType = picked == null ? OverlayFinishTypes.Cancel : OverlayFinishTypes.Accepted;
            OnFinished();
            mCallback?.Invoke(picked);
        }
    }
}
