using System;
using System.Windows;

using Common;

using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Shared;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlOperations.EventLog;


namespace ToolControlGUI.Locations.WorkLocations
{
    /// <summary>
    /// Checks if the scanned WorkOrder is valid.  If invalid reports the issue, logs it, and returns false
    /// </summary>
    internal static class WorkOrderValidator
    {
        /// <summary>
        /// A null scan or a scan source that is not accepted is rejected silently. Empty values are
        /// logged only, while values over 50 characters are logged and also shown to the user.
        /// </summary>
        internal static bool IsValidWorkOrderScan(this UserScanData scanData, IDisplayManagerInfo info)
        {
            if (!scanData?.ScanSource.IsValidWorkOrderWorkLocationScan() ?? true)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(scanData.ScanValue))
            {
                Log.Write(Log.Type.Critical, $"NULL or White Space scanned");
                return false;
            }

            if (scanData.ScanValue.Length > 50)
            {
                var ex = new ToolControlException(new ConditionInfo(
                    ConditionCodes.ValidationFailure,
                    ConditionLocations.Unknown,
                    $"{ToolControlSystem.LocalizedText.GUIStrings.WorkOrder}: {ToolControlSystem.LocalizedText.GUIStrings.ExceedsMaxLength}"));
                Log.Write(Log.Type.Critical, ex.LogInfo());

                new ErrorMessageOverlayVM(ex, info).Launch();

                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the scanners that read bar codes count (OneScan, BarCode, the Zebra scanner and
        /// those that type what they read, Keyboard); badge readers do not. Any other new source
        /// throws, so it must be classified here.
        /// </summary>
        internal static bool IsValidWorkOrderWorkLocationScan(this UserScanSources scanSource)
        {
            switch (scanSource)
            {
                case UserScanSources.OneScan:
                case UserScanSources.BarCode:
                case UserScanSources.Zebra:
                case UserScanSources.Keyboard:
                    return true;

                case UserScanSources.ValidatedDialog:
                case UserScanSources.KeyPad:
                case UserScanSources.RfIdeasBadgeReader:
                case UserScanSources.BadgeReaderSecondary:
                    return false;

                default: throw new NotImplementedException(scanSource.ToString());
            }
        }
    }
}
