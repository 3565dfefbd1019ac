using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.DrawerState;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlDevice;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.ToolBox;
using ToolControlDevice.Hardware.Toolbox;
using ToolControlDevice.Hardware.Toolbox.DrawerTraining;
using ToolControlDevice.Hardware.Toolbox.UserControls;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlHardware.Communication.Commands;
using ToolControlOperations.FoamFiles;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ToolControlDevice's toolbox (Hardware/ToolBox) on its own ToolboxHALMock: no camera or board is attached.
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
        public void PocketSeenWithColoursOfNeitherSignatureIsWrong_OneNotReportedHasNoData()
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

            Assert.Equal(PocketStateDetection.DetectedState.Wrong, Detect(new ColorData(60, 16, 128, 100)));
            Assert.Equal(PocketStateDetection.DetectedState.NoData, Detect());
        }

        [Fact]
        public void PocketStoredAsTwoRegionsOfTheLastCamera_SeenInOnlyOneWithColoursOfNeitherSignature_HasNoData()
        {
            var absent = new ColorSignature { Colors = new List<ColorData> { new ColorData(20, 16, 128, 100) } };
            var present = new ColorSignature { Colors = new List<ColorData> { new ColorData(100, 20, 160, 100) } };
            var pocket = new PocketSignature
            {
                Regions = new List<RegionSignature>
                {
                    new RegionSignature { CameraRegionID = 3, CameraNumber = 4, NumPixels = 900, StoredSignatures = new List<ColorSignature> { absent, present } },
                    new RegionSignature { CameraRegionID = 4, CameraNumber = 4, NumPixels = 900, StoredSignatures = new List<ColorSignature> { absent, present } }
                },
                Cache = new PocketDetectionCache(12) { Tolerance = 5 }
            };
            var summary = new ToolDetectionSummaryData(2);
            summary.Signatures.Add(new SignatureData(10) { CameraRegionID = 3, Colors = new List<ColorData> { new ColorData(60, 16, 128, 100) } });

            Assert.Equal(PocketStateDetection.DetectedState.NoData, new PocketStateDetection().FindPocketDetectedState(pocket, summary, 4, false).State);
        }

        /// <summary>
        /// Drawer training: an outline reaching past the last camera's view is split between the
        /// cameras it lies in, the rest going to the last one.
        /// </summary>
        [Fact]
        public void OutlineReachingPastTheLastCameraView_IsSplitBetweenTheCamerasItLiesIn()
        {
            var views = new List<CameraViewData> { new CameraViewData(1, 0, 600), new CameraViewData(2, 500, 600) };
            var rows = Enumerable.Range(0, 2).Select(r => new List<Strip> { new Strip(0, 900) }).ToList();
            var outline = new SilData(new XY(300, 40), 900, 2, rows);

            List<AssignedSilData> pieces = RegionSlicer.SliceAndAssignRegions(outline, views, 100);

            Assert.Equal(new[] { (1, 300, 249), (2, 549, 651) }, pieces.Select(p => (p.CameraNumber, p.Silhouette.Ulc.X, p.Silhouette.Width)));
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

        [Fact]
        public void ToolboxThatFailsToUnlock_ShowsTheLockFailDialog_ARetryOnceFreeOpensIt_ACancelGivesUp()
        {
            var info = new TestDeviceInfo(DeviceDatabase());
            var overlays = new BlockingCollection<AbstractOverlayVM>();
            info.EventManager.GetEvent<OverlayRequestEvent>().Subscribe(o => overlays.Add(o), true);
            var hal = new ToolboxHALMock(ToolboxSimulatorSerialNumber) { LockBehavior = ToolboxHALMockLockBehaviors.ForceLocked };
            var results = new BlockingCollection<ConditionCodes>();

            var opener = new ToolBoxOpenHelper(info, SystemModes.Production, results.Add);
            hal.SetSystemModeManaged(opener);
            Assert.True(overlays.TryTake(out AbstractOverlayVM overlay, 5000));
            var dialog = Assert.IsType<LockFailDialogVM>(overlay);
            Assert.StartsWith($"{GUIStrings.Unlock}: {GUIStrings.Failed}", dialog.ErrorMessage);
            Assert.True(dialog.EnableCancel);
            Assert.False(results.TryTake(out _, 100));

            hal.LockBehavior = ToolboxHALMockLockBehaviors.Normal;
            opener.Retry();
            Assert.True(results.TryTake(out ConditionCodes result, 5000));
            Assert.Equal(ConditionCodes.Success, result);
            Assert.True(dialog.IsFinished);
            Assert.False(IsLocked(hal));

            hal.LockBehavior = ToolboxHALMockLockBehaviors.ForceUnlocked;
            var locker = new ToolBoxOpenHelper(info, SystemModes.Idle, results.Add);
            hal.SetSystemModeManaged(locker);
            Assert.True(overlays.TryTake(out overlay, 5000));
            Assert.StartsWith($"{GUIStrings.Lock}: {GUIStrings.Failed}", ((LockFailDialogVM)overlay).ErrorMessage);
            // the dialog is published from its constructor: its helper holds it a moment later
            Assert.False(results.TryTake(out _, 100));
            locker.Cancel(false);
            Assert.True(results.TryTake(out result, 5000));
            Assert.Equal(ConditionCodes.ProcessCancelled, result);
            Assert.True(overlay.IsFinished);
        }

        [Fact]
        public void ToolboxSecuredWithADrawerLeftOpen_WarnsAndLocksOnlyOnceTheDrawerCloses()
        {
            var info = new TestDeviceInfo(DeviceDatabase());
            var overlays = new BlockingCollection<AbstractOverlayVM>();
            info.EventManager.GetEvent<OverlayRequestEvent>().Subscribe(o => overlays.Add(o), true);
            var hal = new ToolboxHALMock(ToolboxSimulatorSerialNumber);
            Assert.Equal(CommandResults.Success, SetMode(hal, SystemModes.Production));
            hal.TestChangeDrawerStateStatus(new DrawerStateChangeData(3, true, true));
            var results = new BlockingCollection<ConditionCodes>();

            hal.SetSystemModeManaged(new ToolBoxSecureHelper(info, SystemModes.Idle, results.Add));
            Assert.True(overlays.TryTake(out AbstractOverlayVM overlay, 5000));
            var warning = Assert.IsType<MessageOverlayVM>(overlay);
            Assert.Equal(GUIStrings.CloseDrawersWarning, warning.UserInstructions);
            Assert.False(results.TryTake(out _, 200));
            Assert.False(IsLocked(hal));

            // the warning is put away (its own button needs WPF's command manager), then the
            // drawer is closed
            warning.HardCancel();
            hal.TestChangeDrawerStateStatus(new DrawerStateChangeData(3, false, true));
            Assert.True(results.TryTake(out ConditionCodes result, 5000));
            Assert.Equal(ConditionCodes.Success, result);
            Assert.True(IsLocked(hal));
        }

        /// <summary>
        /// The test device info with the toolbox simulator as its device and an employee logged in.
        /// </summary>
        private class ToolboxDeviceInfo : TestDeviceInfo, IDeviceInfo, IDisplayManagerInfo
        {
            public ToolboxDeviceInfo(DbConnectionStringBuilder connectionString, WcfEmployee employee) : base(connectionString)
            {
                CurrentEmployee = employee;
            }

            public new WcfEmployee CurrentEmployee { get; }
            public new WcfEmployee SessionEmployee => CurrentEmployee;
            public new bool IsEmployeeLoggedIn => true;
            public new WcfDevice Device { get; } = new WcfDevice { SerialNumber = ToolboxSimulatorSerialNumber, InventoryLocationId = ToolControlDeviceTests.DeviceLocation, DetectionTolerance = 5 };
        }

        /// <summary>
        /// A drawer closed on the HAL mock reports the colours its cameras see; the toolbox's
        /// detection (ToolDetectionMonitor.ProcessToolDetectionSummary's two levels, on the drawer
        /// cache the monitor builds from the database) finds the tool taken out or put back. The
        /// monitor's last step, writing the issue or return, is not run: it also opens
        /// ToolLocatorDeviceVM, whose image field Mono cannot load.
        /// </summary>
        [Fact]
        public void ToolTakenFromADrawerIsDetectedOutAndAgainBackWhenTheCamerasSeeItsPocketEmptyThenFull()
        {
            var absent = new ColorSignature { Colors = new List<ColorData> { new ColorData(20, 16, 128, 100) } };
            var present = new ColorSignature { Colors = new List<ColorData> { new ColorData(100, 20, 160, 100) } };
            var signature = new PocketSignature { Regions = new List<RegionSignature> { new RegionSignature { CameraRegionID = 3, CameraNumber = 1, NumPixels = 900, StoredSignatures = new List<ColorSignature> { absent, present } } } };
            var connectionString = DeviceDatabase();
            WcfEmployee baker;
            using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
            {
                // a trained drawer 2 whose pocket 21 holds the hammer, tool 7
                connection.Open();
                baker = new EmployeeDb(connection, false).GetById(Baker);
                new DeviceDb(connection).Add(new WcfDevice { SerialNumber = ToolboxSimulatorSerialNumber, InventoryLocationId = DeviceLocation, DetectionTolerance = 5 });
                new PocketsDb(connection).Add(new WcfPocket { ID = 21, LocationID = DeviceLocation, Drawer = 2, MasterToolID = 5, FoamFilePartNumber = "HM-1" });
                new ToolsDb(connection).Add(new WcfTool(5, 0, DeviceLocation, DeviceLocation, 21, 7));
                new PocketSignaturesDb(connection, DeviceLocation).Add(new WcfPocketSignature { PocketID = 21, TimeUpdated = DateTime.UtcNow, Signature = SignatureSerializer.SerializeToString(signature) });
                var drawer = new WcfDrawerData(2);
                drawer.CameraTrainingCompleted();
                drawer.FullSignatureTrainingCompleted();
                new DrawerDataDb(connection).Add(drawer);
            }
            var info = new ToolboxDeviceInfo(connectionString, baker);
            var hal = new ToolboxHALMock(ToolboxSimulatorSerialNumber);
            var monitor = new ToolDetectionMonitor(info, 4, hal.DrawerStateChangeProvider);
            var summaries = new BlockingCollection<ToolDetectionSummaryData>();
            hal.ToolDetectEventProvider.ToolDetectionSummaryEvent += summaries.Add;

            ToolDetectData OpenAndCloseDrawer(ColorSignature seen)
            {
                hal.TestChangeDrawerStateStatus(new DrawerStateChangeData(2, true, true));
                hal.TestChangeDrawerStateStatus(new DrawerStateChangeData(2, false, true));
                var reported = new ToolDetectionSummaryData(2);
                reported.Signatures.Add(new SignatureData(10) { CameraRegionID = 3, Colors = seen.Colors });
                hal.TestToolDetectionSummary(reported);
                Assert.True(summaries.TryTake(out ToolDetectionSummaryData summary, 5000));

                List<ToolDetectData> drawerCache = monitor.GetCacheRefreshForDrawer(summary.Drawer);
                var detection = new PocketStateDetection();
                drawerCache.ForEach(d => d.DetectionResult = detection.FindPocketDetectedState(d.PocketData, summary, 4, info.AdvancedFeaturesEnabled));
                ToolDetectorIntermediateProcessor.DetermineDetectionLevel2(drawerCache);
                return Assert.Single(drawerCache);
            }

            ToolDetectData hammer = OpenAndCloseDrawer(absent);
            Assert.Equal((7, PocketStateDetection.DetectedState.Absent), (hammer.ToolData.Id, hammer.DetectionResult.State));
            Assert.True(hammer.Issued);

            using (DbConnection connection = DalFactory.GetDbConnection(connectionString))
            {
                connection.Open();
                new IssuedToolDb(connection).Add(new WcfIssuedTool { ToolId = 7, LoggingToolId = 7, EmployeeId = Baker, IssuedTime = DateTime.UtcNow, Quantity = 1 });
            }
            hammer = OpenAndCloseDrawer(present);
            Assert.Equal(PocketStateDetection.DetectedState.Present, hammer.DetectionResult.State);
            Assert.False(hammer.Issued);
            // an issued tool seen back without a colour tag is returned once confirmed
            Assert.False(hammer.Confirmed);
            monitor.Dispose();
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
