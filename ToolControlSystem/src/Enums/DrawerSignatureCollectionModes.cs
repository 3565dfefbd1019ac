using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Which drawer signature or image a device collects; numbered by position, so keep the order.
    /// </summary>
    [TypeConverter(typeof(DrawerSignatureCollectionModesLocalizedEnumConverter))]
    public enum DrawerSignatureCollectionModes
    {
        DrawerImage,        // collect the image of a drawer part of the daily check
        Absent,             // collect an empty drawer signature
        Present,            // collect a full drawer signature
        EmptyPallets,       // collect an empty pallet signature
    }
}
