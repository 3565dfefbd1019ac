using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// To extend language support, update here, then Update DescriptionFromEnumValue in ResourceManager() in TCS.Common.Shared.Utilities to map en-xx value in 
    /// line 1 to Language enum in line three for change direction AdminClient, 
    /// then in TCS.Common.Shared.Utilities.DescriptionFromEnumValue create a like named function for change direction DeviceToCommon similar
    /// to existing GetEditFromDevice and ExportTranslationToDevice functions in TCS.Common.Shared.Extensions.EnumLanguageExtensions.
    /// </summary>
    [TypeConverter(typeof(LanguagesLocalizedEnumConverter))]
    public enum Languages
    {         
        English,
        Italian,
        French,
        Spanish,
        German,
        Portuguese,
        Chinese,
        Korean,
        Japanese,
    }
}
