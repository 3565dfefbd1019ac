using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDevice.Hardware.DrawerState;
using ToolControlDevice.StateManagers;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// The toolbox's audit: each chosen audit type confirms drawer by drawer as the drawers are
    /// opened, a type auditing all tools a whole drawer at a time (AuditDrawerConfirm) and the
    /// others each of the tools they select (AuditToolConfirm). A drawer closed unconfirmed is
    /// marked a bad scan. Once every drawer has been opened and closed the auditors confirm with
    /// their badges, and the confirmations are saved.
    /// </summary>
    public class ToolboxAuditManager : AbstractAuditManager
    {
        private readonly AbstractDeviceStateManager mStateManager;
        private readonly List<Tuple<AuditScreenObject, IAuditConfirmation>> mConfirmations = new List<Tuple<AuditScreenObject, IAuditConfirmation>>();
        private readonly HashSet<int> mDrawersAudited = new HashSet<int>();
        private IToolboxHAL mHal;

        public ToolboxAuditManager(IMediator mediator, Action<bool> onAuditCompleted) : base(mediator, onAuditCompleted)
        {
            mStateManager = (AbstractDeviceStateManager)mediator.HardwareLayer;
        }

        protected override void BeginDeviceAudit(List<AuditScreenObject> audits)
        {
            foreach (AuditScreenObject audit in audits)
            {
                Action<List<WcfEventLog>> keepLogs = logs => audit.Eventlogs.AddRange(logs ?? new List<WcfEventLog>());
                IAuditConfirmation confirmation = audit.AuditType.ToolType == AuditToolTypes.ALL
                    ? (IAuditConfirmation)new AuditDrawerConfirm(mMediator, keepLogs)
                    : new AuditToolConfirm(mMediator, keepLogs, mStateManager.ToolListManager.Tools);
                mConfirmations.Add(Tuple.Create(audit, confirmation));
            }
            mHal = ((ToolboxHardware)mStateManager.HardwareInterface).HardwareLayer;
            mHal.DrawerStateChangeProvider.DrawerStateChangedEvent += OnDrawerStateChanged;
        }

        private void OnDrawerStateChanged(DrawerStateChangeData drawerData)
        {
            foreach (var confirmation in mConfirmations)
            {
                confirmation.Item2.OnDrawerStateChanged(drawerData, confirmation.Item1.AuditType);
                if (!drawerData.IsOpen)
                {
                    confirmation.Item2.VerifyConfirmations(drawerData.DrawerNumber, (DrawerStateMonitor)mStateManager.HardwareMonitor);
                }
            }
            if (!drawerData.IsOpen && mDrawersAudited.Add(drawerData.DrawerNumber)
                && mDrawersAudited.Count == mHal.CameraCalibrationDataSet[0].NumToolboxDrawers)
            {
                mHal.DrawerStateChangeProvider.DrawerStateChangedEvent -= OnDrawerStateChanged;
                ConfirmAudit();
            }
        }

        protected override void PostConfirmationCleanup()
        {
            mMediator.SaveEventLogsToDatabase(mConfirmations.SelectMany(c => c.Item1.Eventlogs).ToList());
            Close(true);
            mCallback?.Invoke(true);
        }

        protected override void CancelCommandExecute()
        {
            if (mHal != null)
            {
                mHal.DrawerStateChangeProvider.DrawerStateChangedEvent -= OnDrawerStateChanged;
            }
            base.CancelCommandExecute();
        }
    }
}
