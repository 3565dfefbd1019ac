/*
 * Bit flags where All is LocationTemplate | ToolParentChild = 3 and Deactivated means no bit set.
 */
using System;

namespace ToolControlSystem.Enums
{
    [Flags]
    public enum LocationGenericTypes
    {
        Deactivated = 0,
        LocationTemplate = 1 << 0,
        ToolParentChild = 1 << 1,
        All = LocationTemplate | ToolParentChild,
    }

}
