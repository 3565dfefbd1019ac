using Common;
using ToolControlSystem.LocalizedEnums;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Gives DrawerSignatureCollectionModes display names from the EnumStrings resources.
    /// </summary>
    internal class DrawerSignatureCollectionModesLocalizedEnumConverter : ResourceEnumConverter
    {
        public DrawerSignatureCollectionModesLocalizedEnumConverter() : base(typeof(DrawerSignatureCollectionModes), EnumStrings.ResourceManager)
        {
        }
    }
}
