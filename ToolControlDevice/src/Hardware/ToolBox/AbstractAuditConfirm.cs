namespace ToolControlDevice.Hardware.Toolbox
{
    using System.Collections.Generic;
    using System.Linq;
    using ToolControlDatabase;
    using ToolControlDatabase.Update;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Wcf;
    using ToolControlDevice.Hardware.DrawerState;
    using ToolControlGUI.Shared;
    using ToolControlGUI.Tools;
    using ToolControlDevice.StateManagers;
    using System;
    using ToolControlDevice.OverlayControls;

    /// <summary>
    /// Base class for running an Audit Confirmation.
    /// </summary>
    public abstract class AbstractAuditConfirm : IAuditConfirmation
    {
        protected IMediator mMediator;
        protected Action<List<WcfEventLog>> mCallback;
        protected ToolLocatorVM mToolLocator;
        protected WcfAuditType mAudit;

        /// <summary>
        /// Startup.
        /// </summary>
        /// <param name="mediator">Operations hub</param>
        /// <param name="returnConfirmedEvents">How to return the events generated</param>
        public AbstractAuditConfirm(IMediator mediator, Action<List<WcfEventLog>> returnConfirmedEvents)
        {
            mMediator = mediator;
            mCallback = returnConfirmedEvents;
        }

        public abstract void OnConfirmed(ConfirmationData data);

        /// <summary>
        /// A drawer changed
        /// </summary>
        /// <param name="drawerData">Which drawer and open or closed status</param>
        /// <param name="audit">The audit details</param>
        public abstract void OnDrawerStateChanged(DrawerStateChangeData drawerData, WcfAuditType audit);

        /// <summary>
        /// Returns (id, ROI) pairs for the drawer filtered by the audit's tool type. ALL returns an
        /// empty list. An unknown type throws.
        /// </summary>
        protected List<Tuple<int, WcfRoi>> GetToolsToConfirm(int drawer, WcfAuditType audit)
        {

            using (var connection = DalFactory.GetDbConnection(mMediator.DbConnectionString))
            {
                connection.Open();
                switch (audit.ToolType)
                {
                    case AuditToolTypes.ALL:
                        return new List<Tuple<int, WcfRoi>>();
                    case AuditToolTypes.ISSUED:
                        return new RoiDb(connection).GetListIssuedForDrawer(drawer);
                    case AuditToolTypes.MAINTENANCED:
                        // Maintenance and status audits are narrowed to the type ids linked to
                        // this audit id.
                        List<int> maintTypeIds = new AuditTypeDb(connection).GetMaintenanceTypeIdsForAuditTypeId(audit.Id);
                        return new RoiDb(connection).GetListMaintenancedForDrawer(drawer, maintTypeIds.ToArray());
                    case AuditToolTypes.ALERTED:
                        return new RoiDb(connection).GetListAlertedForDrawer(drawer);
                    case AuditToolTypes.STATUSED:
                        List<int> statusTypeIds = new AuditTypeDb(connection).GetStatusTypeIdsForAuditTypeId(audit.Id);
                        return new RoiDb(connection).GetListStatusedForDrawer(drawer, statusTypeIds.ToArray());

                    default:
                        throw new NotImplementedException("ToolType " + audit.ToolType + " not implemented");
                }
            }
        }

        /// <summary>
        /// Check to see if the last drawer closure was a successful audit.
        /// If no, kill the overlay, mark the drawer as not good in the hardware monitor, and return.
        /// </summary>
        /// <param name="drawer">Drawer to check</param>
        /// <param name="hardwareMonitor">Hardware Monitor</param>
        public virtual void VerifyConfirmations(int drawer, DrawerStateMonitor hardwareMonitor)
        {
            // A locator still open when this is called means the user never confirmed or declined
            // before the drawer closed. The drawer is then marked as a bad scan.
            if (mToolLocator != null)
            {

                
                mToolLocator.HardCancel();
                mToolLocator = null;
                // Drawer numbers are 1-based, so drawer 1 maps to DrawerStates[0].
                hardwareMonitor.DrawerStates[drawer - 1].IsGoodScan = false;
                hardwareMonitor.DrawerStates[drawer - 1].Refresh();
            }
        }
    }
}
