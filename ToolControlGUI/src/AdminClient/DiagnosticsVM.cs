/*
 * View model for the admin diagnostics screen. It offers one command that opens the diagnostics
 * overlay for service logs. That command is enabled only when the current employee has location
 * overview view permission at the event log root location. New items, deletion and restore from
 * the main editor base are not supported and throw NotSupportedException.
 */
using System;
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Update;
using ToolControlGUI.Diagnostics;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.AdminClient
{
    public class DiagnosticsVM : AbstractMainEditorVM
    {
        public DiagnosticsVM(IDisplayManagerInfo info) : base(info, 0, true)
        {
            bool serviceLogsCommandCanExecute;
            // The permission is checked once, at construction, on a connection that is disposed
            // right after. CanExecute reuses the stored result, so later permission changes are
            // not seen until a new view model is built.
            using (var db = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                db.Open();
                serviceLogsCommandCanExecute = new LocationTreeDb(db).PermissionCheck(
                    info.CurrentEmployee.Id, ToolControlOperations.EventLog.EventLog.ROOT_LOCATION_ID, Permissions.LocationOverviewView);
            }
            
            ServiceLogsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AdminDiagnostics_ServiceLogsCommand)
            {
                CanExecuteDelegate = x => serviceLogsCommandCanExecute,
                ExecuteDelegate = x => ServiceLogsCommandExecute()
            };
        }

        public ICommand ServiceLogsCommand { get; }

        private void ServiceLogsCommandExecute()
        {
            new DiagnosticsOverlayVM(Info, null).Launch();
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            throw new System.NotSupportedException();
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            throw new System.NotSupportedException();
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            // Diagnostics has nothing to save, so the callback always receives null.
            callback.Invoke(null);
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            throw new System.NotSupportedException();
        }
    }
}
