/*
 * Bit flags, one per day, so Monday | Friday is 2 | 32 = 34; no member is 0.
 */
using System;

namespace ToolControlSystem.Enums
{
    [Flags]
    public enum DaysOfWeek
    {
        Sunday      = 1,
        Monday      = 2,
        Tuesday     = 4,
        Wednesday   = 8,
        Thursday    = 16,
        Friday      = 32,
        Saturday    = 64,
    }
}
