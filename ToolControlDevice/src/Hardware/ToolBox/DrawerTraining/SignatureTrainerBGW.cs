/*
 * Runs one drawer's pocket-signature training session as a state machine on a BackgroundWorker
 * thread. OnDoWork subscribes to tool-detection and drawer events, makes the first transition,
 * then polls once a second until the state is Complete, a cancellation is pending or a database
 * error has been stored. Detection summaries arrive on another thread and, under a lock, copy each
 * region's color signature into the request's stored lists, then call AdvanceToNextState, which
 * prompts the user and may write the database or start image capture. Image capture swaps the
 * detection handler for a one-time stitched-image handler and locks the box; the unlock callback
 * then resumes the state machine.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading;
using System.Transactions;
using System.Drawing.Imaging;
using catlib = ToolControlDatabase.Update;
using systemLog = Common.Log;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.DrawerState;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlSystem;
using ToolControlOperations.FileTransfer;
using LocalText = ToolControlSystem.LocalizedText;
using ToolControlHardware.Communication.Commands;
using ToolControlGUI;
using System.ComponentModel;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    /// <summary>
    /// Marks the class as plain code so the Visual Studio designer does not open it as a design
    /// surface.
    /// </summary>
    [DesignerCategory("Code")]
    public class SignatureTrainerBGW : BackgroundWorker
    {
        /// <summary>
        /// Describes what to train. The signature objects in it are filled in place by the
        /// detection handler and later written to the database.
        /// </summary>
        public class PocketSignatureTrainingRequest{

            /// <summary>
            /// Matched to database rows by camera IDs in UpdateDatabase, so every entry must
            /// already exist for the drawer. Each region's StoredSignatures holds the absent
            /// signature at index 0 and present sample k at index k.
            /// </summary>
            public List<PocketSignatureFull> RequestedSignatures;
            public bool TrainAbsents;
            /// <summary>
            /// Example: with 2, index 0 holds the absent signature and indexes 1 and 2 hold the two
            /// present samples.
            /// </summary>
            public int NumPresentsToTrain; //must be >= 0; if > 0 the same attempted drawer open will not count (this is because we are using multiple camera detection events and would be difficult to differentiate which was + and which was -) Once we 'did not match' we reset the sequence
            public bool IsFullDrawer; //a small training data object does not need to include a training image
            public int DrawerNumber;   // if only Signatures are being updates we don't want to have to repeatedly look this up in the DB every 8 pockets
            /// <summary>
            /// The image is taken after the first present sample. With NumPresentsToTrain 0 the
            /// first detection event in the present state stores nothing and only triggers the
            /// capture.
            /// </summary>
            public bool CaptureTrainingImage; //****if true, will lock the door at end of training to save the image

            /// <summary>
            /// Logs the scalar settings only; the signature list is not included.
            /// </summary>
            public string LogInfo() {
                return string.Format("Training Request {0} {1}; {2} {3}; {4} {5}; {6} {7}; {8} {9}", "DrawerNumber", DrawerNumber, "IsFullDrawer", IsFullDrawer, "TrainAbsents", TrainAbsents, "NumPresentsToTrain", NumPresentsToTrain
                                        , "CaptureTrainingImage", CaptureTrainingImage);
            }
        }

        /// <summary>
        /// Numeric order follows the usual flow, but AdvanceToNextState alone decides which step
        /// follows which, and several steps can be skipped.
        /// </summary>
        private enum SignatureTrainingSteps
        {
            StartTraining=0, //no user action required
            GetAbsentSignatures=1,
            GetPalletAbsentSignatures=2, //prompt to empty the lengths of pallets (they can be closed to scan)
            GetPresentSignatures=3,
            GetTrainingImage=4,
            DatabaseUpdate=5, //no user action required
            Complete=6
        }

        #region member data
        private IToolboxHAL mHal;
        private PocketSignatureTrainingRequest mTrainingRequest;
        /// <summary>
        /// One-based counter of the present sample being collected; the detection handler also uses
        /// it as the StoredSignatures index.
        /// </summary>
        private int mCurrentPresentSignatureStep = 1; //steps will be numbered 1,2,..NumPresentsToTrain
        private SignatureTrainingSteps mCurrentState;
        /// <summary>
        /// Set once in the constructor: true only when absents are trained and at least one
        /// requested signature is a pallet.
        /// </summary>
        private bool mIsTrainingPallets;
        /// <summary>
        /// Set when the image step finishes, so returning to the present step does not start a
        /// second capture.
        /// </summary>
        private bool mTrainingImageIsAcquired = false;
        private IDeviceInfo mInfo;
        /// <summary>
        /// Non-null only while a box lock started for the training image is pending; the
        /// cancellation path uses it to abort that lock.
        /// </summary>
        private ToolBoxSecureHelper mBoxLocker;

        /// <summary>
        /// Serializes detection handling, because summaries can arrive on provider threads while
        /// the previous one is still advancing the state.
        /// </summary>
        private object mDetectionEventLock = new object();
        /// <summary>
        /// Set only when a database error is stored, so the worker loop wakes at once instead of
        /// waiting out its one-second timeout.
        /// </summary>
        private AutoResetEvent callbackWaitHandle = new AutoResetEvent(false);
        /// <summary>
        /// Written on the detection thread and read by the worker loop, hence volatile.
        /// </summary>
        private volatile Exception mDatabaseUpdateException;
        #endregion

        /// <summary>
        /// Validation runs before the request is stored, because the pallet flag below dereferences
        /// RequestedSignatures.
        /// </summary>
        public SignatureTrainerBGW(PocketSignatureTrainingRequest trainingRequest, IToolboxHAL hal, IDeviceInfo info)
        {
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            mInfo = info;

            ThrowIfTrainingRequestIsInvalid(trainingRequest);

            mTrainingRequest = trainingRequest;
            // Example: TrainAbsents true with one pallet among eight pockets gives true;
            // TrainAbsents false gives false even with pallets.
            mIsTrainingPallets = mTrainingRequest.RequestedSignatures.Any(rs => rs.IsPallet) &&
                             mTrainingRequest.TrainAbsents;
            mHal = hal;

            // Both providers are needed because OnDoWork subscribes to them.
            if (mHal == null || mHal.ToolDetectEventProvider == null ||
                mHal.DrawerStateChangeProvider == null)
            {
                systemLog.Write(systemLog.Type.CriticalError, "HAL or required element is null, cannot proceed");
                throw new Exception();
            }
        }

        /// <summary>
        /// Runs on the worker thread. All real progress happens in event handlers on other threads,
        /// so this method only starts the machine and waits for Complete, cancellation or a stored
        /// error.
        /// </summary>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                systemLog.Write(mTrainingRequest.LogInfo());
                if (mIsTrainingPallets)
                {
                    systemLog.Write("Pallet absent signatures will be taken");
                }

                // Subscribed before the first prompt so that a drawer opening made in response to
                // it is seen.
                mHal.ToolDetectEventProvider.ToolDetectionSummaryEvent += OnToolDetectionSummaryEvent;
                mHal.DrawerStateChangeProvider.DrawerStateChangedEvent += OnDrawerStateChangedEvent;

                //Since we are responsible for collecting data from detection events we don't configure the camera's for training
                //The server does that when we set it to training. Pockets WILL be flashed, if this is undesirable use mode DetectPresent

                mCurrentState = SignatureTrainingSteps.StartTraining;
                // Moves out of StartTraining and prompts. If nothing was requested the state
                // becomes Complete here and the loop below is skipped.
                AdvanceToNextState();

                while (mCurrentState != SignatureTrainingSteps.Complete)
                {
                    // Cancellation can come from the caller or from the lock and unlock callbacks,
                    // which call CancelAsync when the box reports ProcessCancelled.
                    if (CancellationPending == true)
                    {
                        systemLog.Write(systemLog.Type.Warning, "User cancelled process");
                        if (mBoxLocker != null)
                        {
                            ReportProgress(0, "Cancelling process");
                            // Aborts a pending box lock so the box is not left waiting for the
                            // training image.
                            mBoxLocker.Cancel(false);
                        }
                        // Thrown out of DoWork, so BackgroundWorker passes it to
                        // RunWorkerCompleted as the error; the finally block still detaches the
                        // handlers.
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.ToolBox, String.Format("{0}", mCurrentState)));
                    }

                    // Rethrows on the worker thread an error from UpdateDatabase that the
                    // detection handler caught on its own thread.
                    if (mDatabaseUpdateException != null)
                    {
                        throw mDatabaseUpdateException;
                    }

                    // Times out after one second, which bounds how late a state change or
                    // cancellation is noticed.
                    callbackWaitHandle.WaitOne(1000);
                }

                // Runs only after the loop sees Complete, so this reports the 100 percent
                // completion message from the worker thread.
                UserPromptCurrentState(); //give final success message
            }
            finally
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Checks before any state is touched: drawer numbers outside 1 to 14 are rejected. Without
        /// absent training every region must already hold at least one stored signature, since
        /// presents are written at index 1 and above.
        /// </summary>
        private void ThrowIfTrainingRequestIsInvalid(PocketSignatureTrainingRequest request)
        {
            if (request == null || request.RequestedSignatures == null)
            {
                throw new ArgumentNullException();
            }
            if (request.DrawerNumber < 1 || request.DrawerNumber > 14)
            {
                throw new ArgumentOutOfRangeException("drawer number");
            }
            if (request.TrainAbsents == false)
            {
                // Example: one region with an empty StoredSignatures list among eight pockets
                // makes the whole request invalid.
                if (request.RequestedSignatures.Any(s => s.Signature.Regions.Any(r => r.StoredSignatures.Count == 0)))
                {
                    throw new ArgumentException("missing absent signature and no absent requested");
                }
            }
        }

        /// <summary>
        /// Called from the finally block, so it runs after success, cancellation or error alike.
        /// </summary>
        private void Cleanup()
        {
            //clear the detection event registration
            mHal.ToolDetectEventProvider.ToolDetectionSummaryEvent -= OnToolDetectionSummaryEvent;
            mHal.DrawerStateChangeProvider.DrawerStateChangedEvent -= OnDrawerStateChangedEvent;

            //clear the image event onetime registration to make clean up safe
            mHal.StichedImageProvider.ImageSetCompleted -= OnImageSetCompleted;
        }


        private void OnDrawerStateChangedEvent(DrawerStateChangeData drawerChangeData)
        {
            try
            {
                if (drawerChangeData != null)
                {
                }
            }
            catch (Exception ex)
            {
                systemLog.Write(ex);
            }
        }

        /// <summary>
        /// Runs on a provider thread. The current state picks the StoredSignatures index; the
        /// drawer must match; each requested pocket region must appear complete in the summary;
        /// only then does the state advance.
        /// </summary>
        private void OnToolDetectionSummaryEvent(ToolDetectionSummaryData detectSummary)
        {
            lock (mDetectionEventLock)
            {
                try
                {
                    //this event will not be received on the thread that called OnDoWork() and AdvanceToNextState()
                    //be careful to avoid ambiguities at runtime
                    bool validateEvent = true;
                    int step = -1;  //for testing purposes

                    switch (mCurrentState)
                    {
                        case SignatureTrainingSteps.GetAbsentSignatures:
                        case SignatureTrainingSteps.GetPalletAbsentSignatures:
                            // Absent signatures always go to index 0, whether pallet or not.
                            step = 0; //no dependence on array index
                            break;
                        case SignatureTrainingSteps.GetPresentSignatures:
                            // Happens when only an image is requested (NumPresentsToTrain 0):
                            // nothing is stored, but the event still advances the state and starts
                            // capture.
                            if (mCurrentPresentSignatureStep > mTrainingRequest.NumPresentsToTrain)
                            {
                                //this is a vestige of previously missed detection events, just ignore results of those
                                validateEvent = false;
                            }
                            else
                            {
                                step = mCurrentPresentSignatureStep;
                            }
                            break;
                        // Events in StartTraining, GetTrainingImage, DatabaseUpdate or Complete
                        // are logged and dropped without advancing.
                        default:
                            systemLog.Write(systemLog.Type.CriticalError, "Unexpected event received");
                            return;
                    }

                    // Summaries for other drawers are ignored without advancing, so the user can
                    // keep trying with the right drawer.
                    if (detectSummary.Drawer != mTrainingRequest.DrawerNumber)
                    {
                        return;
                    }

                    if (validateEvent)
                    {
                        foreach (PocketSignatureFull pktSig in mTrainingRequest.RequestedSignatures)
                        {
                            // The pallet absent pass records only pallet pockets and the ordinary
                            // absent pass only the others, because pallets are emptied separately.
                            if ((mCurrentState == SignatureTrainingSteps.GetAbsentSignatures && pktSig.IsPallet == true) ||
                                (mCurrentState == SignatureTrainingSteps.GetPalletAbsentSignatures && pktSig.IsPallet == false))
                            {
                                continue;  //target is not interested in this signature data for this request
                            }

                            //Drawer selection made in prior method, now see if this event has the correct pocket signatures
                            foreach (RegionSignature regionTarget in pktSig.Signature.Regions)
                            {
                                // Takes the first reported signature with the same camera region
                                // ID as the stored region.
                                SignatureData newSig = detectSummary.Signatures.FirstOrDefault(s => s.CameraRegionID == regionTarget.CameraRegionID);

                                // A missing or partial region abandons the event without
                                // advancing, so the same step is retried on the next summary.
                                // Regions already written in this event keep their new values.
                                if (newSig == null || newSig.Partial == true)
                                {
                                    systemLog.Write(string.Format("Did not find a complete match for CameraRegionID {0} (camera {1}) in reported data",
                                                    regionTarget.CameraRegionID, regionTarget.CameraNumber));
                                    ReportProgress(2, "Did not get a match, try again");
                                    return;
                                }

                                ColorSignature newColorSig = new ColorSignature() { Colors = newSig.Colors };

                                // Appending puts the signature at index step only when the list
                                // holds exactly step entries. Example: one absent at index 0 and
                                // step 1 appends at index 1; a list of three replaces index 1.
                                if (regionTarget.StoredSignatures.Count < (step + 1))
                                {
                                    regionTarget.StoredSignatures.Add(newColorSig);
                                }
                                else
                                {
                                    regionTarget.StoredSignatures[step] = newColorSig; //replace if present
                                }
                            }
                        }
                    }

                    // May run UpdateDatabase or start image capture on this thread while the lock
                    // is still held.
                    AdvanceToNextState();
                }
                catch (Exception ex)
                {
                    systemLog.Write(ex);
                    ReportProgress(0, "Error");
                    // Only an error raised while the database is being updated is handed to the
                    // worker loop and ends the run; other errors are reported and the state stays,
                    // waiting for another event.
                    if (mCurrentState == SignatureTrainingSteps.DatabaseUpdate)
                    {
                        mDatabaseUpdateException = ex;
                        callbackWaitHandle.Set();
                    }
                }
            }
        }

        /// <summary>
        /// should only be called by internal state machine - depends on mCurrentState as input
        /// </summary>
        private void UserPromptCurrentState()
        {
            // Each user-action state opens with the drawer-open prompt for the target drawer and
            // requests a matching sound; the other states only log and report progress.
            switch (mCurrentState)
            {
                case SignatureTrainingSteps.GetPalletAbsentSignatures:
                    systemLog.Write("Prompting user to gather pallet absent signatures");
                    //request to open and empty pallet - SignatureTrainingSteps.GetPalletAbsentSignatures
                    ReportProgress(0, string.Format(LocalText.GUIStrings.OpenTargetDrawerPrompt, mTrainingRequest.DrawerNumber) 
                                        + "\n" + LocalText.GUIStrings.RemovePalletsTrainingPrompt);
                    
                    // Published through the device event manager; whatever plays the sound
                    // subscribes there.
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.TrainPalletsAbsent));

                    break;

                case SignatureTrainingSteps.GetAbsentSignatures:
                    //Request to offer pallet (if present) with absents - SignatureTrainingSteps.GetAbsentSignatures
                    systemLog.Write("Prompting user to gather absent signatures");
                    // When pallets were trained, their absent signatures were taken with the
                    // pallets removed, so the user now puts the empty pallets back for the
                    // ordinary absent pass.
                    if (mIsTrainingPallets)
                    {
                        ReportProgress(0, string.Format(LocalText.GUIStrings.OpenTargetDrawerPrompt, mTrainingRequest.DrawerNumber)
                                                             + "\n" + LocalText.GUIStrings.ReplaceEmptyPalletsTrainingPrompt);
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.TrainPalletsInPlace));
                    }
                    else
                    {
                        ReportProgress(0, string.Format(LocalText.GUIStrings.OpenTargetDrawerPrompt, mTrainingRequest.DrawerNumber)
                                        + "\n" + LocalText.GUIStrings.AbsentTrainingPrompt);
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.TrainToolsAbsent));
                    }
                    break;

                case SignatureTrainingSteps.GetPresentSignatures:
                    systemLog.Write(string.Format("Prompting user to gather present signatures {0}/{1}", mCurrentPresentSignatureStep, mTrainingRequest.NumPresentsToTrain));
                    //Request for pockets to be open and loaded - SignatureTrainingSteps.GetPresentSignatures
                    ReportProgress(25, 
                                        string.Format(LocalText.GUIStrings.OpenTargetDrawerPrompt, mTrainingRequest.DrawerNumber) 
                                        + "\n" + (mCurrentPresentSignatureStep == 1 ? LocalText.GUIStrings.PresentTrainingPrompt1 : LocalText.GUIStrings.PresentTrainingPrompt2));
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(mCurrentPresentSignatureStep == 1 ? SoundFiles.TrainToolsPresent : SoundFiles.TrainToolsReposition));


                    break;

                case SignatureTrainingSteps.GetTrainingImage:
                    systemLog.Write("Telling user we are getting the training image");
                    ReportProgress(25, "*Locking box to save training image");
                    break;

                case SignatureTrainingSteps.DatabaseUpdate:
                    systemLog.Write("Updating database");
                    ReportProgress(95, "*Updating the database.");
                    break;

                case SignatureTrainingSteps.Complete:
                    systemLog.Write("Signature training complete");
                    ReportProgress(100, "*Training complete.");
                    break;
            }       
        }

        /// <summary>
        /// Writes every trained signature and marks the drawer's full training as done inside one
        /// transaction. Any exception before Complete leaves the scope uncommitted, so no partial
        /// update is kept. Called from AdvanceToNextState on the detection thread.
        /// </summary>
        private void UpdateDatabase()
        {
            using (TransactionScope transactionScope = new TransactionScope())
            {
                using (DbConnection connection = ToolControlDatabase.DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    connection.Open();

                    catlib.PocketSignaturesDb pocketSignatureDb = new catlib.PocketSignaturesDb(connection, mInfo.DeviceLocation.Id);
                    // Select is lazy, so each FirstOrDefault below builds fresh wrappers from the
                    // fetched rows; the one found is used at once.
                    IEnumerable<PocketSignatureFull> dbPocketSignatures =
                          pocketSignatureDb.GetListForDrawer(mTrainingRequest.DrawerNumber).Select(ps => new PocketSignatureFull(ps, false));

                    //associate the dbPocketSigs with the updated request sig and update with new json
                    foreach (PocketSignatureFull updatedSignature in mTrainingRequest.RequestedSignatures)
                    {
                        // Pairs rows by camera IDs, not by list position. One unmatched request
                        // throws and rolls back the whole update.
                        PocketSignatureFull found = dbPocketSignatures.FirstOrDefault(cfs => cfs.Signature.CameraIdsMatch(updatedSignature.Signature));

                        if (found == null)
                        {
                            throw new Exception("*no match found for pocket signature");
                        }

                        // Stores the full serialized signature, all regions and all their stored
                        // lists, replacing the previous value.
                        found.DataSignature.Signature = SignatureSerializer.SerializeToString(updatedSignature.Signature);
                        pocketSignatureDb.Update(found.DataSignature);
                    }

                    catlib.DrawerDataDb drawerDb = new catlib.DrawerDataDb(connection);
                    WcfDrawerData existing = drawerDb.GetByDrawerNumber(mTrainingRequest.DrawerNumber);

                    // A drawer with no record yet gets a new one, so training works on a drawer
                    // never written before.
                    if (existing == null)
                    {
                        existing = new WcfDrawerData(mTrainingRequest.DrawerNumber);
                        existing.FullSignatureTrainingCompleted();
                        drawerDb.Add(existing);
                    }
                    else
                    {
                        existing.FullSignatureTrainingCompleted();
                        drawerDb.Update(existing);
                    }
                }

                // Called inside the using so the connection is still open when the commit is
                // requested.
                transactionScope.Complete();
            }

            // Published only after the transaction scope has been disposed, so listeners are
            // notified after the commit.
            mInfo.EventManager.GetEvent<ToolControlDevice.Events.DrawerTrainingSignaturesUpdatedEvent>().Publish(mTrainingRequest.DrawerNumber);

            // Moves DatabaseUpdate to Complete, which the worker loop then sees.
            AdvanceToNextState(); //we are done
        }

        private void ClearPresentSignaturesOnTargets()
        {
            foreach (PocketSignatureFull pktSig in mTrainingRequest.RequestedSignatures)
            {
                foreach (RegionSignature regionTarget in pktSig.Signature.Regions)
                {

                }
            }
        }

        /// <summary>
        /// Called from the worker thread for the first step, and afterwards from the detection
        /// handler and the unlock callback. Order: pallet absents, other absents, present samples
        /// with the image after the first one, database update, Complete.
        /// </summary>
        private void AdvanceToNextState()//enforce state machine semantics per training type
        {
            switch (mCurrentState)
            {
                case SignatureTrainingSteps.StartTraining:
                    // Absent training always starts with the pallet pass when pallets are among
                    // the requested pockets.
                    if (mTrainingRequest.TrainAbsents)
                    {
                        if (mIsTrainingPallets)
                        {
                            mCurrentState = SignatureTrainingSteps.GetPalletAbsentSignatures;
                        }
                        else
                        {
                            mCurrentState = SignatureTrainingSteps.GetAbsentSignatures;
                        }
                    }
                    else if (mTrainingRequest.NumPresentsToTrain > 0 ||
                            mTrainingRequest.CaptureTrainingImage)
                    {
                        mCurrentState = SignatureTrainingSteps.GetPresentSignatures;
                    }
                    else
                    {
                        // Nothing to collect, so Complete is reached without a database write.
                        mCurrentState = SignatureTrainingSteps.Complete;
                    }
                    UserPromptCurrentState();
                    break;

                case SignatureTrainingSteps.GetPalletAbsentSignatures:
                    
                    // The ordinary absent pass is skipped only when every requested pocket is a
                    // pallet.
                    if (mTrainingRequest.RequestedSignatures.Any(rs => rs.IsPallet == false)) //nothing to do for pallet only traing requests
                    {
                        mCurrentState = SignatureTrainingSteps.GetAbsentSignatures;
                        UserPromptCurrentState();
                    }
                    else if (mTrainingRequest.NumPresentsToTrain > 0 ||
                            mTrainingRequest.CaptureTrainingImage)
                    {
                        mCurrentPresentSignatureStep = 1;
                        mCurrentState = SignatureTrainingSteps.GetPresentSignatures;
                        UserPromptCurrentState();
                    }
                    else
                    {
                        // Absents only: nothing else to collect, so the database is written at
                        // once.
                        mCurrentState = SignatureTrainingSteps.DatabaseUpdate;
                        UserPromptCurrentState();
                        UpdateDatabase();
                    }
                    break;

                case SignatureTrainingSteps.GetAbsentSignatures:
                    if (mTrainingRequest.NumPresentsToTrain > 0 ||
                            mTrainingRequest.CaptureTrainingImage)
                    {
                        mCurrentPresentSignatureStep = 1;
                        mCurrentState = SignatureTrainingSteps.GetPresentSignatures;
                        UserPromptCurrentState();
                    }
                    else
                    {
                        mCurrentState = SignatureTrainingSteps.DatabaseUpdate;
                        UserPromptCurrentState();
                        UpdateDatabase();
                    }
                    break;

                case SignatureTrainingSteps.GetPresentSignatures:

                    // Checked before the step counter moves, so the image follows the first
                    // present sample and the counter is kept for the return from the image step.
                    if (mTrainingRequest.CaptureTrainingImage && mTrainingImageIsAcquired == false)
                    {
                        mCurrentState = SignatureTrainingSteps.GetTrainingImage;
                        UserPromptCurrentState();
                        StartTrainingImageCapture();
                    }
                    else
                    {
                        // Example with 3 presents: after sample 1 the counter is 2 and the user is
                        // prompted again; after sample 3 it is 4, which exceeds 3, so the database
                        // is updated.
                        mCurrentPresentSignatureStep++;
                        if (mCurrentPresentSignatureStep > mTrainingRequest.NumPresentsToTrain)
                        {
                            // Only an image-only request (no absents, zero presents) reaches the
                            // else branch and completes without writing signatures.
                            if (mTrainingRequest.TrainAbsents || mTrainingRequest.NumPresentsToTrain > 0)
                            {
                                mCurrentState = SignatureTrainingSteps.DatabaseUpdate;
                                UserPromptCurrentState();
                                UpdateDatabase();
                            }
                            else
                            {
                                mCurrentState = SignatureTrainingSteps.Complete;
                                UserPromptCurrentState();
                            }
                        }
                        else
                        {
                            UserPromptCurrentState();
                        }
                    }
                    break;

                case SignatureTrainingSteps.GetTrainingImage:
                      //user has already been prompted for this data, fall through to next data taken
                    mTrainingImageIsAcquired = true;
                    mCurrentState = SignatureTrainingSteps.GetPresentSignatures;
                    AdvanceToNextState();
   
                    break;

                case SignatureTrainingSteps.DatabaseUpdate:
                    mCurrentState = SignatureTrainingSteps.Complete; //we are done
                    UserPromptCurrentState();
                    break;

                case SignatureTrainingSteps.Complete:
                    break;
            }
        }

        /// <summary>
        /// Swaps the detection handler for a one-time image handler, then locks the box so a
        /// closed-drawer image set is produced. Runs inside the detection handler, which is
        /// detached here.
        /// </summary>
        private void StartTrainingImageCapture()
        {
            //subscribe to one time image event, then allow tool detection events to proceed to remaining states
            mHal.StichedImageProvider.ImageSetCompleted += OnImageSetCompleted;
            mHal.ToolDetectEventProvider.ToolDetectionSummaryEvent -= OnToolDetectionSummaryEvent;

            //lock the box so the image is stored to the database record
            mBoxLocker = new ToolBoxSecureHelper(mInfo, SystemModes.Training, OnToolBoxSecureCallback, false, false); 

            mHal.SetSystemModeManaged(mBoxLocker);
        }

        /// <summary>
        /// A ProcessCancelled result turns into a worker cancellation, which OnDoWork then throws;
        /// other failures throw here unless a cancellation is already pending.
        /// </summary>
        private void OnToolBoxSecureCallback(ConditionCodes result)
        {
            //when canceling this is always called
            mBoxLocker = null;

            if (result != ConditionCodes.Success)
            {
                systemLog.Write(result);

                if (result == ConditionCodes.ProcessCancelled)
                {
                    CancelAsync();
                }
                else if (CancellationPending == false) //don't throw again if we initiated this - already thrown if User Aborted
                {
                    throw new ToolControlException(new ConditionInfo(result, ConditionLocations.ToolBoxLockTrain));  //we couldn't secure the box 
                }
            }
        }

        /// <summary>
        /// Runs once per capture: it detaches itself first so later image sets are ignored and
        /// restores detection. It saves the closed image of the target drawer as a JPEG, queues an
        /// upload request, then unlocks the box.
        /// </summary>
        private void OnImageSetCompleted(IEnumerable<DrawerImageData> images)
        {
            mHal.StichedImageProvider.ImageSetCompleted -= OnImageSetCompleted;
            mHal.ToolDetectEventProvider.ToolDetectionSummaryEvent += OnToolDetectionSummaryEvent;

            // First throws if the set has no closed image for this drawer, and the unlock below is
            // then never requested.
            DrawerImageData selectedImage = images.First(im => im.Drawer == mTrainingRequest.DrawerNumber &&
                                                                im.IsClosedImage == true);

            //save the training image JPG to the file named as pending WCF upload, register the pending upload request in the DB

            //save with - reduced quality
            EncoderParameters eps = new EncoderParameters(1);
            // JPEG quality on the encoder's 0 to 100 scale.
            eps.Param[0] = new EncoderParameter(Encoder.Quality, 75L);
            ImageCodecInfo jpgInfo = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);

            DateTime imageTime= DateTime.UtcNow; //create separate timestamps for the pending request and the local file so no surprises if more than one application using the same service requests this
            WcfFileTransferRequest fileRequest = new WcfFileTransferRequest()
            {
                Type = FileTypes.TrainedDrawerImage,
                TypeIndex = mTrainingRequest.DrawerNumber,
                SerialNumber = mInfo.Device.SerialNumber,
                DownloadFromService = false, //this file is being uploaded
                TimeStampTicks = imageTime.Ticks                
            };

            FileTypesLocator imagePathLocator = new FileTypesLocator(fileRequest);
            
            // The locator derives the directory and file path from the transfer request; the
            // directory is created before saving.
            if (!Directory.Exists(imagePathLocator.Directory))
                Directory.CreateDirectory(imagePathLocator.Directory);

            selectedImage.DecodedImage.Save(imagePathLocator.FullPath, jpgInfo, eps);

            using (TransactionScope transactionScope = new TransactionScope())
            {
                using (DbConnection connection = ToolControlDatabase.DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    connection.Open();

                    catlib.FileTransferRequestDb uploadDb = new catlib.FileTransferRequestDb(connection);
                    // At most one pending request per file type and drawer; when one exists the
                    // file is still overwritten but no row is added.
                    if (uploadDb.DoesRequestExist(fileRequest.Type, fileRequest.TypeIndex) == false)
                    {
                        uploadDb.Add(fileRequest);
                    }
                }
                transactionScope.Complete();
            }
            UnlockBoxAfterGettingImage(); //unlocking the box will unlock this class and allow the next state advancement
        }

        /// <summary>
        /// Returning the box to Closed mode releases the training lock; its result decides whether
        /// training goes on.
        /// </summary>
        private void UnlockBoxAfterGettingImage()
        {
            mHal.SetSystemModeManaged(new ToolBoxOpenHelper(mInfo, SystemModes.Closed, OnUnlockBoxResult, false));
        }

        /// <summary>
        /// On success the state moves on from GetTrainingImage. ProcessCancelled cancels the
        /// worker, and other failures throw unless a cancellation is already pending.
        /// </summary>
        private void OnUnlockBoxResult(ConditionCodes result)
        {
            //result could be success, failure, or aborted Operation
            if (result == ConditionCodes.Success)
            {
                AdvanceToNextState(); 
            }
            else
            {
                systemLog.Write(result);
                if (result == ConditionCodes.ProcessCancelled)
                {
                    CancelAsync();
                }
                else if (CancellationPending == false) //don't throw on abort if we initiated this  - instead cleanup automatically after setting the system to next state
                {
                    throw new ToolControlException(new ConditionInfo(result, ConditionLocations.ToolBoxLockTrain, "unlock"));  //we couldn't open the box 
                }
            }
        }
    }
}
