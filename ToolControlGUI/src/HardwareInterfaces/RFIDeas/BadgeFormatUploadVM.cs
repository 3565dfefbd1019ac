/*
 * View model for a dialog that uploads or clears a custom badge scanner format file. Both commands
 * are enabled only while the user has edit permission and there are no unsaved changes. Selecting
 * a file first shows a confirmation overlay, then a file picker. A background task then checks the
 * file, pushes it with a UTC timestamp, marks the view model changed, and passes the save callback
 * to the base GetUpdate overload. GetUpdate builds the outgoing parameters from the stored
 * timestamp, and RefreshDisplay reads the active flag and timestamp back from the service.
 */
using System;
using System.Windows.Input;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlGUI.Parameters;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement;
using ToolControlGUI.Shared.SelectorButtons;

namespace ToolControlGUI.HardwareInterfaces.RFIDeas
{
    class BadgeFormatUploadVM : AbstractServiceParametersEditorVM
    {
        #region private

        private bool mCustomFormatIsEnabled;
        private Action<IGuiUpdaterManager> mManualSaveCallback;
        /// <summary>
        /// Config file timestamp sent in GetUpdate; null when the service has none or the user
        /// cleared the format.
        /// </summary>
        private DateTime? mTimeStamp;

        #endregion

        #region properties

        public string Title
        {
            get { return GUIStrings.BadgeScanner + ": " + GUIStrings.Custom + " " + GUIStrings.Format; }
        }

        public bool CustomFormatIsEnabled
        {
            get { return mCustomFormatIsEnabled; }
            set { mCustomFormatIsEnabled = value; OnPropertyChanged("CustomFormatIsEnabled"); }
        }

        #endregion

        #region methods

        public BadgeFormatUploadVM(IDisplayManagerInfo info, Func<bool> isChangedCallback, Action<IGuiUpdaterManager> manualSaveCallback)
            : base(info, isChangedCallback)
        {
            mManualSaveCallback = manualSaveCallback;

            // Requiring !IsChanged blocks a second upload or clear while the previous change is
            // still pending.
            SelectFormatFileCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.RFIDeasBadgeParametersDialog_SelectFormatFile,
                HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = x => CanEditInfo && !IsChanged,
                ExecuteDelegate = x => { OnSelectFormatFileCommandExecute(); }
            };

            ClearFormatFileCommand = new AdvancedCommand(Info.ErrorHandlerFactory, 
                ConditionLocations.RFIDeasBadgeParametersDialog_ClearFormatFile, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = x => CanEditInfo && !IsChanged,
                ExecuteDelegate = x => { OnClearFormatFileCommandExecute(); }
            };

            RefreshDisplay();
        }

        public ICommand SelectFormatFileCommand { get; } 

        public ICommand ClearFormatFileCommand { get; }

        #endregion

        #region AbstractServiceParametersEditorVM

        protected override Permissions CanEditPermission
        {
            get { return Permissions.ToolControl_RFIDeasBadgeParameters_Modify; }
        }

        protected override bool DiscardUserEditsOnUpdate
        {
            get { return false; }
        }

        protected override WcfServiceParameters GetUpdate()
        {
            WcfServiceParameters wcfparameters = new WcfServiceParameters();
            // Active is always sent as true, so a cleared format differs only by its null
            // timestamp.
            wcfparameters.BadgeScannerFormat = new WcfBadgeScannerFormat(mTimeStamp, true);
            return wcfparameters;
        }

        protected override void RefreshDisplay(WcfServiceParameters serviceParams)
        {
            // A missing BadgeScannerFormat shows the format as disabled and leaves no timestamp.
            CustomFormatIsEnabled = serviceParams.BadgeScannerFormat?.Active ?? false;
            mTimeStamp = serviceParams.BadgeScannerFormat?.ConfigFileTimeStamp;
        }

        #endregion

        #region helper

        private void OnClearFormatFileCommandExecute()
        {
            string message = GUIStrings.BadgeScannerCustomFormatWarning + "  " + string.Format(GUIStrings.DeleteConfirm, GUIStrings.BadgeInfo);
            new DialogOverlayVM(message, Info, OnClearFormatAreYouSureResponse,  GUIStrings.Delete, GUIStrings.Cancel).Launch();           
        }

        private void OnClearFormatAreYouSureResponse(bool clear) 
        {
            if(clear)
            {
                // Setting the timestamp to null is the whole clear; the next GetUpdate carries a
                // format with no file time.
                mTimeStamp = null;
                IsChanged = true;
                if(mManualSaveCallback != null)
                {
                    // Runs only after the user confirms; without a callback the change stays
                    // pending in IsChanged.
                    GetUpdate(mManualSaveCallback);
                }
            }
        }

        private void OnSelectFormatFileCommandExecute()
        {
            new DialogOverlayVM(GUIStrings.BadgeScannerCustomFormatWarning + "  " + GUIStrings.AreYouSure, Info, 
                x =>
                {
                    if(x)
                    {
                        new FilePickerOverlayVM(GUIStrings.Select + ": " + GUIStrings.BadgeScanner + " " + GUIStrings.Data, 
                            FilePickerTypes.RfIdeasBadgeFormatFile, true, OnFormatFileSelected, Info).Launch();
                    }
                }, GUIStrings.Format, GUIStrings.Cancel).Launch();  
        }

        private void OnFormatFileSelected(string fileName)
        {
            // Checks and upload run off the UI thread; a thrown ToolControlException goes to the
            // handler for this condition location.
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.RFIDeasBadgeParametersDialog_UploadFormatFile, Info, () =>
            {
                //only continue if a file is selected
                if (!string.IsNullOrEmpty(fileName))
                {
                    System.IO.FileInfo toPush = new System.IO.FileInfo(fileName);

                    // The comparison is exact and case sensitive, so "format.HWG+" is rejected.
                    if (toPush.Extension != ".hwg+")
                    {
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.FileFormatError, ConditionLocations.RFIDeasBadgeParametersDialog_UploadFormatFile, toPush.Name));
                    }

                    //verify size
                    if (toPush.Length > 500000)
                    {
                        // The limit is in bytes: a 500000-byte file passes, a 500001-byte file
                        // fails.
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.FileTooLarge, ConditionLocations.RFIDeasBadgeParametersDialog_UploadFormatFile, GUIStrings.FileTooLarge));
                    }

                    // Trimming drops fractions of a second, e.g. 10:15:42.731 becomes 10:15:42,
                    // and that one value serves as both the transfer StartTime and the stored
                    // timestamp.
                    DateTime time = Common.DateTimeTrimmer.TrimToSeconds(DateTime.UtcNow);
                    // Set before the push, so if Push throws the new time stays stored but
                    // IsChanged is not set.
                    mTimeStamp = time;

                    BaseFilePusher pusher = new BaseFilePusher(new WcfFileTransferRequest { DownloadFromService = false, StartTime = time, Type = FileTypes.BadgeScannerConfig, TypeIndex = 0 }, fileName, Info.StreamInterface);
                    pusher.Push();

                    // Marked changed only after Push returns, so a failed transfer never reaches
                    // the save callback.
                    IsChanged = true;
                    if (mManualSaveCallback != null)
                    {
                        GetUpdate(mManualSaveCallback);
                    }
                }

            });
        }


        #endregion helper
    }
}
