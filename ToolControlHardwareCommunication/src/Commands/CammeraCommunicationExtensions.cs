/*
 * Classifies CameraCommands values with five switch-based extension methods. They answer whether a
 * command is passed through to the PC, is a system mode, or is a drawer state, whether that state
 * has the front LEDs on, and which drawer number it carries. Every switch names all 39 enum
 * members, so a named value always gets an answer. Only a value outside the enum, such as one cast
 * from a raw byte, falls through to NotImplementedException. A member added to CameraCommands must
 * be added to every switch here, or each method will throw for it.
 */
using Common;

namespace ToolControlHardware.Communication.Commands
{
    /// <summary>
    /// The methods keep no state, and each answer depends only on the command value, so they can be
    /// called in any order.
    /// </summary>
    public static class CammeraCommunicationExtensions
    {
        /// <summary>
        /// Determines whether a command is meant to be passed through to the PC.
        /// </summary>
        public static bool IsPassthroughToPc(this CameraCommands cmd)
        {
            // Only HardwareCommand_CameraHealth and HardwareCommand_BadDrawerScanFault return
            // true. Every mode, drawer and request command returns false.
            switch (cmd)
            {
                case CameraCommands.SystemMode_Production:
                case CameraCommands.SystemMode_MaintenanceUnlocked:
                case CameraCommands.SystemMode_MaintenancLocked:
                case CameraCommands.SystemMode_Suspend:
                case CameraCommands.SystemMode_Sleep:
                case CameraCommands.SystemMode_Powerdown:
                // HardwareCommand_SetCameraPowerState (7) is grouped with the commands that are
                // not passed through, unlike codes 8 and 10 below.
                case CameraCommands.HardwareCommand_SetCameraPowerState:
                case CameraCommands.DrawerClosed:
                case CameraCommands.DrawerOpen01_FrontLedsOff:
                case CameraCommands.DrawerOpen02_FrontLedsOff:
                case CameraCommands.DrawerOpen03_FrontLedsOff:
                case CameraCommands.DrawerOpen04_FrontLedsOff:
                case CameraCommands.DrawerOpen05_FrontLedsOff:
                case CameraCommands.DrawerOpen06_FrontLedsOff:
                case CameraCommands.DrawerOpen07_FrontLedsOff:
                case CameraCommands.DrawerOpen08_FrontLedsOff:
                case CameraCommands.DrawerOpen09_FrontLedsOff:
                case CameraCommands.DrawerOpen10_FrontLedsOff:
                case CameraCommands.DrawerOpen11_FrontLedsOff:
                case CameraCommands.DrawerOpen12_FrontLedsOff:
                case CameraCommands.DrawerOpen13_FrontLedsOff:
                case CameraCommands.DrawerOpen14_FrontLedsOff:
                case CameraCommands.RequestMode:
                case CameraCommands.DrawerOpen01_FrontLedsOn:
                case CameraCommands.DrawerOpen02_FrontLedsOn:
                case CameraCommands.DrawerOpen03_FrontLedsOn:
                case CameraCommands.DrawerOpen04_FrontLedsOn:
                case CameraCommands.DrawerOpen05_FrontLedsOn:
                case CameraCommands.DrawerOpen06_FrontLedsOn:
                case CameraCommands.DrawerOpen07_FrontLedsOn:
                case CameraCommands.DrawerOpen08_FrontLedsOn:
                case CameraCommands.DrawerOpen09_FrontLedsOn:
                case CameraCommands.DrawerOpen10_FrontLedsOn:
                case CameraCommands.DrawerOpen11_FrontLedsOn:
                case CameraCommands.DrawerOpen12_FrontLedsOn:
                case CameraCommands.DrawerOpen13_FrontLedsOn:
                case CameraCommands.DrawerOpen14_FrontLedsOn:
                    return false;
                case CameraCommands.HardwareCommand_CameraHealth:
                case CameraCommands.HardwareCommand_BadDrawerScanFault:
                    return true;
            }

            // Reached only by values with no named member. For such a value the enum's ToString
            // gives its number, so the exception message is text such as "9".
            throw new System.NotImplementedException(cmd.ToString());
        }

        /// <summary>
        /// Determines whether a command is a system mode command.
        /// </summary>
        public static bool IsSystemMode(this CameraCommands cmd)
        {
            // True only for codes 0 through 5, the six SystemMode_ members. RequestMode (0x30) and
            // the hardware commands are not counted as system modes.
            switch (cmd)
            {
                case CameraCommands.SystemMode_Production:
                case CameraCommands.SystemMode_MaintenanceUnlocked:
                case CameraCommands.SystemMode_MaintenancLocked:
                case CameraCommands.SystemMode_Suspend:
                case CameraCommands.SystemMode_Sleep:
                case CameraCommands.SystemMode_Powerdown:
                    // This true set shares no member with IsDrawerStateChange's true set, so no
                    // command is both a system mode and a drawer state.
                    return true;
                case CameraCommands.HardwareCommand_SetCameraPowerState:
                case CameraCommands.HardwareCommand_CameraHealth:
                case CameraCommands.HardwareCommand_BadDrawerScanFault:
                case CameraCommands.DrawerClosed:
                case CameraCommands.DrawerOpen01_FrontLedsOff:
                case CameraCommands.DrawerOpen02_FrontLedsOff:
                case CameraCommands.DrawerOpen03_FrontLedsOff:
                case CameraCommands.DrawerOpen04_FrontLedsOff:
                case CameraCommands.DrawerOpen05_FrontLedsOff:
                case CameraCommands.DrawerOpen06_FrontLedsOff:
                case CameraCommands.DrawerOpen07_FrontLedsOff:
                case CameraCommands.DrawerOpen08_FrontLedsOff:
                case CameraCommands.DrawerOpen09_FrontLedsOff:
                case CameraCommands.DrawerOpen10_FrontLedsOff:
                case CameraCommands.DrawerOpen11_FrontLedsOff:
                case CameraCommands.DrawerOpen12_FrontLedsOff:
                case CameraCommands.DrawerOpen13_FrontLedsOff:
                case CameraCommands.DrawerOpen14_FrontLedsOff:
                case CameraCommands.RequestMode:
                case CameraCommands.DrawerOpen01_FrontLedsOn:
                case CameraCommands.DrawerOpen02_FrontLedsOn:
                case CameraCommands.DrawerOpen03_FrontLedsOn:
                case CameraCommands.DrawerOpen04_FrontLedsOn:
                case CameraCommands.DrawerOpen05_FrontLedsOn:
                case CameraCommands.DrawerOpen06_FrontLedsOn:
                case CameraCommands.DrawerOpen07_FrontLedsOn:
                case CameraCommands.DrawerOpen08_FrontLedsOn:
                case CameraCommands.DrawerOpen09_FrontLedsOn:
                case CameraCommands.DrawerOpen10_FrontLedsOn:
                case CameraCommands.DrawerOpen11_FrontLedsOn:
                case CameraCommands.DrawerOpen12_FrontLedsOn:
                case CameraCommands.DrawerOpen13_FrontLedsOn:
                case CameraCommands.DrawerOpen14_FrontLedsOn:
                    return false;
            }

            // An unnamed value such as 6 throws here rather than returning false.
            throw new System.NotImplementedException(cmd.ToString());
        }

        /// <summary>
        /// Determines whether a command is a drawer state command.
        /// </summary>
        public static bool IsDrawerStateChange(this CameraCommands cmd)
        {
            // True for DrawerClosed and all 28 open codes of both LED variants. This is exactly
            // the set GetDrawerStateData accepts without NotSupportedException, so checking this
            // first lets a caller avoid that exception.
            switch (cmd)
            {
                // DrawerClosed counts as a drawer state even though it carries drawer number 0.
                case CameraCommands.DrawerClosed:
                case CameraCommands.DrawerOpen01_FrontLedsOff:
                case CameraCommands.DrawerOpen02_FrontLedsOff:
                case CameraCommands.DrawerOpen03_FrontLedsOff:
                case CameraCommands.DrawerOpen04_FrontLedsOff:
                case CameraCommands.DrawerOpen05_FrontLedsOff:
                case CameraCommands.DrawerOpen06_FrontLedsOff:
                case CameraCommands.DrawerOpen07_FrontLedsOff:
                case CameraCommands.DrawerOpen08_FrontLedsOff:
                case CameraCommands.DrawerOpen09_FrontLedsOff:
                case CameraCommands.DrawerOpen10_FrontLedsOff:
                case CameraCommands.DrawerOpen11_FrontLedsOff:
                case CameraCommands.DrawerOpen12_FrontLedsOff:
                case CameraCommands.DrawerOpen13_FrontLedsOff:
                case CameraCommands.DrawerOpen14_FrontLedsOff:
                case CameraCommands.DrawerOpen01_FrontLedsOn:
                case CameraCommands.DrawerOpen02_FrontLedsOn:
                case CameraCommands.DrawerOpen03_FrontLedsOn:
                case CameraCommands.DrawerOpen04_FrontLedsOn:
                case CameraCommands.DrawerOpen05_FrontLedsOn:
                case CameraCommands.DrawerOpen06_FrontLedsOn:
                case CameraCommands.DrawerOpen07_FrontLedsOn:
                case CameraCommands.DrawerOpen08_FrontLedsOn:
                case CameraCommands.DrawerOpen09_FrontLedsOn:
                case CameraCommands.DrawerOpen10_FrontLedsOn:
                case CameraCommands.DrawerOpen11_FrontLedsOn:
                case CameraCommands.DrawerOpen12_FrontLedsOn:
                case CameraCommands.DrawerOpen13_FrontLedsOn:
                case CameraCommands.DrawerOpen14_FrontLedsOn:
                    return true;
                // These ten commands are the same ten that make GetDrawerStateData throw
                // NotSupportedException.
                case CameraCommands.SystemMode_Production:
                case CameraCommands.SystemMode_MaintenanceUnlocked:
                case CameraCommands.SystemMode_MaintenancLocked:
                case CameraCommands.SystemMode_Suspend:
                case CameraCommands.SystemMode_Sleep:
                case CameraCommands.SystemMode_Powerdown:
                case CameraCommands.HardwareCommand_SetCameraPowerState:
                case CameraCommands.HardwareCommand_CameraHealth:
                case CameraCommands.HardwareCommand_BadDrawerScanFault:
                case CameraCommands.RequestMode:
                    return false;
            }

            // Unnamed codes end here, for example 0x1F, which lies just past drawer 14.
            throw new System.NotImplementedException(cmd.ToString());
        }

        /// <summary>
        /// Determines whether a command is a drawer state command which
        /// specifies that the front drawer LED's will be on.  If the
        /// command is not a known command then a
        /// NotImplementedException is thrown.
        /// </summary>
        public static bool IsFrontLedsOn(this CameraCommands cmd)
        {
            // True only for the 14 codes from 0x91 to 0x9E. DrawerClosed and the LEDs-off codes
            // return false, so a false result alone does not separate a drawer state from any
            // other command; that needs IsDrawerStateChange.
            switch (cmd)
            {
                case CameraCommands.DrawerOpen01_FrontLedsOn:
                case CameraCommands.DrawerOpen02_FrontLedsOn:
                case CameraCommands.DrawerOpen03_FrontLedsOn:
                case CameraCommands.DrawerOpen04_FrontLedsOn:
                case CameraCommands.DrawerOpen05_FrontLedsOn:
                case CameraCommands.DrawerOpen06_FrontLedsOn:
                case CameraCommands.DrawerOpen07_FrontLedsOn:
                case CameraCommands.DrawerOpen08_FrontLedsOn:
                case CameraCommands.DrawerOpen09_FrontLedsOn:
                case CameraCommands.DrawerOpen10_FrontLedsOn:
                case CameraCommands.DrawerOpen11_FrontLedsOn:
                case CameraCommands.DrawerOpen12_FrontLedsOn:
                case CameraCommands.DrawerOpen13_FrontLedsOn:
                case CameraCommands.DrawerOpen14_FrontLedsOn:
                    // Every code in this true list is also in IsDrawerStateChange's true list, so
                    // a true result here implies that method returns true too.
                    return true;
                case CameraCommands.SystemMode_Production:
                case CameraCommands.SystemMode_MaintenanceUnlocked:
                case CameraCommands.SystemMode_MaintenancLocked:
                case CameraCommands.SystemMode_Suspend:
                case CameraCommands.SystemMode_Sleep:
                case CameraCommands.SystemMode_Powerdown:
                case CameraCommands.HardwareCommand_SetCameraPowerState:
                case CameraCommands.HardwareCommand_CameraHealth:
                case CameraCommands.HardwareCommand_BadDrawerScanFault:
                case CameraCommands.DrawerClosed:
                case CameraCommands.DrawerOpen01_FrontLedsOff:
                case CameraCommands.DrawerOpen02_FrontLedsOff:
                case CameraCommands.DrawerOpen03_FrontLedsOff:
                case CameraCommands.DrawerOpen04_FrontLedsOff:
                case CameraCommands.DrawerOpen05_FrontLedsOff:
                case CameraCommands.DrawerOpen06_FrontLedsOff:
                case CameraCommands.DrawerOpen07_FrontLedsOff:
                case CameraCommands.DrawerOpen08_FrontLedsOff:
                case CameraCommands.DrawerOpen09_FrontLedsOff:
                case CameraCommands.DrawerOpen10_FrontLedsOff:
                case CameraCommands.DrawerOpen11_FrontLedsOff:
                case CameraCommands.DrawerOpen12_FrontLedsOff:
                case CameraCommands.DrawerOpen13_FrontLedsOff:
                case CameraCommands.DrawerOpen14_FrontLedsOff:
                case CameraCommands.RequestMode:
                    return false;
            }

            throw new System.NotImplementedException(cmd.ToString());
        }

        /// <summary>
        /// Returns the drawer number of a drawer state command, 0 when the
        /// drawers are closed.
        /// </summary>
        public static byte GetDrawerStateData(this CameraCommands cmd)
        {
            // Both LED variants of a drawer map to the same number, so the LED state is lost and
            // must be read with IsFrontLedsOn. For example, DrawerOpen12_FrontLedsOn (0x9C) and
            // DrawerOpen12_FrontLedsOff (0x1C) both return 12.
            switch (cmd)
            {
                // 0 is used only for the closed state, so drawer numbers run 1 to 14 and never
                // collide with it.
                case CameraCommands.DrawerClosed:
                    return 0;
                case CameraCommands.DrawerOpen01_FrontLedsOff:
                case CameraCommands.DrawerOpen01_FrontLedsOn:
                    return 1;
                case CameraCommands.DrawerOpen02_FrontLedsOff:
                case CameraCommands.DrawerOpen02_FrontLedsOn:
                    return 2;
                case CameraCommands.DrawerOpen03_FrontLedsOff:
                case CameraCommands.DrawerOpen03_FrontLedsOn:
                    return 3;
                case CameraCommands.DrawerOpen04_FrontLedsOff:
                case CameraCommands.DrawerOpen04_FrontLedsOn:
                    return 4;
                case CameraCommands.DrawerOpen05_FrontLedsOff:
                case CameraCommands.DrawerOpen05_FrontLedsOn:
                    return 5;
                case CameraCommands.DrawerOpen06_FrontLedsOff:
                case CameraCommands.DrawerOpen06_FrontLedsOn:
                    return 6;
                case CameraCommands.DrawerOpen07_FrontLedsOff:
                case CameraCommands.DrawerOpen07_FrontLedsOn:
                    return 7;
                case CameraCommands.DrawerOpen08_FrontLedsOff:
                case CameraCommands.DrawerOpen08_FrontLedsOn:
                    return 8;
                case CameraCommands.DrawerOpen09_FrontLedsOff:
                case CameraCommands.DrawerOpen09_FrontLedsOn:
                    return 9;
                case CameraCommands.DrawerOpen10_FrontLedsOff:
                case CameraCommands.DrawerOpen10_FrontLedsOn:
                    return 10;
                case CameraCommands.DrawerOpen11_FrontLedsOff:
                case CameraCommands.DrawerOpen11_FrontLedsOn:
                    return 11;
                case CameraCommands.DrawerOpen12_FrontLedsOff:
                case CameraCommands.DrawerOpen12_FrontLedsOn:
                    return 12;
                case CameraCommands.DrawerOpen13_FrontLedsOff:
                case CameraCommands.DrawerOpen13_FrontLedsOn:
                    return 13;
                case CameraCommands.DrawerOpen14_FrontLedsOff:
                case CameraCommands.DrawerOpen14_FrontLedsOn:
                    return 14;
                // Named commands that carry no drawer throw NotSupportedException. This is a
                // different type from the NotImplementedException thrown for unnamed values, so a
                // caller can tell a wrong kind of command from an unknown code.
                case CameraCommands.SystemMode_Production:
                case CameraCommands.SystemMode_MaintenanceUnlocked:
                case CameraCommands.SystemMode_MaintenancLocked:
                case CameraCommands.SystemMode_Suspend:
                case CameraCommands.SystemMode_Sleep:
                case CameraCommands.SystemMode_Powerdown:
                case CameraCommands.HardwareCommand_SetCameraPowerState:
                case CameraCommands.HardwareCommand_CameraHealth:
                case CameraCommands.HardwareCommand_BadDrawerScanFault:
                case CameraCommands.RequestMode:
                    throw new System.NotSupportedException(cmd.ToString());
            }

            // Only values outside the enum reach this line.
            throw new System.NotImplementedException(cmd.ToString());
        }
	}
}
