using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.ToolBox;
using ToolControlDevice.Hardware.Toolbox;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 010's toolbox (Hardware/ToolBox) on its own ToolboxHALMock: no camera or board is attached.
    /// </summary>
    public partial class ToolControlDeviceTests
    {
        /// <summary>
        /// Model 91: the four-camera toolbox simulator.
        /// </summary>
        private const string ToolboxSimulatorSerialNumber = "Z91AT001";

        [Fact]
        public void PocketSignatureIsSerializedAndReadBack()
        {
            var absent = new ColorSignature { Colors = new List<ColorData> { new ColorData(20, 10, 90, 70), new ColorData(74, 20, 128, 30) } };
            var present = new ColorSignature { Colors = new List<ColorData> { new ColorData(110, 25, 200, 100) } };
            var signature = new PocketSignature
            {
                Regions = new List<RegionSignature>
                {
                    new RegionSignature { CameraRegionID = 7, CameraNumber = 2, NumPixels = 1500, StoredSignatures = new List<ColorSignature> { absent, present } }
                }
            };

            string stored = SignatureSerializer.SerializeToString(signature);

            // the short names the database rows hold; the cache is not stored
            Assert.Equal("{\"R\":[{\"I\":7,\"CN\":2,\"N\":1500,\"S\":[{\"C\":[{\"V\":[70,20,10,90]},{\"V\":[30,74,20,128]}]},{\"C\":[{\"V\":[100,110,25,200]}]}]}]}", stored);

            // read back the way a stored row is, through PocketSignatureFull
            var read = new PocketSignatureFull(new WcfPocketSignature { PocketID = 31, Signature = stored }, false).Signature;
            Assert.Equal(31, read.Cache.PocketID);
            RegionSignature region = Assert.Single(read.Regions);
            Assert.Equal((7, 2, 1500), (region.CameraRegionID, region.CameraNumber, region.NumPixels));
            Assert.Equal(1, read.GetNumStoredPresentSignatures());
            Assert.Equal(new[] { 20, 10, 90, 70, 74, 20, 128, 30 }, region.StoredSignatures[0].Colors.SelectMany(c => new[] { c.Hue, c.Saturation, c.Intensity, c.Percent }));
            Assert.True(read.CameraIdsMatch(signature));
        }

        [Fact]
        public void PocketIsDetectedAbsentPresentOrWrongFromTheColoursReportedForItsRegion()
        {
            var absent = new ColorSignature { Colors = new List<ColorData> { new ColorData(20, 16, 128, 100) } };
            var present = new ColorSignature { Colors = new List<ColorData> { new ColorData(100, 20, 160, 100) } };
            var pocket = new PocketSignature
            {
                Regions = new List<RegionSignature> { new RegionSignature { CameraRegionID = 3, CameraNumber = 1, NumPixels = 900, StoredSignatures = new List<ColorSignature> { absent, present } } },
                Cache = new PocketDetectionCache(12) { Tolerance = 5 }
            };
            PocketStateDetection.DetectedState Detect(params ColorData[] reported)
            {
                var summary = new ToolDetectionSummaryData(2);
                if (reported.Length > 0)
                {
                    summary.Signatures.Add(new SignatureData(10) { CameraRegionID = 3, Colors = reported.ToList() });
                }
                return new PocketStateDetection().FindPocketDetectedState(pocket, summary, 4, false).State;
            }

            Assert.Equal(PocketStateDetection.DetectedState.Absent, Detect(absent.Colors.ToArray()));
            Assert.Equal(PocketStateDetection.DetectedState.Present, Detect(present.Colors.ToArray()));
            Assert.Equal(PocketStateDetection.DetectedState.Wrong, Detect(new ColorData(60, 16, 128, 100)));
            Assert.Equal(PocketStateDetection.DetectedState.NoData, Detect());
        }

        [Fact]
        public void ToolboxHalMock_ALockForcedShutRefusesToOpenAndStillReportsLocked()
        {
            var hal = new ToolboxHALMock(ToolboxSimulatorSerialNumber);
            Assert.Equal(CommandResults.Success, SetMode(hal, SystemModes.Production));
            Assert.False(IsLocked(hal));

            hal.LockBehavior = ToolboxHALMockLockBehaviors.ForceLocked;
            Assert.Equal(CommandResults.Error, SetMode(hal, SystemModes.Production));
            Assert.True(IsLocked(hal));

            // locking succeeds; a lock then forced open is an unexpected unlock
            Assert.Equal(CommandResults.Success, SetMode(hal, SystemModes.Idle));
            bool? unexpected = null;
            hal.UnexpectedIsLockedStatusChange += isLocked => unexpected = isLocked;
            hal.LockBehavior = ToolboxHALMockLockBehaviors.ForceUnlocked;
            Assert.Equal(false, unexpected);
            Assert.True(hal.WasUnlockedAtStartupSticky);
            Assert.False(IsLocked(hal));
        }

        private static CommandResults SetMode(ToolboxHALMock hal, SystemModes mode)
        {
            var done = new ManualResetEventSlim();
            CommandResults result = CommandResults.Timeout;
            hal.SendSetSystemMode(mode, r => { result = r; done.Set(); });
            Assert.True(done.Wait(5000));
            return result;
        }

        private static bool IsLocked(ToolboxHALMock hal)
        {
            var done = new ManualResetEventSlim();
            bool isLocked = false;
            hal.SetSystemModeInterface.SendCommandToDevice(new GetLockStateCommand((result, locked, next) => { isLocked = locked; done.Set(); }));
            Assert.True(done.Wait(5000));
            return isLocked;
        }
    }
}
