using System.Collections.Generic;
using System.Linq;
using Common;

namespace ToolControlDevice.Hardware.LockBoard
{
    /// <summary>
    /// The lock board's latest health report: records of a code byte and a 16-bit value, low byte
    /// first (as the camera and battery boards send theirs). A value stays until a later report
    /// holds its code again.
    /// </summary>
    public class LockBoardHealthInfo
    {
        public Dictionary<LockBoardHealthCodes, ushort> Values { get; } = new Dictionary<LockBoardHealthCodes, ushort>();

        public void ExtractFromHealthPayload(byte[] payload)
        {
            int i = 0;
            while (i + 2 < payload.Length)
            {
                var code = (LockBoardHealthCodes)payload[i++];
                Values[code] = (ushort)(payload[i++] | (payload[i++] << 8));
            }

            if (i != payload.Length)
            {
                Log.Write(Log.Type.Warning, "Lock board health report of unexpected length: " + payload.ToHexString());
            }
            Log.Write("Lock board health: " + string.Join("; ", Values.Select(v => $"{v.Key}={v.Value:X4}")));
        }
    }
}
