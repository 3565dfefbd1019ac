using System;

namespace ToolControlHardware.Communication.Commands
{
	public static class SystemModesExtensions
	{
		/// <summary>
		/// Production and MaintenanceUnlocked are unlocked; every other named mode is locked, and
		/// an unnamed value throws.
		/// </summary>
		public static bool IsLockedMode(this SystemModes mode)
		{
			switch (mode)
			{
				case SystemModes.Production:
				case SystemModes.MaintenanceUnlocked:
					return false;
				case SystemModes.MaintenanceLocked:
				case SystemModes.Suspend:
				case SystemModes.Sleep:
				case SystemModes.Powerdown:
					return true;
			}
			throw new NotImplementedException();
		}
	}
}
