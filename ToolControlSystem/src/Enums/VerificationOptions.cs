/*
 * Bitwise-combinable verification options; image capture is the only defined flag.
 */
using System;
namespace ToolControlSystem.Enums
{
    [Flags]
    public enum VerificationOptions
    {
        /// <summary>
        /// Lowest bit; a value of zero selects no option.
        /// </summary>
        ImageCapture = 1,
    }
}
