using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.DisplayClasses
{
    /// <summary>
    /// An issue of a tool as the screens show and edit it. IssuedTool holds the issue as stored;
    /// Employee, Location, LocationGeneric, WorkOrder and IssuedTime are the edited values, which
    /// the tool display compares with it and copies onto it when the change is sent.
    /// </summary>
    public class IssuedToolDisplay
    {
        public IssuedToolDisplay(WcfIssuedToolDisplay issuedTool)
            : this(issuedTool.IssuedTool, issuedTool.Employee, issuedTool.Location, issuedTool.SubLocation)
        {
        }

        public IssuedToolDisplay(WcfIssuedTool issuedTool, WcfEmployee employee, WcfLocation location, WcfLocationGeneric locationGeneric)
        {
            IssuedTool = issuedTool;
            Employee = employee;
            Location = location;
            LocationGeneric = locationGeneric;
            WorkOrder = issuedTool.WorkOrder;
            IssuedTime = issuedTool.IssuedTime;
        }

        public WcfIssuedTool IssuedTool { get; }

        public WcfEmployee Employee { get; private set; }

        public WcfLocation Location { get; private set; }

        public WcfLocationGeneric LocationGeneric { get; private set; }

        public string WorkOrder { get; private set; }

        /// <summary>
        /// In UTC, like the stored issue time.
        /// </summary>
        public DateTime IssuedTime { get; private set; }

        public void Update(WcfEmployee employee, DateTime issuedTime, WcfLocation location, WcfLocationGeneric locationGeneric, string workOrder)
        {
            Employee = employee;
            IssuedTime = issuedTime;
            Location = location;
            LocationGeneric = locationGeneric;
            WorkOrder = workOrder;
        }

        /// <summary>
        /// Where the tool is used: work location, sub-location and work order, the ones given,
        /// joined by " / ". Empty when none is given.
        /// </summary>
        public static string FormatWorkLocationInfoString(WcfLocation location, WcfLocationGeneric locationGeneric, string workOrder)
        {
            return FormatWorkLocationInfoString(location?.DisplayName, locationGeneric?.DisplayName, workOrder);
        }

        public static string FormatWorkLocationInfoString(string locationName, string locationGenericName, string workOrder)
        {
            return string.Join(" / ", new List<string> { locationName, locationGenericName, workOrder }.Where(s => !string.IsNullOrEmpty(s)));
        }
    }
}
