/*
 * Validates, constrains and encodes column and row dewarp tables into one signed-byte payload:
 * 1280 column bytes followed by 288 row bytes. Each value is multiplied by its table's scale and
 * rounded. ConstrainDewarps first keeps every value within one signed byte after scaling and
 * within the table's index range.
 */
using System;
using Common;
using ToolControlHardware.Communication.Commands;
using ToolControlDevice.Hardware.CameraBoard;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlDevice.Hardware.Commands
{
    public class SendDewarpAveragesDataCommand : AbstractCommandProvider
    {
        public const int NUM_COLUMNS = 1280;
        public const int NUM_ROWS = 288;

        public const double DEWARP_SCALE_COLUMN = 4.0;
        public const double DEWARP_SCALE_ROW = -4.0;
        public const double MAX_DEWARP_VALUE = 127.0;
        public const double MIN_DEWARP_VALUE = -128.0;

        public SendDewarpAveragesDataCommand(double[] dewarpColumns, double[] dewarpRows, Action<CommandResults> callback = null) :
            base(HardwareCommands.SendDewarpTableAverages, callback, true, HardwareTimeouts.LONG) // long timeout due to erase flash
        {
            // Both lengths are checked before any encoding, and a wrong length throws
            // ArgumentException.
            if (dewarpColumns.Length != NUM_COLUMNS)
            {
                throw new ArgumentException("Incorrect number of dewarp columns");
            }

            if (dewarpRows.Length != NUM_ROWS)
            {
                throw new ArgumentException("Incorrect number of dewarp rows");
            }

            double[] dewarpColumnsToSend = ConstrainDewarps(dewarpColumns, DEWARP_SCALE_COLUMN, MAX_DEWARP_VALUE, MIN_DEWARP_VALUE);
            double[] dewarpRowsToSend = ConstrainDewarps(dewarpRows, DEWARP_SCALE_ROW, MAX_DEWARP_VALUE, MIN_DEWARP_VALUE);
            List<byte> payload = new List<byte>(NUM_ROWS + NUM_COLUMNS);

            // For columns, 31.75 times 4 is 127 and is sent as 0x7F, while -1 gives -4 and is sent
            // as 0xFC.
            payload.AddRange(dewarpColumnsToSend.Select(n => unchecked((byte)(sbyte)Math.Round(n * DEWARP_SCALE_COLUMN))));
            payload.AddRange(dewarpRowsToSend.Select(n => unchecked((byte)(sbyte)Math.Round(n * DEWARP_SCALE_ROW))));
            mPayload = payload.ToArray();
        }


        private double[] ConstrainDewarps(double[] dewarps, double scale, double maxValue, double minValue)
        {
            // Example for columns at scale 4: 40.3 scales to 161, clamps to 127 and returns as
            // 31.75. At index 0 a value of -5 is raised to 0, and at the last index any positive
            // value is lowered to 0. This keeps index plus value between 0 and the length minus 1.
            return dewarps.
                Select(d => Math.Round(d * scale)).
                Select(d => Math.Max(minValue, d)).
                Select(d => Math.Min(maxValue, d)).
                Select(d => d / scale).
                Select((d, idx) => Math.Max(d, -1 * idx)).
                Select((d, idx) => Math.Min(d, dewarps.Length - idx - 1)).
                ToArray();
        }

    }
}
