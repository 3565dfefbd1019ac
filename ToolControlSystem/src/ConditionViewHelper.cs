using ToolControlSystem.Enums;

namespace ToolControlSystem
{
    /// <summary>
    /// Rebuilds condition indicator flags from separate status booleans.
    /// </summary>
    public static class ConditionViewHelper
    {
        /// <summary>
        /// Sometimes, web status place holders for conditions are not sent to the client even if
        /// the real status matches the client's filter. This method can attempt to derive the desired
        /// place holder view type to replace the missing info.
        /// </summary>
        /// <returns>Real status place holders that are missing valid object references</returns>
        public static ConditionViewTypes UpdateConditionView(bool isStatusAlerted = false, bool isManagedOutOfBox = false,
            bool isIssuedReturnable = false, bool isIssuedNonReturnable = false, bool isMaintenanceAlerted = false,
            bool isMaintenanceWarned = false, bool isWaitingForCourier = false, bool isWaitingForEmployee = false,
            bool isInTransit = false)
        {
            var result = ConditionViewTypes.NoCondition;

            if (isWaitingForCourier) result |= ConditionViewTypes.WaitingForCourier;
            if (isWaitingForEmployee) result |= ConditionViewTypes.WaitingForEmployee;
            if (isInTransit) result |= ConditionViewTypes.InTransit;

            // A managed-out-of-box tool never gets the regular indicators. Its issue and alert
            // states collapse into IndicatorMgdOut, and its maintenance states collapse into
            // IndicatorMgdOut_Maint.
            if (!isManagedOutOfBox)
            {
                // Issued indicators are suppressed while any courier, employee or transit wait
                // flag is set, so only the wait flag shows. Maintenance and alert flags combine
                // freely.
                if (isIssuedNonReturnable && !(isWaitingForCourier || isWaitingForEmployee || isInTransit)) result |= ConditionViewTypes.IndicatorIssuedConsumable;
                if (isMaintenanceWarned) result |= ConditionViewTypes.IndicatorMaintenanceWarned;
                if (isIssuedReturnable && !(isWaitingForCourier || isWaitingForEmployee || isInTransit)) result |= ConditionViewTypes.IndicatorIssued;
                if (isMaintenanceAlerted) result |= ConditionViewTypes.IndicatorMaintenanceAlert;
                if (isStatusAlerted) result |= ConditionViewTypes.IndicatorAlert;
            }
            else if (isManagedOutOfBox)
            {
                if (isIssuedReturnable | isIssuedNonReturnable | isStatusAlerted) result |= ConditionViewTypes.IndicatorMgdOut;
                if (isMaintenanceAlerted | isMaintenanceWarned) result |= ConditionViewTypes.IndicatorMgdOut_Maint;
            }

            return result;
        }
    }
}
