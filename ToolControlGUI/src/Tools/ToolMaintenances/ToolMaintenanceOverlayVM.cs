/*
 * Overlay for one tool maintenance entry, built on the standard device overlay base with the
 * maintenance type as its subject. The maintenance-now command and Finish are both gated on
 * CanEditInfo, which the constructor sets to true. Finish only closes and keeps the in-memory
 * changes on the ToolMaintenanceDisplay, while Cancel reloads the stored record from the database
 * and restores the display to it before closing.
 */
using System.Windows.Input;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.ToolMaintenances
{
    public class ToolMaintenanceOverlayVM : AbstractStandardDeviceOverlayVM
    {
        /// <summary>
        /// Set on the first maintenance-now request and never cleared, so MaintenanceNow runs at
        /// most once per overlay.
        /// </summary>
        private bool mMaintenancePending;
        private bool mCanEditInfo;

        public ToolMaintenanceDisplay ToolMaintenance { get; set; }
        public bool CanEditInfo
        {
            get { return mCanEditInfo; }
            set
            {
                if (mCanEditInfo != value)
                {
                    mCanEditInfo = value;
                    OnPropertyChanged(nameof(CanEditInfo));
                }
            }
        }
        public ICommand MaintenanceNowCommand { get; }

        /// <summary>
        /// toolMaintenance is dereferenced for the base call, so it must not be null.
        /// </summary>
        public ToolMaintenanceOverlayVM(
            IDisplayManagerInfo info,
            ToolMaintenanceDisplay toolMaintenance
        ) : base(
            toolMaintenance.MaintenanceType,
            info
        )
        {
            ToolMaintenance = toolMaintenance;
            CanEditInfo = true;

            MaintenanceNowCommand = new AdvancedCommand(
                info.ErrorHandlerFactory,
                ConditionLocations.ToolMaintenanceOverlay_MaintenanceNow,
                HandlerType.DisplayOverlay_Background
            )
            {
                CanExecuteDelegate = x => CanEditInfo,
                ExecuteDelegate = x => MaintenanceNowCommandExecute()
            };
        }

        protected override bool FinishCommandCanExecute()
        {
            return CanEditInfo;
        }

        protected override void FinishCommandExecute()
        {
            OnFinished();
        }

        protected override void CancelCommandExecute()
        {
            // A fresh connection fetches the stored row by tool id and master maintenance id;
            // Restore puts that row back onto the display, discarding unsaved edits.
            using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                ToolMaintenance.Restore(
                    new WcfToolMaintenanceGetter(conn)
                        .GetByToolIdAndMasterMaintenanceId(
                            ToolMaintenance.ToolMaintenance.ToolId,
                            ToolMaintenance.ToolMaintenance.MasterMaintenanceId
                        )
                );
            }
            // Closing comes only after the restore, so an exception during the reload leaves the
            // overlay open.
            OnFinished();
        }

        private void MaintenanceNowCommandExecute()
        {
            if (!mMaintenancePending)
            {
                mMaintenancePending = true;
                ToolMaintenance.MaintenanceNow();
            }
        }

        protected override void OnFinished()
        {
            base.OnFinished();
        }
    }
}
