/*
 * Supplies the device-level data for a dashboard status list whose shared behavior lives in the
 * base class. Each override narrows one query to devices. The status rows and alerts are limited
 * to the current location, alert text uses the selected language, and the issued tools are those
 * of whichever device row is selected.
 */
using System.Collections.Generic;

using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;

using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Dashboard
{
    public class DeviceStatusListVM : AbstractStatusListWidgetVM
    {/****************************************************************************************************/
        public override string TitleText { get; } = GUIStrings.DeviceStatusTitle;

        /// <summary>Indicator for alerts.</summary>
        public override string AlertIndicatorToolTip { get; } = GUIStrings.NumberOfDevicesWithAlerts;

        /// <summary>Indicator for issued tools.</summary>
        public override string IssuedIndicatorToolTip { get; } = GUIStrings.NumberOfDevicesWithIssuedTools;

        public DeviceStatusListVM(IDisplayManagerInfo info, int? currentLocationIdOverride)
           : base(info, currentLocationIdOverride, ConditionLocations.DashboardStatusList_RefreshOrLoad, true)
        {
        }

        ///****************************************************************************************************/
        protected override bool IsItemAllGood(DashboardStatusDisplay statusDisplay)
        {
           return statusDisplay.AlertCount == 0
              && statusDisplay.IssuedFromDevicesCount == 0
              && statusDisplay.IssuedCount == 0
              && statusDisplay.ManagedOutOfBoxCount == 0;
        }

        /// <summary>
        /// This property has no setter, no initializer and no constructor assignment, so it always
        /// returns false.
        /// </summary>
        public override bool ShowIssuedFromDeviceCount { get; }
        protected override List<DashboardStatusDisplay> GetStatusList(IssuedToolTempDb issuedToolTemp)
        {
           return issuedToolTemp.GetDeviceStatusList(CurrentLocationId);
        }

        protected override List<AlertDisplay> GetAlertDisplayList(ToolStatusDb statusDb)
        {
           // Alert text is requested in the user's selected language, so changing the language
           // takes effect on the next load.
           return statusDb.GetStatusAlertDisplayList(CurrentLocationId, mInfo.SelectedLanguage);
        }

        /****************************************************************************************************/
        protected override List<DashboardIssuedToolDisplay> GetDashboardIssuedTools(IssuedToolDb issuedToolDb)
        {
           // This reads the selected row's ObjectId, so it relies on a status item being selected
           // when the base class calls it.
           return issuedToolDb.GetDashboardIssuedToolsForDevice(SelectedStatusItem.ObjectId);
        }
    }
}
