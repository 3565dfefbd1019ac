/*
 * Lists the camera firmware command codes: system modes 0–5, hardware commands 7, 8 and 10, drawer
 * states from closed (0x10) through 0x1E, a mode request at 0x30, and drawer states with the front
 * LEDs on at 0x91–0x9E.
 */
namespace ToolControlHardware.Communication.Commands
{
	/// <summary>
	/// List of all the commands for the camera firmware.
	/// </summary>
	public enum CameraCommands
	{
		SystemMode_Production = 0,
		SystemMode_MaintenanceUnlocked = 1,
		SystemMode_MaintenancLocked = 2,
		SystemMode_Suspend = 3,
		SystemMode_Sleep = 4,
		SystemMode_Powerdown = 5,
        HardwareCommand_SetCameraPowerState = 7,
        HardwareCommand_CameraHealth = 8,
        HardwareCommand_BadDrawerScanFault = 10,
		/// <summary>
		/// Open-drawer codes carry the drawer number 1–14 in the low nibble, so 0x1A is drawer 10.
		/// </summary>
		DrawerClosed = 0x10,
		DrawerOpen01_FrontLedsOff = 0x11,
		DrawerOpen02_FrontLedsOff = 0x12,
		DrawerOpen03_FrontLedsOff = 0x13,
		DrawerOpen04_FrontLedsOff = 0x14,
		DrawerOpen05_FrontLedsOff = 0x15,
		DrawerOpen06_FrontLedsOff = 0x16,
		DrawerOpen07_FrontLedsOff = 0x17,
		DrawerOpen08_FrontLedsOff = 0x18,
		DrawerOpen09_FrontLedsOff = 0x19,
		DrawerOpen10_FrontLedsOff = 0x1A,
		DrawerOpen11_FrontLedsOff = 0x1B,
		DrawerOpen12_FrontLedsOff = 0x1C,
		DrawerOpen13_FrontLedsOff = 0x1D,
		DrawerOpen14_FrontLedsOff = 0x1E,
		RequestMode = 0x30,
		/// <summary>
		/// Each LEDs-on code is its LEDs-off counterpart with bit 0x80 set: 0x11 | 0x80 = 0x91.
		/// </summary>
		DrawerOpen01_FrontLedsOn = 0x91,
		DrawerOpen02_FrontLedsOn = 0x92,
		DrawerOpen03_FrontLedsOn = 0x93,
		DrawerOpen04_FrontLedsOn = 0x94,
		DrawerOpen05_FrontLedsOn = 0x95,
		DrawerOpen06_FrontLedsOn = 0x96,
		DrawerOpen07_FrontLedsOn = 0x97,
		DrawerOpen08_FrontLedsOn = 0x98,
		DrawerOpen09_FrontLedsOn = 0x99,
		DrawerOpen10_FrontLedsOn = 0x9A,
		DrawerOpen11_FrontLedsOn = 0x9B,
		DrawerOpen12_FrontLedsOn = 0x9C,
		DrawerOpen13_FrontLedsOn = 0x9D,
		DrawerOpen14_FrontLedsOn = 0x9E
	}
}
