/*
 * Admin-screen wrapper that hosts a TrackingBagsEditorVM. With a single database connection, it
 * checks whether the current employee holds the TrackingBagsEdit permission and reads the service
 * parameters, then hands both to the inner editor. The generic main-editor operations for
 * selection, creation, update and delete/restore all throw NotSupportedException. All tracking bag
 * editing goes through EditorVM instead.
 */
using System;
using System.Data.Common;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.TrackingBags
{
    public class AdminTrackingBagsEditorVM : AbstractMainEditorVM
    {
        public TrackingBagsEditorVM EditorVM { get; }

        public AdminTrackingBagsEditorVM(IDisplayManagerInfo info)
            : base(info, 0, true)
        {
            const Permissions permission = Permissions.TrackingBagsEdit;

            bool canEdit;
            WcfServiceParameters serviceParameters;
            using (var con = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                con.Open();
                // The result sets the inner editor's CanEditInfo, which gates its Add and Delete
                // commands.
                canEdit = new LocationTreeDb(con).PermissionCheck(Info.CurrentEmployee.Id, permission);
                serviceParameters = new ServiceParametersDb(con).GetServiceParameters();
            }

            // Passing serviceParameters means the inner editor does not fetch them from the
            // service a second time.
            EditorVM = new TrackingBagsEditorVM(info, canEdit, serviceParameters);
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            throw new NotSupportedException();
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            throw new NotSupportedException();
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            throw new NotSupportedException();
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            throw new NotSupportedException();
        }
    }
}
