/*
 * For one group, shows a tree of locations in which each node carries a chosen profile, and
 * collects the chosen location/profile pairs for saving. BuildTree loads flat picker items from
 * the database and builds a node tree with TreeBuilder. It then copies the node hierarchy into
 * each picker's Children. An edit callback sets IsChanged and raises Changed once. Location,
 * profile and profile-granting update events always rebuild the tree, and first show a warning
 * when edits would be lost.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Locations;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees.Groups
{
    public class GroupLocationsVM : NotifyPropertyChangedBase, IObjectEditorSubUI
    {
        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// Times each BuildTree call for the log line written at its end.
        /// </summary>
        private readonly Stopwatch mStopWatch = new Stopwatch();

        /// <summary>
        /// Id of the group now shown, or -1 for a new group; kept so update events can rebuild the
        /// same tree.
        /// </summary>
        private int mSelectedId;

        public event Action Changed;
        public event Action ConflictingUpdate;

        public ObservableCollectionRange<LocationTreeNode> TreeView { get; private set; }
        public bool IsChanged { get; set; }


        public GroupLocationsVM(IDisplayManagerInfo info)
        {
            mInfo = info;
            // All three handlers run on a background thread with strong references, which is why
            // Dispose unsubscribes each one.
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Subscribe(
                OnLocationUpdated, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<ProfileUpdateEvent>().Subscribe(
                OnProfileUpdated, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<ProfilesGrantingUpdateEvent>().Subscribe(
                OnProfilesGrantingUpdated, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Unsubscribe(OnLocationUpdated);
            mInfo.EventManager.GetEvent<ProfileUpdateEvent>().Unsubscribe(OnProfileUpdated);
            mInfo.EventManager.GetEvent<ProfilesGrantingUpdateEvent>().Unsubscribe(OnProfilesGrantingUpdated);
        }

        public void ChangeSelection(int id, bool[] permissions)
        {
            RefreshDisplay(id);
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            RefreshDisplay(-1);
        }

        /// <summary>
        /// Returns null when nothing was edited. Otherwise it walks each root's picker hierarchy
        /// and keeps only locations whose selected profile id is not -1, so -1 means no profile
        /// chosen. For example, pickers visited with profile ids 5, -1 and 8 give two relations.
        /// </summary>
        public List<WcfProfileRelation> GetUpdateData()
        {
            if (IsChanged)
            {
                return TreeView.SelectMany(v =>
                    {
                        var loc = v.Location as LocationTreeProfilePicker;
                        return loc.Traverse().Where(loc =>  loc.SelectedProfile.Id != -1).Select(loc => new WcfProfileRelation()
                        {
                            TargetID = loc.Id,
                            ProfileID = loc.SelectedProfile.Id,
                        });
                    }).ToList();
            }
            return null;
        }

        /// <summary>
        /// Clearing IsChanged before the rebuild means pending edits are dropped with the old tree.
        /// </summary>
        private void RefreshDisplay(int employeeId)
        {
            mSelectedId = employeeId;
            IsChanged = false;
            BuildTree(employeeId);
        }

        private void OnSelectionChangedCallback()
        {
            if (IsChanged) return;
            IsChanged = true;
            Changed?.Invoke();
        }

        /// <summary>
        /// Runs on the caller's thread, which is a background thread when called from an update
        /// event. TreeView is replaced as a whole and then announced through a property change.
        /// </summary>
        private void BuildTree(int selectedGroupId)
        {
            mStopWatch.Restart();
            List<LocationTreeProfilePicker> list;
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                var updater = new GroupsLocationsProfilesDb(conn);
                list = updater.GetLocationsTreeProfilePickerForGroup(selectedGroupId, mInfo.CurrentEmployee.Id, OnSelectionChangedCallback);
            }

            TreeView = TreeBuilder.BuildEnabledNodeTree(list, null);

            // Only the roots are visited here; AssignTreeNodeChildrenToPickerChildren recurses
            // into the descendants.
            foreach (var node in TreeView)
            {
                AssignTreeNodeChildrenToPickerChildren(node);
            }

            OnPropertyChanged(nameof(TreeView));

            mStopWatch.Stop();
            Log.Write($"Build G-L tree took {mStopWatch.ElapsedMilliseconds} msecs");
        }

        /// <summary>
        /// Gives each picker the pickers of its tree node's children, in the same order, and then
        /// recurses. The depth of the recursion equals the depth of the tree.
        /// </summary>
        private void AssignTreeNodeChildrenToPickerChildren(LocationTreeNode node)
        {
            var picker = node.Location as LocationTreeProfilePicker;
            picker.Children = node.Children.Select(c => c.Location as LocationTreeProfilePicker).ToList();
            foreach(var child in node.Children)
            {
                AssignTreeNodeChildrenToPickerChildren(child);
            }
        }

        /// <summary>
        /// All three update handlers ignore the id and rebuild the whole tree.
        /// </summary>
        private void OnLocationUpdated(int updatedId)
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
        /// Unlike the employee list, this always rebuilds even with pending edits. It only launches
        /// a message overlay before RefreshDisplay discards them.
        /// </summary>
        private void UpdatedLoseChanges()
        {
            if (IsChanged)
            {
                var overlay = new ToolControlGUI.Shared.MessageOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.UpdateWhileEditingLoseChanges, mInfo);
                overlay.Launch();
            }

            RefreshDisplay(mSelectedId);
        }
    }
}
