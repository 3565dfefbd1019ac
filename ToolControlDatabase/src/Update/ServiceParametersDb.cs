using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using Common;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Validators;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Stores the settings the service hands to every device as named parameter rows, one row per
    /// ParameterNamesService value, each checked against its allowed shape or range before it is
    /// read. Several rows pack more than one value in their typed columns.
    /// </summary>
    public class ServiceParametersDb : AbstractParametersDb
    {
        public const int SMTP_DEFAULT_PORT = 25;
        public const int DEVICE_SERVICE_LOCKOUT_DEFAULT_ATTEMPTS = 3;
        public const int DEVICE_SERVICE_LOCKOUT_DEFAULT_DURATION_MINUTES = 15;

        public ServiceParametersDb(DbConnection dbConnection) : base(dbConnection) { }

        public WcfParameter Get(ParameterNamesService paramName) { return GetByName(paramName.ToString()); }

        /// <summary>
        /// Adds every missing parameter with its default and resets every invalid one to it.
        /// False if a row could not be written.
        /// </summary>
        public bool ValidateServiceParameters()
        {
            bool success = true;
            var stored = GetListOfAll().ToDictionary(p => p.Name);
            var log = new StringBuilder();
            foreach (ParameterNamesService paramName in Enum.GetValues(typeof(ParameterNamesService)))
            {
                if (!stored.TryGetValue(paramName.ToString(), out WcfParameter parameter))
                {
                    var added = GetDefaultServiceParameter(paramName);
                    bool ok = Add(added);
                    log.AppendLine((ok ? "Added parameter to db: " : "ERROR: Failed to add parameter to db: ") + added.LogInfo());
                    success &= ok;
                }
                else if (!IsValidServiceParameter(paramName, parameter))
                {
                    var reset = GetDefaultServiceParameter(paramName);
                    bool ok = Update(reset);
                    log.AppendLine((ok ? "Updated invalid parameter to default: " : "ERROR: Failed to update invalid parameter to default: ") + parameter.LogInfo());
                    success &= ok;
                }
            }
            if (log.Length > 0)
            {
                Log.Write(log.ToString());
            }
            return success;
        }

        /// <summary>
        /// Builds the settings snapshot, using defaults in memory for missing or invalid rows.
        /// AllValid tells whether every row was present and valid.
        /// </summary>
        public WcfServiceParameters GetServiceParameters()
        {
            var serviceParameters = new WcfServiceParameters { AllValid = true };
            var values = new Dictionary<ParameterNamesService, WcfParameter>();
            var stored = GetListOfAll().ToDictionary(p => p.Name);
            foreach (ParameterNamesService paramName in Enum.GetValues(typeof(ParameterNamesService)))
            {
                if (stored.TryGetValue(paramName.ToString(), out WcfParameter parameter) && IsValidServiceParameter(paramName, parameter))
                {
                    values[paramName] = parameter;
                }
                else
                {
                    values[paramName] = GetDefaultServiceParameter(paramName);
                    serviceParameters.AllValid = false;
                }
            }

            var smtpServer = values[ParameterNamesService.SmtpServer];
            var smtpFrom = values[ParameterNamesService.SmtpFromAddress];
            serviceParameters.SmtpParams = new SmtpParameters
            {
                Enable = smtpServer.ValueBoolean.Value,
                HostName = smtpServer.ValueText,
                HostPort = smtpServer.ValueLong.Value,
                FromAddress = smtpFrom.ValueText,
                UseSsl = smtpFrom.ValueBoolean.Value,
                FromName = values[ParameterNamesService.SmtpFromName].ValueText,
                UserName = values[ParameterNamesService.SmtpUserName].ValueText
            };
            serviceParameters.AuthenticationParams = GetAuthenticationParams(values[ParameterNamesService.AuthenticationMode]);
            serviceParameters.SystemFileUpdateDate = values[ParameterNamesService.SystemFileUpdateDate].ValueDateTime;
            serviceParameters.IssuedToolsPastDueTimeLength = values[ParameterNamesService.IssuedToolsPastDueTimeLength].ValueLong;
            var lockout = values[ParameterNamesService.DeviceServiceLockout];
            serviceParameters.DeviceServiceParams = new DeviceServiceLockoutParameters
            {
                Access = lockout.ValueText,
                Enabled = lockout.ValueBoolean.Value,
                AllowedAttempts = lockout.ValueLong.Value,
                LockoutDuration = values[ParameterNamesService.DeviceServiceLockoutDuration].ValueLong.Value
            };
            serviceParameters.UserDefinedFieldTitleTool01 = values[ParameterNamesService.UDF01NameRename].ValueText;
            serviceParameters.UserDefinedFieldTitleTool02 = values[ParameterNamesService.UDF02NameRename].ValueText;
            serviceParameters.MaintenanceDateLockout = values[ParameterNamesService.MaintenanceDateLockout].ValueBoolean;
            serviceParameters.DeviceBanner = values[ParameterNamesService.DeviceBanner].ValueText;
            serviceParameters.DeviceBatteryControlShutdownDelaySeconds = values[ParameterNamesService.DeviceBatteryControlShutdownDelaySeconds].ValueLong;
            serviceParameters.CardScannerConfig = (CardScannerConfig)values[ParameterNamesService.CardScannerConfig].ValueLong.Value;
            serviceParameters.WebServiceCalibrationMapId = values[ParameterNamesService.WebServiceCalibrationMapId].ValueLong;
            serviceParameters.WebServiceInspectionMapId = values[ParameterNamesService.WebServiceInspectionMapId].ValueLong;
            serviceParameters.WebServiceVerificationMapId = values[ParameterNamesService.WebServiceVerificationMapId].ValueLong;
            serviceParameters.TrackingBagsAutoCreate = values[ParameterNamesService.TrackingBagsAutoCreate].ValueBoolean;
            serviceParameters.ToolDisplayFormattingPrimary = values[ParameterNamesService.ToolDisplayFormattingPrimary].ValueText;
            serviceParameters.ToolDisplayFormattingDetails = values[ParameterNamesService.ToolDisplayFormattingDetails].ValueText;
            var badgeScanner = values[ParameterNamesService.BadgeScannerFormat];
            serviceParameters.BadgeScannerFormat = new WcfBadgeScannerFormat(badgeScanner.ValueDateTime, badgeScanner.ValueBoolean);
            return serviceParameters;
        }

        /// <summary>
        /// Writes the parts of the settings that are set; a null part keeps its stored rows. A
        /// null smtpPassword keeps the stored password.
        /// </summary>
        public void UpdateServiceParameters(WcfServiceParameters update, string smtpPassword = null)
        {
            if (update.SmtpParams != null)
            {
                Update(new WcfParameter(ParameterNamesService.SmtpServer, update.SmtpParams.HostName, null, update.SmtpParams.HostPort, null, update.SmtpParams.Enable));
                Update(new WcfParameter(ParameterNamesService.SmtpFromAddress, update.SmtpParams.FromAddress, null, null, null, update.SmtpParams.UseSsl));
                Update(new WcfParameter(ParameterNamesService.SmtpFromName, update.SmtpParams.FromName));
                Update(new WcfParameter(ParameterNamesService.SmtpUserName, update.SmtpParams.UserName));
            }
            if (smtpPassword != null)
            {
                Update(new WcfParameter(ParameterNamesService.SmtpPassword, smtpPassword));
            }
            if (update.AuthenticationParams != null)
            {
                Update(new WcfParameter(ParameterNamesService.AuthenticationMode, valueLong: (int)update.AuthenticationParams.Mode));
                if (update.AuthenticationParams.UserDomains != null)
                {
                    new UserDomainsDb(mDbConnection).ReplaceAll(update.AuthenticationParams.UserDomains);
                }
            }
            if (update.SystemFileUpdateDate.HasValue)
                Update(new WcfParameter(ParameterNamesService.SystemFileUpdateDate, valueDateTime: update.SystemFileUpdateDate));
            if (update.IssuedToolsPastDueTimeLength.HasValue)
                Update(new WcfParameter(ParameterNamesService.IssuedToolsPastDueTimeLength, valueLong: update.IssuedToolsPastDueTimeLength));
            if (update.DeviceServiceParams != null)
            {
                Update(new WcfParameter(ParameterNamesService.DeviceServiceLockout, update.DeviceServiceParams.Access, null, update.DeviceServiceParams.AllowedAttempts, null, update.DeviceServiceParams.Enabled));
                Update(new WcfParameter(ParameterNamesService.DeviceServiceLockoutDuration, valueLong: update.DeviceServiceParams.LockoutDuration));
            }
            if (update.UserDefinedFieldTitleTool01 != null)
                Update(new WcfParameter(ParameterNamesService.UDF01NameRename, update.UserDefinedFieldTitleTool01));
            if (update.UserDefinedFieldTitleTool02 != null)
                Update(new WcfParameter(ParameterNamesService.UDF02NameRename, update.UserDefinedFieldTitleTool02));
            if (update.MaintenanceDateLockout.HasValue)
                Update(new WcfParameter(ParameterNamesService.MaintenanceDateLockout, valueBoolean: update.MaintenanceDateLockout));
            if (update.DeviceBanner != null)
                Update(new WcfParameter(ParameterNamesService.DeviceBanner, update.DeviceBanner));
            if (update.DeviceBatteryControlShutdownDelaySeconds.HasValue)
                Update(new WcfParameter(ParameterNamesService.DeviceBatteryControlShutdownDelaySeconds, valueLong: update.DeviceBatteryControlShutdownDelaySeconds));
            if (update.CardScannerConfig.HasValue)
                Update(new WcfParameter(ParameterNamesService.CardScannerConfig, valueLong: (int)update.CardScannerConfig.Value));
            if (update.WebServiceCalibrationMapId.HasValue)
                Update(new WcfParameter(ParameterNamesService.WebServiceCalibrationMapId, valueLong: update.WebServiceCalibrationMapId));
            if (update.WebServiceInspectionMapId.HasValue)
                Update(new WcfParameter(ParameterNamesService.WebServiceInspectionMapId, valueLong: update.WebServiceInspectionMapId));
            if (update.WebServiceVerificationMapId.HasValue)
                Update(new WcfParameter(ParameterNamesService.WebServiceVerificationMapId, valueLong: update.WebServiceVerificationMapId));
            if (update.TrackingBagsAutoCreate.HasValue)
                Update(new WcfParameter(ParameterNamesService.TrackingBagsAutoCreate, valueBoolean: update.TrackingBagsAutoCreate));
            if (update.ToolDisplayFormattingPrimary != null)
                Update(new WcfParameter(ParameterNamesService.ToolDisplayFormattingPrimary, update.ToolDisplayFormattingPrimary));
            if (update.ToolDisplayFormattingDetails != null)
                Update(new WcfParameter(ParameterNamesService.ToolDisplayFormattingDetails, update.ToolDisplayFormattingDetails));
            if (update.BadgeScannerFormat != null)
                Update(new WcfParameter(ParameterNamesService.BadgeScannerFormat, null, update.BadgeScannerFormat.ConfigFileTimeStamp, null, null, update.BadgeScannerFormat.UseStringFormatting));
        }

        public AuthenticationParameters GetAuthenticationParams()
        {
            return GetAuthenticationParams(GetValidOrDefault(ParameterNamesService.AuthenticationMode));
        }

        private AuthenticationParameters GetAuthenticationParams(WcfParameter mode)
        {
            return new AuthenticationParameters
            {
                Mode = (AuthenticationMode)mode.ValueLong.Value,
                UserDomains = new UserDomainsDb(mDbConnection).GetListOfAll().ToArray()
            };
        }

        /// <summary>
        /// 0 means issued tools never become past due.
        /// </summary>
        public int GetIssuedToolPastDueMinutes()
        {
            return GetValidOrDefault(ParameterNamesService.IssuedToolsPastDueTimeLength).ValueLong.Value;
        }

        public (string primaryFormatting, string detailsFormatting) GetToolDisplayFormatting()
        {
            return (GetValidOrDefault(ParameterNamesService.ToolDisplayFormattingPrimary).ValueText,
                GetValidOrDefault(ParameterNamesService.ToolDisplayFormattingDetails).ValueText);
        }

        public bool GetTrackingBagsAutoCreate()
        {
            return GetValidOrDefault(ParameterNamesService.TrackingBagsAutoCreate).ValueBoolean.Value;
        }

        /// <summary>
        /// The titles of the tools' user fields 01 and 02, in that order.
        /// </summary>
        public string[] GetUserDefinedFieldTitles()
        {
            return new[]
            {
                GetValidOrDefault(ParameterNamesService.UDF01NameRename).ValueText,
                GetValidOrDefault(ParameterNamesService.UDF02NameRename).ValueText
            };
        }

        private WcfParameter GetValidOrDefault(ParameterNamesService paramName)
        {
            var parameter = Get(paramName);
            return parameter != null && IsValidServiceParameter(paramName, parameter) ? parameter : GetDefaultServiceParameter(paramName);
        }

        private static bool IsValidServiceParameter(ParameterNamesService paramName, WcfParameter parameter)
        {
            switch (paramName)
            {
                case ParameterNamesService.SmtpServer:
                    return parameter.ValueBoolean.HasValue && parameter.ValueLong.HasValue;
                case ParameterNamesService.SmtpFromAddress:
                    return parameter.ValueBoolean.HasValue;
                case ParameterNamesService.AuthenticationMode:
                    return parameter.ValueLong.HasValue && Enum.IsDefined(typeof(AuthenticationMode), parameter.ValueLong.Value);
                case ParameterNamesService.IssuedToolsPastDueTimeLength:
                    return WcfServiceParametersValidator.ValidateIssuedToolsPastDueTimeLength(parameter.ValueLong, out _);
                case ParameterNamesService.DeviceServiceLockout:
                    return parameter.ValueBoolean.HasValue && DeviceServiceLockoutParametersValidator.ValidateDeviceServiceLockoutAttempts(parameter.ValueLong, out _);
                case ParameterNamesService.DeviceServiceLockoutDuration:
                    return DeviceServiceLockoutParametersValidator.ValidateDeviceServiceLockoutDuration(parameter.ValueLong, out _);
                case ParameterNamesService.DeviceBatteryControlShutdownDelaySeconds:
                    return WcfServiceParametersValidator.ValidateDeviceBatteryControlShutdownDelay(parameter.ValueLong, out _);
                case ParameterNamesService.CardScannerConfig:
                    return parameter.ValueLong.HasValue && Enum.IsDefined(typeof(CardScannerConfig), parameter.ValueLong.Value);
                case ParameterNamesService.MaintenanceDateLockout:
                case ParameterNamesService.TrackingBagsAutoCreate:
                    return parameter.ValueBoolean.HasValue;
                case ParameterNamesService.UDF01NameRename:
                case ParameterNamesService.UDF02NameRename:
                case ParameterNamesService.ToolDisplayFormattingPrimary:
                case ParameterNamesService.ToolDisplayFormattingDetails:
                    return !string.IsNullOrEmpty(parameter.ValueText);
                default:
                    return true;
            }
        }

        /// <summary>
        /// Every default built here must pass IsValidServiceParameter.
        /// </summary>
        private static WcfParameter GetDefaultServiceParameter(ParameterNamesService paramName)
        {
            switch (paramName)
            {
                case ParameterNamesService.SmtpServer:
                    return new WcfParameter(paramName, string.Empty, null, SMTP_DEFAULT_PORT, null, false);
                case ParameterNamesService.SmtpFromAddress:
                    return new WcfParameter(paramName, string.Empty, valueBoolean: false);
                case ParameterNamesService.AuthenticationMode:
                    return new WcfParameter(paramName, valueLong: (int)AuthenticationMode.SelfContained);
                case ParameterNamesService.IssuedToolsPastDueTimeLength:
                    return new WcfParameter(paramName, valueLong: 0);
                case ParameterNamesService.DeviceServiceLockout:
                    return new WcfParameter(paramName, null, null, DEVICE_SERVICE_LOCKOUT_DEFAULT_ATTEMPTS, null, false);
                case ParameterNamesService.DeviceServiceLockoutDuration:
                    return new WcfParameter(paramName, valueLong: DEVICE_SERVICE_LOCKOUT_DEFAULT_DURATION_MINUTES);
                case ParameterNamesService.DeviceBatteryControlShutdownDelaySeconds:
                    return new WcfParameter(paramName, valueLong: WcfServiceParametersValidator.DEFAULT_BATTERY_CONTROL_SHUTDOWN_DELAY_SECONDS);
                case ParameterNamesService.CardScannerConfig:
                    return new WcfParameter(paramName, valueLong: (int)CardScannerConfig.All);
                case ParameterNamesService.MaintenanceDateLockout:
                    return new WcfParameter(paramName, valueBoolean: false);
                case ParameterNamesService.TrackingBagsAutoCreate:
                    return new WcfParameter(paramName, valueBoolean: true);
                case ParameterNamesService.UDF01NameRename:
                    return new WcfParameter(paramName, "User01");
                case ParameterNamesService.UDF02NameRename:
                    return new WcfParameter(paramName, "User02");
                case ParameterNamesService.ToolDisplayFormattingPrimary:
                    return new WcfParameter(paramName, ToolDisplayFormatting.GetPrimaryFormattingDefault());
                case ParameterNamesService.ToolDisplayFormattingDetails:
                    return new WcfParameter(paramName, ToolDisplayFormatting.GetDetailsFormattingDefault());
                default:
                    return new WcfParameter(paramName);
            }
        }
    }
}
