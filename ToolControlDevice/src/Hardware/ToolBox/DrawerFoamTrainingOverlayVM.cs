using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Toolbox.DrawerTraining;
using ToolControlDevice.OverlayControls;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlHardware.Communication.Commands;
using ToolControlOperations.FileTransfer;
using ToolControlOperations.FoamFiles;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static ToolControlDevice.Events;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// Trains a drawer while the device is in drawer training mode, showing each worker's progress
    /// as the instructions. A drawer's foam (its new foam file, or for a full retrain its current
    /// one) is aligned to a closed-drawer image taken with the box locked in Training mode, saved
    /// as the drawer's aligned foam, sent to the cameras with its pockets and tools
    /// (AlignedFoamFileProcessorBGW), and the drawer's signatures are then trained in full
    /// (SignatureTrainerBGW). A training request alone runs only the signature training. Cancel
    /// stops the worker running and closes the overlay.
    /// </summary>
    public class DrawerFoamTrainingOverlayVM : AbstractStandardDeviceOverlayVM
    {
        private readonly IToolboxHAL mHal;
        private readonly IDeviceInfo mInfo;
        private readonly int mDrawerNumber;
        private readonly bool mIsNewFoam;
        private SignatureTrainerBGW.PocketSignatureTrainingRequest mRequest;
        private BackgroundWorker mWorker;

        public DrawerFoamTrainingOverlayVM(int drawerNumber, bool isNewFoam, IToolboxHAL hal, IDeviceInfo info)
            : base($"{GUIStrings.Training}: {GUIStrings.Drawer} {drawerNumber}", info)
        {
            mDrawerNumber = drawerNumber;
            mIsNewFoam = isNewFoam;
            mHal = hal;
            mInfo = info;
        }

        public DrawerFoamTrainingOverlayVM(SignatureTrainerBGW.PocketSignatureTrainingRequest request, IToolboxHAL hal, IDeviceInfo info)
            : this(request.DrawerNumber, false, hal, info)
        {
            mRequest = request;
        }

        public override void Activate()
        {
            base.Activate();
            mInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.DrawerTraining);
            if (mRequest != null)
            {
                StartSignatureTraining();
            }
            else
            {
                mHal.StichedImageProvider.ImageSetCompleted += OnImageSetCompleted;
                mHal.SetSystemModeManaged(new ToolBoxSecureHelper(mInfo, SystemModes.Training, OnBoxSecured));
            }
        }

        private FileTypesLocator FoamLocator(FileTypes type)
        {
            return new FileTypesLocator(new WcfFileTransferRequest { Type = type, TypeIndex = mDrawerNumber, SerialNumber = mInfo.Device.SerialNumber }, null, false);
        }

        private void OnBoxSecured(ConditionCodes result)
        {
            if (result != ConditionCodes.Success)
            {
                mHal.StichedImageProvider.ImageSetCompleted -= OnImageSetCompleted;
                Finish(result.ToString());
            }
        }

        /// <summary>
        /// The closed image of the drawer is the one the foam is aligned to; the box is then
        /// returned to Closed mode, as after a training image.
        /// </summary>
        private void OnImageSetCompleted(IEnumerable<DrawerImageData> images)
        {
            DrawerImageData image = images.FirstOrDefault(i => i.Drawer == mDrawerNumber && i.IsClosedImage);
            if (image == null)
            {
                return;
            }
            mHal.StichedImageProvider.ImageSetCompleted -= OnImageSetCompleted;
            mHal.SetSystemModeManaged(new ToolBoxOpenHelper(mInfo, SystemModes.Closed, result => { }));

            ParsedFoamFile foam = FoamFileParser.ParseFoamFile(FoamLocator(mIsNewFoam ? FileTypes.FoamFileNew : FileTypes.FoamFile).FullPath);
            Run(new Aligner(foam, image.DecodedImage, DrawerCalData.FidSpacingInPixels, mDrawerNumber), () => ProcessAlignedFoam(foam));
        }

        private CameraCalibrationData.DrawerCalibrationData DrawerCalData => mHal.CameraCalibrationDataSet[0].DrawerCalData[mDrawerNumber - 1];

        /// <summary>
        /// The previous aligned foam, when there is one, tells which tools are added, kept or
        /// removed; a new foam file then becomes the drawer's current one.
        /// </summary>
        private void ProcessAlignedFoam(ParsedFoamFile foam)
        {
            string alignedPath = FoamLocator(FileTypes.FoamFileAligned).FullPath;
            List<FoamFileItem> previousItems = File.Exists(alignedPath) ? FoamFileParser.ParseFoamFile(alignedPath).FoamItems : null;
            FoamFileParser.WriteToFile(alignedPath, mDrawerNumber, foam);
            if (mIsNewFoam)
            {
                string newPath = FoamLocator(FileTypes.FoamFileNew).FullPath;
                File.Copy(newPath, FoamLocator(FileTypes.FoamFile).FullPath, true);
                File.Delete(newPath);
            }

            var changes = FoamComparer.CompareFoamItemListsToolTypes(foam.FoamItems, previousItems);
            Log.Write(changes.LogInfo());
            Run(new AlignedFoamFileProcessorBGW(mDrawerNumber, mHal.CameraSetInterface.ToList(), mInfo, DrawerCalData, foam.FoamItems, changes, true, true),
                StartSignatureTraining);
        }

        /// <summary>
        /// Without a request, or with one naming no signatures, every signature of the drawer is
        /// trained.
        /// </summary>
        private void StartSignatureTraining()
        {
            if (mRequest == null)
            {
                mRequest = new SignatureTrainerBGW.PocketSignatureTrainingRequest
                {
                    DrawerNumber = mDrawerNumber,
                    IsFullDrawer = true,
                    TrainAbsents = true,
                    NumPresentsToTrain = 3,
                    CaptureTrainingImage = true
                };
            }
            if (mRequest.RequestedSignatures == null)
            {
                using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    connection.Open();
                    List<WcfPallet> pallets = new PalletsDb(connection).GetListForDrawer(mDrawerNumber);
                    mRequest.RequestedSignatures = new PocketSignaturesDb(connection, mInfo.DeviceLocation.Id).GetListForDrawer(mDrawerNumber)
                        .Select(s => new PocketSignatureFull(s, pallets.Any(p => p.PalletPocketID == s.PocketID))).ToList();
                }
            }
            Run(new SignatureTrainerBGW(mRequest, mHal, mInfo), () => Finish(GUIStrings.Complete));
        }

        /// <summary>
        /// Runs a worker with its progress shown; a failure or a cancel ends the training, a foam
        /// that does not match the drawer image showing where.
        /// </summary>
        private void Run(BackgroundWorker worker, Action next)
        {
            mWorker = worker;
            worker.ProgressChanged += (s, e) => UserInstructions = e.UserState as string ?? UserInstructions;
            worker.RunWorkerCompleted += (s, e) =>
            {
                if (IsFinished)
                {
                    return;
                }
                if (e.Error is FoamAlignmentException alignmentError)
                {
                    mInfo.EventManager.GetEvent<OverlayRequestEvent>().Publish(new FoamAlignmentErrorOverlayVM(alignmentError, mInfo));
                }
                if (e.Error != null || e.Cancelled)
                {
                    Finish(e.Error?.ToString() ?? GUIStrings.Cancelled);
                }
                else
                {
                    next();
                }
            };
            worker.RunWorkerAsync();
        }

        private void Finish(string message)
        {
            Log.Write($"Drawer {mDrawerNumber} training: {message}");
            mInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Normal);
            OnFinished();
        }

        protected override void CancelCommandExecute()
        {
            mHal.StichedImageProvider.ImageSetCompleted -= OnImageSetCompleted;
            if (mWorker?.IsBusy == true)
            {
                mWorker.CancelAsync();
            }
            mInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Normal);
            base.CancelCommandExecute();
        }
    }
}
