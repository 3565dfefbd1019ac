/*
 * Lists the attachments of one selected object, whose kind is fixed at construction, and drives
 * adding files or links, downloading and deleting. ChangeSelection stores the id and edit right,
 * then RequestRefresh schedules a throttled fetch from the service. The fetch resolves uploader
 * names through the database and swaps in a new filtered, sorted view on the UI thread. Commands
 * that change data capture or read the selected id, call the service helpers, then ask the same
 * throttler to refresh. mSelectedId is shared between selection calls and the throttled fetch,
 * which rechecks it to drop stale results.
 */
namespace ToolControlGUI.Shared.FileManagement.Attachments
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Data;
    using System.Windows.Input;
    using Common;
    using ToolControlDatabase;
    using ToolControlDatabase.Getters;
    using ToolControlGUI.AdminClient;
    using ToolControlGUI.Shared.SelectorButtons;
    using ToolControlSystem;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Wcf;

    public class AttachmentsVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI
    {
        /// <summary>
        /// Object kind sent with every service request. It is fixed for this instance.
        /// </summary>
        private readonly WcfAttachmentInfoTransferRequest.ObjectTypes mObjectType;
        /// <summary>
        /// Id of the selected object. Zero or below means nothing is selected, and no service fetch
        /// is made.
        /// </summary>
        private int mSelectedId;
        private bool mShow;
        private string mFileServerError;
        private CollectionViewSource mAttachmentsCollection;
        private Throttler mRefreshThrottler;
        /// <summary>
        /// Condition of the last failed fetch, cleared on success. It lets a failure that keeps
        /// repeating be logged only once.
        /// </summary>
        private ConditionInfo mLastRefreshError;
        /// <summary>
        /// Whether the current user may add or delete. It is set from the permissions array in
        /// ChangeSelection and read by the edit commands' CanExecute.
        /// </summary>
        private bool mUserCanEdit;

        public virtual Permissions EditPermission { get; protected set; }

        public AttachmentsVM(IDisplayManagerInfo info, WcfAttachmentInfoTransferRequest.ObjectTypes objectType, Permissions editPermission) 
            : this (info, objectType, editPermission, null, null)
        {
        }

        public AttachmentsVM(IDisplayManagerInfo info, WcfAttachmentInfoTransferRequest.ObjectTypes objectType, Permissions editPermission, int? preselectedId, bool[] permissions)
            : base(info)
        {
            this.mObjectType = objectType;

            this.EditPermission = editPermission;

            this.AddFileCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DisplayManagement_FileManagement_Attachments_AddFile_CanExecute, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = _ => this.mUserCanEdit,
                ExecuteDelegate = _ => this.AddFileCommandExecute(),
            };

            this.AddLinkCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DisplayManagement_FileManagement_Attachments_AddLink_CanExecute, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = _ => this.mUserCanEdit,
                ExecuteDelegate = _ => this.AddLinkCommandExecute(),
            };

            // Pull and direct download are open to every user. Only add, link and delete check
            // mUserCanEdit.
            this.PullCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DisplayManagement_FileManagement_Attachments_PullAttachment_CanExecute, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = _ => true,
                ExecuteDelegate = x => this.PullCommandExecute((AttachmentInfoDisplay)x),
            };

            this.DirectDownloadCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DisplayManagement_FileManagement_Attachments_DirectDownloadAttachment_CanExecute, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = _ => true,
                ExecuteDelegate = x => this.DirectDownloadCommandExecute((AttachmentInfoDisplay)x),
            };

            this.DeleteCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DisplayManagement_FileManagement_Attachments_DeleteAttachment_CanExecute, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = _ => this.mUserCanEdit,
                ExecuteDelegate = x => this.DeleteCommandExecute((AttachmentInfoDisplay)x),
            };

            // When an id is given, the first selection is applied on a background task, so the
            // initial fetch does not run inside the constructor.
            if (preselectedId != null)
            {
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    this.ChangeSelection(preselectedId.Value, permissions);
                });
            }
        }

    /// <summary>
    /// Row model that pairs the service record with the uploader's display name. The name is null
    /// when no employee row was found.
    /// </summary>
    public class AttachmentInfoDisplay
        {
            public WcfAttachmentFileInfo FileInfo { get; set; }
            public string UploadedByEmployeeName { get; set; }
            /// <summary>
            /// Shows the file name, or the link's original text for a record with no file name.
            /// </summary>
            public string FilenameOrLinkDisplay => this.FileInfo.FileName ?? this.FileInfo.FileLink.OriginalString;
        }

        public bool Show
        {
            get => this.mShow;
            private set
            {
                // Raises PropertyChanged only when the value really changes.
                if (value != this.mShow)
                {
                    this.mShow = value;
                    this.OnPropertyChanged(nameof(this.Show));
                }
            }
        }

        public string FileServerError
        {
            get => this.mFileServerError;
            set
            {
                this.mFileServerError = value;
                // ShowFileServerError is derived from this value, so both notifications are raised
                // together.
                this.OnPropertyChanged(nameof(this.FileServerError));
                this.OnPropertyChanged(nameof(this.ShowFileServerError));
            }
        }

        public bool ShowFileServerError => this.FileServerError != null;

        public ICollectionView AttachmentsView { get; private set; }

        public Throttler RefreshThrottler
        {
            get => this.mRefreshThrottler;
            private set
            {
                this.mRefreshThrottler = value;
                this.OnPropertyChanged(nameof(this.RefreshThrottler));
            }
        }

        private void RequestRefresh(int id)
        {
            // A missing service info counts as attachments disabled. The panel hides and no fetch
            // is scheduled.
            if (this.mInfo.ServiceInfo?.DisableAttachments ?? true)
            {
                this.Show = false;
                return;
            }

            // Ids of zero or below, such as the -1 used by CreateNew, hide the panel but still
            // schedule a fetch. That fetch skips the service and yields an empty list.
            this.Show = id > 0;

            // The throttler is built once, on the first request, and reused. Later requests only
            // trigger it.
            if (this.RefreshThrottler == null)
            {
                // The action reads mSelectedId when it runs, not the id argument, so several quick
                // selection changes collapse into one fetch for the latest id. 1000 is passed as
                // the throttler's delay.
                this.RefreshThrottler = new Throttler(() =>
                {
                    int attemptedId = this.mSelectedId;
                    List<WcfAttachmentFileInfo> attachmentInfo = null;
                    if (attemptedId > 0)
                    {
                        try
                        {
                            attachmentInfo = WcfAttachmentFileInfoHelper.Get(this.mInfo, this.mObjectType, attemptedId);
                            this.mLastRefreshError = null;
                        }
                        catch (ToolControlException ex)
                        {
                            // A failure is logged only when its condition or location differs from
                            // the previous failure, so a server failing the same way each time
                            // logs once. The error text is shown and the current list is left as
                            // it was.
                            if (this.mLastRefreshError?.Condition != ex.Condition.Condition || this.mLastRefreshError?.Location != ex.Condition.Location)
                            {
                                Log.Write(ex);
                            }

                            this.mLastRefreshError = ex.Condition;
                            this.FileServerError = ex.Condition.DevInfo();
                            return;
                        }
                    }

                    // Success, or having no id to fetch, clears any earlier error.
                    this.FileServerError = null;
                    // The selection changed while the service call ran. This result is discarded
                    // and a fresh fetch is scheduled for the new id.
                    if (attemptedId != this.mSelectedId)
                    {
                        this.RefreshThrottler.RequestAction(false);
                        return;
                    }

                    List<WcfEmployee> employees = null;
                    // Each uploader id is looked up once via Distinct, and ids with no employee
                    // row are dropped, so those rows show no name. For a null or empty list no
                    // connection is opened and employees stays null, which is harmless because no
                    // rows are projected.
                    if (attachmentInfo?.Count > 0)
                    {
                        using (var conn = DalFactory.GetDbConnection(this.mInfo.DbConnectionString))
                        {
                            conn.Open();
                            var empGetter = new WcfEmployeeGetter(conn, null, null);
                            employees = attachmentInfo
                                .Select(a => a.UpdatedByEmployeeId).Distinct()
                                .Select(empId => empGetter.GetByPrimaryKey(empId))
                                .Where(e => e != null)
                                .ToList();
                        }
                    }

                    ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                    {
                        // Carries the user's current sort across refreshes by copying the first
                        // sort description of the old view.
                        var sort = this.AttachmentsView?.SortDescriptions.FirstOrDefault();
                        if (attachmentInfo == null)
                        {
                            // A null list, from a non-positive id, gives an empty view rather than
                            // a null one.
                            this.mAttachmentsCollection = new CollectionViewSource { Source = new List<AttachmentInfoDisplay>(0) };
                        }
                        else
                        {
                            this.mAttachmentsCollection = new CollectionViewSource
                            {
                                Source = attachmentInfo.Select(a => new AttachmentInfoDisplay
                                {
                                    FileInfo = a,
                                    UploadedByEmployeeName = employees.FirstOrDefault(e => e.Id == a.UpdatedByEmployeeId)?.DisplayName,
                                }),
                            };
                        }

                        // A new view replaces the old one on each refresh, so the filter must be
                        // reattached and bindings told the property changed.
                        this.AttachmentsView = this.mAttachmentsCollection.View;
                        this.AttachmentsView.Filter = this.FilterPredicate;
                        this.OnPropertyChanged(nameof(this.AttachmentsView));
                        if (sort != null)
                        {
                            this.AttachmentsView.SortDescriptions.Add(sort.Value);
                        }
                        else
                        {
                            // With no previous view, the list sorts newest upload first.
                            this.AttachmentsView.SortDescriptions.Add(new SortDescription(nameof(AttachmentInfoDisplay.FileInfo) + "." + nameof(WcfAttachmentFileInfo.DateUploaded), ListSortDirection.Descending));
                        }
                    });
                }, 1000);
            }

            // Every call, including the first, asks the throttler to run the fetch.
            this.RefreshThrottler.RequestAction(false);
        }

        public ICommand AddFileCommand { get; }
        private void AddFileCommandExecute()
        {
            // Captures the target object and uploader now, so a selection change while the pickers
            // are open cannot send the file to another object.
            int objectId = this.mSelectedId;
            int uploadedByEmployeeId = this.mInfo.CurrentEmployee.Id;

            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.DisplayManagement_FileManagement_Attachments_AddFile_Execute, this.mInfo, () =>
            {
                (new FilePickerOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.Select + ": " + ToolControlSystem.LocalizedText.GUIStrings.Attachment, FilePickerTypes.All, true, filePath =>
                {
                    ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.DisplayManagement_FileManagement_Attachments_AddFile_SuccessCallback, this.mInfo, () =>
                    {
                        // An empty or whitespace path from the picker means the user cancelled.
                        if (string.IsNullOrWhiteSpace(filePath))
                        {
                            Log.Write("User cancelled");
                            return;
                        }

                        // The editor's name defaults to the file name without extension, e.g.
                        // report for C:\in\report.pdf. The push request still stores report.pdf as
                        // the file name.
                        var fileName = System.IO.Path.GetFileName(filePath);
                        (new AttachmentInfoEditorVM(this.mInfo, x =>
                        {
                            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.DisplayManagement_FileManagement_Attachments_AddFile_SuccessCallback_Inner, this.mInfo, () =>
                            {
                                var pusher = new BaseFilePusher(
                                    new WcfAttachmentPushRequest(this.mObjectType, objectId, x.displayName, x.description, uploadedByEmployeeId, fileName),
                                    filePath,
                                    this.mInfo.StreamInterface);
                                // Uploads the file through the stream interface, then refreshes
                                // the list so it appears.
                                pusher.Push();
                                this.RefreshThrottler?.RequestAction(false);
                            });
                        }, System.IO.Path.GetFileNameWithoutExtension(filePath))).Launch();
                    });
                }, this.mInfo)).Launch();
            });
        }

        public ICommand AddLinkCommand { get; }
        private void AddLinkCommandExecute()
        {
            (new AttachmentInfoEditorVM(this.mInfo, x =>
            {
                ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.DisplayManagement_FileManagement_Attachments_AddLink_SuccessCallback, this.mInfo, () =>
                {
                    // Unlike AddFile, the object id is read when the editor finishes, not when the
                    // command started.
                    x.Add(this.mInfo, this.mObjectType, this.mSelectedId);
                    this.RefreshThrottler?.RequestAction(false);
                });
            })).Launch();
        }

        public ICommand DirectDownloadCommand { get; }
        /// <summary>
        /// Opens a link record directly. For a file record it saves into the Downloads folder under
        /// the user profile, falling back to the save picker in PullCommandExecute when that folder
        /// cannot be used. Pull calls back here only for link records and this method calls Pull
        /// only for file records, so the two never loop.
        /// </summary>
        private void DirectDownloadCommandExecute(AttachmentInfoDisplay attachmentDisplay)
        {
            var info = attachmentDisplay.FileInfo;
            if (info.FileLink != null)
            {
                // Only well-formed URI text is handed to Process.Start. Anything else is logged
                // and ignored.
                if (Uri.IsWellFormedUriString(info.FileLink.OriginalString, UriKind.RelativeOrAbsolute))
                {
                    System.Diagnostics.Process.Start("\"" + info.FileLink.OriginalString + "\"");
                }
                else
                {
                    Log.Write(Log.Type.ErrorDetailed, "Link is not a well formed URI " + info.FileLink.OriginalString);
                }

                return;
            }

            try
            {
                var downloadsFolder = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.Environment.GetFolderPath((System.Environment.SpecialFolder.UserProfile)), "Downloads"));
                // GetFileName drops any folder part of the stored name before it is joined to
                // Downloads, e.g. sub\report.pdf becomes report.pdf.
                var destPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(downloadsFolder, System.IO.Path.GetFileName(info.FileName)));
                // Appending the separator to the folder makes a sibling such as Downloads2 fail
                // the prefix test. A name that resolves outside Downloads goes to the picker
                // instead.
                if (!destPath.StartsWith(downloadsFolder.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    // File name does not resolve to a file in the download folder, just launch the common downloader
                    this.PullCommandExecute(attachmentDisplay);
                    return;
                }

                this.GetAttachment(info, destPath);
                return;
            }
            catch (ToolControlException)
            {
                // Service errors from the download propagate to the caller instead of triggering
                // the fallback picker.
                throw;
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                // Download folder was bad, just launch the common downloader
                this.PullCommandExecute(attachmentDisplay);
                return;
            }
            catch (UnauthorizedAccessException)
            {
                // Something was wrong with the download folder, likely a permission issue
                // Just launch the common downloader
                this.PullCommandExecute(attachmentDisplay);
                return;
            }
            catch (Exception e)
            {
                // Something else bad happened. Log it!
                // And try to recover
                Log.Write(Log.Type.ErrorDetailed, e);
                this.PullCommandExecute(attachmentDisplay);
                return;
            }
        }

        public ICommand PullCommand { get; }
        private void PullCommandExecute(AttachmentInfoDisplay attachmentDisplay)
        {
            // Links are never downloaded. They are opened by the direct path.
            if (attachmentDisplay.FileInfo.FileLink != null)
            {
                this.DirectDownloadCommandExecute(attachmentDisplay);
                return;
            }

            // The picker suggests the stored file name and passes the chosen path to
            // GetAttachment, which treats null as a cancel.
            var attachmentInfo = attachmentDisplay.FileInfo;

            (new FilePickerOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.FileSavePrompt, FilePickerTypes.All, false, filePath => this.GetAttachment(attachmentInfo, filePath), this.mInfo, attachmentInfo.FileName)).Launch();
        }

        private void GetAttachment(WcfAttachmentFileInfo attachmentInfo, string destPath)
        {
            // A null path means the save picker was cancelled.
            if (destPath == null)
            {
                Log.Write("User cancelled");
                return;
            }

            // The request pairs the selected object with the attachment's id and name. Download
            // writes the pulled stream to destPath and then shows the success overlay.
            var request = new WcfAttachmentPullRequest(
                this.mObjectType,
                this.mSelectedId,
                attachmentInfo.Id,
                attachmentInfo.FileName);

            request.Download(this.mInfo, destPath);
        }

        public ICommand DeleteCommand { get; }
        private void DeleteCommandExecute(AttachmentInfoDisplay attachmentDisplay)
        {
            // Captures the record and target before the confirmation dialog, so the delete applies
            // to the object selected when the command ran.
            var attachmentInfo = attachmentDisplay.FileInfo;
            var objectType = this.mObjectType;
            var objectId = this.mSelectedId;

            (new DialogOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.AreYouSureDeleteSelectedItem, this.mInfo, ans =>
            {
                // Only a yes answer deletes. A no answer leaves everything unchanged.
                if (ans)
                {
                    ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.DisplayManagement_FileManagement_Attachments_DeleteAttachment_Success, this.mInfo, () =>
                    {
                        Log.Write("Deleting: " + attachmentInfo.LogInfo());
                        attachmentInfo.Delete(this.mInfo, objectType, objectId);
                        (new MessageOverlayVM(ToolControlSystem.LocalizedText.GUIStrings.Deleted, this.mInfo, null)).Launch();

                        // Refreshes the list so the deleted row disappears.
                        this.RefreshThrottler?.RequestAction(false);
                    });
                }
            })).Launch();
        }

        /// <summary>
        /// Reapplies the filter by refreshing the current view on the UI thread.
        /// </summary>
        protected override void OnFilterRefresh() => BaseThreadHelper.RefreshOnUIThread(this.AttachmentsView, true);

        public event Action Changed;
        public event Action ConflictingUpdate;
        /// <summary>
        /// Stores the selection and edit right before refreshing. permissions is indexed by the
        /// numeric value of EditPermission, and a null array means no editing.
        /// </summary>
        public void ChangeSelection(int id, bool[] permissions)
        {
            this.mSelectedId = id;
            this.mUserCanEdit = permissions?[(int)this.EditPermission] ?? false;
            this.RequestRefresh(id);
        }

        /// <summary>
        /// Passing -1 clears the selection: the panel hides, editing is off and the next fetch
        /// yields an empty list.
        /// </summary>
        public virtual void CreateNew(int locationId, bool[] permissions)
        {
            this.ChangeSelection(-1, null);
        }

        public override void Dispose()
        {
            // The throttler exists only after the first refresh request, hence the null check.
            this.RefreshThrottler?.Dispose();
            base.Dispose();
        }
    }
}
