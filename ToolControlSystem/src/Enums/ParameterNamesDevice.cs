namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Names of the device parameters; the name is stored as the parameter's key. Every member
    /// must be classified in ParameterNamesDeviceExtensionMethods.
    /// </summary>
    public enum ParameterNamesDevice
    {
        DeviceIsLocked,
        ProperShutdown,
        ServiceConnection,
        RechargeableHardwareConfig,
        SerialNumber,
        FileSyncTimeStamp,
        HardwareConfig,
        ServiceLockOutFailedAttempts,
        LastEmployeeAccessName,
        ResumeJoinServiceToken,
        ResumeJoinServiceToken2,
        InitialServiceConnectionCompleted,
        LockDelayCount,
        UnlockDelayCount,
        RfidDiagnosticTag,
        PrinterLabel,
        PrinterReceipt,
        RfidReadTimeMilliSecs,
        SecondaryBadgeReaderDeviceID,
        RfidReaderConfig,
        CameraRgbLock,
    }
}
