/*
 * Turns legacy color data into per-drawer pocket signatures, and runs the background job that
 * applies a foam file to a drawer. Translator groups legacy colors by tool region and checks each
 * region. A region needs four complete ten-color sets. It is then attached to a pocket signature
 * in its drawer's slot, and the pocket is created on first sight with a converted tolerance.
 * AlignedFoamFileProcessorBGW scales the foam items and slices camera-bound silhouettes into
 * per-camera regions. It writes tools and signatures in one transaction, fires tool events after
 * commit, waits for the region sender's callback and then marks the drawer's camera training
 * complete. AssignedSilData and CameraViewData carry the slices and each camera's horizontal span.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Transactions;
using MigrationLegacy.LegacyClasses;
using ToolControlDatabase.Validators;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlGUI.Tools;
using Color = MigrationLegacy.LegacyClasses.Color;


namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    /// <summary>
    /// ConstructModernPocketSignatureList must run before GetImportedPocketSignaturesFromDrawer,
    /// which indexes the array it builds.
    /// </summary>
    public class Translator
    {
        private readonly LegacyData mLegacyData;
        /// <summary>
        /// One list per drawer, indexed by drawer number minus one, for drawers 1 to 14.
        /// </summary>
        private List<PocketSignature>[] mModernSigsByDrawer;

        public Translator(LegacyData oldData)
        {
            mLegacyData = oldData;
        }

        public List<PocketSignature> GetImportedPocketSignaturesFromDrawer(int drawer)
        {
            // Drawer is 1-based: drawer 1 reads index 0, and a value outside 1 to 14 throws
            // IndexOutOfRangeException.
            return mModernSigsByDrawer[drawer - 1];
        }

        public void ConstructModernPocketSignatureList()
        {
            // Rebuilds all 14 drawer lists from scratch on each call, discarding any earlier
            // result.
            mModernSigsByDrawer = new List<PocketSignature>[14];

            for (var i = 0; i < 14; i++)
                mModernSigsByDrawer[i] = new List<PocketSignature>();

            // Each group holds all legacy colors of one tool region; the try/catch per group means
            // one bad region is logged and the rest still convert.
            foreach (var colorGroup in mLegacyData.ColorList.GroupBy(c => c.ToolRegionId))
            {
                try
                {
                    var colorSearchSpace = colorGroup.ToList();
                    var targetRegionId = colorGroup.Key;
                    // The group key is matched against the region's CameraID, and the same value
                    // becomes CameraRegionID below.
                    var targetRegion = mLegacyData.RegionList.FirstOrDefault(tr => tr.CameraID == targetRegionId);

                    if (!LegacyToolRegionIsValid(targetRegion, targetRegionId))
                    {
                        continue;
                    }

                    // This is only a lower bound. For example, 38 colors are rejected here, while
                    // 40 pass and then must split into exactly ten per signature type in
                    // AddIfIsValidColorSet.
                    const int requiredColorCount = 4 * 10;//modern format.  there are 4 signature regions with 10 colors stored each
                    if (colorSearchSpace.Count < requiredColorCount)
                    {
                        Common.Log.Write(Common.Log.Type.WARN, $"Color count was {colorSearchSpace.Count}.  Need {requiredColorCount} for set. {targetRegion.LogInfo()}");
                        continue;
                    }

                    // The .Value reads cannot hit null because LegacyToolRegionIsValid rejected
                    // null Camera and PixelCount; legacy camera 0 becomes camera 1.
                    var regionSignature =
                        new RegionSignature
                        {
                            CameraNumber = targetRegion.Camera.Value + 1, //the modern data is not 0 indexed
                            CameraRegionID = targetRegion.CameraID,
                            NumPixels = targetRegion.PixelCount.Value,
                            StoredSignatures = new List<ColorSignature>(4)
                        };

                    // The four sets are added in fixed order, primary first, and one incomplete
                    // set drops the whole region, because regionSignature is only attached further
                    // down.
                    if (!AddIfIsValidColorSet(regionSignature, colorSearchSpace, ColorSignatureTypes.CommandPrimary_Default, targetRegion)) continue;

                    if (!AddIfIsValidColorSet(regionSignature, colorSearchSpace, ColorSignatureTypes.CommandAlternate_1, targetRegion)) continue;
                    if (!AddIfIsValidColorSet(regionSignature, colorSearchSpace, ColorSignatureTypes.CommandAlternate_2, targetRegion)) continue;
                    if (!AddIfIsValidColorSet(regionSignature, colorSearchSpace, ColorSignatureTypes.CommandAlternate_3, targetRegion)) continue;

                    var pocket = mLegacyData.PocketList.FirstOrDefault(lp => lp.PocketID == targetRegion.PocketID);
                    if (pocket == null)
                    {
                        Common.Log.Write(Common.Log.Type.WARN, $"Could not find legacy pocket for pocketID {targetRegion.PocketID}");
                        continue;
                    }

                    // Drawer must be 1 to 14 to index mModernSigsByDrawer.
                    if (pocket.Drawer <= 0 || pocket.Drawer > 14)
                    {
                        Common.Log.Write(Common.Log.Type.WARN, $"Invalid drawer {pocket.Drawer} for pocketID {pocket.PocketID}");
                        continue;
                    }

                    var sigByDrawerIdx = pocket.Drawer - 1;

                    // Several regions of one pocket share one PocketSignature; only the first
                    // region seen creates it and sets its tolerance.
                    var toolPocket = mModernSigsByDrawer[sigByDrawerIdx].FirstOrDefault(mps => mps.Cache.PocketID == targetRegion.PocketID);
                    if (toolPocket == null)
                    {
                        int? transformedTolerance = null;
                        // Null and 255 mean no tolerance. Values 5 to 50 are capped at 45, shifted
                        // by 25 and halved with truncation toward zero: 5 gives -10, 25 gives 0,
                        // 30 gives 2, 50 gives 10.
                        if (pocket.Tolerance != null && pocket.Tolerance != 255)
{
                            if (pocket.Tolerance <= 50 && pocket.Tolerance >= 5)
                                transformedTolerance = (Math.Min(pocket.Tolerance.Value, 45) - 25) / 2;
                            else
                            {
                                Common.Log.Write($"Legacy tolerance {pocket.Tolerance} out of valid range (5-50).  Discarding");
                            }
                        }

                        // Null and out-of-range results both fall back to -99 in the cache below;
                        // the validator's message is discarded.
                        var toleranceIsValid =
                            WcfPocketValidator.ValidateTolerance(transformedTolerance, targetRegion.PocketID.Value, out _);

                        if (!toleranceIsValid)
                        {
                            Common.Log.Write(
                                $"Invalid converted tolerance {transformedTolerance} legacy {pocket.Tolerance}. {targetRegion.LogInfo()}");
                        }

                        toolPocket =
                            new PocketSignature
                            {
                                Regions = new List<RegionSignature>(),
                                Cache =
                                    new ToolControlSystem.Wcf.PocketDetectionCache(targetRegion.PocketID.Value)
                                    {
                                        Tolerance = (toleranceIsValid ? transformedTolerance : null) ?? -99
                                        //-99(CannotDetect) indicates that this tool will never be removable ("Bad pocket")
                                    }
                            };

                        mModernSigsByDrawer[sigByDrawerIdx].Add(toolPocket);
                    }

                    // Every accepted region is added, whether its pocket was just created or
                    // already existed.
                    toolPocket.Regions.Add(regionSignature);
                }
                catch (Exception e)
                {
                    // Any exception, such as a failed byte conversion, skips only the current
                    // region.
                    Common.Log.Write(e);
                }
            }
        }

        /// <summary>
        /// Checks run in order and return at the first failure: region found, camera 0 to 5, a
        /// non-null non-zero pixel count, and a pocket ID.
        /// </summary>
        private bool LegacyToolRegionIsValid(ToolRegion legacyRegion, int regionId)
        {
            if (legacyRegion == null)
            {
                Common.Log.Write(Common.Log.Type.WARN, $"Could not find matching toolregion for id {regionId}");
                return false;
            }

            // Accepted legacy cameras 0 to 5 become camera numbers 1 to 6 after the +1 in
            // ConstructModernPocketSignatureList.
            if (legacyRegion.Camera == null || legacyRegion.Camera < 0 || legacyRegion.Camera > 5)
            {
                //the modern data is 0 indexed
                Common.Log.Write(Common.Log.Type.WARN,
                    "ToolRegion invalid camera number (0 indexed) (" + legacyRegion.LogInfo() + ")");
                return false;
            }

            if (legacyRegion.PixelCount == null || legacyRegion.PixelCount == 0)
            {
                Common.Log.Write(Common.Log.Type.WARN,
                    "ToolRegion invalid pixel count (" + legacyRegion.LogInfo() + ")");
                return false;
            }


            if (legacyRegion.PocketID == null)
            {
                Common.Log.Write(Common.Log.Type.WARN,
                    "ToolRegion null pocketID (" + legacyRegion.LogInfo() + ")");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Picks the colors whose Type equals the signature type's integer value and requires
        /// exactly ten of them. More or fewer are rejected, and the logged percent sum helps
        /// diagnose why.
        /// </summary>
        private bool AddIfIsValidColorSet(RegionSignature signature, List<Color> colorSearchSpace,
            ColorSignatureTypes sigType,
            ToolRegion legacyRegion)
        {
            var colorSignature = LegacyToModernColorSignature(colorSearchSpace.Where(c => c.Type == (int)sigType));
            if (colorSignature.Colors.Count != 10)
            {
                Common.Log.Write(Common.Log.Type.WARN,
                    $"{legacyRegion.LogInfo()} {sigType.ToString()} color signature count was {colorSignature.Colors.Count} %sum {colorSignature.Colors.Sum(c => c.Percent)}.  Should be {10}.");
                return false; //not a full set
            }

            signature.StoredSignatures.Add(colorSignature);
            return true;
        }

        private static ColorData LegacyToModernColor(Color legacy)
        {
            // Each nullable field must have a value, otherwise .Value throws and the region is
            // skipped by the caller's catch.
            return new ColorData((Byte)legacy.Hue.Value, (Byte)legacy.Saturation.Value, (Byte)legacy.Intensity.Value, (Byte)legacy.Amount.Value);
        }

        private static ColorSignature LegacyToModernColorSignature(IEnumerable<Color> legacyColors)
        {
            // Colors are stored highest Percent first, whatever their legacy order.
            return new ColorSignature
            {
                Colors =
                    legacyColors.Select(lc => LegacyToModernColor(lc))
                        .OrderByDescending(c => c.Percent)
                        .ToList()
            };
        }
    }

    /// <summary>
    /// DesignerCategory("Code") keeps the Visual Studio designer from opening this component class
    /// in design view.
    /// </summary>
    [DesignerCategory("Code")]
    public class AlignedFoamFileProcessorBGW : BackgroundWorker
    {
        private List<ToolControlOperations.FoamFiles.FoamFileItem> mNewFoamItems;
        private FoamComparer.FoamCompareResults mFoamChanges;

        /// <summary>
        /// Used at the polling loop only as a one-second wait between progress checks.
        /// </summary>
        private AutoResetEvent mCallbackWaitHandle = new AutoResetEvent(false);
        /// <summary>
        /// Set by OnRegionSenderCompleted and read by the polling loop in OnDoWork.
        /// </summary>
        private bool mCallbackCompleted = false;
        private CameraCalibrationData.DrawerCalibrationData mDrawerCalData;
        private readonly List<IHardwareCommandExecuter> mCameraSetInterface;
        private double mPixelsPerFoamPoint;
        private readonly int mDrawerNumber;
        private readonly int mNumCameras;
        private readonly IDeviceInfo mDeviceInfo;
        private bool mPreserveExistingSignaturesForIdenticalItems;
        private bool mAutoCreateNewTools;

        /// <summary>
        /// Progress and cancellation are enabled. The camera count comes from the interface list,
        /// and the foam scale comes from the calibration's fiducial spacing.
        /// </summary>
        public AlignedFoamFileProcessorBGW(int drawerNumber, List<IHardwareCommandExecuter> cameraSetInterface, IDeviceInfo info, CameraCalibrationData.DrawerCalibrationData drawerCalData,
            List<ToolControlOperations.FoamFiles.FoamFileItem> newFoamItems, FoamComparer.FoamCompareResults foamChanges, bool preserveExistingSignaturesForIdenticalItems, bool autoCreateNewTools)
        {
            this.WorkerReportsProgress = true;
            this.WorkerSupportsCancellation = true;

            mCameraSetInterface = cameraSetInterface;
            mDeviceInfo = info;
            mDrawerNumber = drawerNumber;
            mDrawerCalData = drawerCalData;
            mNewFoamItems = newFoamItems;
            mFoamChanges = foamChanges;
            mNumCameras = cameraSetInterface.Count();
            mPixelsPerFoamPoint = ToolControlOperations.FoamFiles.SilStretcher.GetPixelsPerFoamPoint(drawerCalData.FidSpacingInPixels);
            mPreserveExistingSignaturesForIdenticalItems = preserveExistingSignaturesForIdenticalItems;
            mAutoCreateNewTools = autoCreateNewTools;
        }

        /// <summary>
        /// Pairs a foam item with the per-camera slices of its stretched silhouette.
        /// </summary>
        public class ProcessedFoamItem
        {
            public ToolControlOperations.FoamFiles.FoamFileItem Item;
            public List<AssignedSilData> AssignedRegions;
        }

        /// <summary>
        /// Steps run in a fixed order: build camera views, scale and slice, commit database
        /// changes, fire events, send regions and wait, then mark the drawer trained.
        /// </summary>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                var camViews = GetCameraViewData(mDrawerCalData.Offsets, mDrawerCalData.CanvasWidth, mNumCameras);
                Common.Log.Write("Camera views: " + string.Join(" ", camViews.Select(cvd => cvd.LogInfo())));

                //these merged items are only used for creating tools, so we do not need to keep the old items for comparison
                if (mFoamChanges.AddedItems != null)
                {
                    foreach (var item in mFoamChanges.AddedItems)
                    {
                        item.Silhouette.PixelsPerPoint = mPixelsPerFoamPoint;
                    }
                }
                if (mFoamChanges.RemovedItems != null)
                {
                    foreach (var item in mFoamChanges.RemovedItems)
                    {
                        item.Silhouette.PixelsPerPoint = mPixelsPerFoamPoint;
                    }
                }
                if (mFoamChanges.SameItems != null)
                {
                    foreach (var item in mFoamChanges.SameItems)
                    {
                        item.Silhouette.PixelsPerPoint = mPixelsPerFoamPoint;
                    }
                }

                // Used only for the progress text.
                var sentToCamsItemCount = mNewFoamItems.Count(fi => fi.IsSentToCameras());
                var sentToCamsItemsAssigned = 0;

                // Scales with fiducial spacing: a spacing of 10 pixels gives (int)56.44, which is
                // 56.
                var minFoamFeatureRadiusPixels = (int)(5.644444444444444 * mDrawerCalData.FidSpacingInPixels);

                var processedFoamResults = new List<ProcessedFoamItem>();

                foreach (var foamItem in mNewFoamItems)
                {
                    foamItem.Silhouette.PixelsPerPoint = mPixelsPerFoamPoint;

                    // Cancellation is checked once per foam item and ends the work by throwing, so
                    // BackgroundWorker reports it through RunWorkerCompleted's Error.
                    if (CancellationPending)
                    {
                        Common.Log.Write(Common.Log.Type.WARN, "User cancelled process");
                        throw new ToolControlSystem.ToolControlException(new ToolControlSystem.ConditionInfo(ToolControlSystem.Enums.ConditionCodes.ProcessCancelled, ToolControlSystem.Enums.ConditionLocations.DRAWER_TRAINING, "to do"));
                    }

                    if (foamItem.IsSentToCameras())
                    {
                        // Progress percentage is always 0; the count travels in the message text.
                        ReportProgress(0, $"*Assigning foam items to cameras ({sentToCamsItemsAssigned}/{sentToCamsItemCount})");
                        var stretchedSil = ToolControlOperations.FoamFiles.SilStretcher.StretchSilByScaleFactor(foamItem.Silhouette, mPixelsPerFoamPoint);
                        if(foamItem.IsToolType())
                            ToolControlOperations.FoamFiles.SilMinFeatureEnforcer.ExpandSilFeaturesToMinSize(stretchedSil, 36);

                        processedFoamResults.Add(new ProcessedFoamItem
                        {
                            Item = foamItem,
                            AssignedRegions = RegionSlicer.SliceAndAssignRegions(stretchedSil, camViews, minFoamFeatureRadiusPixels)
                        });
                        sentToCamsItemsAssigned++;
                    }
                }
                Common.Log.Write("Foam slice and assignment complete"); //not entirely complete because we have not yet assigned new foam items camnumID.  but this is required to create new tools.  so we'll assign new cameraID later

                ReportProgress(0, "*Saving changes to database");
                ToolChangeLocalUpdater newToolChangeLocalUpdater;
                using (TransactionScope ts = new TransactionScope())
                {
                    using (var dbConnection = ToolControlDatabase.DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
                    {
                        dbConnection.Open();
                        var logInfo = new ToolControlDatabase.ChangeLogging.LogInfo(dbConnection, mDeviceInfo.CurrentEmployee.Id, DateTime.UtcNow);

                        // Each added item is paired with -1. AddedItems is never null from
                        // CompareFoamItemListsToolTypes, while RemovedItems may be null.
                        var drawerTrainingDbUpdater = new ToolControlDatabase.UpdateManagers.DeviceDrawerTrainingUpdater(mFoamChanges.AddedItems.Select(i => (i, -1)).ToList(), mFoamChanges.RemovedItems, mDrawerNumber, mDeviceInfo.DeviceLocation.Id, mDeviceInfo.UserDefinedFieldCache);
                        drawerTrainingDbUpdater.ManageUpdate(logInfo);

                        //PART 1: create new tools
                        newToolChangeLocalUpdater = new ToolChangeLocalUpdater(drawerTrainingDbUpdater.ToolUpdatesNeeded, mDeviceInfo.EventInfo, mDeviceInfo.UserDefinedFieldCache);
                        newToolChangeLocalUpdater.Execute(logInfo);
                        //PART 2: prepare pocket signatures
                        PocketSignaturePrepper.AssignCameraRegionIdNumbers(processedFoamResults);
                        // Region IDs are assigned to the processed items just before, so
                        // signatures are prepared with them set.
                        PocketSignaturePrepper.PrepareSignatures(mDrawerNumber, processedFoamResults, mPreserveExistingSignaturesForIdenticalItems, mDeviceInfo.DeviceLocation.Id, dbConnection);
                    }
                    // Tool creation and signature preparation commit together only if Complete is
                    // reached; otherwise disposing the scope rolls them back. Tool events are
                    // fired only after the commit.
                    ts.Complete();
                }
                //part 1 cont: create event_tool
                newToolChangeLocalUpdater.FireEventsPostScope(mDeviceInfo.EventManager);
                //part 2 cont: send tools to cameras


                ReportProgress(0, "*Sending data to cameras");

                // All slices of all items go to the sender as one flat list, and its completion
                // callback sets mCallbackCompleted.
                var regionSender = new RegionSender(mDrawerNumber, mCameraSetInterface, processedFoamResults.SelectMany(p => p.AssignedRegions).ToList(), OnRegionSenderCompleted);
                regionSender.StartSendingRegionsToCameras();

                // Exits only once the sender's callback has run. While cancellation is pending,
                // the loop skips waiting and progress reporting but does not exit.
                while (!mCallbackCompleted)
                {
                    if (CancellationPending)
                    {
                        continue;
                    }

                    mCallbackWaitHandle.WaitOne(1000);
                    //We'll stay here until the system has said it's done erasing and is done sending pockets to cameras
                    var sentPct = regionSender.PercentComplete;
                    // 0% is shown as the erase phase that comes before region sending.
                    if (sentPct == 0)
                    {
                        ReportProgress(0, "*Erasing old camera data");
                    }
                    else
                    {
                        Common.Log.Write($"Sending ROIs to cameras is {sentPct}% complete");
                        ReportProgress(0, $"*Sending data to cameras: {regionSender.PercentComplete}%");
                    }
                }

                // Runs outside the transaction after sending. It creates the drawer record if it
                // is missing, and either way it marks camera training completed.
                using (var dbConnection = ToolControlDatabase.DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
                {
                    dbConnection.Open();

                    var drawerDataDb = new ToolControlDatabase.Update.DrawerDataDb(dbConnection);
                    var drawer = drawerDataDb.GetByDrawerNumber(mDrawerNumber);
                    if (drawer == null)
                    {
                        drawer = new ToolControlSystem.Wcf.WcfDrawerData(mDrawerNumber);
                        drawer.CameraTrainingCompleted();
                        drawerDataDb.Add(drawer);
                    }
                    else
                    {
                        drawer.CameraTrainingCompleted();
                        drawerDataDb.Update(drawer);
                    }
                }

                ReportProgress(0, "*Complete");
            }
            finally
            {
            }
        }

        /// <summary>
        /// The result is not inspected, so any completion ends the wait.
        /// </summary>
        private void OnRegionSenderCompleted(ToolControlSystem.ConditionInfo result)
        {
            mCallbackCompleted = true;
        }

        /// <summary>
        /// Camera numbers start at 1, and views stop at numCameras or at the end of the offsets.
        /// Offsets {0, 600, 1200} with width 640 and two cameras give camera 1 at 0-639 and camera
        /// 2 at 600-1239.
        /// </summary>
        private List<CameraViewData> GetCameraViewData(int[] camOffsets, int camCanvasWidth, int numCameras)
        {
            var result = new List<CameraViewData>();
            int i = 1;
            foreach (var offset in camOffsets)
            {
                if (i > numCameras) break;
                result.Add(new CameraViewData(i++, offset, camCanvasWidth));
            }
            return result;
        }
    }

    /// <summary>
    /// One silhouette slice bound for one camera; CameraRegionID stays -1 until
    /// AssignCameraRegionID is called.
    /// </summary>
    public class AssignedSilData
    {
        public ToolControlOperations.FoamFiles.SilData Silhouette { get; }
        public int CameraRegionID { get; private set; }
        public int CameraNumber { get; }

        public AssignedSilData(ToolControlOperations.FoamFiles.SilData sil, int camNumber)
        {
            Silhouette = sil;
            CameraNumber = camNumber;
            CameraRegionID = -1;
        }

        public void AssignCameraRegionID(int id)
        {
            CameraRegionID = id;
        }

        public string LogInfo()
        {
            // CameraRegionID is right-aligned in five characters so log lines line up.
            return $"{nameof(CameraNumber)} {CameraNumber}; {nameof(CameraRegionID)} {CameraRegionID,5}; {Silhouette.LogInfo()}";
        }
    }

    public class CameraViewData
    {
        public int LeftLimit { get; }
        public int RightLimit { get; }
        public int CameraNumber { get; }

        public CameraViewData(int camNumber, int canvasOffset, int canvasWidth)
        {
            CameraNumber = camNumber;
            LeftLimit = canvasOffset;
            // Both limits are inclusive: offset 600 and width 640 give 600-1239.
            RightLimit = canvasOffset + canvasWidth - 1;
        }

        public string LogInfo()
        {
            return $"Camera {CameraNumber}: {LeftLimit}-{RightLimit}; ";
        }
    }
}
