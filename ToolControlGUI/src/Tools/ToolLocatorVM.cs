/*
 * View model for an overlay that shows a trained drawer image, the regions of interest to locate,
 * a user message and optional special functions. The constructor copies the regions and, on
 * low-resolution screens, expands them. It also builds the bound collections, creates the commands
 * and checks whether an aligned foam file exists for the drawer and device. That check enables a
 * second display mode: the first toggle builds a silhouette image from the foam file with the
 * located tools highlighted, and each toggle then switches between the two views. Cancelling or
 * touching the screen finishes the overlay and then calls the optional cancel callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.OpticalToolBox;
using ToolControlGUI.Shared;
using ToolControlOperations.FileTransfer;
using ToolControlOperations.FoamFiles;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using AdvancedCommand = ToolControlGUI.Shared.AdvancedCommand;

namespace ToolControlGUI.Tools
{
    public class ToolLocatorVM : AbstractOverlayVM
    {
        /// <summary>
        /// Invoked after OnFinished when the overlay is cancelled; it may be null.
        /// </summary>
        private readonly Action mCancelCallback;
        private readonly string mDeviceSerialNumber;
        /// <summary>
        /// Regions used for silhouette highlighting; on low-resolution screens the constructor
        /// expands them.
        /// </summary>
        private readonly List<WcfRoi> mRoiList;

        public ToolLocatorVM(IDisplayManagerInfo info, IEnumerable<WcfRoi> rois, int drawerNumber, string serialNumber,
            string userMessage, bool enableCommands, bool isLowResScreen = true, string messageDetails = null,
            List<IGenericUserFunction> specialFunctions = null, IFileStreamService streamService = null,
            Action cancelCallback = null) : base(info, 0)
        {
            mDeviceSerialNumber = serialNumber;
            mRoiList = rois.ToList();
            DrawerNumber = drawerNumber;


            DrawerImageSource = new TrainedDrawerImageGetter(DrawerNumber, serialNumber, streamService).ImageSource;
            mCancelCallback = cancelCallback;

            UserMessage = userMessage;
            MessageDetails = messageDetails;

            if (isLowResScreen)
            {
                foreach (var roi in mRoiList)
                {
                    roi.ExpandForVisibilityDevice();
                }
            }

            // The bound collection comes from a second enumeration of rois, so it shows the
            // expanded regions only if rois yields the same instances each time.
            var roiList = rois.ToList();
            // SpecialFunctions is read right after this call, so the delegate must have run by the
            // time the call returns, or the Count check hits null.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                RoiCollection = new ObservableCollectionRange<WcfRoi>(roiList);
                // A null list becomes an empty one, which leaves ShowSpecialFunctions false.
                SpecialFunctions = new ObservableCollectionRange<IGenericUserFunction>(specialFunctions ?? new List<IGenericUserFunction>(0));
            });

            ShowSpecialFunctions = SpecialFunctions.Count > 0;

            // Cancel can run only when commands are enabled, and TouchCommand only when they are
            // not, so just one of the two can fire at any moment; both end the overlay the same
            // way.
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CancelOverlayCommand, HandlerType.DisplayOverlay_Background)
                            {
                                CanExecuteDelegate = x => EnableCommands,
                                ExecuteDelegate = x => CancelCommandExecute()
                            };

            TouchCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ScreenTouched, HandlerType.DisplayOverlay_Background)
                            {
                                CanExecuteDelegate = x => !EnableCommands,
                                ExecuteDelegate = x => CancelCommandExecute()
                            };

            ToggleDisplayModeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToggleLocatorDisplayMode, HandlerType.DisplayOverlay_Background)
                                        {
                                            CanExecuteDelegate = x => SupportsAltDisplay,
                                            ExecuteDelegate = x => ToggleDisplayModeCommandExecute()
                                        };

            // Set after the commands are built; their CanExecute delegates read it only when they
            // are queried.
            EnableCommands = enableCommands;

            var tempZipPath = new FileTypesLocator(new WcfFileTransferRequest
            {
                                    Type = FileTypes.FoamFileAligned,
                                    TypeIndex = DrawerNumber,
                                    SerialNumber = mDeviceSerialNumber
                                },
                restoreFromDefaultIfDoesNotExist: false)
                .FullPath;

            // The alternate display is offered only if the aligned foam file already exists,
            // because the lookup has restoring from a default turned off.
            SupportsAltDisplay = File.Exists(tempZipPath);
		}

        public string MessageDetails { get; }

        public string UserMessage { get; }

        public bool EnableCommands { get; }

        public int DrawerNumber { get; }

        public ObservableCollectionRange<WcfRoi> RoiCollection { get; private set; }

        public bool ShowSpecialFunctions { get; }

        public ObservableCollectionRange<IGenericUserFunction> SpecialFunctions { get; private set; }
        
        public ImageSource DrawerImageSource { get; }

        public ImageSource SilhouetteImageSource { get; private set; }

        public ICommand CancelCommand { get; }

        public ICommand TouchCommand { get; }

        public ICommand ToggleDisplayModeCommand { get; }

        public bool ShowSilhouetteImage { get; private set; }

        /// <summary>
        /// OnFinished runs before the callback, so the overlay is already finished even if the
        /// callback throws.
        /// </summary>
        protected void CancelCommandExecute()
        {
            OnFinished();
            mCancelCallback?.Invoke();
        }

        public bool SupportsAltDisplay { get; }

        private void ToggleDisplayModeCommandExecute()
        {
            // The silhouette is built on the first toggle and reused afterwards. The file is
            // checked again because it may have disappeared since construction. If the file is
            // missing, no image is set, but the flag at the end still flips.
            if (SilhouetteImageSource == null)
            {
                string tempZipPath = new FileTypesLocator(new WcfFileTransferRequest
                {
                                        Type = FileTypes.FoamFileAligned,
                                        TypeIndex = DrawerNumber,
                                        SerialNumber = mDeviceSerialNumber
                                    },
                    restoreFromDefaultIfDoesNotExist: false)
                    .FullPath;
                if (File.Exists(tempZipPath))
                {
                    ParsedFoamFile parsedFoam = FoamFileParser.ParseFoamFile(tempZipPath);
                    // All tools are painted grey on black foam with a dark grey backing, and the
                    // tools in the shown regions are then overridden with yellow.
                    parsedFoam.FoamColor = System.Drawing.Color.Black;
                    parsedFoam.BackingColor = System.Drawing.Color.FromArgb(80,80,80);
                    parsedFoam.SilhouetteColor = System.Drawing.Color.Gray;
                    parsedFoam.PaintAllToolsSame = true;
                    int highlightColor = System.Drawing.Color.Yellow.ToArgb();
                    if (mRoiList != null)
                    {
                        // One connection serves every pocket lookup and is disposed after the
                        // loop.
                        using (var connection = DalFactory.GetDbConnection(Info.DbConnectionString))
                        {
                            connection.Open();
                            WcfPocketGetter pocketGetter = new WcfPocketGetter(connection, null, null);

                            foreach (var roi in mRoiList)
                            {
                                // A region with no pocket, or with no foam-file SNumber, is
                                // skipped; among foam items with that number, only the first is
                                // highlighted.
                                int? sNumber = pocketGetter.GetByRoiId(roi.ID)?.FoamFileSNumber;
                                if (sNumber != null)
                                {
                                    FoamFileItem foamItem = parsedFoam.FoamItems.FirstOrDefault(fi => fi.SNumber == sNumber.Value);
                                    if (foamItem != null)
                                        foamItem.ArbgPaintOverride = highlightColor;
                                }
                            }
                        }
                    }


                    SilhouetteImageSource = parsedFoam.GetImageSource();
                    // The property's setter is private and raises no notification, so the change
                    // is announced here.
                    OnPropertyChanged(nameof(SilhouetteImageSource));
                }
            }

            // The flag flips on every call, so each execution switches between the drawer image
            // and the silhouette.
            ShowSilhouetteImage = !ShowSilhouetteImage;
            OnPropertyChanged(nameof(ShowSilhouetteImage));
        }
    }
}
