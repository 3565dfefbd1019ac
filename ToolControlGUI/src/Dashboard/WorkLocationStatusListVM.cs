/*
 * Status-list widget for work locations, plugged into the status-list base through overrides.
 * Device displays get an Issued Tools line above the work-locations title, while other displays
 * show the title alone. The base also receives true only for non-device displays. An item counts
 * as all good only when its alert, issued-from-device and managed-out-of-box counts are all zero.
 * Status rows and alerts are both scoped to CurrentLocationId, with alerts in the selected
 * language. Issued-tool details are fetched for the ObjectId of the selected status item.
 */
using System.Collections.Generic;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Dashboard
{
    public class WorkLocationStatusListVM : AbstractStatusListWidgetVM
    {
        public override bool ShowIssuedFromDeviceCount { get; } = true;
        public override string AlertIndicatorToolTip { get; } = GUIStrings.NumberOfWorkLocationsWithAlerts;
        public override string IssuedIndicatorToolTip { get; } = GUIStrings.NumberOfWorkLocationsWithIssuedTools;
        public WorkLocationStatusListVM(IDisplayManagerInfo info, int? currentLocationIdOverride) : base(info, currentLocationIdOverride,
            ConditionLocations.WorkLocationStatusListVM_ExecuteHotLink, !info.GuiType.IsDevice())
        {
            if (info.GuiType.IsDevice())
            {
                TitleText = GUIStrings.IssuedTools + "\n" + GUIStrings.WorkLocationsStatusTitle;
            }
            else
            {
                TitleText = GUIStrings.WorkLocationsStatusTitle;
            }
        }

        protected override bool IsItemAllGood(DashboardStatusDisplay statusDisplay)
        {
            return statusDisplay.AlertCount == 0 &&
                   statusDisplay.IssuedFromDevicesCount == 0 &&
                   statusDisplay.ManagedOutOfBoxCount == 0;
        }

        public override string TitleText { get; }

        protected override List<DashboardStatusDisplay> GetStatusList(IssuedToolTempDb issuedToolTemp)
        {
            return issuedToolTemp.GetWorkLocationStatusList(CurrentLocationId);
        }

        protected override List<AlertDisplay> GetAlertDisplayList(ToolStatusDb statusDb)
        {
            return statusDb.GetStatusAlertDisplayListForWorkLocations(CurrentLocationId, mInfo.SelectedLanguage);
        }

        /// <summary>
        /// SelectedStatusItem is read without a null check, so this is only valid while a status
        /// item is selected.
        /// </summary>
        protected override List<DashboardIssuedToolDisplay> GetDashboardIssuedTools(IssuedToolDb issuedToolDb)
        {
            return issuedToolDb.GetDashboardIssuedToolsForWorkLocation(SelectedStatusItem.ObjectId);
        }
    }
}
