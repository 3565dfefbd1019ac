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
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 010's hardware code: the bootloaders' firmware file parser, a camera board's command queue
    /// over a loopback connection, the locker's scan on its HAL mock and the door status provider.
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
    }
}
