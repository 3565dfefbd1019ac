/*
 * Says, for each pre-activation filter mode, whether the filter can be narrowed to the current
 * user: the no-filter and managed-out-of-box modes cannot, and the six other listed modes can.
 */
using System;

namespace ToolControlGUI.Tools.Filters
{
    public static class FilterInventoryPreActivateModesExtensions
    {
        public static bool IsCurrentUserFilterable(this FilterInventoryPreActivateModes mode)
        {
            switch (mode)
            {
                case FilterInventoryPreActivateModes.NoFilter:
                case FilterInventoryPreActivateModes.ManagedOutOfBox:
                    return false;

                case FilterInventoryPreActivateModes.Alerts:
                case FilterInventoryPreActivateModes.IssuedTools:
                case FilterInventoryPreActivateModes.IssuedConsumables:
                case FilterInventoryPreActivateModes.NeedsVerifyOrConfirm:
                case FilterInventoryPreActivateModes.ShowAllToolStatuses:
                case FilterInventoryPreActivateModes.ShowDeviceStatus:
                    return true;

                // A mode not listed in either group throws instead of defaulting, so any new enum
                // value must be added to one of the groups.
                default:
                    throw new NotImplementedException(mode.ToString());
            }
        }
    }
}
