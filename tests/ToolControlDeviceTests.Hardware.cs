using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using ToolControlDatabase.DisplayClasses;
using ToolControlDevice.Hardware.Boot;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.DoorStatus;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.Locker;
using ToolControlDevice.Hardware.Toolbox.Camera_Calibration;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ToolControlDevice's hardware code: the bootloaders' firmware file parser, a camera board's command queue
    /// over a loopback connection, the locker's scan on its HAL mock, the door status provider and
    /// the camera calibration's strip finders on drawn calibration images.
    /// </summary>
    public partial class ToolControlDeviceTests
    {
        [Fact]
        public void SRecordFile_IsParsedAddressLowByteFirst_AndABadChecksumRefused()
        {
            string file = Path.GetTempFileName();
            try
            {
                // A header (skipped), an S1 record at 0x1234 with 01 02 03, an S2 record at
                // 0x012345 with AA, and the end record (skipped).
                File.WriteAllLines(file, new[] { "S00600004844521B", "S1061234010203AD", "S205012345AAE7", "S9030000FC" });
                var records = SFileParser.ReadDataFromSFile(file).ToList();
                Assert.Equal(2, records.Count);
                Assert.Equal(new byte[] { 0x34, 0x12, 0x00, 0x00, 0x01, 0x02, 0x03 }, records[0]);
                Assert.Equal(new byte[] { 0x45, 0x23, 0x01, 0x00, 0xAA }, records[1]);

                File.WriteAllLines(file, new[] { "S1061234010203AC" });
                Assert.Throws<FormatException>(() => SFileParser.ReadDataFromSFile(file).ToList());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void CameraCommandQueue_RepliedCommandSucceeds_UnansweredOneTimesOutAndStopsTheQueue()
        {
            // The camera board connects in to this computer's hardware network address, here the
            // loopback address.
            ToolControlDevice.Properties.Settings.Default["CameraIpAddress"] = "127.0.0.1";
            var hwInterface = new HardwareInterface(CameraHardwareSlots.Master);
            var camera = new CameraHW(hwInterface, 1);
            hwInterface.StartConnecting();
            using (var board = new TcpClient("127.0.0.1", 50000))
            {
                var stream = board.GetStream();
                stream.ReadTimeout = 5000;
                var results = new BlockingCollection<ConditionInfo>();
                SpinWait.SpinUntil(() => hwInterface.Connected, 5000);

                new HardwareCommandQueue(camera, ConditionLocations.InitializeCameraSettings,
                    new List<IHardwareCommandProvider> { new SetCameraOperationalOptionsCommand(true, null) }).Start(results.Add);
                // SetOperationalOptions (29) with its two bytes, then the board's reply: ResponseCmd
                // with the response code Success in its second byte.
                Assert.Equal(new byte[] { 29, 0, 2, 0, 0, 0, 1, 0 }, Read(stream, 8));
                byte[] reply = { 0xFE, 0xFF, 2, 0, 0, 0, 0x01, 0x00 };
                stream.Write(reply, 0, reply.Length);
                Assert.True(results.TryTake(out ConditionInfo result, 5000));
                Assert.Equal(ConditionCodes.Success, result.Condition);

                var unanswered = new SetCameraOperationalOptionsCommand(false, null) { TimeoutMillisecs = 300 };
                new HardwareCommandQueue(camera, ConditionLocations.InitializeCameraSettings,
                    new List<IHardwareCommandProvider> { unanswered, new SetCameraOperationalOptionsCommand(true, null) }).Start(results.Add);
                Assert.Equal(new byte[] { 29, 0, 2, 0, 0, 0, 0, 0 }, Read(stream, 8));
                Assert.True(results.TryTake(out result, 5000));
                Assert.Equal(ConditionCodes.HardwareCommandTimeout, result.Condition);
                Assert.Equal(CommandResults.Timeout.ToString(), result.Details);
                // The queue stops at the failure: the second command is never sent.
                Thread.Sleep(300);
                Assert.Equal(0, board.Available);
            }
            camera.Dispose();
        }

        private static byte[] Read(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                Assert.True(n > 0);
                read += n;
            }
            return buffer;
        }

        [Fact]
        public void LockerScanOnTheHalMock_IssuesTheToolNotSeenAndReturnsItWhenSeenAgain()
        {
            var hal = new LockerHALMock();
            var wrench = new ToolTagStateData { ID = 7, Tag = "E2001A", Issued = false };
            var hammer = new ToolTagStateData { ID = 8, Tag = "E2002B", Issued = false };
            var lockerState = new List<ToolTagStateData> { wrench, hammer };

            // The door closes on a scan that sees the hammer and a tag of no tool: the wrench
            // was taken.
            hal.InjectTagReadData(new RfidReadSet(new[] { "E2002B", "FFFF", "E2002B" }));
            var taken = ToolProcessor.ProcessTools(hal.TagReaderInterface.ReadTags(0), lockerState);
            Assert.Equal(new[] { wrench }, taken.ToolsToIssue);
            Assert.Empty(taken.ToolsToReturn);
            Assert.Equal(new[] { "FFFF" }, taken.UnknownTags);

            // The wrench, now issued, is seen again: it was returned.
            wrench.Issued = true;
            hal.InjectTagReadData(new RfidReadSet(new[] { "E2001A", "E2002B" }));
            var returned = ToolProcessor.ProcessTools(hal.TagReaderInterface.ReadTags(0), lockerState);
            Assert.Empty(returned.ToolsToIssue);
            Assert.Equal(new[] { wrench }, returned.ToolsToReturn);
            Assert.Empty(returned.UnknownTags);
        }

        /// <summary>
        /// The battery control board's link as the door status provider sees it: what the device
        /// sends is recorded.
        /// </summary>
        private class RecordingHardwareInterface : IHardwareInterface
        {
            public readonly List<Tuple<HardwareCommands, byte[]>> Sent = new List<Tuple<HardwareCommands, byte[]>>();
            public event Action<HardwareCommands, byte[]> MessageReceived;
            public event Action<object, bool> ConnectionChangedEvent;

            public void CommandSend(HardwareCommands command, byte[] data)
            {
                Sent.Add(Tuple.Create(command, data));
            }

            public void Dispose()
            {
            }
        }

        [Fact]
        public void DoorStatusReport_IsParsedAndReported_AShortOneOnlyAnswered()
        {
            var hwInterface = new RecordingHardwareInterface();
            var provider = new DoorStatusProvider(hwInterface, null);
            var reported = new List<DoorStatusData>();
            provider.DoorStatusUpdated += reported.Add;

            // Unlocking in process and unlocked (first byte), door closed (second byte).
            provider.ProcessDoorStatus(new byte[] { 0x81, 0x00 });
            provider.ProcessDoorStatus(new byte[] { 0x00 });

            var status = Assert.Single(reported);
            Assert.True(status.UnlockingInProcess);
            Assert.False(status.IsLocked);
            Assert.True(status.IsClosed);
            // Every report is answered, so the board keeps reporting.
            Assert.Equal(2, hwInterface.Sent.Count(s => s.Item1 == HardwareCommands.ResponseCmd));
        }

        /// <summary>
        /// A raw calibration image as a camera sends it: a 31-byte header with the resolution and
        /// the analog gains (red, green, blue), then one byte a pixel; bright round fids of two
        /// thirds of the spacing on a dark ground.
        /// </summary>
        private static CalibrationImage DrawCalibrationImage(int width, int height, double fidSpacing, byte[] gains, IEnumerable<Tuple<int, int>> fidCenters)
        {
            byte[] data = new byte[31 + width * height];
            data[1] = 31;
            data[2] = (byte)width;
            data[3] = (byte)(width >> 8);
            data[4] = (byte)height;
            data[5] = (byte)(height >> 8);
            data[25] = gains[0];
            data[27] = gains[1];
            data[29] = gains[2];
            for (int i = 31; i < data.Length; i++)
            {
                data[i] = 20;
            }
            double radius = fidSpacing / 3;
            foreach (var center in fidCenters)
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        if (Math.Pow(x - center.Item1, 2) + Math.Pow(y - center.Item2, 2) <= radius * radius)
                        {
                            data[31 + y * width + x] = 200;
                        }
                    }
                }
            }
            return new CalibrationImage(data, 1);
        }

        [Fact]
        public void CalibrationImages_PositionStripOfThePatternFrontHalfIsFound_WhiteBalanceBringsTheGreenGainToTheCap()
        {
            const int spacing = 24;
            // Position strip rows 3-3-3-3-1-3, the start of its pattern: 1 is a fid in the left
            // column, 3 one in each column.
            var rows = new[] { 3, 3, 3, 3, 1, 3 };
            var positionFids = rows.SelectMany((value, row) => new[] { 1, 2 }.Where(bit => (value & bit) != 0)
                .Select(bit => Tuple.Create(40 + (bit - 1) * spacing, 30 + row * spacing)));
            var positionStrip = new PositionStripFinder(DrawCalibrationImage(120, 200, spacing, new byte[] { 8, 8, 8 }, positionFids), spacing);
            Assert.True(positionStrip.IsValid);
            Assert.Equal(52, positionStrip.CenterXInCalibrationRawSpace);

            // Calibration strip columns 31-31-15-31-31-31-31-23, the start of its pattern: bit n is
            // a fid in row n. The green analog gain is far above the others, so green needs the
            // largest gain and is the one brought to the cap of 31.
            var columns = new[] { 31, 31, 15, 31, 31, 31, 31, 23 };
            var stripFids = columns.SelectMany((value, column) => Enumerable.Range(0, 5).Where(bit => (value & (1 << bit)) != 0)
                .Select(bit => Tuple.Create(30 + column * spacing, 30 + bit * spacing)));
            var calibrationStrip = new CalibrationStripFinder(DrawCalibrationImage(240, 170, spacing, new byte[] { 8, 63, 8 }, stripFids), spacing);
            Assert.Equal(columns, calibrationStrip.CalibrationStripSegment.Select(c => c.Value));
            Assert.Equal(31, new CalibrationStripWhiteBalance(calibrationStrip).ColorGains.Green);
        }

        [Fact]
        public void DewarpOfTheCameraViewTablesAlone_GivesACalibrationRawPointItsEarlyLinearEstimate()
        {
            // The view tables as a camera reports them, with no calibration image: a view raw
            // column lies two pixels right of its dewarped one.
            var dewarp = new CalibrationStripDewarpCorrected(1, Enumerable.Repeat(2.0, 1280).ToArray(), new double[288], new System.Drawing.Point(100, -400));
            Assert.Equal(new System.Windows.Point(8, 20), dewarp.FromCalibrationRawToViewDewarped(new System.Windows.Point(10, 20)));
        }
    }
}
