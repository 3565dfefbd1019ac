namespace ToolControlDevice.Hardware.Toolbox
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using ToolControlDatabase;
    using ToolControlDevice.Hardware.DrawerState;
    using ToolControlDevice.StateManagers;
    using ToolControlGUI;
    using ToolControlGUI.Shared;
    using ToolControlGUI.Tools;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Wcf;

    /// <summary>
    /// Used to accept an entire drawer. These items are all gotten by the selection made by the user.
    /// So all tools are just accepted by this drawer, whether issued or not.
    /// </summary>
    public class AuditDrawerConfirm : AbstractAuditConfirm 
    {
        /// <summary>
        /// Startup.
        /// </summary>
        /// <param name="mediator">Operations hub</param>
        /// <param name="returnConfirmedEvents">How to return the events generated</param>
        public AuditDrawerConfirm(IMediator mediator, Action<List<WcfEventLog>> returnConfirmedEvents) : base(mediator, returnConfirmedEvents)
        {

        }

        /// <summary>
        /// A drawer changed
        /// </summary>
        /// <param name="drawerData">Which drawer and open or closed status</param>
        /// <param name="audit">The audit details</param>
        public override void OnDrawerStateChanged(DrawerStateChangeData drawerData, WcfAuditType audit)
        {
            // The audit is stored on every state change so OnConfirmed can log against it later.
            // Only an opening shows the overlay.
            mAudit = audit;

            if (drawerData.IsOpen)
            {
                var functions = new List<IGenericUserFunction>();

                List<Tuple<int, WcfRoi>> items = GetToolsToConfirm(drawerData.DrawerNumber, audit);
                // The sound depends on the audit's tool type; ALL plays no sound. ALERTED and
                // STATUSED share the status sound.
                switch (audit.ToolType)
                {
                    case AuditToolTypes.ISSUED:
                        mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VerifyIssuedToolsInDrawer));
                        break;
                    case AuditToolTypes.MAINTENANCED:
                        mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VerifyToolsWithMaintenances));
                        break;
                    case AuditToolTypes.ALERTED:
                        mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VerifyToolsWithStatus));
                        break;
                    case AuditToolTypes.STATUSED:
                        mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VerifyToolsWithStatus));
                        break;
                }
                // Both buttons confirm the whole drawer at once. Confirm logs DrawerConfirmed and
                // Exception logs DrawerDeclined.
                functions.Add(new GenericUserCommandVM (ToolControlSystem.LocalizedText.GUIStrings.Confirm, ToolControlSystem.LocalizedText.GUIStrings.Confirm, (Brush)Application.Current.FindResource("StdOkayBrush"), () => OnConfirmed(new ConfirmationData() { Confirmed = true, Drawer = drawerData.DrawerNumber }), mMediator, ToolControlSystem.Enums.ConditionLocations.AUDIT_CONFIRM_CONFIRM_CAPTION));
                functions.Add(new GenericUserCommandVM(ToolControlSystem.LocalizedText.GUIStrings.Exception, ToolControlSystem.LocalizedText.GUIStrings.Exception, (Brush)Application.Current.FindResource("StdAlertBrush"), () => OnConfirmed(new ConfirmationData() { Confirmed = false, Drawer = drawerData.DrawerNumber }), mMediator, ToolControlSystem.Enums.ConditionLocations.AUDIT_CONFIRM_CONFIRM_CAPTION));

                // Only the ROIs are highlighted; the tool ids in Item1 are not used by the
                // drawer-level confirm.
                // The audit's instructions are shown as the message details. CustomText.ToString()
                // throws if the audit has no custom text set.
                mToolLocator = new ToolLocatorVM(
                    mMediator,
                    items.Select(x=>x.Item2).ToList(),
                    drawerData.DrawerNumber,
                    mMediator.Device.SerialNumber,
                    String.Format("{0}: {1} {2}", ToolControlSystem.LocalizedText.GUIStrings.Issued, ToolControlSystem.LocalizedText.GUIStrings.Drawer,drawerData.DrawerNumber),
                    true,
                    true,
                    mAudit.CustomText.ToString(),
                    functions);
               
                //Push our overlay
                mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(mToolLocator); 

            }
        }

        public override void OnConfirmed(ConfirmationData data)
        {
            if (data.Confirmed)
            {
                // Each decision sends a single-entry event list to the callback right away.
                mCallback.Invoke(new List<WcfEventLog>() { ToolControlOperations.EventLog.Events.Device.AuditLogBuilder.DrawerConfirmed(mMediator.EventInfo, data.Drawer, mAudit) });

            }
            else
            {
                mCallback.Invoke(new List<WcfEventLog>() { ToolControlOperations.EventLog.Events.Device.AuditLogBuilder.DrawerDeclined(mMediator.EventInfo, data.Drawer, mAudit) });
            }
            // The locator is cleared after the decision, so a later VerifyConfirmations call does
            // not mark the drawer as a bad scan.
            mToolLocator.HardCancel();
            mToolLocator = null;
        }

    }
}
