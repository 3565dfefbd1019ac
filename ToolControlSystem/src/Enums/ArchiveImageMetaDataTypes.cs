/*
 * Numeric codes for the value types of archive image metadata entries.
 */
namespace ToolControlSystem.Enums;

public enum ArchiveImageMetadataTypes
{
    AsciiStringZeroTerm = 0x0002,
    Long = 0x0001
}
