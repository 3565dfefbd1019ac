/*
 * Backs the reports main editor. Selecting a ReportSelection checks the employee's permissions
 * against the database and, when the required one is held, rebuilds CurrentReport from that
 * selection through RefreshTemplate. Commands run the report through a download overlay into a
 * viewer, switch into edit mode by setting IsChanged, mark a pending share, or open scheduling.
 * Saving starts in GetUpdate, which either asks whether to update or make a new report, or asks
 * for a name; both paths hand a ReportGuiUpdater to the stored callback. PendingShare carries a
 * share request from ShareReportExecute to the next save, where it sets the report owner to null.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Threading;
using System.Windows.Input;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlGUI.Subscriptions.ScheduledReports;
using ToolControlOperations.EventLog;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using GrapeCityInterface;

namespace ToolControlGUI.Reports
{
    public class ReportsVM : AbstractMainEditorVM
    {
        #region Private Variables
        /// <summary>
        /// The selection last passed to SelectedObjectChanged. It supplies the report type, id,
        /// owner, name and serialized node data to the commands and save paths.
        /// </summary>
        private ReportSelection mCurrentReportType;
        /// <summary>
        /// Kept by GetUpdate so that the later dialog callbacks, OnSaveReportConfirm and
        /// OnUpdateOrNew, can deliver their updater.
        /// </summary>
        private Action<IGuiUpdaterManager> mUpdaterCallback;
        /// <summary>
        /// Set in VerifyPermission from the Schedule permission at the current location.
        /// </summary>
        private bool mCanSchedule;
        private AbstractReport mCurrentReport;
        private bool mCanEditInfo;
        private bool mCanShare;
        private bool mPendingShare;
        #endregion
        
        #region Constructor
        public ReportsVM(IDisplayManagerInfo info) : base(info, 0, true) 
        {
            RunReportCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.Reports_MainEditor_RunReportButton, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => RunReportCanExecute(), 
                ExecuteDelegate = x => RunReportExecute()
            };

            CustomizeReportCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.Reports_MainEditor_CustomizeReportButton, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => CustomizeReportCanExecute(), 
                ExecuteDelegate = x => CustomizeReportExecute()
            };

            ShareReportCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.Reports_MainEditor_ShareReportButton, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ShareReportCanExecute(),
                ExecuteDelegate = x => ShareReportExecute()
            };

            ScheduleReportCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.Reports_MainEditor_ScheduleReportButton, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ScheduleReportCanExecute(),
                ExecuteDelegate = x => ScheduleReportExecute()
            };
        }        
        #endregion
        
        #region ICommands
        public ICommand RunReportCommand { get; }
        public ICommand CustomizeReportCommand { get; }
        public ICommand ShareReportCommand { get; }
        public ICommand ScheduleReportCommand { get; }
        #endregion
        
        #region Public Variables
        /// <summary>
        /// Change notification is raised only when a different reference is assigned.
        /// RunReportCanExecute requires this to be non-null.
        /// </summary>
        public AbstractReport CurrentReport
        {
            get => mCurrentReport;
            set
            {
                if (value == mCurrentReport)
                {
                    return;
                }

                mCurrentReport = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the result of VerifyPermission, that is, whether the report type's required
        /// permission is held at the current location. It gates the run, customize and schedule
        /// commands.
        /// </summary>
        public bool CanEditInfo
        {
            get => mCanEditInfo;
            set
            {
                if (value == mCanEditInfo)
                {
                    return;
                }

                mCanEditInfo = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set from the Share permission at the root location, not at the current location.
        /// </summary>
        public bool CanShare
        {
            get => mCanShare;
            set
            {
                if (value == mCanShare)
                {
                    return;
                }

                mCanShare = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set by ShareReportExecute and consumed by the next save, which nulls the report owner.
        /// ClearChanges also resets it.
        /// </summary>
        public bool PendingShare
        {
            get => mPendingShare;
            set
            {
                if (value == mPendingShare)
                {
                    return;
                }

                mPendingShare = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set to true by OnSaveReportConfirm and to false by the update branch of OnUpdateOrNew.
        /// </summary>
        public bool IsNewReport { get; set; } = false;
        #endregion

        #region Database
        /// <summary>
        /// Allows add or remove only for custom reports that the current employee owns, or unowned
        /// ones when CanShare is true. Example: a report with Owner null, viewed by an employee
        /// without CanShare, returns false.
        /// </summary>
        public override bool CanAddRemoveSelectedItem()
        {
            if (mCurrentReportType == null)
            {
                return false;
            }
            
            if (mCurrentReportType.IsBuiltInReport)
            {
                return false;
            }

            if ((CanShare && (mCurrentReportType.Owner == null)) || (mCurrentReportType.Owner == Info.CurrentEmployee.Id))
            {
                return true;
            }

            return false;
        }
        #endregion
        
        #region Main Editor Commands
        /// <summary>
        /// CurrentReport is null after a custom report fails to load or when permission is missing,
        /// and either case disables running.
        /// </summary>
        private bool RunReportCanExecute()
        {
            return CanEditInfo && CurrentReport != null;
        }

        private void RunReportExecute()
        {
            // DateTime.Now.Ticks is passed as the last argument, where the other requests in this
            // class pass 0.
            WcfReportRequestData request = new WcfReportRequestData(mCurrentReportType.ReportType, Info.DbConnectionString, Thread.CurrentThread.CurrentCulture.Name, TimeZoneInfo.Local.Id, Info.CurrentLocation.Id, null, DateTime.Now.Ticks);
            Log.Write($"User input: {(ReportTypes) mCurrentReportType.Id} ReportId={request.ReportId}");
            // The download runs in its own overlay, which calls OnRunReportDataRetrieved when it
            // finishes.
            new ReportDataDownloadVM(request, Info, OnRunReportDataRetrieved, CurrentReport).Launch();
        }

        private void OnRunReportDataRetrieved(List<string[]> reportData, bool serviceConnectionFailure)
        {
            if (reportData == null)
            {
                Log.Write("Null reportData, assuming failure or user cancelled");
                return;
            }
            
            // GetReportHeaders reports problems through errorMessage. The section report is built
            // first but shown only when errorMessage stays null; otherwise the message is shown
            // instead.
            StandardSectionReport standardSectionReport = ReportFactory.CreateStandardSectionReport(CurrentReport, CurrentReport.GetReportHeaders(true, false, out string errorMessage), reportData, CultureInfo.CurrentCulture, TimeZoneInfo.Local, Info.CurrentLocation, false);
            
            WcfReportRequestData requestOverlay = new WcfReportRequestData(mCurrentReportType.ReportType, Info.DbConnectionString, Thread.CurrentThread.CurrentCulture.Name, TimeZoneInfo.Local.Id, Info.CurrentLocation.Id, null, 0);
            if (errorMessage == null)
            {
                new ReportViewerOverlayVM(Info, requestOverlay, standardSectionReport).Launch();
            }
            else
            {
                new MessageOverlayVM(errorMessage, Info).Launch();
            }
        }

        private bool CustomizeReportCanExecute()
        {
            return CanEditInfo;
        }

        /// <summary>
        /// Setting IsChanged makes IReportTemplateSelector pick EditTemplate, and RefreshTemplate
        /// replaces CurrentReport with a fresh build from the stored selection.
        /// </summary>
        private void CustomizeReportExecute()
        {
            IsChanged = true;
            RefreshTemplate();
        }

        /// <summary>
        /// Only the owner of a custom report, holding the root-level Share permission, may share
        /// it. Built-in reports and reports owned by others return false.
        /// </summary>
        private bool ShareReportCanExecute()
        {
            if (mCurrentReportType != null)
            {
                if (!mCurrentReportType.IsBuiltInReport && (mCurrentReportType.Owner == Info.CurrentEmployee.Id) && CanShare)
                {
                    return true;
                }
            }

            return false;
        }

        private void ShareReportExecute()
        {
            if (!IsChanged)
            {//resetting to pristine settings when share is chosen
                IsChanged = true;
                RefreshTemplate();
            }
            // Nothing is sent here: PendingShare makes the next save set the owner to null.
            PendingShare = true;
            new MessageOverlayVM(GUIStrings.ReportShareAreYouSure, Info).Launch();
        }

        private bool ScheduleReportCanExecute()
        {
            // Disabled while IsChanged is true, since ScheduleReportExecute passes only the stored
            // report's id and CurrentReport's name, not the edited nodes.
            return CanEditInfo && !IsChanged && mCanSchedule;
        }

        private void ScheduleReportExecute()
        {
            new ScheduleReportVM(Info, mCurrentReportType.Id, CurrentReport.Name, OnScheduleReportConfirm).Launch();
        }
        
        private void OnScheduleReportConfirm(WcfScheduledReport report)
        {
            // A null report sends nothing. Errors raised while sending are shown through
            // ExceptionDisplayHandler.
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.Reports_MainEditor_ScheduleReportResult, Info, () =>
            {
                if (report != null)
                {
                    ScheduledReportGuiUpdater updater = new ScheduledReportGuiUpdater(report);
                    updater.SendUpdateToService(Info);
                    new MessageOverlayVM(GUIStrings.ScheduledReportSuccessfully, Info).Launch();
                }
            });
        }
        #endregion
        
        #region Main Editor Callbacks
        /// <summary>
        /// The selection is stored even when null, but a null selection returns before the
        /// permission check and before the base call.
        /// </summary>
        public override void SelectedObjectChanged(IScreenObject newSelection)
        {
            mCurrentReportType = (ReportSelection) newSelection;
            if (newSelection == null)
            {
                return;
            }

            // Without permission, the report is cleared and edit mode is dropped, so the run,
            // customize and schedule commands disable.
            CanEditInfo = VerifyPermission();
            if (CanEditInfo)
            {
                RefreshTemplate();
            }
            else
            {
                CurrentReport = null;
                IsChanged = false;
            }

            base.SelectedObjectChanged(newSelection);
        }
        
        /// <summary>
        /// Opens its own connection and reads the employee's combined permission arrays, indexed by
        /// Permissions values, at the current location and at the root location. As side effects it
        /// sets CanShare and mCanSchedule. It returns the current-location entry for the report
        /// type's required permission.
        /// </summary>
        private bool VerifyPermission()
        {
            bool[] permissionForCurrentLocation;
            bool[] permissionForRootLocation;
                
            using (DbConnection dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();
                ProfileDb profileDb = new ProfileDb(dbConnection, false);
                permissionForCurrentLocation = profileDb.GetEmployeeCombinedPermissions(Info.CurrentEmployee.Id, Info.CurrentLocation.Id);
                permissionForRootLocation = profileDb.GetEmployeeCombinedPermissions(Info.CurrentEmployee.Id, EventLog.ROOT_LOCATION_ID);//root node
            }

            CanShare = permissionForRootLocation[(int) Permissions.ReportManage_Share];
            mCanSchedule = permissionForCurrentLocation[(int) Permissions.ReportManage_Schedule];

            Permissions requiredPermission = mCurrentReportType.ReportType.GetRequiredPermission();
            return permissionForCurrentLocation[(int) requiredPermission];
        }

        /// <summary>
        /// New selections are always placed at the current location.
        /// </summary>
        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            return Info.CurrentLocation.Id;
        }
        
        /// <summary>
        /// Nothing is created here; the callback is told true at once.
        /// </summary>
        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            OnCreateNewResult(true);
        }
        
        /// <summary>
        /// Saving is supported only in the admin client. A custom report that has an owner, or any
        /// custom report when mCanShare is true, gets an Update/New choice. Built-in reports and
        /// the remaining case go straight to naming a new report.
        /// </summary>
        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            if (Info.GuiType != GuiTypes.AdminClient)
            {
                new MessageOverlayVM(GUIStrings.Save + ": " + GUIStrings.NotSupported, Info).Launch();
                return;
            }

            mUpdaterCallback = callback;
            if (!mCurrentReportType.IsBuiltInReport)
            {
                if (mCurrentReportType.Owner != null || mCanShare)
                {
                    new DialogOverlayVM(GUIStrings.ReportUpdateOrMakeNew, Info, OnUpdateOrNew, GUIStrings.Update, GUIStrings.New).Launch();
                    return;
                }
            }

            new SaveReportOverlayVM(Info, OnSaveReportConfirm).Launch();
        }

        /// <summary>
        /// Returns without saving when data is null. Otherwise it builds a report with id -1, owned
        /// by the current employee, from the entered name and description and the current edited
        /// nodes.
        /// </summary>
        private void OnSaveReportConfirm(SaveReportData data)
        {
            if (data == null)
            {
                return;
            }

            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.Reports_MainEditor_SaveReport, Info, () =>
            {
                IsNewReport = true;
                WcfReport report = new WcfReport(-1, data.ReportName, data.ReportDescription, mCurrentReportType.ReportType, Info.CurrentEmployee.Id, CurrentReport.DataContractSerializeReportNodes());
                if (PendingShare)
                {
                    report.Owner = null;//i.e. available for others
                    PendingShare = false; 
                }
                mUpdaterCallback?.Invoke(new ReportGuiUpdater(report));
            });
        }

        /// <summary>
        /// Update keeps the selection's id and owner and CurrentReport's name and description,
        /// replacing only the serialized nodes. New goes to the naming dialog, which ends in
        /// OnSaveReportConfirm.
        /// </summary>
        private void OnUpdateOrNew(bool updateReport)
        {
             ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.Reports_MainEditor_GetUpdate, Info, () =>
            {
                if (updateReport)
                {
                    IsNewReport = false;
                    WcfReport report = new WcfReport(mCurrentReportType.Id, CurrentReport.Name, CurrentReport.Description, mCurrentReportType.ReportType, mCurrentReportType.Owner, CurrentReport.DataContractSerializeReportNodes());
                    if (PendingShare)
                    {
                        report.Owner = null;//making custom report available for all employees in the system by editing owner column to be null
                        PendingShare = false;
                    }
                    mUpdaterCallback?.Invoke(new ReportGuiUpdater(report));
                }
                else
                {//new report will be owned by current employee
                    new SaveReportOverlayVM(Info, OnSaveReportConfirm).Launch();
                }
            });
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            // Carries only the selection's identity and metadata, with null node data and a final
            // true flag.
            return new ReportGuiUpdater(new WcfReport(mCurrentReportType.Id, mCurrentReportType.Name, mCurrentReportType.Description, mCurrentReportType.ReportType, mCurrentReportType.Owner, null, true));
        }

        /// <summary>
        /// Rebuilding from the stored selection discards node edits before the base reset.
        /// PendingShare is cleared afterwards, so an abandoned share does not reach a later save.
        /// </summary>
        public override void ClearChanges()
        {
            if (mCurrentReportType != null)
            {//wouldn't have changes if this is null
                RefreshTemplate();
            }
            
            base.ClearChanges();
            PendingShare = false;
        }
        
        /// <summary>
        /// Built-in reports come from ReportFactory with no node tree. Custom reports deserialize
        /// the nodes stored in the selection's Data, then take the selection's name and
        /// description.
        /// </summary>
        private void RefreshTemplate()
        {
            WcfReportRequestData reportQuery = new WcfReportRequestData(mCurrentReportType.ReportType, Info.DbConnectionString, Thread.CurrentThread.CurrentCulture.Name, TimeZoneInfo.Local.Id, Info.CurrentLocation.Id, null, 0);
            
            if (!mCurrentReportType.IsBuiltInReport)
            {
                try
                {
                    ReportTreeNode rootNodeFromDb = AbstractReport.DataContractDeserializeReportNodes(mCurrentReportType.Data);
                    CurrentReport = ReportFactory.CreateReport(reportQuery, rootNodeFromDb);
                    CurrentReport.Name = mCurrentReportType.Name;
                    CurrentReport.Description = mCurrentReportType.Description;
                }
                catch (Exception ex)
                {
                    // On failure CurrentReport is cleared and the user is told the
                    // custom report could not be loaded.
                    CurrentReport = null;
                    Log.Write($"Failed to create custom report and deserialize its data: {ex}");
                    new MessageOverlayVM(GUIStrings.ReportCustomLoadFailed, Info).Launch();
                }
            }
            else
            {
                CurrentReport = ReportFactory.CreateReport(reportQuery, null);
            }
        }
        #endregion
    }
}
