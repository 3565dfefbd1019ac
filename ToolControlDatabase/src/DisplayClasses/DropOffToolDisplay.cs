/*
 * Extends the tool display for the drop-off flow. The constructor builds a multi-line tool
 * description from the master description and the non-empty identifier fields. The class then
 * supplies drop-off text: when and from where an issued tool came, which door it sits behind, and
 * which statuses the user changed. It can also undo unprotected status changes.
 * UpdateConditionViewCondition maps the in-transit and waiting process statuses straight to their
 * own condition views; any other status falls back to the alert and managed-out-of-box check.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.DisplayClasses
{
    public class DropOffToolDisplay : ToolDisplay, IDropOffToolDisplay
    {
        /// <summary>
        /// The door number shown by LocationInfo; null means no door line is shown.
        /// </summary>
        private readonly int? mCompartment;

        public DropOffToolDisplay(
            WcfTool tool,
            WcfMasterTool masterTool,
            WcfLocation homeLocation,
            string homeLocationPath,
            IEnumerable<ToolStatusDisplay> toolStatuses,
            StatusTypeSupportedDevices toolType,
            ToolDisplayCache toolDisplayCache,
            IssuedToolDisplay issuedToolDisplay = null,
            WcfUnit issueUnit = null,
            IEnumerable<ToolMaintenanceDisplay> toolMaintenances = null,
            string kitParent = null,
            WcfPocket pocket = null,
            int? compartment = null)
            : base(tool, masterTool, homeLocation, homeLocationPath, toolStatuses, toolType, toolDisplayCache, issuedToolDisplay, issueUnit, toolMaintenances, kitParent, pocket)
        {
            mCompartment = compartment;

            // Each extra field goes on its own line. For example, serial "A12" adds a second line
            // with the localized serial abbreviation, ": " and "A12".
            StringBuilder sb = new StringBuilder(masterTool.Description);
            if (false == string.IsNullOrEmpty(tool.SerialNumber))
                sb.Append("\n" + ToolControlSystem.LocalizedText.GUIStrings.SerialNumberAbbreviation + ": " + tool.SerialNumber);
            if (false == string.IsNullOrEmpty(tool.CustomerID))
                sb.Append("\n" + ToolControlSystem.LocalizedText.GUIStrings.CustomerIdAbbreviation + ": " + tool.CustomerID);
            // A user-defined field is appended only when the tool has a value and the cache has a
            // title for that slot, so an untitled field never shows.
            if (false == string.IsNullOrEmpty(tool.User01) && false == string.IsNullOrEmpty(toolDisplayCache.UserDefinedFieldTitle01))
                sb.Append("\n" + toolDisplayCache.UserDefinedFieldTitle01 + ": " + tool.User01);
            if (false == string.IsNullOrEmpty(tool.User02) && false == string.IsNullOrEmpty(toolDisplayCache.UserDefinedFieldTitle02))
                sb.Append("\n" + toolDisplayCache.UserDefinedFieldTitle02 + ": " + tool.User02);
            mToolDescriptionString = sb.ToString();
        }

        public override string IssuedToolDescriptionString
        {
            get
            {
                if (IsIssued)
                {
                    // The text is computed once on the first read while the tool is issued and
                    // then reused. If IssuedTool is missing, the cached empty string stays until
                    // the field is reset elsewhere.
                    if (null == mIssuedToolDescriptionString)
                    {
                        if (null == IssuedTool)
                        {
                            mIssuedToolDescriptionString = string.Empty;
                        }
                        else
                        {
                            var time = IssuedTool.IssuedTime.ToLocalTime();
                            // When the process status is WaitingForEmployee, the source shown is
                            // the employee's name. Otherwise it is the root of the home location
                            // path, including when there is no process status.
                            var from = ToolProcessStatus?.StatusType.Id == (int) ToolStatuses.WaitingForEmployee
                                ? IssuedTool.Employee.DisplayName
                                : HomeLocationPathRoot;

                            // Gives the source, local short date and local short time separated by
                            // spaces.
                            mIssuedToolDescriptionString = from + " " + time.ToShortDateString() + " " + time.ToShortTimeString();
                        }
                    }

                    return mIssuedToolDescriptionString;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// With compartment 3 this yields the localized door label followed by ": 3"; without a
        /// compartment it is null.
        /// </summary>
        public override string LocationInfo => mCompartment.HasValue
            ? $"{ToolControlSystem.LocalizedText.GUIStrings.Door}: {mCompartment}"
            : null;

        /// <summary>
        /// Lists the display names of statuses that were changed and are active, leaving out
        /// InProcess. For example, two changed active statuses give "A, B".
        /// </summary>
        public string StatusChangesString => string.Join(", ", 
            ToolStatusesCollection
                .Where(ts => ts.IsChanged && ts.IsActive && ts.StatusType.Id != (int)ToolStatuses.InProcess)
                .Select(ts => ts.StatusType.DisplayName));

        public void UndoStatusChanges()
        {
            // Only statuses whose type is not protected are reverted; protected ones keep their
            // changes.
            foreach (var toolStatus in ToolStatusesCollection.Where(ts => ts.StatusType.Protected is false).ToList())
            {
                //Undo status effects on wcf in case they were only active in wcf
                //before being changed in the UI by DropOffViewModel.UpdateAlertedAndExpiringTools()
                //and DropOffViewModel.DropOffOkButtonCallback
                toolStatus.Undo();
            }
        }

        public int? InProcessId { get; set; }

        /// <summary>
        /// Falls back to -1 when there is no tool info.
        /// </summary>
        public int ItemId => ToolInfo?.ID ?? -1;

        protected override void UpdateConditionViewCondition()
        {
            // A null process status goes to the default branch.
            switch (ToolProcessStatus?.StatusType.Id)
            {
                //invalidate warning bar for returns
                case (int) ToolStatuses.InTransit:
                    ConditionViewCondition = ConditionViewTypes.InTransit;
                    break;
                case (int) ToolStatuses.WaitingForEmployee:
                    ConditionViewCondition = ConditionViewTypes.WaitingForEmployee;
                    break;
                case (int) ToolStatuses.WaitingForCourier:
                    ConditionViewCondition = ConditionViewTypes.WaitingForCourier;
                    break;
                default:
                    // With no special process status, the condition comes from whether a status is
                    // alerted and whether the tool is managed out of box.
                    ConditionViewCondition = ConditionViewHelper.UpdateConditionView(
                        IsStatusAlerted,
                        IsManagedOutOfBox);
                    break;
            }
        }
    }
}
