/*
 * Numeric codes for archive image metadata entries, with their hexadecimal values.
 */
namespace ToolControlSystem.Enums;

public enum ArchiveImageMetadataCodes
{
    ImageFidsPerPixelDouble = 0x0002,
    ImageTitle = 0x010E,
    ImageFidsPerPixelString = 0x9286
}
