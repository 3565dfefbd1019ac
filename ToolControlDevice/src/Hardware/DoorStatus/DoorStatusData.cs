/*
 * Door lock, closed and unlocking flags, decoded from a DoorStatus payload or given directly.
 */
namespace ToolControlDevice.Hardware.DoorStatus
{
	public class DoorStatusData
	{
		public bool UnlockingInProcess { get; }
		public bool IsLocked { get; }
		public bool IsClosed { get; }

		/// <summary>
		/// A clear bit 0 means locked in byte 0 and closed in byte 1; bit 7 of byte 0 set means
		/// unlocking. E.g. bytes 0x80, 0x01 read as unlocking, locked and open.
		/// </summary>
		public DoorStatusData(byte[] payload)
		{
			UnlockingInProcess = (payload[0] & 0x80) != 0;
			IsLocked = (payload[0] & 0x01) == 0x00;
			IsClosed = (payload[1] & 0x01) == 0x00;
		}

		public DoorStatusData(bool unlockingInProcess, bool isLocked, bool isClosed)
		{
			UnlockingInProcess = unlockingInProcess;
			IsLocked = isLocked;
			IsClosed = isClosed;
		}

		public string LogInfo()
		{
			return $"{nameof(DoorStatusData)}: {nameof(IsLocked)}: {IsLocked} {nameof(IsClosed)}: {IsClosed} {nameof(UnlockingInProcess)}: {UnlockingInProcess}";
		}
	}
}
