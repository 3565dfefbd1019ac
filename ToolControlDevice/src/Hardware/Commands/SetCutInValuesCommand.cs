/*
 * Packs the top cut-in values followed by the bottom ones, two bytes each, into a fixed 56-byte
 * SetCutInValues payload.
 */
using System;
using Common;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
    public class SetCutInValuesCommand : AbstractCommandProvider
    {
        public SetCutInValuesCommand(int[] cutInsTop, int[] cutInsBottom, Action<CommandResults> callback = null) :
            base(HardwareCommands.SetCutInValues, callback, true, HardwareTimeouts.SHORT) // short timeout by default
        {
            mPayload = new byte[(1 + 6) * 2 * 4]; // 2 bytes * 7 cut-ins * 4 TCU containers
            // Together the arrays supply up to 28 values. Fewer leave the remaining bytes zero,
            // and more run past the array and throw IndexOutOfRangeException.
            int idx = 0;

            foreach (int cutin in cutInsTop)
            {
                mPayload[idx++] = cutin.GetByte(0);
                mPayload[idx++] = cutin.GetByte(1);
            }

            foreach (int cutin in cutInsBottom)
            {
                mPayload[idx++] = cutin.GetByte(0);
                mPayload[idx++] = cutin.GetByte(1);
            }
        }

    }
}
