/*
 * Holds one alert row for a tool as read-only values: its status, device location, optional
 * employee and set time. It formats them into a two-line Details text and builds the jump links
 * that a hot-link menu offers for the alert. Every value is set once in the constructor, so
 * Details and the options always come from the same snapshot.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlDatabase.DisplayClasses
{
    public class AlertDisplay : IHotLinkListProvider
    {
        /// <summary>
        /// Only SetTimeLocal reads this value, and it converts it for display.
        /// </summary>
        private readonly DateTime mSetTime;

        public AlertDisplay(int toolId, string partNumber, int statusId, string statusName,
            int deviceLocationId, string deviceName, int? employeeId, string employeeName, DateTime setTime,
            bool locationIdIsNotDeviceLocation)
        {
            mToolId = toolId;
            PartNumber = partNumber;
            StatusId = statusId;
            StatusName = statusName;
            DeviceLocationId = deviceLocationId;
            DeviceLocationName = deviceName;
            mEmployeeId = employeeId;
            EmployeeName = employeeName;
            mSetTime = setTime;
            mLocationIdIsNotDeviceLocation = locationIdIsNotDeviceLocation;
        }

        public string DeviceLocationName { get; }

        public string EmployeeName { get; }

        public string PartNumber { get; }

        public int StatusId { get; }

        public int DeviceLocationId { get; }

        public string Details
        {
            get
            {
                // For example, status "Overdue", part "A-1" and device "Crib 2" give "Overdue: A-1
                // (Crib 2)", then a newline, then the employee name and the local set time. A null
                // name prints as empty text.
                return $"{StatusName}: {PartNumber} ({DeviceLocationName})\n{EmployeeName} @ {SetTimeLocal}";
            }
        }

        /// <summary>
        /// DateTime.ToLocalTime treats an Unspecified kind as UTC and leaves a Local kind
        /// unchanged, so an untagged stored time is shifted as if it were UTC.
        /// </summary>
        public DateTime SetTimeLocal => mSetTime.ToLocalTime();

        public string StatusName { get; }


        private readonly int mToolId;
        private readonly int? mEmployeeId;
        private readonly bool mLocationIdIsNotDeviceLocation;

        /// <summary>
        /// On single selection, links to the tool, the device location and (when an id is present)
        /// the employee go ahead of the shared tool links. The final grouping keeps the first
        /// option for each key, in order.
        /// </summary>
        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            List<HotLinkOption> hotLinkOptions = new List<HotLinkOption>();

            if (isSingleSelection)
            {
                hotLinkOptions.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool, mToolId, -1, -1, -1));
                hotLinkOptions.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Location,
                    DeviceLocationId, DeviceLocationId, -1, -1));
                // A null employee id adds no employee link rather than one with a placeholder id.
                if (mEmployeeId.HasValue)
                {
                    hotLinkOptions.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Employee, mEmployeeId.Value, -1,
                        -1, -1));
                }
            }
            // Without single selection, only tool options for mToolId are added, so the result
            // holds tool links alone.
            hotLinkOptions.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool, mToolId, -1, StatusId, -1));
            hotLinkOptions.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool, mToolId, -1, -1, -1));
            hotLinkOptions.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool, mToolId, -1, -1, -1));
            hotLinkOptions.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool, mToolId, -1, -1, -1));

            hotLinkOptions.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool, mToolId, -1, -1, -1));

            // Menu groups the hot link enum no longer tells apart give identical options; each is kept once.

            hotLinkOptions = hotLinkOptions.GroupBy(o => (o.GroupMenuType, o.ObjectType, o.Id, o.SubId)).Select(g => g.First()).ToList();

            return hotLinkOptions;
        }
    }
}
