/*
 * Declares enums for module item kinds and compartment kinds.
 */
namespace ToolControlSystem.Wcf
{   
    #region Forward Declarations
    public enum FxModuleItemTypes
    {
        Door = 1,
        Drawer = 2,
        ControlModule = 3,
        ChuteDropOffDoor = 4,
        EmptySpace = 5,
        BagTagDrawer = 6,
        ChutePickupDoor = 7,
        Frame = 8
    }

    /// <summary>
    /// No values are given, so Inventory is 0 and DropOff 1.
    /// </summary>
    public enum CompartmentTypes
    {
        Inventory,
        DropOff
    }
    #endregion
}
