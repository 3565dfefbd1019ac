/*
 * Maps each report type to the permission needed to view it. Access reports need EmployeeInfoView,
 * event history needs LocationEventView, and the tool and maintenance reports need ToolInfoView.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Resources;

using Common;

using ToolControlSystem.LocalizedText;

namespace ToolControlSystem.Enums
{
	public static class ReportTypesExtensions
	{
		public static Permissions GetRequiredPermission(this ReportTypes reportType)
		{
			switch (reportType)
			{
				case ReportTypes.AccessSummary:
				case ReportTypes.DeviceAccess:
					return Permissions.EmployeeInfoView;

				case ReportTypes.EventHistory:
					return Permissions.LocationEventView;

				case ReportTypes.ToolsIssued:
				case ReportTypes.ToolInventory:
				case ReportTypes.MasterToolInventory:
				case ReportTypes.ToolStatus:
				case ReportTypes.ToolUsage:
				case ReportTypes.DeviceMaintenance:
				case ReportTypes.ToolMaintenance:
				case ReportTypes.ToolQuantityMonitorReOrder:
				case ReportTypes.ToolQuantityMonitorRestock:
				case ReportTypes.ToolsInProcess:
					return Permissions.ToolInfoView;
			}

			// Any report type not listed above, such as one added to the enum later, throws
			// NotImplementedException with its name.
			throw new NotImplementedException(reportType.ToString());
		}
	}
}
