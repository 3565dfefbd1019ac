/*
 * TypeDescriptor hands out LocalizedEnumConverter for this enum. All members are implicitly
 * numbered from 0 in order, so GeneralMember is 0, Email is 12 and the last member, Database, is
 * 87. Inserting or reordering a member changes the value of every member after it.
 */
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum FieldTypes
    {
        /// <summary>
        /// GeneralMember is the only member that carries the NotLocalized attribute.
        /// </summary>
        [NotLocalized]
        GeneralMember,
        Name,
        Description,
        Instructions,
        SerialNumber,
        HomeLocation,
        CustomerId,
        UserName,
        Badge,
        TemporaryBadge,
        CellPhone,
        Carrier,
        Email,
        Tag,
        ColorIdTag, // legacy
        Quantity,
        Abbreviation,
        Background,
        HostPort, // Host Port IP Port legacy
        SmtpFromAddress, // Smtp.From email address legacy
        SmtpHost, // Smtp.Host address legacy

        /// <summary>
        /// The blank line above does not break the numbering: SmtpHost is 20, so Password is 21 and
        /// DeviceServiceAccessAllowedAttempts is 23.
        /// </summary>
        Password,
        DeviceServiceAccessLockoutDuration, // DeviceServiceAccessLockoutDuration legacy
        DeviceServiceAccessAllowedAttempts, // DeviceServiceAccessAllowedAttempts legacy

        Destination,
        /// <summary>
        /// Members such as DayOfWeek, Profile, IssueBehavior and LocationType are plain members of
        /// this enum and are separate from any type of the same name.
        /// </summary>
        DayOfWeek,
        DayOfMonth,
        Time,
        ManufacturingDate,
        LastUpdated,
        Slot,
        PartNumber,
        AdminLogin,
        Profile,
        Deactivated,
        Path,
        Tolerance,
        MinQuantity,
        ReloadQuantity,
        Overdue,
        Warning,
        ArchiveImageQuality,
        Delete,
        InactivityTimeout,
        DrawerOpenTimeout,
        IssuedToolPastDue,
        DeviceShutdownPoweroffDelay,
        AuthenticationDomains,
        AuthenticationMode,
        ServicePort,
        StreamingPort,
        ApiHttpsPort, //api and stream are also ports so I didn't bother creating another field for just API
        FileServerPath,
        DatabaseName,
        DatabaseServer,
        ResponsibleDevice,
        ServiceHttpsPort,
        ServiceHttpsHostName,
        ToolId,
        PocketId,
        Minimum,
        Maximum,
        ReorderPoint,
        ReorderQuantity,
        ApiHttpPort,
        Expires,
        NotBefore,
        IssuedAt,
        IssueBehavior,
        PersonalToolId,
        LocationId,
        MasterToolId,
        Image,
        CribSessionTimeout,
        AdminSessionTimeout,
        ParentId,
        PortalSessionTimeout,
        ChildId,
        TargetTable,
        DataType,
        LocationType,
        UserDefinedFields,
        DisplayFormatting,
        Favorite,
        CompartmentNumber,
        Integer,
        Text,
        /// <summary>
        /// Integer, Text and Database take 85, 86 and 87.
        /// </summary>
        Database,
    }
}
