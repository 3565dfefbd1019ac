/*
 * The main verification editor. It builds three child editors (info, ID card and assigned tools)
 * and registers each with the base class. GetUpdate combines the info editor's verification with
 * the tool ids the assigned-tools editor marks for issue and return, and hands a
 * VerificationGuiUpdater to the callback. A delete builds an update with Delete set and empty id
 * arrays. Restore is rejected. New items are created at the root location.
 */
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;


using System;
using ToolControlOperations.EventLog;


namespace ToolControlGUI.MasterTools.Verifications
{
    //-------------------------------------------
    //
    //    VerificationsMainEditorVM Class
    //
    //-------------------------------------------

    public class VerificationsMainEditorVM : AbstractMainEditorVM
    {
        
        public VerificationsMainEditorVM(IDisplayManagerInfo info) : base(info, 0, true)
        {
            InfoEditor = new VerificationInfoEditorVM(info);
            AddChildEditor(InfoEditor);

            IdCard = new VerificationIdCardVM(info);
            AddChildEditor(IdCard);

            ToolsAssignedEditor = new VerificationMasterToolsAssignedVM(info);
            AddChildEditor(ToolsAssignedEditor);

        }

        




        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            // The tool id arrays are null when the assigned-tools editor has no toggles.
            var update = new WcfVerificationUpdate
            {
                Verification = InfoEditor.GetUpdate(),
                Delete = false,

                MasterToolIdsForIssue = ToolsAssignedEditor.GetMasterToolsForIssue(),
                MasterToolIdsForReturn = ToolsAssignedEditor.GetMasterToolsForReturn()
            };
            callback.Invoke(new VerificationGuiUpdater(update, InfoEditor.NewImageFilePath));
        }

        /// <summary>
        /// Uses the same MasterToolsEditDelete permission that gates the tool toggles. Null
        /// permissions deny.
        /// </summary>
        public override bool CanAddRemoveSelectedItem() { return mPermissions != null && mPermissions[(int)Permissions.MasterToolsEditDelete]; }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            // Restore throws, so every update built below is a delete.
            if (restore)
            { throw new NotSupportedException("Does not support restore"); }

            return new VerificationGuiUpdater(new WcfVerificationUpdate
            {
                Verification = InfoEditor.GetUpdate(),
                Delete = !restore,

                MasterToolIdsForIssue = new int[] { },
                MasterToolIdsForReturn = new int[] { },
            }, null);
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection) { return EventLog.ROOT_LOCATION_ID; }



        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            // New verifications are placed at the root location, and success is reported at once.
            CreateNewItem(EventLog.ROOT_LOCATION_ID);
            OnCreateNewResult.Invoke(true);
        }




        public VerificationInfoEditorVM InfoEditor { get; }
        public VerificationMasterToolsAssignedVM ToolsAssignedEditor { get; }
        public VerificationIdCardVM IdCard { get; }
    }
}
