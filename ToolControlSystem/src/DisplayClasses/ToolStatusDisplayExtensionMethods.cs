/*
 * Finds, adds and permission-checks tool status displays held in a collection. ActivateStatus uses
 * Get to look up a status by ID. A status already present is reactivated; otherwise a new one
 * stamped with the current UTC time is added and the change callback is invoked. RefreshCanClear
 * sets each status's CanClear flag from a permission array and the current employee.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.DisplayClasses
{
    public static class ToolStatusDisplayExtensionMethods
    {
        public static ToolStatusDisplay Get(this IEnumerable<ToolStatusDisplay> statuses, ToolStatuses statusType)
        {
            // Returns the first status whose ID matches, or null when none matches.
            return statuses.FirstOrDefault(ts => ts.ToolStatus.StatusID == (int)statusType);
        }

        public static ToolStatusDisplay ActivateStatus(this ICollection<ToolStatusDisplay> statuses, ToolStatuses statusType, int toolId,
            IEnumerable<WcfStatusType> statusTypes, Action<ToolStatusDisplay> statusChangeCallback, WcfEmployee emp = null, int? info = null,
            StatusLogReasons reason = StatusLogReasons.Normal)
        {
            var activeStatus = statuses.Get(statusType);
            if (activeStatus == null)
            {
                // First throws if statusTypes has no entry with this ID.
                var newActiveStatus = new ToolStatusDisplay(new WcfToolStatus
                {
                    DateApplied = DateTime.UtcNow,
                    EmployeeID = emp?.Id,
                    StatusID = (int)statusType,
                    ToolID = toolId,
                    Info = info
                }, statusTypes.First(st => st.Id == (int)statusType), emp, true, reason) {ToolStatusChange = statusChangeCallback};

                activeStatus = newActiveStatus;
                statuses.Add(activeStatus);

                // The callback runs only for newly created statuses, not for reactivated ones.
                statusChangeCallback.Invoke(activeStatus);
            }
            else
            {
                activeStatus.Reactivate();
            }
            return activeStatus;
        }

        public static void RefreshCanClear(this IEnumerable<ToolStatusDisplay> statuses, bool[] permissions, int? currentEmpId)
        {
            var isSupervisor = permissions?[1280] ?? false;
            foreach (var status in statuses)
            {
                // For example, a status type with Id 3 reads permissions[1154]; a null array
                // leaves CanClear false.
                var hasPermission = permissions?[1152 + status.StatusType.Id - 1] ?? false;
                status.CanClear = hasPermission && (isSupervisor || status.ToolStatus.EmployeeID == currentEmpId);
            }
        }
    }
}
