/*
 * TypeDescriptor hands out LocalizedEnumConverter for this enum. Every member has an explicit
 * value, and the values run without a gap from 1 to 41. No member is 0, so default(LocationTypes)
 * or an unset field holds 0, which names no member and is not Undefined.
 */
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Hardware Types    DO NOT USE 0, because it can cause a conflict with a database domain constraint which will result locations not being able to save.
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum LocationTypes
    {
        OrgLocation     = 1,
        WorkLocation    = 2,
        OpticalToolBox  = 3,
        RfidCabinet     = 4,
        ToolCrib        = 5,
        ToolCribSub     = 6,
        ToolKiosk       = 7,
        Portal          = 8,
        /// <summary>
        /// Undefined is an ordinary member with the value 9, not the enum's zero default.
        /// </summary>
        Undefined       = 9,
        Device          = 10,
        Building        = 11,
        Cart            = 12,
        Drawer          = 13,
        Workstation     = 14,
        Storeroom       = 15,
        Toolboard       = 16,
        Reader          = 17,
        ReaderGroup     = 18,
        COMPANY         = 19,
        PLANT           = 20,
        RACK            = 21,
        Room            = 22,
        ROBOT           = 23,
        KIT_LOCATION    = 24,
        LOCAL_FILE_SERVER = 25,
        UE20            = 26,
        ToolTower       = 27,
        WorkCell        = 28,
        LaserTool       = 29,
        TrackedTool     = 30,
        Hrt             = 31,
        Aircraft        = 32,
        WarehouseService = 33,
        ArchiveService  = 34,
        RoboticCell     = 35,
        OemService      = 36,
        ProductionToolService = 37,
        ToolCheckController = 38,
        DeliveryLocker  = 39,
        MaintenanceLocalLocation = 40,
        /// <summary>
        /// Default is the member with value 41; it is not default(LocationTypes), which is 0.
        /// </summary>
        Default         = 41,
    }
}
