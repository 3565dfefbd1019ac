using System;

namespace ToolControlHardware.Communication.Commands
{
    public static class Int32Extensions
    {
        /// <summary>
        /// Returns one byte of the value as it goes on the wire, index 0 being the low byte, e.g.
        /// 0x1234.GetByte(1) is 0x12. Negative values give their two's-complement bytes.
        /// </summary>
        public static byte GetByte(this Int32 value, int index)
        {
            return (byte)(value >> (8 * index));
        }
    }
}
