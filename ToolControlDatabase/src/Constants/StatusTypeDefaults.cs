using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Constants
{
    /// <summary>
    /// The built-in status types, one per ToolStatuses value. The user custom slots are not
    /// protected and start undefined.
    /// </summary>
    public static class StatusTypeDefaults
    {
        private static readonly ToolStatuses[] AlertStatuses =
        {
            ToolStatuses.Lost, ToolStatuses.MaintenanceOverdue, ToolStatuses.WrongTool, ToolStatuses.IssuedPastDue,
            ToolStatuses.DeviceOffline, ToolStatuses.BadDrawerState, ToolStatuses.DeviceHardwareError, ToolStatuses.UnlockedWithKey,
            ToolStatuses.BatteryCritical, ToolStatuses.DeviceLockedDown, ToolStatuses.CommunicationError
        };

        private static readonly ToolStatuses[] WarningStatuses =
        {
            ToolStatuses.MaintenancePending, ToolStatuses.NeedsConfirm, ToolStatuses.LowBattery, ToolStatuses.AccessTimeout,
            ToolStatuses.ToolQuantityLow, ToolStatuses.KitTemplateMismatch, ToolStatuses.KitIncomplete, ToolStatuses.NeedsVerification,
            ToolStatuses.KitLowQuantity, ToolStatuses.InfoConflict, ToolStatuses.NoCompartmentsAvailable, ToolStatuses.RestockBagTagDrawer
        };

        private static readonly ToolStatuses[] ManagedOutOfBoxStatuses =
        {
            ToolStatuses.OutForMaintenance, ToolStatuses.OutForReplaceOrRepair, ToolStatuses.WaitingForCourier, ToolStatuses.InProcess,
            ToolStatuses.InTransit, ToolStatuses.WaitingForEmployee
        };

        public static List<WcfStatusType> GetDefaults()
        {
            return Enum.GetValues(typeof(ToolStatuses)).Cast<ToolStatuses>().Select(CreateDefault).ToList();
        }

        private static WcfStatusType CreateDefault(ToolStatuses status)
        {
            bool userCustom = typeof(ToolStatuses).GetField(status.ToString()).IsDefined(typeof(NotLocalizedAttribute), false);
            StatusTypeBehaviors behavior = AlertStatuses.Contains(status) ? StatusTypeBehaviors.Alert
                : WarningStatuses.Contains(status) ? StatusTypeBehaviors.Warning
                : ManagedOutOfBoxStatuses.Contains(status) ? StatusTypeBehaviors.ManagedOutOfBox
                : StatusTypeBehaviors.InfoOnly;
            var text = userCustom ? new WcfCustomText(status.ToString()) : new WcfCustomText(EnumStrings.ResourceManager, nameof(ToolStatuses) + "_" + status);
            var abbreviation = userCustom ? new WcfCustomText(status.ToString()) : new WcfCustomText(EnumStrings.ResourceManager, nameof(ToolStatuses) + "_" + status);
            return new WcfStatusType
            {
                Id = (int)status,
                NameText = text,
                AbbrevText = abbreviation,
                Background = behavior == StatusTypeBehaviors.Alert ? "#FF0000" : behavior == StatusTypeBehaviors.Warning ? "#FFA500" : "#808080",
                SupportedDevices = StatusTypeSupportedDevices.All,
                Behavior = behavior,
                ReturnClearPrompt = false,
                BlockSetPresent = false,
                AndonLightBehavior = StatusTypeAndonCustomBehaviors.None,
                SuppressCustomBehavior = false,
                Protected = !userCustom,
                UndefinedState = userCustom
            };
        }
    }
}
