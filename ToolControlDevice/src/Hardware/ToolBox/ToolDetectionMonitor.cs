/*
 * Tracks which tools sit in each pocket of a 14-drawer toolbox and turns camera detection results
 * into issue and return transactions for the current employee. Per-drawer pocket data is built
 * from the database at construction, marked stale by two subscribed events, and rebuilt lazily on
 * its next access. A detection report after a drawer closes, or a re-confirm request while it is
 * open, passes through the same steps in order: a refresh from stored state, automatic resolution
 * of ambiguous pockets, an optional manual-resolve view, an optional prompt about other users'
 * tools, and finally the writing of issue, return and wrong-tool changes. The end of a drawer's
 * processing is announced by publishing a processing-complete event that carries the drawer and
 * its outcome. FinalizeSessionToolDetection settles anything still unconfirmed or unverified
 * across all drawers and resets every pocket's per-session flags.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;
using static ToolControlDevice.Events;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.DrawerState;
using ToolControlDevice.OverlayControls;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.Verifications;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static ToolControlDevice.Hardware.Toolbox.PocketStateDetection;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// Owns the per-drawer caches and must be disposed to drop its event subscriptions. The steps
    /// that open views continue through callbacks passed to those views rather than returning a
    /// result.
    /// </summary>
    public class ToolDetectionMonitor : IDisposable
    {
        /// <summary>
        /// One timer is reused for each logged phase, and every use calls Reset and Start before
        /// Stop, so timed phases must not overlap.
        /// </summary>
        private readonly Stopwatch mStopWatch = new Stopwatch();
        private IDeviceInfo mInfo;
        /// <summary>
        /// Holds one list of pocket detection data per drawer, indexed by drawer number minus one.
        /// An untrained drawer holds an empty list.
        /// </summary>
        private List<ToolDetectData>[] mAllDrawerDataCache;
        /// <summary>
        /// Runs parallel to the cache array. A false entry means that drawer's list must be rebuilt
        /// from the database on its next access.
        /// </summary>
        private bool[] mAllDrawerDataCacheIsValid;

        /// <summary>
        /// Passed to every level-1 pocket detection call.
        /// </summary>
        private readonly int mNumCamerasInSystem;

        /// <summary>
        /// no need for instance here just an assignment
        /// </summary>
        private DrawerState.IDrawerStateChangeEventProvider mDrawerChangeEventProvider;

        /// <summary>
        /// Builds every drawer's cache before subscribing and logs how long that took. A drawer
        /// whose training or signatures change later is only marked stale here, not rebuilt at
        /// once.
        /// </summary>
        public ToolDetectionMonitor(IDeviceInfo info, int numCameras, DrawerState.IDrawerStateChangeEventProvider drawerChangeEventProvider)
        {
            mInfo = info;
            mNumCamerasInSystem = numCameras;
            mDrawerChangeEventProvider = drawerChangeEventProvider;

            mStopWatch.Reset();
            mStopWatch.Start();
            InitializeCacheAllDrawers();
            mStopWatch.Stop();
            Common.Log.Write($"caching all drawers took {mStopWatch.ElapsedMilliseconds} msecs");

            // Both handlers receive a drawer number and only flip that drawer's valid flag.
            mInfo.EventManager.GetEvent<DrawerTrainingSignaturesUpdatedEvent>().Subscribe(InvalidateCacheForDrawerNumber, true);
            mInfo.EventManager.GetEvent<InvalidateCachedPocketsForDrawerDataEvent>().Subscribe(InvalidateCacheForDrawerNumber, true);

        }

        /// <summary>
        /// Removes the same handler from both events the constructor subscribed to, so
        /// invalidations stop reaching this instance.
        /// </summary>
        public void Dispose()
        {
            mInfo.EventManager.GetEvent<DrawerTrainingSignaturesUpdatedEvent>().Unsubscribe(InvalidateCacheForDrawerNumber);
            mInfo.EventManager.GetEvent<InvalidateCachedPocketsForDrawerDataEvent>().Unsubscribe(InvalidateCacheForDrawerNumber);
        }

        /// <summary>
        /// Returns the pocket IDs that the drawer-open rule below reports as unconfirmed or still
        /// needing a return verification. A stale drawer is reloaded first.
        /// </summary>
        public List<int> GetListOfActiveUnconfirmedPocketIdsForDrawer(int drawer)
        {
            return GetToolsNeedingConfirmVerifyAtDrawerOpen(GetValidCacheForDrawerNumber(drawer), false).Select(tdd => tdd.PocketData.Cache.PocketID).ToList();
        }

        /// <summary>
        /// With needsVerifyOnly false, a pocket qualifies when it is unconfirmed or needs an
        /// unverified return. With true, the confirmed test drops out and only the unverified
        /// return counts. Under either setting, a pocket also qualifies when its master tool has a
        /// ReturnVerify value, the tool is issued to the current employee, and it is not
        /// return-verified. Example: a confirmed pocket with RequiresVerifyToReturn true and
        /// ReturnVerified false is included under both settings.
        /// </summary>
        private IEnumerable<ToolDetectData> GetToolsNeedingConfirmVerifyAtDrawerOpen(List<ToolDetectData> drawerCache, bool needsVerifyOnly)
        {
            return drawerCache.Where(t => !((needsVerifyOnly || t.Confirmed) && (!t.RequiresVerifyToReturn || t.ReturnVerified)) || (t.ToolData.MasterTool.ReturnVerify.HasValue && t.ToolData.IsIssuedForEmployee(mInfo.CurrentEmployee.Id) && !t.ReturnVerified));
        }

        /// <summary>
        /// Closes out a session across all drawers. Any issued tool whose pocket is still
        /// unconfirmed or flagged for return verification is returned and tagged NeedsConfirm,
        /// NeedsVerification or both, so it does not stay issued. Afterwards every pocket's confirm
        /// and verify flags are reset, whether or not its tool changed.
        /// </summary>
        public void FinalizeSessionToolDetection()
        {
            Common.Log.Write("Checking for unconfirmed pockets");

            List<WcfToolChangeUpdate> returnUpdates = new List<WcfToolChangeUpdate>();

            // All updates from this pass share one timestamp.
            DateTime eventTransportStamp = System.DateTime.UtcNow;
            // Drawer numbers run from 1 to the cache length, matching the minus-one indexing used
            // throughout.
            for (int drawerNumber = 1; drawerNumber <= mAllDrawerDataCache.Length; drawerNumber++)
            {
                List<ToolDetectData> drawerCache = GetValidCacheForDrawerNumber(drawerNumber);
                foreach (ToolDetectData td in drawerCache)
                {
                    if ((!td.Confirmed) || (td.RequiresVerifyToReturn))
                    {
                        Common.Log.Write("Unconfirmed pocket found...");
                        if (td.ToolData.IsIssued)
                        {
                            // Calls Return(true); the statuses activated next record what is still
                            // outstanding for the tool.
                            td.ToolData.Return(true);
                            if (!td.Confirmed)
                            {
                                td.ToolData.ActivateStatus(ToolStatuses.NeedsConfirm, mInfo.CurrentEmployee);
                            }
                            if (td.RequiresVerifyToReturn && !td.ReturnVerified)
                            {
                                // Adds ReturnNeeded to the tool's existing verification flags and
                                // passes the combined value along with the status.
                                td.ToolData.VerificationInfo |= VerificationStatusInfo.ReturnNeeded;
                                td.ToolData.ActivateStatus(ToolStatuses.NeedsVerification, mInfo.CurrentEmployee, (int)td.ToolData.VerificationInfo);
                            }
                            returnUpdates.Add(td.ToolData.WcfUpdate(eventTransportStamp, mInfo.CurrentEmployee));
                        }
                    }
                    // Runs for every pocket, so the next session starts from a confirmed,
                    // unverified baseline.
                    td.Confirmed = true;
                    td.ManuallyConfirmed = false;
                    td.OtherUserToolReConfirm = false;
                    td.RequiresVerifyToReturn = false;
                    td.ReturnVerified = false;
                    td.RequiresVerifyToIssue = false;
                    td.IssueVerified = false;
                }
            }

            // Updates are written in one batch, and only when at least one tool was returned.
            if (returnUpdates.Count > 0)
            {
                ToolChangeLocalUpdater updater = new ToolChangeLocalUpdater(returnUpdates, mInfo.EventInfo, mInfo.UserDefinedFieldCache);
                updater.Execute(mInfo.CurrentEmployee.Id, mInfo.EventManager, mInfo.DbConnectionString, true);
            }

        }

        /// <summary>
        /// Handles a drawer-close detection report. It refreshes stored tool state, answers an
        /// untrained drawer with a message overlay, then classifies each pocket and continues into
        /// confirmation with isPostDrawerClose true.
        /// </summary>
        public void ProcessToolDetectionSummary(ToolDetectionSummaryData reportedData)
        {
            int drawer = reportedData.Drawer;
            List<ToolDetectData> drawerCache = GetValidCacheForDrawerNumber(drawer);

            mStopWatch.Reset();
            mStopWatch.Start();
            // The refresh also resets each pocket's Issued and Wrong flags to the stored tool
            // state before detection runs.
            bool valid = ShallowRefreshCachedDataForDrawer(drawer, drawerCache);
            mStopWatch.Stop();
            Common.Log.Write($"refreshing cache took {mStopWatch.ElapsedMilliseconds} msecs");

            // When the refresh fails, no completion event is published for this drawer.
            if (!valid)
            {
                Common.Log.Write("No valid training signature, skipping tool detection");
                mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM($"*Drawer {drawer} is not trained", mInfo));
            }
            else
            {
                mStopWatch.Reset();
                mStopWatch.Start();
                // Sized from the reported signature count and the number of cached pockets.
                PocketStateDetection psd = new PocketStateDetection(reportedData.Signatures.Count, drawerCache.Count);
                bool advancedMode = mInfo.AdvancedFeaturesEnabled;
                foreach (ToolDetectData detectData in drawerCache)
                {
                    PocketDetectionData res;
                    try
                    {
                        // A failure on one pocket does not stop the loop; that pocket is marked
                        // Wrong instead.
                        res = psd.FindPocketDetectedState(detectData.PocketData, reportedData, mNumCamerasInSystem, advancedMode);
                    }
                    catch (Exception exc)
                    {
                        Common.Log.Write(exc);
                        res = new PocketDetectionData { State = DetectedState.Wrong };
                    }
                    detectData.DetectionResult = res;
                }
                mStopWatch.Stop();
                Common.Log.Write(psd.LogInfo);
                Common.Log.Write($"detection level 1 took {mStopWatch.ElapsedMilliseconds} msecs");

                mStopWatch.Reset();
                mStopWatch.Start();
                // Level 2 runs over the whole drawer list, after every pocket has its level-1
                // result.
                ToolDetectorIntermediateProcessor.DetermineDetectionLevel2(drawerCache);
                mStopWatch.Stop();
                Common.Log.Write($"detection level 2 took {mStopWatch.ElapsedMilliseconds} msecs");

                ConfirmToolDetectionResults(drawer, drawerCache, true);
            }
        }

        /// <summary>
        /// Re-runs confirmation for an open drawer (isPostDrawerClose false) without new detection.
        /// Either include flag forces the manual-resolve view even when nothing is unresolved. A
        /// drawer that is untrained or has no record makes this call do nothing.
        /// </summary>
        public void ConfirmToolsForDrawer(int drawerNumber, bool includeActiveStatuses = false, bool includeAllUsersActiveStatus = false)
        {
            Common.Log.Write($"Launching re-confirm for drawer {drawerNumber}");
            List<ToolDetectData> drawerCache = GetValidCacheForDrawerNumber(drawerNumber);
            bool valid = ShallowRefreshCachedDataForDrawer(drawerNumber, drawerCache);
            if (valid)
            {
                ConfirmToolDetectionResults(drawerNumber, drawerCache, false, includeActiveStatuses, includeAllUsersActiveStatus);
            }
        }

        /// <summary>
        /// Auto-resolves what it can. It then opens the manual-resolve view if anything is left or
        /// forced, or otherwise goes straight to the other-users prompt. The manual view's
        /// completion callback rejoins that same prompt, so both routes reach
        /// CompleteToolDetectionProcessing once the callbacks run.
        /// </summary>
        private void ConfirmToolDetectionResults(int drawerNumber, List<ToolDetectData> drawerCache, bool isPostDrawerClose, bool includeActiveStatuses = false, bool includeAllUsersActiveStatus = false)
        {
            mStopWatch.Reset();
            mStopWatch.Start();
            List<ToolConfirmSet> setsNeedingConfirm = AutoResolveUnconfirmedPockets(drawerCache, mInfo.CurrentEmployee.Id);
            mStopWatch.Stop();
            Common.Log.Write($"{nameof(AutoResolveUnconfirmedPockets)} took {mStopWatch.ElapsedMilliseconds} msecs");

            List<ToolDetectData> toolsNeedingVerify;
            if (isPostDrawerClose)
            {
                // After the drawer closes, any pocket with an outstanding return or issue
                // verification counts.
                toolsNeedingVerify = drawerCache.Where(t => (t.RequiresVerifyToReturn && !t.ReturnVerified) || (t.RequiresVerifyToIssue && !t.IssueVerified)).ToList();
            }
            else
            {
                // While the drawer is open, only unverified returns count, following the
                // needsVerifyOnly rule.
                toolsNeedingVerify = GetToolsNeedingConfirmVerifyAtDrawerOpen(drawerCache, true).ToList();
            }

            if ((setsNeedingConfirm.Count > 0) || (toolsNeedingVerify.Count > 0) || includeActiveStatuses || includeAllUsersActiveStatus)
            {
                ManualResolveUnconfirmPockets(drawerNumber, setsNeedingConfirm, toolsNeedingVerify, drawerCache, isPostDrawerClose, includeActiveStatuses, includeAllUsersActiveStatus);
            }
            else
            {
                HandleReturnOtherUsersToolsPrompt(drawerNumber, drawerCache, isPostDrawerClose);
            }
        }

        /// <summary>
        /// When the device option is on, collects pockets showing a tool that the database records
        /// as issued to someone else, and asks whether to return it. Without such pockets, or with
        /// the option off, processing completes directly. A pocket qualifies if it is confirmed
        /// present (not Issued), or, while the drawer is open, carries the reconfirm flag from an
        /// earlier refusal. It must also not be manually confirmed, and its tool must have no color
        /// tag.
        /// </summary>
        private void HandleReturnOtherUsersToolsPrompt(int drawerNumber, List<ToolDetectData> drawerCache, bool isPostDrawerClose)
        {
            if (mInfo.DeviceConfig.ReturnOthersToolPrompt)
            {
                List<ToolDetectData> needsConfirmReturnForOtherUsers = drawerCache.Where(p => (((!p.Issued && p.Confirmed) || (p.OtherUserToolReConfirm && !isPostDrawerClose)) && !p.ManuallyConfirmed && p.ToolData.IsIssued && !p.ToolData.IsIssuedForEmployee(mInfo.CurrentEmployee.Id) && !p.ToolData.ToolInfo.ColorTag.HasValue)).ToList();
                if (needsConfirmReturnForOtherUsers.Count > 0)
                {
                    // The prompter reports its answer through this callback, which resumes
                    // processing.
                    new ReturnOtherUsersToolPrompter(mInfo, drawerNumber, mInfo.Device.SerialNumber, mDrawerChangeEventProvider, needsConfirmReturnForOtherUsers, x =>
                    {
                        OnReturnOtherUsersToolPromptResult(x, drawerNumber, needsConfirmReturnForOtherUsers, drawerCache, isPostDrawerClose);
                    });
                }
                else
                {
                    CompleteToolDetectionProcessing(drawerNumber, drawerCache, isPostDrawerClose);
                }
            }
            else
            {
                CompleteToolDetectionProcessing(drawerNumber, drawerCache, isPostDrawerClose);
            }
        }
        
        /// <summary>
        /// Accepting confirms each prompted pocket. While the drawer is open it also clears Issued,
        /// because a pocket picked up by the reconfirm flag may still be marked Issued; after
        /// close, only pockets already not Issued were prompted. Refusing leaves the pockets
        /// unconfirmed with the reconfirm flag set. The finalize step then does not return those
        /// tools, and a later drawer-open pass can prompt again.
        /// </summary>
        private void OnReturnOtherUsersToolPromptResult(bool accept, int drawerNumber, List<ToolDetectData> promptTools, List<ToolDetectData> drawerCache, bool isPostDrawerClose)
        {
            if (accept)
            {
                foreach (ToolDetectData tdd in promptTools)
                {
                    tdd.Confirmed = true;
                    tdd.OtherUserToolReConfirm = false;
                    if (!isPostDrawerClose)
                    {
                        tdd.Issued = false;
                    }
                }
            }
            else
            {
                foreach (ToolDetectData tdd in promptTools)
                {
                    tdd.Confirmed = false;
                    tdd.OtherUserToolReConfirm = true;
                }
            }

            CompleteToolDetectionProcessing(drawerNumber, drawerCache, isPostDrawerClose);
        }

        /// <summary>
        /// Event handler that only marks the drawer stale; the rebuild happens on the drawer's next
        /// access. A drawer number outside 1 to 14 throws an index error.
        /// </summary>
        private void InvalidateCacheForDrawerNumber(int drawerNumber)
        {
            mAllDrawerDataCacheIsValid[drawerNumber - 1] = false;
        }

        /// <summary>
        /// Reads the training states once on one connection and reuses them for all 14 drawers.
        /// Untrained drawers get an empty list that still counts as valid until an invalidation
        /// event arrives.
        /// </summary>
        private void InitializeCacheAllDrawers()
        {
            // The drawer count is fixed at 14 here and in the loop below.
            mAllDrawerDataCache = new List<ToolDetectData>[14];
            mAllDrawerDataCacheIsValid = new bool[14];

            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                List<WcfDrawerData> trainingStates = new DrawerDataDb(conn).GetListOfAll();
                Common.Log.Write(string.Join("\n", trainingStates.Select(ts => ts.LogInfo())));
                PocketSignaturesDb pocketSigDb = new PocketSignaturesDb(conn, mInfo.DeviceLocation.Id);
                PalletsDb palletDb = new PalletsDb(conn);
                for (int drawerNumber = 1; drawerNumber <= 14; drawerNumber++)
                {
                    mAllDrawerDataCache[drawerNumber - 1] = GetCacheRefreshForDrawer(drawerNumber, pocketSigDb, palletDb, trainingStates, false);
                    mAllDrawerDataCacheIsValid[drawerNumber - 1] = true;
                }
            }
        }

        /// <summary>
        /// Builds a fresh drawer list on its own connection without storing it in the cache. With
        /// getUntrainedCache true, it returns pockets even for an untrained drawer.
        /// </summary>
        public List<ToolDetectData> GetCacheRefreshForDrawer(int drawerNumber, bool getUntrainedCache = false)
        {
            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                return GetCacheRefreshForDrawer(drawerNumber, new PocketSignaturesDb(conn, mInfo.DeviceLocation.Id), new PalletsDb(conn), new DrawerDataDb(conn).GetListOfAll(), getUntrainedCache);
            }
        }

        /// <summary>
        /// A drawer counts as calibrated only when its record exists and both camera and signature
        /// training are valid. Each stored pocket signature becomes one item, tagged with pallet
        /// membership and then filled with tool data by the shallow refresh.
        /// </summary>
        private List<ToolDetectData> GetCacheRefreshForDrawer(int drawerNumber, PocketSignaturesDb sigDb, PalletsDb palletDb, List<WcfDrawerData> trainingStates, bool getEvenIfNotTrained)
        {
            bool calibrated = false;
            WcfDrawerData trainingState = trainingStates.FirstOrDefault(ts => ts.DrawerNumber == drawerNumber);
            if (trainingState != null)
            {
                calibrated = trainingState.ValidCameraTraining && trainingState.ValidSignatureTraining;
            }

            if (calibrated || getEvenIfNotTrained)
            {
                List<WcfPocketSignature> sigs = sigDb.GetListForDrawer(drawerNumber);
                List<WcfPallet> pallets = palletDb.GetListForDrawer(drawerNumber);
                List<ToolDetectData> drawerCache = new List<ToolDetectData>(sigs.Count);
                foreach (WcfPocketSignature pocketSig in sigs)
                {
                    ToolDetectData dataItem = new ToolDetectData();
                    dataItem.PocketData = SignatureSerializer.DeserializeFromString(pocketSig.Signature, pocketSig.PocketID);
                    // A pallet row matches either its pallet pocket or its tool pocket, and the
                    // first matching row wins. Example: a row with PalletPocketID 10 and
                    // ToolPocketID 11 gives pocket 10 parent 10 with IsPallet true, and pocket 11
                    // parent 10 with IsPallet false.
                    WcfPallet isPallet = pallets.FirstOrDefault(pi => (pocketSig.PocketID == pi.PalletPocketID) || (pocketSig.PocketID == pi.ToolPocketID));
                    if (isPallet != null)
                    {
                        dataItem.PalletParentId = isPallet.PalletPocketID;
                        if (pocketSig.PocketID == isPallet.PalletPocketID)
                        {
                            dataItem.IsPallet = true;
                        }
                    }
                    drawerCache.Add(dataItem);
                }

                // The refresh result is not checked here. When it returns false, for example for a
                // drawer with no record, the items are returned without tool data.
                ShallowRefreshCachedDataForDrawer(drawerNumber, drawerCache, getEvenIfNotTrained);
                return drawerCache;
            }
            else
            {
                // return empty list
                return new List<ToolDetectData>(0);
            }
        }

        private List<ToolDetectData> GetValidCacheForDrawerNumber(int drawerNumber)
        {
            // get the cached data
            // if any data is stale, refresh it and the main all-drawers cache
            if (!mAllDrawerDataCacheIsValid[drawerNumber - 1])
            {
                // refresh the whole cache
                Common.Log.Write($"Stale drawer cache for drawer {drawerNumber}.  Performing full refresh");

                // Uses the public rebuild with untrained pockets excluded, so a drawer that has
                // lost its training comes back as an empty list.
                mAllDrawerDataCache[drawerNumber - 1] = GetCacheRefreshForDrawer(drawerNumber);
                mAllDrawerDataCacheIsValid[drawerNumber - 1] = true;
            }

            return mAllDrawerDataCache[drawerNumber - 1];
        }

        /// <summary>
        /// Re-reads stored state for the pockets already in the list without changing which pockets
        /// it holds. It returns false when the drawer has no record or, unless forced, is not fully
        /// trained, and true after every pocket is refreshed.
        /// </summary>
        private bool ShallowRefreshCachedDataForDrawer(int drawerNumber, List<ToolDetectData> drawerCache, bool getEvenIfNotTrained = false)
        {
            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                WcfDrawerData drawerInfo = new DrawerDataDb(conn).GetByDrawerNumber(drawerNumber);
                if (drawerInfo == null)
                {
                    Common.Log.Write($"No drawer data recorded for drawer {drawerNumber}");
                    return false;
                }
                if (!getEvenIfNotTrained)
                {
                    if ((!drawerInfo.ValidCameraTraining) || (!drawerInfo.ValidSignatureTraining))
                    {
                        Common.Log.Write(drawerInfo.LogInfo());
                        return false;
                    }
                }

                PocketSignaturesDb sigDb = new PocketSignaturesDb(conn, mInfo.DeviceLocation.Id);
                ToolsDb toolsDb = new ToolsDb(conn, false);
                List<WcfMaintenanceType> wcfMaintenanceTypes = new MaintenanceTypeDb(conn, false).GetListOfAll();
                // The device's detection tolerance is applied when each pocket's signature cache
                // is refreshed.
                int tolerance = new DeviceDb(conn).GetById(mInfo.Device.SerialNumber).DetectionTolerance;
                ToolDisplayCache toolDataCache = new ToolDisplayCache(conn, mInfo.UserDefinedFieldCache);

                // Each pocket needs its own tool query. Issued is overwritten from the stored
                // issue state, and Wrong from whether a WrongTool status exists.
                foreach (ToolDetectData ddr in drawerCache)
                {
                    sigDb.RefreshCache(ddr.PocketData.Cache,tolerance);
                    WcfTool wcfTool = toolsDb.GetByPocketID(ddr.PocketData.Cache.PocketID);
                    ddr.ToolData = toolsDb.DisplayAddRelationships(wcfTool, toolDataCache, wcfMaintenanceTypes);
                    ToolCallbacks.AddCallbacks((IDisplayManagerInfo)mInfo, ddr.ToolData);
                    ddr.Issued = ddr.ToolData.IsIssued;
                    ddr.Wrong = ddr.ToolData.GetToolStatusDisplay(ToolStatuses.WrongTool) != null;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the drawer's changes, then publishes completion. The event reports whether every
        /// return went through and whether anything was issued or returned.
        /// </summary>
        private void CompleteToolDetectionProcessing(int drawerNumber, List<ToolDetectData> drawerCache, bool isPostDrawerClose)
        {
            mStopWatch.Reset();
            mStopWatch.Start();
            bool success = FinalizeDrawerDetectionProcessing(drawerCache, drawerNumber, out bool toolIssuedOrReturned);
            mStopWatch.Stop();
            Common.Log.Write($"finalizing detection results {mStopWatch.ElapsedMilliseconds} msecs");

            mInfo.EventManager.GetEvent<ToolDetectionDataProcessingCompleteEvent>().Publish(new ToolBoxDrawerProcessingCompleteEventData(drawerNumber, success, isPostDrawerClose, toolIssuedOrReturned));
        }

        /// <summary>
        /// Payload of the processing-complete event. The parameterless form describes a non-toolbox
        /// source: drawer 0, everything confirmed, post-close, and nothing issued or returned.
        /// </summary>
        public class ToolBoxDrawerProcessingCompleteEventData
        {
            public bool IsToolbox { get; }
            public int Drawer { get; }
            public bool AllReturnsConfirmedForDrawer { get; }
            public bool IsPostDrawerClose { get; }
            public bool ToolIssuedOrReturned { get; }

            public ToolBoxDrawerProcessingCompleteEventData(int drawerNumber, bool allConfirmed, bool isPostDrawerClose, bool toolIssuedOrReturned)
            {
                IsToolbox = true;
                Drawer = drawerNumber;
                AllReturnsConfirmedForDrawer = allConfirmed;
                IsPostDrawerClose = isPostDrawerClose;
                ToolIssuedOrReturned = toolIssuedOrReturned;
            }

            public ToolBoxDrawerProcessingCompleteEventData()
            {
                IsToolbox = false;
                Drawer = 0;
                AllReturnsConfirmedForDrawer = true;
                IsPostDrawerClose = true;
                ToolIssuedOrReturned = false;
            }
        }

        /// <summary>
        /// One ambiguous group handed to the manual-resolve view. It holds the pockets that could
        /// not be matched automatically, plus the candidate pockets whose tools might be the ones
        /// in them. HasUnique is true when the non-unique test failed on the list it was applied
        /// to. HasOtherUsers is true when the candidates were not narrowed to the employee's own or
        /// unissued tools.
        /// </summary>
        public class ToolConfirmSet
        {
            public List<ToolDetectData> ReturnCandidates;
            public List<ToolDetectData> PocketsNeedingConfirm;
            public bool HasUnique;
            public bool HasOtherUsers;

            /// <summary>
            /// Counts the candidates issued to any listed employee. Example: candidates issued to
            /// 5, to 7 and to nobody, with the list [5, 7], gives 2.
            /// </summary>
            public int PotentialReturnCountForEmployeeList(List<int> employeeIdList)
            {
                return ReturnCandidates.Where(rc => employeeIdList.Any(sei => rc.ToolData.IsIssuedForEmployee(sei))).Count();
            }
        }

        /// <summary>
        /// Groups pockets by master tool and, within each group, tries to settle pockets that show
        /// an unconfirmed tool. Settled pockets get Issued false and Confirmed true; anything it
        /// cannot decide goes into a ToolConfirmSet. Each branch of the while loop removes the head
        /// pocket or clears the list, so the loop always ends.
        /// </summary>
        private List<ToolConfirmSet> AutoResolveUnconfirmedPockets(List<ToolDetectData> drawerDetectionResults, int employeeId)
        {
            List<ToolConfirmSet> setsNeedingConfirm = new List<ToolConfirmSet>();
            foreach (var group in drawerDetectionResults.GroupBy(ddr => ddr.ToolData.MasterTool.Id))
            {
                List<ToolDetectData> masterWfcToolGroup = group.ToList();
                // Pockets detected as occupied but not yet confirmed.
                List<ToolDetectData> pocketsInDrawerNeedingConfirm = masterWfcToolGroup.Where(p => !p.Confirmed && !p.Issued).ToList();

                if (pocketsInDrawerNeedingConfirm.Count > 0)
                {
                    // Candidate pockets: those that are empty (Issued) or unconfirmed, and have no
                    // color tag. This includes the pockets needing confirmation unless they are
                    // color-tagged.
                    List<ToolDetectData> allPocketsNotNeedingConfirm = masterWfcToolGroup.Where(p => (p.Issued || !p.Confirmed) && !p.ToolData.ToolInfo.ColorTag.HasValue).ToList();

                    while (pocketsInDrawerNeedingConfirm.Count > 0)
                    {
                        // Takes the head pocket. The branches below either remove it alone or
                        // settle the whole remaining list.
                        ToolDetectData pocket = pocketsInDrawerNeedingConfirm[0];
                        // if we have pocket issued or additional details that are not confirmed that conflict, then this is a manual confirm
                        if (allPocketsNotNeedingConfirm.Count == 1)
                        {
                            // sanity protection
                            pocket.Issued = false;
                            // With only one candidate there is nothing to choose between, so the
                            // head pocket is accepted as present. Only that pocket leaves the
                            // list, and the loop re-checks the rest.
                            pocket.Confirmed = true;
                            pocketsInDrawerNeedingConfirm.Remove(pocket);
                        }
                        else
                        {
                            // Narrows the candidates to pockets whose tool is issued to the
                            // current employee or not issued at all.
                            List<ToolDetectData> pocketsWithMySignatureOrNotIssued = allPocketsNotNeedingConfirm.Where(rc => rc.ToolData.IsIssuedForEmployee(employeeId) || !rc.ToolData.IsIssued).ToList();
                            // Enough such candidates exist to cover every pocket needing
                            // confirmation.
                            if (pocketsInDrawerNeedingConfirm.Count <= pocketsWithMySignatureOrNotIssued.Count)
                            {
                                // check for non-unique item
                                bool allToolsNonUnique = pocketsWithMySignatureOrNotIssued.All(uic => uic.ToolData.IsNotUniqueLegacy());
                                if (allToolsNonUnique)
                                {
                                    // Pockets whose own tool is unissued or the employee's are
                                    // accepted in place and dropped from all three lists.
                                    List<ToolDetectData> pocketsConfirmed = pocketsInDrawerNeedingConfirm.Where(p => (!p.ToolData.IsIssued) || p.ToolData.IsIssuedForEmployee(employeeId)).ToList();
                                    foreach (ToolDetectData tdd in pocketsConfirmed)
                                    {
                                        tdd.Issued = false;
                                        tdd.Confirmed = true;
                                        allPocketsNotNeedingConfirm.Remove(tdd);
                                        pocketsWithMySignatureOrNotIssued.Remove(tdd);
                                        pocketsInDrawerNeedingConfirm.Remove(tdd);
                                    }
                                    // Each remaining pocket, whose tool is issued to another
                                    // employee, is paired via SwapPockets with the first leftover
                                    // candidate and then confirmed. Example: with identical tools,
                                    // pocket A shows a tool issued to another user and empty
                                    // pocket B holds the employee's issue, so A swaps with B.
                                    foreach (ToolDetectData tdd in pocketsInDrawerNeedingConfirm)
                                    {
                                        ToolDetectData byUniqueId = pocketsWithMySignatureOrNotIssued.First();
                                        tdd.SwapPockets(byUniqueId);
                                        tdd.Issued = false;
                                        tdd.Confirmed = true;
                                        pocketsWithMySignatureOrNotIssued.Remove(byUniqueId);
                                    }
                                    pocketsInDrawerNeedingConfirm.Clear();
                                }
                                else
                                {
                                    // The group goes to manual resolution. ToList copies the
                                    // pockets because the source list is cleared next, while the
                                    // candidate list is passed as it stands.
                                    setsNeedingConfirm.Add(new ToolConfirmSet { HasUnique = true, ReturnCandidates = pocketsWithMySignatureOrNotIssued, PocketsNeedingConfirm = pocketsInDrawerNeedingConfirm.ToList(), HasOtherUsers = false });
                                    pocketsInDrawerNeedingConfirm.Clear();
                                }
                            }
                            else
                            {
                                // More pockets need confirmation than the employee's or unissued
                                // candidates can cover.
                                bool allToolsNonUnique = pocketsInDrawerNeedingConfirm.All(uic => uic.ToolData.IsNotUniqueLegacy());
                                if (allToolsNonUnique)
                                {
                                    // When the pocket count equals the full candidate count, every
                                    // pocket is accepted without swapping.
                                    if (pocketsInDrawerNeedingConfirm.Count == allPocketsNotNeedingConfirm.Count)
                                    {
                                        foreach (ToolDetectData tdd in pocketsInDrawerNeedingConfirm)
                                        {
                                            tdd.Issued = false;
                                            tdd.Confirmed = true;
                                        }
                                        pocketsInDrawerNeedingConfirm.Clear();
                                    }
                                    else
                                    {
                                        // Takes the employee of the first pocket whose tool is
                                        // issued, or -1 when no such pocket exists.
                                        int firstUserId = pocketsInDrawerNeedingConfirm.FirstOrDefault(pnc => pnc.ToolData.IsIssued)?.ToolData.IssuedTool.Employee.Id ?? -1;
                                        // If every candidate is issued to that employee, the
                                        // pockets are accepted, so the finalize step returns their
                                        // tools.
                                        if (allPocketsNotNeedingConfirm.All(p => p.ToolData.IsIssuedForEmployee(firstUserId)))
                                        {
                                            foreach (ToolDetectData tdd in pocketsInDrawerNeedingConfirm)
                                            {
                                                tdd.Issued = false;
                                                tdd.Confirmed = true;
                                            }
                                            pocketsInDrawerNeedingConfirm.Clear();
                                        }
                                        else
                                        {
                                            // The candidates span other employees, so the full
                                            // candidate list goes to manual resolution with
                                            // HasUnique false.
                                            setsNeedingConfirm.Add(new ToolConfirmSet { HasUnique = false, ReturnCandidates = allPocketsNotNeedingConfirm, PocketsNeedingConfirm = pocketsInDrawerNeedingConfirm.ToList(), HasOtherUsers = true });
                                            pocketsInDrawerNeedingConfirm.Clear();
                                        }
                                    }
                                }
                                else
                                {
                                    // Unique tools with candidates from other users also go to
                                    // manual resolution, with the full candidate list.
                                    setsNeedingConfirm.Add(new ToolConfirmSet { HasUnique = true, ReturnCandidates = allPocketsNotNeedingConfirm, PocketsNeedingConfirm = pocketsInDrawerNeedingConfirm.ToList(), HasOtherUsers = true });
                                    pocketsInDrawerNeedingConfirm.Clear();
                                }
                            }
                        }
                    }
                }
            }

            return setsNeedingConfirm;
        }

        /// <summary>
        /// Opens the manual-resolve view, whose completion callback continues to the other-users
        /// prompt. The whole drawer list is passed only when a force flag is set, and null
        /// otherwise.
        /// </summary>
        private void ManualResolveUnconfirmPockets(int drawerNumber, List<ToolConfirmSet> setsNeedingManualConfirm, List<ToolDetectData> toolsNeedingVerify, List<ToolDetectData> drawerCache, bool isPostDrawerClose, bool forceValidateOfUndefinedStatuses = false, bool forceValidateAllUsers = false)
        {
            new ManualResolveUnconfirmedPocketsVM(drawerNumber, setsNeedingManualConfirm, toolsNeedingVerify, mInfo, mDrawerChangeEventProvider, () =>
            {
                HandleReturnOtherUsersToolsPrompt(drawerNumber, drawerCache, isPostDrawerClose);
            }, (forceValidateOfUndefinedStatuses || forceValidateAllUsers) ? drawerCache : null, forceValidateAllUsers);
        }

        /// <summary>
        /// Applies each pocket's outcome against stored state. An Issued pocket whose tool is not
        /// yet issued is issued to the current employee. A not-Issued pocket whose tool is issued
        /// is returned only if it is confirmed and, when required, return-verified. The method
        /// returns false when any such return was held back. toolIssuedOrReturned becomes true when
        /// any pocket differed from the stored issue state, even if its return was held back.
        /// </summary>
        private bool FinalizeDrawerDetectionProcessing(List<ToolDetectData> drawerDetectionResults, int drawerNumber, out bool toolIssuedOrReturned)
        {
            DateTime timeNow = System.DateTime.UtcNow;

            bool success = true;
            toolIssuedOrReturned = false;

            bool anyWrong = false;
            List<WcfRoi> wrongRoiList = new List<WcfRoi>();

            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                RoiDb roiDb = new RoiDb(conn, false);

                foreach (ToolDetectData ddr in drawerDetectionResults)
                {
                    if (ddr.Issued)
                    {
                        if (!ddr.ToolData.IsIssued)
                        {
                            toolIssuedOrReturned = true;
                            ddr.ToolData.IssueOne(mInfo.CurrentEmployee, mInfo.EventInfo, true);
                            // A completed issue verification is recorded with the master tool's
                            // IssueVerify value, or -1 when it has none. An outstanding one adds
                            // IssueNeeded and activates NeedsVerification.
                            if (ddr.IssueVerified)
                            {
                                ddr.ToolData.UpdateVerificationAfterResponse(true, mInfo.CurrentEmployee, ddr.ToolData.MasterTool.IssueVerify ?? -1);
                            }
                            else if (ddr.RequiresVerifyToIssue)
                            {
                                ddr.ToolData.VerificationInfo |= VerificationStatusInfo.IssueNeeded;
                                ddr.ToolData.ActivateStatus(ToolStatuses.NeedsVerification, mInfo.CurrentEmployee, (int)ddr.ToolData.VerificationInfo);
                            }
                            // The issue verify flags are cleared only when an issue actually
                            // happened.
                            ddr.IssueVerified = false;
                            ddr.RequiresVerifyToIssue = false;
                        }
                    }
                    else
                    {
                        if (ddr.ToolData.IsIssued)
                        {
                            toolIssuedOrReturned = true;
                            if (ddr.Confirmed)
                            {
                                if ((!ddr.RequiresVerifyToReturn) || ddr.ReturnVerified)
                                {
                                    ddr.ToolData.Return(ddr.ReturnVerified);
                                    if (ddr.ReturnVerified)
                                    {
                                        ddr.ToolData.UpdateVerificationAfterResponse(true, mInfo.CurrentEmployee, ddr.ToolData.MasterTool.ReturnVerify ?? -1);
                                    }
                                    // Clears any NeedsConfirm status, such as one set by
                                    // FinalizeSessionToolDetection.
                                    ddr.ToolData.GetToolStatusDisplay(ToolStatuses.NeedsConfirm)?.Clear();
                                    ddr.ReturnVerified = false;
                                    ddr.RequiresVerifyToReturn = false;
                                }
                                else
                                {
                                    success = false;
                                    Common.Log.Write($"Not returning tool id {ddr.ToolData.ToolInfo.ID} ({ddr.ToolData.MasterTool.PartNumber}) since it was not verified");
                                }
                            }
                            else
                            {
                                success = false;
                                Common.Log.Write($"Not returning tool id {ddr.ToolData.ToolInfo.ID} ({ddr.ToolData.MasterTool.PartNumber}) since it was not confirmed");
                            }
                        }
                    }

                    // The wrong-tool status and the locator list follow the Wrong flag,
                    // independently of issue or return.
                    if (ddr.Wrong)
                    {
                        anyWrong = true;
                        ddr.ToolData.ActivateStatus(ToolStatuses.WrongTool);
                        // Looks up the pocket's region of interest so the locator overlay can show
                        // it.
                        wrongRoiList.Add(roiDb.GetById(ddr.ToolData.PocketInfo.ROIID));
                    }
                    else
                    {
                        ddr.ToolData.GetToolStatusDisplay(ToolStatuses.WrongTool)?.Clear();
                    }
                }
            }

            if (anyWrong)
            {
                // The sound file is picked by counting from Incorrect1 using the drawer
                // number, so drawer 3 plays the second entry after Incorrect1. This assumes
                // the enum has consecutive values for each drawer.
                mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo((SoundFiles)((int)SoundFiles.Incorrect1 + drawerNumber - 1)));
                mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(new ToolLocatorDeviceVM(mDrawerChangeEventProvider, wrongRoiList, drawerNumber, mInfo.Device.SerialNumber, $"Incorrect tool in {GUIStrings.DrawerAbbrev} {drawerNumber}", mInfo, false)); ;
            }

            // Only tools whose data changed produce updates, all sharing one timestamp. The
            // summary overlay is published even when that list is empty.
            List<WcfToolChangeUpdate> changedTools = drawerDetectionResults.Where(ddr => ddr.ToolData.IsChanged).Select(ddr => ddr.ToolData.WcfUpdate(timeNow, mInfo.CurrentEmployee)).ToList();
            mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(SessionSummaryFactory.CreateToolIssueSessionSummaryVM(changedTools, mInfo));

            // Changes are written in a single batch.
            if (changedTools.Count > 0)
            {
                ToolChangeLocalUpdater updater = new ToolChangeLocalUpdater(changedTools, mInfo.EventInfo, mInfo.UserDefinedFieldCache);
                updater.Execute(mInfo.CurrentEmployee.Id, mInfo.EventManager, mInfo.DbConnectionString, true);
            }

            return success;
        }

    }
}
