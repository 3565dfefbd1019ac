using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Why a door operation was cancelled; NoError is 0 and so is the default, meaning no cancel
    /// reason.
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum FxDoorOperationCancelReasons
    {
        NoError,
        PickAnotherDoor,
        DoorWontOpen,
        DoorWontClose,
        DoorsClosedNotReading,
        RescanBarCode,
        CancelProcess,
        NoBagOrTagAvailable,
        ReopenDoors,
        TagScannerUnresponsive,
        TagsUnreadable,
        ItemSelectedAccidentally,
        BagNotInCompartment,
        TagNotAttached,
        ToolNotAvailable, // used when issuing master tools where no tools are to be found
    }
}
