/*
 * Values run 0 to 3; though Flags is absent, Both equals Close | Open (1 | 2).
 */
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    [TypeConverter(typeof(ImageStorageOptionsLocalizedEnumConverter))]
    public enum ImageStorageOptions
    {
        Neither,
        Close,
        Open,
        Both,
    }
}
