/*
 * Main editor for audit types. It owns one AuditTypeInfoEditorVM as its child editor and turns
 * that editor's update into an AuditTypeGuiUpdater. Saves are delivered through a callback,
 * deletes return the updater directly, and restore throws. New items are always created at the
 * root location, and adding or removing items depends on the CAN_MODIFY_AUDIT_TYPES permission.
 */
using System;
using System.Data.Common;


using ToolControlSystem;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.DisplayClasses;

using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;

using ToolControlOperations.EventLog;

using ToolControlGUI.AdminClient;
using ToolControlGUI.Locations;
using ToolControlGUI.Shared;
using ToolControlGUI.CustomText;
using ToolControlGUI.Tools.StatusTypes;


namespace ToolControlGUI.Locations.AuditTypes
{
    /// <summary>
    /// View Model for the main MDD editor screen.  Provides all the Intialization and 
    /// Get/Set coding for the main editor screen.  It does not include any details of an individual 
    /// Edit control.  Use Cases will handle launching the Subeditors.
    /// </summary>
    public class AuditTypesMainEditorVM : AbstractMainEditorVM
    {
        public AuditTypeInfoEditorVM InfoEditor { get; }

        public AuditTypesMainEditorVM(IDisplayManagerInfo info)
            : base(info, 0, true)
        {
            InfoEditor = new AuditTypeInfoEditorVM(info);
            AddChildEditor(InfoEditor);
        }

        #region Public Methods

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            var data = InfoEditor.GetUpdate();
            // Delete is set to false explicitly, so a save never carries a delete request.
            data.Delete = false;

            callback.Invoke(new AuditTypeGuiUpdater(data));
        }

        /// <summary>
        /// Returns false when no permissions have been loaded.
        /// </summary>
        public override bool CanAddRemoveSelectedItem() => mPermissions != null && mPermissions[(int)Permissions.CAN_MODIFY_AUDIT_TYPES];

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            if (restore)
            {
                throw new NotSupportedException("Does not support restore");
            }

            // A restore has already thrown above, so Delete is always true here.
            var data = InfoEditor.GetUpdate();
            data.Delete = !restore;
            return new AuditTypeGuiUpdater(data);
        }

        #endregion Public Methods

        #region Non-Public Methods

        /// <summary>
        /// Every selection maps to the root location, whatever object is selected.
        /// </summary>
        protected override int GetLocationIdForNewSelection(IScreenObject newSelection) => EventLog.ROOT_LOCATION_ID;

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            // Creates the item at the root location and then reports success without any further
            // check.
            CreateNewItem(EventLog.ROOT_LOCATION_ID);
            OnCreateNewResult(true);
        }

        #endregion Non-Public Methods
    }
}
