using Common;
using ToolControlSystem.LocalizedEnums;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Gives ImageStorageOptions display names from the EnumStrings resources.
    /// </summary>
    internal class ImageStorageOptionsLocalizedEnumConverter : ResourceEnumConverter
    {
        public ImageStorageOptionsLocalizedEnumConverter() : base(typeof(ImageStorageOptions), EnumStrings.ResourceManager)
        {
        }
    }
}
