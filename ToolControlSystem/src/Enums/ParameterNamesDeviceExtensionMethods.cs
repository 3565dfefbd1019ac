/*
 * Extension methods that sort each ParameterNamesDevice value into two yes/no groups: whether it
 * is included in a backup, and whether it names a printer setting. Both switches list all 21 known
 * values explicitly and throw NotImplementedException for any other. A new enum member must
 * therefore be added to each switch before either method can be called with it.
 */
using System;

namespace ToolControlSystem.Enums
{
    public static class ParameterNamesDeviceExtensionMethods
    {
        public static bool IsBackedUp(this ParameterNamesDevice parameter)
        {
            switch (parameter)
            {
                // Identity and state values such as SerialNumber, DeviceIsLocked and both
                // ResumeJoinServiceToken entries fall in this excluded group.
                case ParameterNamesDevice.DeviceIsLocked:
                case ParameterNamesDevice.ProperShutdown:
                case ParameterNamesDevice.ServiceConnection:
                case ParameterNamesDevice.RechargeableHardwareConfig:
                case ParameterNamesDevice.SerialNumber:
                case ParameterNamesDevice.FileSyncTimeStamp:
                case ParameterNamesDevice.HardwareConfig:
                case ParameterNamesDevice.ServiceLockOutFailedAttempts:
                case ParameterNamesDevice.LastEmployeeAccessName:
                case ParameterNamesDevice.ResumeJoinServiceToken:
                case ParameterNamesDevice.ResumeJoinServiceToken2:
                case ParameterNamesDevice.InitialServiceConnectionCompleted:
                    return false; // only save 'configuration' parameters

                // Printer, RFID, badge reader, camera and lock/unlock delay settings form the
                // backed-up group. Both printer parameters are here, so every value IsPrinter
                // accepts is also backed up.
                case ParameterNamesDevice.LockDelayCount:
                case ParameterNamesDevice.UnlockDelayCount:
                case ParameterNamesDevice.RfidDiagnosticTag:
                case ParameterNamesDevice.PrinterLabel:
                case ParameterNamesDevice.PrinterReceipt:
                case ParameterNamesDevice.RfidReadTimeMilliSecs:
                case ParameterNamesDevice.SecondaryBadgeReaderDeviceID:
                case ParameterNamesDevice.RfidReaderConfig:
                case ParameterNamesDevice.CameraRgbLock:
                    return true; // save off the other parameters.

                // Any value not listed above, including one added to the enum later, throws rather
                // than defaulting to false.
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Only PrinterLabel and PrinterReceipt return true. The other 19 values are listed
        /// explicitly, so an unlisted value throws instead of quietly reporting false.
        /// </summary>
        public static bool IsPrinter(this ParameterNamesDevice parameter)
        {
            switch (parameter)
            {
                case ParameterNamesDevice.PrinterLabel:
                case ParameterNamesDevice.PrinterReceipt:
                    return true;

                case ParameterNamesDevice.DeviceIsLocked:
                case ParameterNamesDevice.ProperShutdown:
                case ParameterNamesDevice.ServiceConnection:
                case ParameterNamesDevice.LockDelayCount:
                case ParameterNamesDevice.RechargeableHardwareConfig:
                case ParameterNamesDevice.SerialNumber:
                case ParameterNamesDevice.UnlockDelayCount:
                case ParameterNamesDevice.FileSyncTimeStamp:
                case ParameterNamesDevice.HardwareConfig:
                case ParameterNamesDevice.RfidDiagnosticTag:
                case ParameterNamesDevice.ServiceLockOutFailedAttempts:
                case ParameterNamesDevice.LastEmployeeAccessName:
                case ParameterNamesDevice.ResumeJoinServiceToken:
                case ParameterNamesDevice.ResumeJoinServiceToken2:
                case ParameterNamesDevice.RfidReadTimeMilliSecs:
                case ParameterNamesDevice.SecondaryBadgeReaderDeviceID:
                case ParameterNamesDevice.RfidReaderConfig:
                case ParameterNamesDevice.InitialServiceConnectionCompleted:
                case ParameterNamesDevice.CameraRgbLock:
                    return false;

                default:
                    throw new NotImplementedException();
            }
        }
    }
}
