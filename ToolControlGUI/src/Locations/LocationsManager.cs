using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlOperations.EventLog;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Locations
{
    /// <summary>
    /// The locations screen (BasicScreenTree): the location tree from the root, with the selected
    /// location in the location editor. A location the current employee may not view is shown
    /// disabled; the tree is rebuilt when a location changes or the deactivated ones are shown.
    /// </summary>
    public class LocationsManager : AbstractAdminDisplayManager
    {
        public LocationsManager(IDisplayManagerInfo info) : base(info, new AdminDisplayManagerConfig
            {
                DetailsControl = new LocationMainEditorVM(info),
                FilterChoices = new List<string> { GUIStrings.Name },
                AddPermission = Permissions.CreateLocationsChild
            }, ConditionLocations.LocationUpdater, ConditionLocations.LocationUpdater, ConditionLocations.LocationUpdater,
            ConditionLocations.LocationUpdater, ConditionLocations.LocationUpdater, ConditionLocations.LocationUpdater, true)
        {
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => { ScreenObjectCollectionView = CollectionViewSource.GetDefaultView(TreeView); });
            BuildTree();
            info.EventManager.GetEvent<LocationUpdateEvent>().Subscribe(OnLocationUpdated, ThreadOption.BackgroundThread, true);
        }

        /// <summary>
        /// The root nodes of the shown tree.
        /// </summary>
        public ObservableCollectionRange<LocationTreeNode> TreeView { get; } = new ObservableCollectionRange<LocationTreeNode>();

        public override void ExecuteHotLink(HotLinkNavigationInfo hotLink)
        {
            LocationTreeNode node = hotLink == null ? null : TreeView.SelectMany(root => root.Traverse()).FirstOrDefault(n => n.Id == hotLink.Id);
            if (node == null)
            {
                Log.Write($"Could not execute hot link request {hotLink?.LogInfo()}");
                new MessageOverlayVM(GUIStrings.ItemNotFound, mInfo).Launch();
                return;
            }
            SelectNode(node.Id);
            SelectedScreenObject = node;
        }

        protected override void OnShowDeactivatedChanged()
        {
            BuildTree();
        }

        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Unsubscribe(OnLocationUpdated);
            base.Dispose();
        }

        private void OnLocationUpdated(int locationId)
        {
            BuildTree();
        }

        /// <summary>
        /// Rebuilds the tree and keeps the selected location selected, with the nodes above it open.
        /// </summary>
        private void BuildTree()
        {
            List<LocationTreeDisplay> locations;
            HashSet<int> visibleIds;
            using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                var locationTreeDb = new LocationTreeDb(connection);
                locations = locationTreeDb.GetLocationTreeDisplay(EventLog.ROOT_LOCATION_ID, ShowDeactivated);
                visibleIds = new HashSet<int>(locations.Where(l => locationTreeDb.PermissionCheck(mInfo.CurrentEmployee.Id, l.Id, Permissions.View)).Select(l => l.Id));
            }
            var roots = TreeBuilder.BuildEnabledNodeTree(locations, node => visibleIds.Contains(node.Id));
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => TreeView.ClearAndAddRange(roots.ToList()));
            if (SelectedScreenObject != null)
            {
                SelectNode(SelectedScreenObject.Id);
            }
        }

        private void SelectNode(int locationId)
        {
            foreach (LocationTreeNode root in TreeView)
            {
                SelectNode(root, locationId);
            }
        }

        private static bool SelectNode(LocationTreeNode node, int locationId)
        {
            if (node.Id == locationId)
            {
                node.IsSelected = true;
                return true;
            }
            if (node.Children.Any(child => SelectNode(child, locationId)))
            {
                node.IsExpanded = true;
                return true;
            }
            return false;
        }
    }
}
