namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Names of the service parameters; the name is stored as the parameter's key.
    /// </summary>
    public enum ParameterNamesService
    {
        AuthenticationMode,
        BadgeScannerFormat,
        CardScannerConfig,
        DeviceBanner,
        DeviceBatteryControlShutdownDelaySeconds,
        DeviceServiceLockout,
        DeviceServiceLockoutDuration,
        IssuedToolsPastDueTimeLength,
        MaintenanceDateLockout,
        SmtpFromAddress,
        SmtpFromName,
        SmtpPassword,
        SmtpServer,
        SmtpUserName,
        SystemFileUpdateDate,
        ToolDisplayFormattingDetails,
        ToolDisplayFormattingPrimary,
        TrackingBagsAutoCreate,
        UDF01NameRename,
        UDF02NameRename,
        WebServiceCalibrationMapId,
        WebServiceInspectionMapId,
        WebServiceVerificationMapId,
    }
}
