/*
 * Holds one issued tool for a dashboard list: who has it, the device it was issued from, and where
 * it is in use. Details gives this as three lines, and GetHotLinkOptions gives the jump links a
 * hot-link menu offers. Every value is set once in the constructor. The employee id is not
 * nullable here, so single selection always includes an employee link.
 */
using System.Linq;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlDatabase.DisplayClasses
{
    public class DashboardIssuedToolDisplay : IHotLinkListProvider
    {
        public DashboardIssuedToolDisplay(int toolId, string partNumber, int deviceLocationId, string deviceName, int employeeId,
            string employeeName, int workLocationId, string workLocationName, string genericLocationName, string workOrder,
            System.DateTime issuedTime)
        {
            mToolId = toolId;
            PartNumber = partNumber;
            mLocationId = deviceLocationId;
            DeviceLocationName = deviceName;
            mEmployeeId = employeeId;
            EmployeeName = employeeName;
            mWorkLocationId = workLocationId;
            mWorkLocationName = workLocationName;
            mGenericLocationName = genericLocationName;
            mWorkOrder = workOrder;
            mIssuedTime = issuedTime;
        }

        public string Details
        {
            get
            {
                // The first line holds the part and device. The second holds the issued label with
                // the work location text built by IssuedToolDisplay. The third holds the employee
                // and the issue time converted to local time.
                return
                    $"{PartNumber} ({DeviceLocationName})\n{GUIStrings.Issued}: {IssuedToolDisplay.FormatWorkLocationInfoString(mWorkLocationName, mGenericLocationName, mWorkOrder)}\n{EmployeeName} @ {mIssuedTime.ToLocalTime()}";
            }
        }

        public string DeviceLocationName { get; }

        public string EmployeeName { get; }

        public string PartNumber { get; }

        private readonly string mWorkLocationName;
        private readonly string mGenericLocationName;
        private readonly System.DateTime mIssuedTime;
        private readonly int mLocationId;
        private readonly int mWorkLocationId;
        private readonly int mToolId;
        private readonly int mEmployeeId;
        private readonly string mWorkOrder;

        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            List<HotLinkOption> hotLinkOptions = new List<HotLinkOption>();

            // Single selection adds links to the tool, the issuing device location, the work
            // location and the employee. The employee link also carries the device location id.
            if (isSingleSelection)
            {
                hotLinkOptions.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool, mToolId, -1, -1, -1));
                hotLinkOptions.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Location, mLocationId, mLocationId, -1, -1));
                // When the work location id equals the device location id, this option is
                // identical to the one above, and grouping keeps only the first.
                hotLinkOptions.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Location, mWorkLocationId, mWorkLocationId, -1, -1));
                hotLinkOptions.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Employee, mEmployeeId, mLocationId, -1, -1));
            }

            // Without single selection, only these four identical tool options are added, and
            // grouping reduces them to one tool link.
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
