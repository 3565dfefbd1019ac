using System;

namespace ToolControlHardware.Communication.Commands
{
	public static class SystemModesExtensions
	{
		/// <summary>
		/// Production, MaintenanceUnlocked and the toolbox's open modes (Closed, Powered,
		/// Unpowered, ToolBoxUnlockRequest) are unlocked; every other named mode is locked, and an
		/// unnamed value throws.
		/// </summary>
		public static bool IsLockedMode(this SystemModes mode)
		{
			switch (mode)
			{
				case SystemModes.Production:
				case SystemModes.MaintenanceUnlocked:
				case SystemModes.Closed:
				case SystemModes.Powered:
				case SystemModes.Unpowered:
				case SystemModes.ToolBoxUnlockRequest:
					return false;
				case SystemModes.MaintenanceLocked:
				case SystemModes.Suspend:
				case SystemModes.Sleep:
				case SystemModes.Powerdown:
				case SystemModes.Idle:
				case SystemModes.Training:
				case SystemModes.Calibration:
				case SystemModes.UNMANAGED:
				case SystemModes.PoweredLocked:
				case SystemModes.ToolBoxSecuredRequest:
				case SystemModes.ToolBoxLockRequest:
					return true;
			}
			throw new NotImplementedException();
		}
	}
}
