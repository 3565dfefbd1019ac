/*
 * Shows one employee's locations as a tree, each location with a profile picker, and turns the
 * pickers that have a profile chosen into profile relations for saving. Selecting or creating an
 * employee rebuilds the tree from the database. Any picker change marks the editor as changed
 * through a callback handed to the database layer. Location, group, profile and profile-granting
 * update events all rebuild the tree for the last selected employee, with a warning first if
 * unsaved edits will be lost. Dispose removes the four subscriptions made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;

using Microsoft.Practices.Composite.Presentation.Events;

using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;

using ToolControlGUI.Locations;
using ToolControlGUI.Shared;
using ToolControlGUI.AdminClient;

using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

using Common;

namespace ToolControlGUI.Employees
{
    public class EmployeeLocationsVM : NotifyPropertyChangedBase, IObjectEditorSubUI
    {
        private readonly IDisplayManagerInfo mInfo;

        // keep track of last selected employee so the tree can be rebuilt when updates happen
        private int mSelectedId;

        /// <summary>
        /// Root nodes of the tree; the whole collection is replaced on each rebuild, so the view
        /// learns of it through OnPropertyChanged rather than through collection-change
        /// notifications.
        /// </summary>
        public ObservableCollectionRange<LocationTreeNode> TreeView { get; private set; }

        public event Action Changed;
        public event Action ConflictingUpdate;
        /// <summary>
        /// Set true by the first picker change after a rebuild and reset by every rebuild;
        /// GetUpdateData returns null while it is false.
        /// </summary>
        public bool IsChanged { get; set; }

        public void ChangeSelection(int id, bool[] permissions)
        {
            RefreshDisplay(id);
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            RefreshDisplay(-1); // -1 signals new selection
        }

        private readonly Stopwatch mStopWatch = new Stopwatch();

        public EmployeeLocationsVM(IDisplayManagerInfo info)
        {
            mInfo = info;
                     
            // Handlers run on the UI thread because they rebuild TreeView; the final true keeps a
            // strong reference to the handler, so Dispose has to unsubscribe each one.
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Subscribe(OnLocationUpdated, ThreadOption.UIThread, true);
            mInfo.EventManager.GetEvent<GroupUpdateEvent>().Subscribe(OnGroupUpdated, ThreadOption.UIThread, true);

            mInfo.EventManager.GetEvent<ProfileUpdateEvent>().Subscribe(OnProfileUpdated, ThreadOption.UIThread, true);
            mInfo.EventManager.GetEvent<ProfilesGrantingUpdateEvent>().Subscribe(OnProfilesGrantingUpdated, ThreadOption.UIThread, true);
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Unsubscribe(OnLocationUpdated);
            mInfo.EventManager.GetEvent<GroupUpdateEvent>().Unsubscribe(OnGroupUpdated);

            mInfo.EventManager.GetEvent<ProfileUpdateEvent>().Unsubscribe(OnProfileUpdated);
            mInfo.EventManager.GetEvent<ProfilesGrantingUpdateEvent>().Unsubscribe(OnProfilesGrantingUpdated);
        }

        /// <summary>
        /// The id is recorded before building so that later update events rebuild for the same
        /// employee, and IsChanged is cleared because the rebuilt pickers show the stored state.
        /// </summary>
        private void RefreshDisplay(int employeeId)
        {
            mSelectedId = employeeId;
            IsChanged = false;
            BuildTree(employeeId);
        }

        /// <summary>
        /// Handed to the database layer along with the picker nodes; only the first change after a
        /// rebuild raises Changed, and later ones do nothing until the next rebuild clears
        /// IsChanged.
        /// </summary>
        private void OnSelectionChangedCallback()
        {
            if (!IsChanged)
            {
                IsChanged = true;
                Changed?.Invoke();
            }
        }

        private void BuildTree(int selectedEmployeeId)
        {
            mStopWatch.Restart();
            List<LocationTreeProfilePicker> displayNodes;
            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                var profilesDb = new EmployeeLocationProfilesDb(dbConnection);
                // The connection is closed before the tree is built, so only the loaded picker
                // list leaves this block.
                displayNodes = profilesDb.GetLocationsTreeProfilePickerForEmployee(selectedEmployeeId, mInfo.CurrentEmployee.Id, OnSelectionChangedCallback);
            }
            // BuildEnabledNodeTree links the flat picker list into parent and child nodes; the
            // loop then copies that linkage onto the pickers themselves, so they carry the same
            // hierarchy as the nodes.
            TreeView = TreeBuilder.BuildEnabledNodeTree(displayNodes);
            foreach (var node in TreeView)
            {
                AssignTreeNodeChildrenToPickerChildren(node);
            }

            OnPropertyChanged(nameof(TreeView));

            mStopWatch.Stop();
            Log.Write($"Build tree took {mStopWatch.ElapsedMilliseconds} msecs");
        }

        /// <summary>
        /// Works depth first and recursively: each picker's Children becomes the pickers of its
        /// node's children, in the same order; a child whose Location is not a
        /// LocationTreeProfilePicker becomes a null entry from the as-cast.
        /// </summary>
        private void AssignTreeNodeChildrenToPickerChildren(LocationTreeNode node)
        {
            ((LocationTreeProfilePicker)node.Location).Children = node.Children.Select(c => c.Location as LocationTreeProfilePicker).ToList();
            
            foreach (LocationTreeNode childNode in node.Children)
            {
                AssignTreeNodeChildrenToPickerChildren(childNode);
            }
        }

        private void OnLocationUpdated(int updatedId)
        {
            UpdatedLoseChanges();
        }

        private void OnGroupUpdated(int updatedId)
        {
            UpdatedLoseChanges();
        }

        private void OnProfileUpdated(int id)
        {
            UpdatedLoseChanges();
        }

        private void OnProfilesGrantingUpdated(int id)
        {
            UpdatedLoseChanges();
        }

        /// <summary>
        /// Shared by all four update handlers: it warns only when there are unsaved picker changes,
        /// then always rebuilds for the last selected id, which discards those changes.
        /// </summary>
        private void UpdatedLoseChanges()
        {
            if (IsChanged)
            {
                var overlay = new MessageOverlayVM(GUIStrings.UpdateWhileEditingLoseChanges, mInfo);
                overlay.Launch();
            }
            RefreshDisplay(mSelectedId);
        }

        /// <summary>
        /// Builds the profile update from every location in the tree that has a profile selected.
        /// </summary>
        /// <returns>the location ids with their selected profile ids, or null when nothing changed</returns>
        public List<WcfProfileRelation> GetUpdateData()
        {
            if (!IsChanged)
            {
                return null;
            }
            // Traverse flattens each root's subtree, and pickers whose selected profile id is -1
            // are skipped; for example, pickers with profile ids 5, -1 and 9 give two relations.
            return TreeView.SelectMany(v => ((LocationTreeProfilePicker)v.Location).Traverse()
                .Where(loc => loc.SelectedProfile.Id != -1).Select(loc => new WcfProfileRelation
                {
                    TargetID = loc.Id,
                    ProfileID = loc.SelectedProfile.Id
                })).ToList();
        }
    }
}
