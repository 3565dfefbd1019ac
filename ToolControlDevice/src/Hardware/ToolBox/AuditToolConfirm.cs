/*
 * Runs an audit in which the user confirms or declines each tool in an opened drawer, one tool at
 * a time. Opening a drawer loads that drawer's tools that match the audit's tool type into a
 * queue. ShowLocatorWindow takes the next tool and shows it in a locator overlay with Confirm and
 * Exception buttons. Each press reaches OnConfirmed, which logs an event, closes the overlay, and
 * either shows the next tool or hands all collected events to the callback. mDrawer, mCurrentTool
 * and mRoiQueue carry state between these calls, so OnConfirmed only works after ShowLocatorWindow
 * has set the current tool.
 */
namespace ToolControlDevice.Hardware.Toolbox
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Media;
    using Common;
    using ToolControlDatabase;
    using ToolControlDatabase.DisplayClasses;
    using ToolControlDatabase.Update;
    using ToolControlDevice.Hardware.DrawerState;
    using ToolControlDevice.StateManagers;
    using ToolControlGUI;
    using ToolControlGUI.Shared;
    using ToolControlGUI.Tools;
    using ToolControlSystem;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Wcf;
    using ToolControlDevice.OverlayControls;

    /// <summary>
    /// Process is used to run an audit where the user must approve each tool
    /// </summary>
    public class AuditToolConfirm : AbstractAuditConfirm
    {
        /// <summary>
        /// Tool list supplied by the caller and searched by id. Every queued tool id must be
        /// present here, because the current tool's details are read without a null check.
        /// </summary>
        private ObservableCollectionRange<ToolDisplay> mTools;
        /// <summary>
        /// Events accumulate over every tool of one drawer and are handed over together when the
        /// queue empties.
        /// </summary>
        private List<WcfEventLog> mEventLogs = new List<WcfEventLog>();
        /// <summary>
        /// Item1 is the tool id and Item2 is its ROI. The queue is rebuilt each time a drawer
        /// opens.
        /// </summary>
        private Queue<Tuple<int, WcfRoi>> mRoiQueue;
        /// <summary>
        /// Set by ShowLocatorWindow and read by OnConfirmed for the event and the location lookups.
        /// </summary>
        private ToolDisplay mCurrentTool;
        /// <summary>
        /// Drawer number captured on open. Both buttons report it, and it labels the overlay.
        /// </summary>
        private int mDrawer;

        /// <summary>
        /// Startup.
        /// </summary>
        /// <param name="mediator">Operations hub</param>
        /// <param name="returnConfirmedEvents">How to return the events generated</param>
        /// <param name="tools">The parent tools that this audit is for</param>
        public AuditToolConfirm(IMediator mediator, Action<List<WcfEventLog>> returnConfirmedEvents, ObservableCollectionRange<ToolDisplay> tools)
            : base(mediator, returnConfirmedEvents)
        {
            // The collection is kept by reference, so later changes made by its owner are seen in
            // the lookups.
            mTools = tools;
        }

        /// <summary>
        /// A drawer changed
        /// </summary>
        /// <param name="drawerData">Which drawer and open or closed status</param>
        /// <param name="audit">The audit details</param>
        public override void OnDrawerStateChanged(DrawerStateChangeData drawerData, WcfAuditType audit)
        {
            // The audit is stored even when a drawer closes, but only an opening starts work.
            mAudit = audit;

            if (drawerData.IsOpen)
            {
                mDrawer = drawerData.DrawerNumber;
                // For an ALL audit the list is empty, so the audit ends at once.
                mRoiQueue = new Queue<Tuple<int, WcfRoi>>(GetToolsToConfirm(drawerData.DrawerNumber,audit));
                // Nothing to confirm is reported as null rather than as an empty list.
                if (mRoiQueue != null && mRoiQueue.Count > 0)
                    ShowLocatorWindow();
                else
                    mCallback(null);
            }
        }

        /// <summary>
        /// Each call consumes one queue entry, so callers must check that the queue is not empty
        /// first, or Dequeue throws.
        /// </summary>
        private void ShowLocatorWindow()
        {
            // ALL has no case here, so no sound plays for it.
            switch (mAudit.ToolType)
            {
                case AuditToolTypes.ISSUED:
                    mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VerifyIssuedTool));
                    break;
                case AuditToolTypes.MAINTENANCED:
                    mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VerifyToolMaintenance));
                    break;
                case AuditToolTypes.ALERTED:
                case AuditToolTypes.STATUSED:
                    mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.VerifyToolStatus));
                    break;
            }

            var functions = new List<IGenericUserFunction>();
            var roiTuple = mRoiQueue.Dequeue();

            List<WcfRoi> rois = new List<WcfRoi>() { roiTuple.Item2 };
            mCurrentTool = mTools.Where(t=>t.Id == roiTuple.Item1).FirstOrDefault();
            // Details shown: the tool description and the issued description, plus a status line
            // only when one exists.
            StringBuilder moreInfo = new StringBuilder(mCurrentTool.ToolDescriptionString);
            moreInfo.Append(Environment.NewLine);
            moreInfo.Append(mCurrentTool.IssuedToolDescriptionString);
            if (!String.IsNullOrEmpty(mCurrentTool.StatusDescriptionString))
            {
                moreInfo.Append(Environment.NewLine);
                moreInfo.Append(mCurrentTool.StatusDescriptionString);
            }

            // Both buttons pass mDrawer; Confirm sends true and Exception sends false.
            functions.Add(new GenericUserCommandVM(ToolControlSystem.LocalizedText.GUIStrings.Confirm, ToolControlSystem.LocalizedText.GUIStrings.Confirm, (Brush)Application.Current.FindResource("StdOkayBrush"), () => OnConfirmed(new ConfirmationData() { Confirmed = true, Drawer = mDrawer }), mMediator, ToolControlSystem.Enums.ConditionLocations.AUDIT_TOOL_CONFIRM_CAPTION));
            functions.Add(new GenericUserCommandVM(ToolControlSystem.LocalizedText.GUIStrings.Exception, ToolControlSystem.LocalizedText.GUIStrings.Exception, (Brush)Application.Current.FindResource("StdAlertBrush"), () => OnConfirmed(new ConfirmationData() { Confirmed = false, Drawer = mDrawer }), mMediator, ToolControlSystem.Enums.ConditionLocations.AUDIT_TOOL_CONFIRM_CAPTION));


            // The audit's instructions and the tool's details are shown as the message details.
            mToolLocator = new ToolLocatorVM(
            mMediator,
            rois,
            mDrawer,
            mMediator.Device.SerialNumber,
            String.Format("{0}: {1} {2}", ToolControlSystem.LocalizedText.GUIStrings.Issued, ToolControlSystem.LocalizedText.GUIStrings.Drawer, mDrawer),
            true,
            true,
            mAudit.CustomText.ToString() + Environment.NewLine + moreInfo,
            functions);

            //Push our overlay
            mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(mToolLocator);

            
        }

        /// <summary>
        /// Records the answer for the tool currently shown, then advances the queue or finishes the
        /// audit.
        /// </summary>
        public override void OnConfirmed(ConfirmationData data)
        {
            //Get the tool
            int thisLocId;
            int? thisEmpId = null;

            // Looks the tool up again by id to read its current issue; First throws if the tool
            // has left mTools since it was shown.
            ToolDisplay tool = mTools.First(x => x.Id == mCurrentTool.Id);
            ToolControlSystem.DisplayClasses.IssuedToolDisplay issue = tool.IssuedTool;

            // Only the lookups need the database; the connection is disposed before the events are
            // built.
            using (var connection = DalFactory.GetDbConnection(mMediator.DbConnectionString))
            {
                connection.Open();
                LocationDb locDb = new LocationDb(connection);

                //Drawer Location - always needs to be logged
                thisLocId = locDb.GetParentLocation(mCurrentTool.HomeLocation.Id).Id;

                //The id of the source location
                if (issue?.Location != null)
                    thisEmpId = locDb.GetParentLocation(issue.Location.Id).Id;
            }

            // Both branches pass the same arguments and differ only in the event type.
            if (data.Confirmed)
            {
                // When the tool is not issued, issue is null, so the employee, issue location,
                // parent location, generic location and work order are all passed as null.
                mEventLogs.Add(ToolControlOperations.EventLog.Events.Device.AuditLogBuilder.ToolConfirmed(mMediator.EventInfo, mCurrentTool.Id, mCurrentTool.HomeLocation.Id, thisLocId, issue?.Employee.Id, issue?.Location?.Id, thisEmpId, issue?.LocationGeneric?.Id, issue?.IssuedTool.WorkOrder, data.Drawer, mAudit));
            }
            else
            {
                mEventLogs.Add(ToolControlOperations.EventLog.Events.Device.AuditLogBuilder.ToolDeclined(mMediator.EventInfo, mCurrentTool.Id, mCurrentTool.HomeLocation.Id, thisLocId, issue?.Employee.Id, issue?.Location?.Id, thisEmpId, issue?.LocationGeneric?.Id, issue?.IssuedTool.WorkOrder, data.Drawer, mAudit));
            }


            // The current overlay is closed before the next one is pushed, so only one locator is
            // open at a time.
            mToolLocator.HardCancel();
            mToolLocator = null;
            // For example, with three queued tools, two presses show the next tool and the third
            // press ends the audit.
            if (mRoiQueue.Count > 0)
            {
                ShowLocatorWindow();
            }
            else
            {
                // The callback receives every event from this drawer at once.
                mCallback(mEventLogs);
                // A new list is made instead of clearing the old one, so the list handed to the
                // callback is not emptied afterwards.
                mEventLogs = new List<WcfEventLog>();
            }
        }
    }
}
