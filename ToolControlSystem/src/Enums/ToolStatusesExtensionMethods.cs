/*
 * Sorts tool statuses into groups that other code tests: kit problems, tool-process steps,
 * statuses that allow device diagnostics, statuses with delayed notification and statuses that
 * lock with a pocket. Each method is a switch that lists every status it handles, each with an
 * explicit true or false. Any value a method does not list falls through to a
 * NotImplementedException carrying the status name. Nothing defaults to false, so a status added
 * to the enum fails at run time in each method until it is placed in that method's switch.
 */
using System;
using System.Linq.Expressions;
using System.Resources;

namespace ToolControlSystem.Enums
{
	public static class ToolStatusesExtensionMethods
	{
		/// <summary>
		/// Returns true only for the three kit statuses: KitTemplateMismatch, KitIncomplete and
		/// KitLowQuantity. InUse and UsageCompleted, which IsToolProcessStatus lists, are not in
		/// this switch and reach the throw here.
		/// </summary>
		public static bool IsKitStatus(this ToolStatuses status)
		{
			switch (status)
			{
				case ToolStatuses.KitTemplateMismatch:
				case ToolStatuses.KitIncomplete:
				case ToolStatuses.KitLowQuantity:
					return true;

				// Every status in this group returns false, including the device, battery and
				// process statuses and UserCustom1 through UserCustom9.
				case ToolStatuses.NotReceived:
				case ToolStatuses.ReplacementRequested:
				case ToolStatuses.Lost:
				case ToolStatuses.OutForMaintenance:
				case ToolStatuses.CalibrationRequested:
				case ToolStatuses.RepairRequested:
				case ToolStatuses.InspectionRequested:
				case ToolStatuses.NotAvailable:
				case ToolStatuses.MaintenanceOverdue:
				case ToolStatuses.MaintenancePending:
				case ToolStatuses.WrongTool:
				case ToolStatuses.OutForReplaceOrRepair:
				case ToolStatuses.NotIssued:
				case ToolStatuses.NotReturned:
				case ToolStatuses.IssuedPastDue:
				case ToolStatuses.NeedsConfirm:
				case ToolStatuses.DeviceOffline:
				case ToolStatuses.BadDrawerState:
				case ToolStatuses.DeviceHardwareError:
				case ToolStatuses.UnlockedWithKey:
				case ToolStatuses.LowBattery:
				case ToolStatuses.BatteryCritical:
				case ToolStatuses.DeviceLockedDown:
				case ToolStatuses.AccessTimeout:
				case ToolStatuses.ToolQuantityLow:
				case ToolStatuses.CommunicationError:
				case ToolStatuses.NeedsVerification:
				case ToolStatuses.InfoConflict:
				case ToolStatuses.WaitingForCourier:
				case ToolStatuses.InProcess:
				case ToolStatuses.InTransit:
				case ToolStatuses.WaitingForEmployee:
				case ToolStatuses.NoCompartmentsAvailable:
				case ToolStatuses.RestockBagTagDrawer:
				case ToolStatuses.UserCustom1:
				case ToolStatuses.UserCustom2:
				case ToolStatuses.UserCustom3:
				case ToolStatuses.UserCustom4:
				case ToolStatuses.UserCustom5:
				case ToolStatuses.UserCustom6:
				case ToolStatuses.UserCustom7:
				case ToolStatuses.UserCustom8:
				case ToolStatuses.UserCustom9:
					return false;
			}

			// Reached by any status missing from both lists, such as a value added to the enum
			// later or an integer cast to ToolStatuses that names no member.
			throw new NotImplementedException(status.ToString());
		}

		/// <summary>
		/// Returns true for the four process statuses: WaitingForCourier, InProcess, InTransit and
		/// WaitingForEmployee. This is the only method in this class whose switch also lists InUse
		/// and UsageCompleted, both as false.
		/// </summary>
		public static bool IsToolProcessStatus(this ToolStatuses status)
		{
			switch (status)
			{
				// Each of the other four methods returns false for these same four statuses.
				case ToolStatuses.WaitingForCourier:
				case ToolStatuses.InProcess:
				case ToolStatuses.InTransit:
				case ToolStatuses.WaitingForEmployee:
					return true;

				case ToolStatuses.NotReceived:
				case ToolStatuses.ReplacementRequested:
				case ToolStatuses.Lost:
				case ToolStatuses.OutForMaintenance:
				case ToolStatuses.CalibrationRequested:
				case ToolStatuses.RepairRequested:
				case ToolStatuses.InspectionRequested:
				case ToolStatuses.NotAvailable:
				case ToolStatuses.MaintenanceOverdue:
				case ToolStatuses.MaintenancePending:
				case ToolStatuses.WrongTool:
				case ToolStatuses.OutForReplaceOrRepair:
				case ToolStatuses.NotIssued:
				case ToolStatuses.NotReturned:
				case ToolStatuses.IssuedPastDue:
				case ToolStatuses.NeedsConfirm:
				case ToolStatuses.DeviceOffline:
				case ToolStatuses.BadDrawerState:
				case ToolStatuses.DeviceHardwareError:
				case ToolStatuses.UnlockedWithKey:
				case ToolStatuses.LowBattery:
				case ToolStatuses.BatteryCritical:
				case ToolStatuses.DeviceLockedDown:
				case ToolStatuses.AccessTimeout:
				case ToolStatuses.ToolQuantityLow:
				case ToolStatuses.KitTemplateMismatch:
				case ToolStatuses.KitIncomplete:
				case ToolStatuses.CommunicationError:
				case ToolStatuses.NeedsVerification:
				case ToolStatuses.KitLowQuantity:
				case ToolStatuses.InfoConflict:
				case ToolStatuses.NoCompartmentsAvailable:
				case ToolStatuses.RestockBagTagDrawer:
				case ToolStatuses.UserCustom1:
				case ToolStatuses.UserCustom2:
				case ToolStatuses.UserCustom3:
				case ToolStatuses.UserCustom4:
				case ToolStatuses.UserCustom5:
				case ToolStatuses.UserCustom6:
				case ToolStatuses.UserCustom7:
				case ToolStatuses.UserCustom8:
				case ToolStatuses.UserCustom9:
				// InUse and UsageCompleted return false here but throw in every other method of
				// this class.
				case ToolStatuses.InUse:
				case ToolStatuses.UsageCompleted:
					return false;
			}

			// Reached by any status in neither list, including an undefined integer cast to
			// ToolStatuses.
			throw new NotImplementedException(status.ToString());
		}

        /// <summary>
        /// Returns true for DeviceOffline alone. Other device problems, such as
        /// DeviceHardwareError, BadDrawerState and CommunicationError, return false. InUse and
        /// UsageCompleted are not listed and throw.
        /// </summary>
        public static bool SupportsDeviceDiagnostics(this ToolStatuses status)
        {
            switch (status)
            {
                // DeviceOffline is the only status for which this method returns true, and it
                // returns false from each of the other four methods.
                case ToolStatuses.DeviceOffline:
                    return true;

                case ToolStatuses.NotReceived:
                case ToolStatuses.ReplacementRequested:
                case ToolStatuses.Lost:
                case ToolStatuses.OutForMaintenance:
                case ToolStatuses.CalibrationRequested:
                case ToolStatuses.RepairRequested:
                case ToolStatuses.InspectionRequested:
                case ToolStatuses.NotAvailable:
                case ToolStatuses.MaintenanceOverdue:
                case ToolStatuses.MaintenancePending:
                case ToolStatuses.WrongTool:
                case ToolStatuses.OutForReplaceOrRepair:
                case ToolStatuses.NotIssued:
                case ToolStatuses.NotReturned:
                case ToolStatuses.IssuedPastDue:
                case ToolStatuses.NeedsConfirm:
                case ToolStatuses.BadDrawerState:
                case ToolStatuses.DeviceHardwareError:
                case ToolStatuses.UnlockedWithKey:
                case ToolStatuses.LowBattery:
                case ToolStatuses.BatteryCritical:
                case ToolStatuses.DeviceLockedDown:
                case ToolStatuses.AccessTimeout:
                case ToolStatuses.ToolQuantityLow:
                case ToolStatuses.KitTemplateMismatch:
                case ToolStatuses.KitIncomplete:
                case ToolStatuses.CommunicationError:
                case ToolStatuses.NeedsVerification:
                case ToolStatuses.KitLowQuantity:
                case ToolStatuses.InfoConflict:
                case ToolStatuses.WaitingForCourier:
                case ToolStatuses.InProcess:
                case ToolStatuses.InTransit:
                case ToolStatuses.WaitingForEmployee:
                case ToolStatuses.NoCompartmentsAvailable:
                case ToolStatuses.RestockBagTagDrawer:
                case ToolStatuses.UserCustom1:
                case ToolStatuses.UserCustom2:
                case ToolStatuses.UserCustom3:
                case ToolStatuses.UserCustom4:
                case ToolStatuses.UserCustom5:
                case ToolStatuses.UserCustom6:
                case ToolStatuses.UserCustom7:
                case ToolStatuses.UserCustom8:
                case ToolStatuses.UserCustom9:
                    return false;
            }

            // Reached by any status not listed, including InUse, UsageCompleted and undefined
            // values cast to ToolStatuses.
            throw new NotImplementedException(status.ToString());
        }

        /// <summary>
        /// Returns true for WrongTool, NeedsConfirm and NeedsVerification. Every other listed
        /// status returns false, and InUse and UsageCompleted throw.
        /// </summary>
        public static bool IsDelayedNotificationType(this ToolStatuses status)
		{
			switch (status)
			{
				// NeedsVerification is in this true group but returns false from
				// IsLockedWithPocket, so callers that test both get different answers for it.
				case ToolStatuses.WrongTool:
				case ToolStatuses.NeedsConfirm:
				case ToolStatuses.NeedsVerification:
					return true;

				case ToolStatuses.NotReceived:
				case ToolStatuses.ReplacementRequested:
				case ToolStatuses.Lost:
				case ToolStatuses.OutForMaintenance:
				case ToolStatuses.CalibrationRequested:
				case ToolStatuses.RepairRequested:
				case ToolStatuses.InspectionRequested:
				case ToolStatuses.NotAvailable:
				case ToolStatuses.MaintenanceOverdue:
				case ToolStatuses.MaintenancePending:
				case ToolStatuses.OutForReplaceOrRepair:
				case ToolStatuses.NotIssued:
				case ToolStatuses.NotReturned:
				case ToolStatuses.IssuedPastDue:
				case ToolStatuses.DeviceOffline:
				case ToolStatuses.BadDrawerState:
				case ToolStatuses.DeviceHardwareError:
				case ToolStatuses.UnlockedWithKey:
				case ToolStatuses.LowBattery:
				case ToolStatuses.BatteryCritical:
				case ToolStatuses.DeviceLockedDown:
				case ToolStatuses.AccessTimeout:
				case ToolStatuses.ToolQuantityLow:
				case ToolStatuses.KitTemplateMismatch:
				case ToolStatuses.KitIncomplete:
				case ToolStatuses.CommunicationError:
				case ToolStatuses.KitLowQuantity:
				case ToolStatuses.InfoConflict:
				case ToolStatuses.WaitingForCourier:
				case ToolStatuses.InProcess:
				case ToolStatuses.InTransit:
				case ToolStatuses.WaitingForEmployee:
				case ToolStatuses.NoCompartmentsAvailable:
				case ToolStatuses.RestockBagTagDrawer:
				case ToolStatuses.UserCustom1:
				case ToolStatuses.UserCustom2:
				case ToolStatuses.UserCustom3:
				case ToolStatuses.UserCustom4:
				case ToolStatuses.UserCustom5:
				case ToolStatuses.UserCustom6:
				case ToolStatuses.UserCustom7:
				case ToolStatuses.UserCustom8:
				case ToolStatuses.UserCustom9:
					return false;
			}

			// Reached by any status not in either list, such as InUse, UsageCompleted or an
			// undefined cast value.
			throw new NotImplementedException(status.ToString());
		}

		/// <summary>
		/// Returns true for WrongTool and NeedsConfirm, which are a subset of
		/// IsDelayedNotificationType's true group. InUse and UsageCompleted are not listed and
		/// throw.
		/// </summary>
		public static bool IsLockedWithPocket(this ToolStatuses status)
		{
			switch (status)
			{
				// Both statuses in this group also return true from IsDelayedNotificationType.
				case ToolStatuses.WrongTool:
				case ToolStatuses.NeedsConfirm:
					return true;

				case ToolStatuses.NotReceived:
				case ToolStatuses.ReplacementRequested:
				case ToolStatuses.Lost:
				case ToolStatuses.OutForMaintenance:
				case ToolStatuses.CalibrationRequested:
				case ToolStatuses.RepairRequested:
				case ToolStatuses.InspectionRequested:
				case ToolStatuses.NotAvailable:
				case ToolStatuses.MaintenanceOverdue:
				case ToolStatuses.MaintenancePending:
				case ToolStatuses.OutForReplaceOrRepair:
				case ToolStatuses.NotIssued:
				case ToolStatuses.NotReturned:
				case ToolStatuses.IssuedPastDue:
				case ToolStatuses.DeviceOffline:
				case ToolStatuses.BadDrawerState:
				case ToolStatuses.DeviceHardwareError:
				case ToolStatuses.UnlockedWithKey:
				case ToolStatuses.LowBattery:
				case ToolStatuses.BatteryCritical:
				case ToolStatuses.DeviceLockedDown:
				case ToolStatuses.AccessTimeout:
				case ToolStatuses.ToolQuantityLow:
				case ToolStatuses.KitTemplateMismatch:
				case ToolStatuses.KitIncomplete:
				case ToolStatuses.CommunicationError:
				// NeedsVerification is in the false group here, even though
				// IsDelayedNotificationType returns true for it.
				case ToolStatuses.NeedsVerification:
				case ToolStatuses.KitLowQuantity:
				case ToolStatuses.InfoConflict:
				case ToolStatuses.WaitingForCourier:
				case ToolStatuses.InProcess:
				case ToolStatuses.InTransit:
				case ToolStatuses.WaitingForEmployee:
				case ToolStatuses.NoCompartmentsAvailable:
				case ToolStatuses.RestockBagTagDrawer:
				case ToolStatuses.UserCustom1:
				case ToolStatuses.UserCustom2:
				case ToolStatuses.UserCustom3:
				case ToolStatuses.UserCustom4:
				case ToolStatuses.UserCustom5:
				case ToolStatuses.UserCustom6:
				case ToolStatuses.UserCustom7:
				case ToolStatuses.UserCustom8:
				case ToolStatuses.UserCustom9:
					return false;
			}

			// Reached by any status not listed, including InUse, UsageCompleted and undefined
			// values cast to ToolStatuses.
			throw new NotImplementedException(status.ToString());
		}
	}
}
