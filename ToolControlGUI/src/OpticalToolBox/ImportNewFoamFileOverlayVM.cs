/*
 * Drives a foam-file import for one device. On activation it opens a file picker, then validates
 * the chosen drawer files, parses them and shows a confirmation overlay. After the user confirms,
 * it pushes each file to the service computer and asks for each one to be transferred to the
 * device. Completion is tracked by removing drawer numbers from a working list as file-transfer
 * update events arrive; once the list is empty, Finish becomes available and Cancel does not.
 * mDrawerNumbers and mSelectedPaths are filled in the same order, so index i in each refers to the
 * same file, and every later step relies on that pairing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Media;
using Common;
using Newtonsoft.Json;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Shared.FileManagement;
using ToolControlOperations;
using ToolControlOperations.FoamFiles;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Point = System.Windows.Point;

namespace ToolControlGUI.OpticalToolBox
{
    public class ImportNewFoamFileOverlayVM : AbstractStandardDeviceOverlayVM
    {
        private readonly string mSerialNumber;
        private readonly WcfLocation mDeviceLocation;

        /// <summary>
        /// The setter appends a new line prefixed with " -- " instead of replacing the text, and
        /// the getter returns all accumulated lines, so each assignment adds one entry to the
        /// visible log.
        /// </summary>
        public string ProgressLog
        {
            get { return mProgressLog.ToString(); }
            private set
            {
                mProgressLog.AppendLine(" -- " + value);
                OnPropertyChanged(nameof(ProgressLog));
            }
        }

        private readonly StringBuilder mProgressLog = new StringBuilder();
        /// <summary>
        /// Set once every requested drawer has reported a finished transfer; it gates Finish and
        /// Cancel and makes later transfer events be ignored.
        /// </summary>
        private bool mComplete;
        private List<string> mSelectedPaths;
        private List<int> mDrawerNumbers;
        /// <summary>
        /// Holds the drawer numbers still waiting for a transfer report; it starts as a copy of
        /// mDrawerNumbers and shrinks to empty as reports arrive.
        /// </summary>
        private List<int> mCompletedDrawerNumbers;

        public ImportNewFoamFileOverlayVM(IDisplayManagerInfo info, string serialNumber, WcfLocation deviceLocation) : base(GUIStrings.Importing + ": " + GUIStrings.FoamFile, info)
        {
            mSerialNumber = serialNumber;
            mDeviceLocation = deviceLocation;
        }

        public override void Activate()
        {
            ProgressLog = GUIStrings.Import + ": " + GUIStrings.FoamFile + ": " + GUIStrings.Start;
            // The picker reports its result through OnFoamFilesSelected, wrapped by the
            // error-handler factory, and the picker is launched before base activation.
            FilePickerOverlayVM overlayVm = new FilePickerOverlayVM(GUIStrings.Select + ": " + GUIStrings.FoamFile, FilePickerTypes.FoamFile, Info.ErrorHandlerFactory.Get<string[]>(OnFoamFilesSelected, ConditionLocations.ImportNewFoamFileOverlayVmFoamFilesSelected), Info);
            overlayVm.Launch();

            base.Activate();
        }

        private void OnFoamFilesSelected(string[] filePaths)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ImportNewFoamFileOverlayVmCallback_FileConfirm, Info, () =>
            {
                // A null or empty selection is treated as the user cancelling, which cancels the
                // whole import.
                if (filePaths != null && filePaths.Length > 0)
                {
                    // At most 14 files are accepted, matching the 1 to 14 drawer range enforced
                    // for each name below.
                    if (filePaths.Length > 14)
                    {
                        Log.Write(Log.Type.USER_ACTION, $"User selected too many file paths (Max: {14})");
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.FoamFileError, ConditionLocations.ImportNewFoamFileOverlayVmFoamFilesSelected, $"{GUIStrings.ExceedsMaxLength}: {filePaths.Length} > {14}"));
                    }
                    
                    List<string> fileNames = filePaths.Select(dfp => Path.GetFullPath(dfp)).ToList();
                    Log.Write($"User selected ({filePaths.Length}) foam file paths: {string.Join("\n", filePaths)}");

                    mDrawerNumbers = new List<int>();
                    mSelectedPaths = new List<string>();
                    foreach (var fileName in fileNames)
                    {
                        // The name is lowercased before matching, so "Drawer12.txt" becomes
                        // "drawer12.txt" and passes the pattern.
                        string fn = Path.GetFileName(fileName).ToLower();
                        var rxr = new System.Text.RegularExpressions.Regex(@"drawer\d{1,2}.txt");
                        if (!rxr.IsMatch(fn))
                        {
                            Log.Write("Invalid foam file name: " + fileName);
                            throw new ToolControlException(new ConditionInfo(ConditionCodes.FoamFileError, ConditionLocations.ImportNewFoamFileOverlayVmFoamFilesSelected, fileName));
                        }

                        // Every digit in the name is joined and parsed, so "drawer12.txt" gives
                        // 12; a failed parse leaves 0, which the range check rejects.
                        int.TryParse(System.Text.RegularExpressions.Regex.Replace(fn, "[^0-9]", ""), out int drawerNumber);
                        if (drawerNumber <= 0 || drawerNumber > 14)
                        {
                            Log.Write(Log.Type.USER_ACTION, $"Invalid foam file drawer number: {drawerNumber}");
                            throw new ToolControlException(new ConditionInfo(ConditionCodes.FoamFileError, ConditionLocations.ImportNewFoamFileOverlayVmFoamFilesSelected, $"{GUIStrings.Drawer}: {drawerNumber}"));
                        }

                        mDrawerNumbers.Add(drawerNumber);
                        mSelectedPaths.Add(Path.GetFullPath(fileName));
                    }

                    // Two files for one drawer, e.g. drawer3.txt from two folders, both yield 3
                    // and stop the import here, before any parsing.
                    if (mDrawerNumbers.Distinct().Count() != mDrawerNumbers.Count)
                    {
                        Log.Write(Log.Type.USER_ACTION, "Duplicate drawer numbers detected: " + string.Join(",", mDrawerNumbers));
                        throw new ToolControlValidationException(ConditionLocations.ImportNewFoamFileOverlayVmFoamFilesSelected, new List<ToolControlSystem.ValidationError>{new ToolControlSystem.ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.Integer, string.Join(",", mDrawerNumbers))});
                    }

                    var foamFilesParsedData = new List<(int DrawerNumber, ImageSource KeyMap, FoamFileInfo HeaderInfo)>();
                    // Counts through mSelectedPaths so each parsed file is paired with the drawer
                    // number at the same index.
                    var i = 0;
                    foreach (var filePath in mSelectedPaths)
                    {
                        var ffd = FoamFileParser.ParseFoamFile(filePath);

                        // Any foam item carrying a Condition counts as a parse error; one such
                        // file stops the import before anything is sent.
                        var errors = ffd.FoamItems.Where(fi => fi.Condition != null).ToList();
                        if (errors.Count > 0)
                        {
                            Log.Write($"Foam file parsing error count: {errors.Count}");
                            Log.Write(string.Join(Environment.NewLine, errors.Select(er => er.LogInfo() + "\n\t" + er.Condition.DisplayString())));
                            throw new ToolControlException(new ConditionInfo(ConditionCodes.FoamFileError, ConditionLocations.ImportNewFoamFileOverlayVmFoamFileErrorsFound, filePath));
                        }

                        foamFilesParsedData.Add((mDrawerNumbers[i++], ffd.GetImageSource(), ffd.HeaderInfo));
                    }

                    // The confirmation overlay shows the parsed key maps and headers and reports
                    // the user's answer to OnUserConfirmResponse.
                    var foamFileConfirmVm = new FoamFileConfirmVM(mDeviceLocation, foamFilesParsedData, Info, OnUserConfirmResponse);
                    foamFileConfirmVm.Launch();                    
                }
                else
                {
                    Log.Write("User cancelled foam file selection.");
                    CancelCommandExecute();
                }
            }, CancelCommandExecute);            
        }

        private void OnUserConfirmResponse(bool confirmed)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ImportNewFoamFileOverlayVmUserConfirmResponse, Info, () =>
            {
                Log.Write($"User response: {confirmed}");
                if (confirmed)
                {
                    // Every file is first pushed to the service computer, and only then are the
                    // device transfers requested.
                    var numFiles = mDrawerNumbers.Count;
                    // A copy is used so removals in OnFileTransferComplete leave mDrawerNumbers
                    // intact.
                    mCompletedDrawerNumbers = mDrawerNumbers.ToList();
                    for (var i = 0; i < numFiles; i++)
                    {
                        ProgressLog = $"{GUIStrings.FoamFile} ({i + 1}/{numFiles}) --> {GUIStrings.ServiceComputer}";
                        new FoamFilePusher(mSelectedPaths[i], mDrawerNumbers[i], mSerialNumber, Info.StreamInterface).Push();
                    }

                    // Subscribing before any device request is sent ensures updates for those
                    // requests reach OnFileTransferComplete.
                    Info.EventManager.GetEvent<FileTransferRequestUpdateEvent>().Subscribe(OnFileTransferComplete, true);
                    for (var i = 0; i < numFiles; i++)
                    {
                        ProgressLog = $"{GUIStrings.FoamFile} ({i + 1}/{numFiles}) --> {GUIStrings.Device}";
                        // Type, SerialNumber, DownloadFromService and TypeIndex set here are the
                        // same fields OnFileTransferComplete matches on.
                        new FileTransferGuiRequester(new WcfFileTransferRequest
                                                         {Type = FileTypes.FoamFile, TypeIndex = mDrawerNumbers[i], SerialNumber = mSerialNumber, DownloadFromService = true}, mDeviceLocation.Id)
                            .Execute(Info);
                    }
                }
                else
                {
                    CancelCommandExecute();
                }
            }, CancelCommandExecute);
        }

        /// <summary>
        /// Keeps only foam-file updates for this serial number that came from the service, then
        /// removes their drawer numbers from the waiting list. Example: waiting [3, 7]; an update
        /// for 3 leaves [7], and a later update for 7 empties the list and marks completion.
        /// Removing a number that is not waiting does nothing, and updates arriving after
        /// completion are skipped.
        /// </summary>
        private void OnFileTransferComplete(WcfFileTransferRequest[] fileRequests)
        {
            if (!mComplete)
            {
                var completedIds = fileRequests.Where(fr => fr.Type == FileTypes.FoamFile && fr.SerialNumber == mSerialNumber && fr.DownloadFromService).Select(fr => fr.TypeIndex).ToList();
                Log.Write("Completed " + string.Join(",", completedIds));
                foreach (int id in completedIds)
                {
                    mCompletedDrawerNumbers.Remove(id);
                }

                if (mCompletedDrawerNumbers.Count == 0)
                {
                    Log.Write("Complete");
                    ProgressLog = ToolControlSystem.LocalizedText.GUIStrings.Finished;
                    mComplete = true;
                    // Re-evaluates command states so Finish enables and Cancel disables.
                    ThreadHelper.RefreshCommandCanExecute();
                }
            }
        }

        protected override bool FinishCommandCanExecute()
        {
            return mComplete;
        }

        protected override bool CancelCommandCanExecute()
        {
            return !mComplete;
        }

        protected override void OnFinished()
        {
            // The transfer subscription made on confirmation is removed here.
            Info.EventManager.GetEvent<FileTransferRequestUpdateEvent>().Unsubscribe(OnFileTransferComplete);
            base.OnFinished();
        }
    }
}
