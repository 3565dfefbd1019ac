/*
 * Hosts the printer settings editor on an administration screen. The constructor checks in the
 * database whether the current employee holds the Printers permission, then builds a
 * PrintersEditorVM that shows the Zebra printers but not the generic ones and copies the child's
 * changed flag into this view model's IsChanged. While alive it reloads the printer names whenever
 * admin preferences are updated, and Dispose removes that subscription. GetUpdate returns the
 * edited printer list wrapped in an admin preferences updater.
 */
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Printer
{
    public class AdminPrintersEditorVM : AbstractMainEditorVM
    {
        public PrintersEditorVM PrintersEditorVM { get; }

        public AdminPrintersEditorVM(IDisplayManagerInfo info)
            : base(info, 0)
        {
            bool canEditInfo;
            // The connection is used only for the permission check and is disposed before the
            // child editor is built.
            using (var connection = ToolControlDatabase.DalFactory.GetDbConnection(info.DbConnectionString))
            {
                connection.Open();
                var locationTreeDb = new ToolControlDatabase.Update.LocationTreeDb(connection);
                canEditInfo = locationTreeDb.PermissionCheck(info.CurrentEmployee.Id, ToolControlSystem.Enums.Permissions.Printers);
            }

            PrintersEditorVM = new PrintersEditorVM(info, isChanged => IsChanged = isChanged, canEditInfo, true, false);

            Info.EventManager.GetEvent<AdminPreferencesUpdateEvent>().Subscribe(OnAdminPreferencesUpdate);
        }

        public override void Dispose()
        {
            Info.EventManager.GetEvent<AdminPreferencesUpdateEvent>().Unsubscribe(OnAdminPreferencesUpdate);
            base.Dispose();
        }

        /// <summary>
        /// Null preferences pass null, which makes RefreshDisplay fall back to the printers held in
        /// Info.
        /// </summary>
        private void OnAdminPreferencesUpdate(AdminPreferences preferences) => PrintersEditorVM.RefreshDisplay(preferences?.Printers);

        public override void ClearChanges() => PrintersEditorVM.RefreshDisplay();

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection) => throw new System.NotImplementedException();

        public override void CreateNewItem(System.Action<bool> OnCreateNewResult, int? previouslySelectedItemId) => throw new System.NotImplementedException();

        public override void GetUpdate(System.Action<IGuiUpdaterManager> callback) => callback(new AdminPreferencesGuiUpdater(PrintersEditorVM.GetPrinterUpdate()));

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore) => throw new System.NotImplementedException();
    }
}
