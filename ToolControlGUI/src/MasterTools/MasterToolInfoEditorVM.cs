/*
 * Edits a single master tool record, either loaded by id from the database or created blank, and
 * exposes its photo, tag, verifications, issue unit and default tolerance for binding. Loading
 * runs ChangeSelection, then RefreshDisplay, then the MasterTool setter, which resets the changed
 * flag, reloads user-defined field data and attaches a change handler to the new object. Most
 * commands open an overlay (file picker, scan prompt, tolerance editor or list picker) whose
 * callback writes the choice into MasterTool and, where one exists, the matching display property.
 * GetUpdate checks the user-defined fields and returns the edited object. A verification update
 * event refreshes the lookups unless unsaved edits exist, in which case a conflict is reported
 * instead.
 */
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Validators;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement;
using ToolControlGUI.UserDefinedFields;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Data.Common;
using System.Windows.Media;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlGUI.Printer;
using ToolControlGUI.MasterTools.Verifications;
using ToolControlGUI.Tools.Pockets;
using ToolControlGUI.MasterTools.Units;

namespace ToolControlGUI.MasterTools
{
    /// <summary>
    /// Sub-editor for the master tool info pane. Edit rights come from the permissions array passed
    /// to ChangeSelection or CreateNew, and edits are made to the MasterTool object in memory
    /// rather than written to the database here.
    /// </summary>
    public class MasterToolInfoEditorVM : AbstractSubEditorWithUdfs, IObjectEditorSubUI
    {
        /// <summary>
        /// Path of a photo file picked in this session, set only after the file loads as a valid
        /// image; RefreshDisplay and the clear-photo command reset it to null.
        /// </summary>
        public string NewImageFilePath { get; set; }

        public MasterToolInfoEditorVM(IDisplayManagerInfo info) : base(info, UserDefinedFieldTargets.MasterTool)
        {
            // Every command uses the same error handler factory and overlay handler type and
            // differs only in its condition location. Each one pairs a can-execute check, built
            // from the permission flags and current state, with an action method.
            ChangePhotoCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolPhotoChangeCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ChangePhotoCanExecute(),
                ExecuteDelegate = x => ChangePhotoExecute()
            };

            ClearPhotoCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolPhotoClearCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ClearPhotoCanExecute(),
                ExecuteDelegate = x => ClearPhotoExecute()
            };

            ClearIssueVerifyCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolClearIssueVerifyCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ClearIssueVerifyCanExecute(),
                ExecuteDelegate = x => ClearIssueVerifyExecute()
            };

            ClearReturnVerifyCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolClearReturnVerifyCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ClearReturnVerifyCanExecute(),
                ExecuteDelegate = x => ClearReturnVerifyExecute()
            };

            ChangeIssueVerifyCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolChangeIssueVerifyCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ChangeIssueVerifyCanExecute(),
                ExecuteDelegate = x => ChangeIssueVerifyExecute()
            };

            ChangeReturnVerifyCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolChangeReturnVerifyCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ChangeReturnVerifyCanExecute(),
                ExecuteDelegate = x => ChangeReturnVerifyExecute()
            };

            ChangeTagCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolChangeTagCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ChangeTagCanExecute(),
                ExecuteDelegate = x => ChangeTagExecute()
            };

            ClearTagCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolClearTagCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ClearTagCanExecute(),
                ExecuteDelegate = x => ClearTagExecute()
            };

            PrintTagCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolPrintTagCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => PrintTagCanExecute(),
                ExecuteDelegate = x => PrintTagExecute()
            };
            ChangeIssueUnitsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolChangeIssueUnitsCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ChangeIssueUnitsCanExecute(),
                ExecuteDelegate = x => ChangeIssueUnitsExecute()
            };

            ClearIssueUnitsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolClearIssueUnitsCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ClearIssueUnitsCanExecute(),
                ExecuteDelegate = x => ClearIssueUnitsExecute()
            };
            EditDefaultToleranceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolEditDefaultToleranceCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => EditDefaultToleranceCanExecute(),
                ExecuteDelegate = x => EditDefaultToleranceExecute()
            };

            ClearDefaultToleranceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MasterToolClearDefaultToleranceCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ClearDefaultToleranceCanExecute(),
                ExecuteDelegate = x => ClearDefaultToleranceExecute()
            };

            // Prism subscription on a background thread, so OnVerificationUpdated does not run on
            // the UI thread. The final true keeps a strong reference to this handler, which is why
            // Dispose must unsubscribe or this view model stays reachable from the event.
            mInfo.EventManager.GetEvent<VerificationUpdateEvent>().Subscribe(OnVerificationUpdated, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread, true);
        }

        public override void Dispose()
        {
            base.Dispose();

            // Setting MasterTool to null goes through the setter, so the property-change handler
            // on the current tool is detached before the event subscription is dropped.
            MasterTool = null;
            mInfo.EventManager.GetEvent<VerificationUpdateEvent>().Unsubscribe(OnVerificationUpdated);
        }

        /// <summary>
        /// The int payload is ignored, and any verification update refreshes the lookups for the
        /// tool already held. When the tool has unsaved edits, a refresh would reset the changed
        /// flag through the MasterTool setter, so a conflict is reported instead and nothing is
        /// reloaded.
        /// </summary>
        private void OnVerificationUpdated(int obj)
        {
            if (mIsChanged)
            {
                OnConflictingUpdate("Verification update received with MasterToolInfo IsChanged set.");
                return;
            }
            // Passes the same object back, so the tool itself is not re-read from the database;
            // only the verification and unit display objects are fetched again.
            RefreshDisplay(mMasterTool);
        }

        public bool IsNew
        {
            get
            {
                return mIsNew;
            }

            set
            {
                if (mIsNew != value)
                {
                    mIsNew = value;
                    OnPropertyChanged("IsNew");
                }
            }
        }
        
        /// <summary>
        /// This will return the changes and perform validation.
        /// </summary>
        /// <returns></returns>
        public WcfMasterTool GetUpdate()
        {
            // Only the user-defined fields are validated here. Example: if two fields report
            // errors, every error from both is flattened into one list inside the thrown
            // exception, and nothing is returned.
            if (UserDefinedFieldInfo.UserDefinedFields.Any(udf => udf.HasValidationErrors()))
            {
                throw new ToolControlValidationException(ConditionLocations.ToolEditApply, UserDefinedFieldInfo.UserDefinedFields.SelectMany(udf => udf.GetValidationErrors()).ToList());
            }

            // Returns the live MasterTool, the same object the commands have been editing.
            return MasterTool;
        }

        private bool mIsNew;

        private ImageSource mMasterToolImageSource;

        private WcfMasterTool mMasterTool;
        public WcfMasterTool MasterTool
        {
            get
            {
                return mMasterTool;
            }

            // Order matters here. The old object's handler is removed first, so its later changes
            // no longer reach this editor. The changed flag is cleared because a newly assigned
            // object has no edits yet. User-defined field data is loaded before the new handler is
            // attached. A null value leaves no handler attached.
            private set
            {
                if (mMasterTool != null)
                {
                    RemovePropertyChangeHandler(mMasterTool);
                }
                mMasterTool = value;
                mIsChanged = false;

                if (mMasterTool != null)
                {
                    RefreshUserDefinedFieldDataForSelectedObject(mMasterTool.UserDefinedFields);
                    AddPropertyChangeHandler(mMasterTool, ChangedHandler);
                }
                OnPropertyChanged("MasterTool");
            }
        }

        public ImageSource MasterToolImageSource
        {
            get
            {
                return mMasterToolImageSource;
            }

            set
            {
                mMasterToolImageSource = value;
                OnPropertyChanged("MasterToolImageSource");
            }
        }

        public override void ChangeSelection(int id, bool[] permissions)
        {
            // Permissions are applied before loading, so CanEditInfo and the photo flag already
            // match the new record when its display refreshes.
            ApplyPermissions(permissions);
            ChangeSelection(id);
        }

        protected override void RefreshCurrentItem()
        {
            // Reloads the current tool from the database by id, passing -1 when no tool is held; a
            // tool built by CreateNew also has Id -1.
            ChangeSelection(mMasterTool != null ? mMasterTool.Id : -1);
        }

        private void ChangeSelection(int id)
        {
            WcfMasterTool masterTool;
            // This lookup connection is closed by the using block before RefreshDisplay opens its
            // own connection for the related records.
            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                masterTool = new WcfMasterToolGetter(conn, mInfo.UserDefinedFieldCache).GetByPrimaryKey(id);
            }
            // A record loaded by id is an existing one, so IsNew is cleared before the display
            // refresh.
            IsNew = false;
            RefreshDisplay(masterTool);
        }

        private void ApplyPermissions(bool[] permissions)
        {
            // A null array denies both rights. Both flags come from the same MasterTools_Edit
            // entry, indexed by the enum value cast to int, so the array must be long enough to
            // hold that index.
            CanEditInfo = permissions != null && permissions[(int)Permissions.MasterTools_Edit];
            mCanEditPhoto = permissions != null && permissions[(int)Permissions.MasterTools_Edit];
        }

        private void RefreshDisplay(WcfMasterTool masterTool)
        {
            // Assigning through the setter first resets the changed flag and the user-defined
            // fields. Any pending photo path and image are then discarded, so an image picked for
            // the previous tool is not carried over.
            MasterTool = masterTool;
            NewImageFilePath = null;
            MasterToolImageSource = null;

            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                WcfVerificationGetter verificationGetter = new WcfVerificationGetter(conn);
                // Each lookup runs only when the tool exists and its id is set; otherwise the
                // display property becomes null. Example: a tool with IssueVerify 7 and
                // ReturnVerify null gets verification 7 for issue and null for return.
                IssueVerification = MasterTool?.IssueVerify != null ? (IScreenObject)verificationGetter.GetByPrimaryKey(MasterTool.IssueVerify.Value) : null;
                ReturnVerification = MasterTool?.ReturnVerify != null ? (IScreenObject)verificationGetter.GetByPrimaryKey(MasterTool.ReturnVerify.Value) : null;

                IssueUnits = MasterTool?.IssueUnit != null ? (IScreenObject)new WcfUnitGetter(conn).GetByPrimaryKey(MasterTool.IssueUnit.Value) : null;
            }
        }

        public override void CreateNew(int homeLocationId, bool[] permissions)
        {
            ApplyPermissions(permissions);

            // A blank tool with Id -1 and Durable issue behavior carries the default user-defined
            // field values, so the MasterTool setter loads those defaults. IsNew is set after
            // RefreshDisplay, which does not touch it.
            WcfMasterTool masterTool = new WcfMasterTool()
            {
                Id = -1,
                IssueBehavior = IssueBehavior.Durable
            };
            masterTool.UserDefinedFields = GetUdfDefaultsForNewObject();

            RefreshDisplay(masterTool);
            IsNew = true;
        }

        public ICommand ChangePhotoCommand { get; }

        public ICommand ClearPhotoCommand { get; }

        public ICommand ClearIssueVerifyCommand { get; }

        public ICommand ClearReturnVerifyCommand { get; }

        public ICommand ChangeIssueVerifyCommand { get; }

        public ICommand ChangeReturnVerifyCommand { get; }

        public ICommand ChangeTagCommand { get; }

        public ICommand ClearTagCommand { get; }

        public ICommand PrintTagCommand { get; }

        public ICommand ChangeIssueUnitsCommand { get; }

        public ICommand ClearIssueUnitsCommand { get; }
        public ICommand EditDefaultToleranceCommand { get; }

        public ICommand ClearDefaultToleranceCommand { get; }

        private bool mCanEditInfo;
        public bool CanEditInfo
        {
            get
            {
                return mCanEditInfo;
            }

            set
            {
                if (mCanEditInfo != value)
                {
                    mCanEditInfo = value;
                    OnPropertyChanged("CanEditInfo");
                }
            }
        }

        private bool ChangePhotoCanExecute()
        {
            // Photo commands use mCanEditPhoto rather than CanEditInfo, though ApplyPermissions
            // sets both from the same permission.
            return mMasterTool != null && mCanEditPhoto;
        }

        private bool ClearPhotoCanExecute()
        {
            // Clearing is offered only while ImageUpdated has a value, such as after
            // OnNewPhotoSelected accepts a photo.
            return mMasterTool?.ImageUpdated != null && mCanEditPhoto;
        }

        private void ClearPhotoExecute()
        {
            if (MasterTool == null)
            {
                Log.Write(Common.Log.Type.ERROR, "Master Tool NULL");
                return;
            }

            // Clears the update stamp and the pending path, then rebuilds the image source from
            // the tool and stream interface with no file path.
            MasterTool.ImageUpdated = null;
            NewImageFilePath = null;
            MasterToolImageSource = new MasterToolImageGetter(MasterTool, mInfo.StreamInterface).ImageSource;
        }

        private bool mCanEditPhoto;
        private void ChangePhotoExecute()
        {
            // The chosen path, or null, comes back through OnNewPhotoSelected.
            FilePickerOverlayVM display = new FilePickerOverlayVM(GUIStrings.SelectNewValue + ": " + GUIStrings.MasterToolImage, FilePickerTypes.Image, true, OnNewPhotoSelected, mInfo);
            display.Launch();
        }

        private void OnNewPhotoSelected(string path)
        {
            if (path != null)
            {
                Log.Write("User selected path " + path);
                // The image is loaded before anything on the tool changes. If the getter marks the
                // file invalid, an error overlay is shown and the tool, path and image stay as
                // they were.
                Shared.Images.AbstractImageGetter imageGetter = new MasterToolImageGetter(MasterTool, mInfo.StreamInterface, path);
                ImageSource mod = imageGetter.ImageSource;
                if (imageGetter.InvalidImageFile)
                {
                    new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.FileFormatError, ConditionLocations.MasterToolPhotoChangeCommand, GUIStrings.ImageFileFormatErrorMessage), mInfo).Launch();
                    return;
                }
                // Stamping ImageUpdated with the current UTC time, passed through TrimToSeconds,
                // marks the photo as changed and enables the clear-photo command.
                MasterTool.ImageUpdated = DateTimeTrimmer.TrimToSeconds(DateTime.UtcNow);
                NewImageFilePath = path;
                MasterToolImageSource = mod;
            }
            else
            {
                Log.Write("Null path");
            }
        }

        private bool EditDefaultToleranceCanExecute()
        {
            return CanEditInfo;
        }

        private void EditDefaultToleranceExecute()
        {
            // The tolerance editor opens on the current DefaultTolerance, and its result returns
            // through OnCustomToleranceResult.
            ToleranceEditVM display = new ToleranceEditVM(GUIStrings.Editing + " " + EnumStrings.ReportHeadersEnum_MasterTolerance + ": " + MasterTool.PartNumber, mInfo, MasterTool.DefaultTolerance, GUIStrings.DeviceDefault, OnCustomToleranceResult);
            display.Launch();
        }

        private void OnCustomToleranceResult(bool isChanged, int? newValue)
        {
            // A result is applied only when isChanged is true, and a null newValue is stored as
            // is. Example: (true, null) clears the tolerance, (true, 25) sets it to 25, and
            // (false, 25) leaves it unchanged.
            Log.Write("User input: ischanged " + isChanged + ", newValue " + newValue);
            if (isChanged)
            {
                MasterTool.DefaultTolerance = newValue;
            }
        }

        private bool ClearDefaultToleranceCanExecute()
        {
            // Clearing is offered only while a tolerance is stored, so the command disables itself
            // once the value is null.
            return CanEditInfo && MasterTool?.DefaultTolerance != null;
        }

        private void ClearDefaultToleranceExecute()
        {
            MasterTool.DefaultTolerance = null;
        }

        private bool ClearTagCanExecute()
        {
            return mMasterTool?.Tag != null && CanEditInfo;
        }

        private void ClearTagExecute()
        {
            if (MasterTool != null)
            {
                MasterTool.Tag = null;
            }
        }

        private bool PrintTagCanExecute()
        {
            // Printing needs a non-blank tag, the edit permission and a printer that
            // BarcodeLabelMaker reports as supported; the out value from that check is discarded.
            // Example: a tag of only spaces disables the command.
            return !string.IsNullOrWhiteSpace(mMasterTool?.Tag) && CanEditInfo && BarcodeLabelMaker.IsPrintSupported(mInfo.Printers, out _);
        }

        private void PrintTagExecute()
        {
            // The tag is checked again when the command runs, and the label carries the tag with
            // the part number as its field.
            if (!string.IsNullOrWhiteSpace(MasterTool?.Tag))
            {
                BarcodeLabelMaker.Print(mInfo, MasterTool.Tag, FieldTypes.PartNumber, MasterTool.PartNumber);
            }
        }

        private bool ChangeTagCanExecute()
        {
            return mMasterTool != null && CanEditInfo;
        }

        private void ChangeTagExecute()
        {
            // The scanned text returns through OnTagScanReceived.
            UserScanRequestVM userScan = new UserScanRequestVM(GUIStrings.TagScanPrompt, OnTagScanReceived, mInfo);
            userScan.Launch();
        }

        private void OnTagScanReceived(string tag)
        {
            Log.Write("User input: tag " + tag);
            // The tag is written only after validation passes, so a rejected scan leaves the
            // current tag in place.
            if (ValidateTagScanResult(tag))
            {
                if (MasterTool != null)
                {
                    MasterTool.Tag = tag;
                }
            }
        }

        private bool ValidateTagScanResult(string tag)
        {
            // A null tag is rejected before any database connection is opened.
            if (tag == null)
            {
                Log.Write("Null tag");
                return false;
            }

            ValidationError lastError;
            bool result = false;
            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                // The validator receives the current tool's id, or -1 when there is none, along
                // with an open connection, and reports the failing rule through lastError.
                result = WcfMasterToolValidator.ValidateTag(tag, MasterTool?.Id ?? -1, conn, out lastError);
            }

            if (!result)
            {
                // On failure, the error is logged and then shown in an overlay as a validation
                // exception holding that single error.
                Log.Write(Log.Type.CaughtException, lastError.LogInfo());
                new ErrorMessageOverlayVM(new ToolControlValidationException(ConditionLocations.MasterToolEdit, new List<ValidationError>() { lastError }), mInfo).Launch();
                return false;
            }

            Log.Write("Tag scan is valid");
            return true;
        }

        /// <summary>
        /// Display object for the return verification. The pick and clear actions keep it in step
        /// with MasterTool.ReturnVerify, and RefreshDisplay reloads it.
        /// </summary>
        private IScreenObject mReturnVerification;

        public IScreenObject ReturnVerification
        {
            get
            {
                return mReturnVerification;
            }

            set
            {
                mReturnVerification = value;
                OnPropertyChanged("ReturnVerification");
            }
        }

        /// <summary>
        /// Display object for the issue verification, paired with MasterTool.IssueVerify in the
        /// same way.
        /// </summary>
        private IScreenObject mIssueVerification;

        public IScreenObject IssueVerification
        {
            get
            {
                return mIssueVerification;
            }

            set
            {
                mIssueVerification = value;
                OnPropertyChanged("IssueVerification");
            }
        }

        private bool ClearIssueVerifyCanExecute()
        {
            // Enabled from the display object, not from the id on MasterTool; RefreshDisplay sets
            // both from the same id.
            return IssueVerification != null && CanEditInfo;
        }

        private bool ClearReturnVerifyCanExecute()
        {
            return ReturnVerification != null && CanEditInfo;
        }

        private void ClearIssueVerifyExecute()
        {
            if (MasterTool == null)
            {
                Log.Write(Common.Log.Type.ERROR, "Master Tool NULL");
                return;
            }

            // The display object and the id are cleared together, so they stay consistent.
            IssueVerification = null;
            MasterTool.IssueVerify = null;
        }

        private void ClearReturnVerifyExecute()
        {
            if (MasterTool == null)
            {
                Log.Write(Common.Log.Type.ERROR, "Master Tool NULL");
                return;
            }

            ReturnVerification = null;
            MasterTool.ReturnVerify = null;

        }

        private bool ChangeIssueVerifyCanExecute()
        {
            // Change commands check only the permission; the execute methods log and return when
            // no tool is held.
            return CanEditInfo;
        }

        private bool ChangeReturnVerifyCanExecute()
        {
            return CanEditInfo;
        }

        private void ChangeIssueVerifyExecute()
        {
            if (MasterTool == null)
            {
                Log.Write(Common.Log.Type.ERROR, "Master Tool NULL");
                return;
            }

            // The picker opens with the current IssueVerify id and returns the selection through
            // OnIssueVerifyPicked.
            ScreenManagerOverlayVM overlay = new ScreenManagerOverlayVM(GUIStrings.SelectNewValue + ": " + GUIStrings.VerificationAtToolIssue, new VerificationsManager(mInfo), MasterTool.IssueVerify, OnIssueVerifyPicked, mInfo);
            overlay.Launch();
        }

        private void OnIssueVerifyPicked(IScreenObject selection)
        {
            if (MasterTool == null)
            {
                Log.Write(Common.Log.Type.ERROR, "Master Tool NULL");
                return;
            }

            // A null selection changes nothing. Otherwise, the display object and the id on the
            // tool are set together.
            if (selection != null)
            {
                IssueVerification = selection;
                MasterTool.IssueVerify = selection.Id;
            }
            else
            {
                Log.Write("Selection was null");
            }
        }

        private void ChangeReturnVerifyExecute()
        {
            if (MasterTool == null)
            {
                Log.Write(Common.Log.Type.ERROR, "Master Tool NULL");
                return;
            }

            // The picker opens with the current ReturnVerify id and returns the selection through
            // OnReturnVerifyPicked.
            ScreenManagerOverlayVM overlay = new ScreenManagerOverlayVM(GUIStrings.SelectNewValue + ": " + GUIStrings.VerificationAtToolReturn, new VerificationsManager(mInfo), MasterTool.ReturnVerify, OnReturnVerifyPicked, mInfo);
            overlay.Launch();
        }

        private void OnReturnVerifyPicked(IScreenObject selection)
        {
            if (MasterTool == null)
            {
                Log.Write(Common.Log.Type.ERROR, "Master Tool NULL");
                return;
            }

            // A null selection changes nothing. Otherwise, the display object and the id on the
            // tool are set together.
            if (selection != null)
            {
                ReturnVerification = selection;
                MasterTool.ReturnVerify = selection.Id;
            }
            else
            {
                Log.Write("Selection was null");
            }
        }

        /// <summary>
        /// Display object for the issue unit, paired with MasterTool.IssueUnit in the same way as
        /// the verification objects.
        /// </summary>
        private IScreenObject mIssueUnits;

        public IScreenObject IssueUnits
        {
            get
            {
                return mIssueUnits;
            }

            set
            {
                mIssueUnits = value;
                OnPropertyChanged(nameof(IssueUnits));
            }
        }

        private bool ChangeIssueUnitsCanExecute()
        {
            return CanEditInfo;
        }

        private void ChangeIssueUnitsExecute()
        {
            if (MasterTool == null)
            {
                Log.Write(Log.Type.ERROR, "Master Tool NULL");
                return;
            }

            // The units picker opens on the current IssueUnit and reports back through
            // OnIssueUnitsPicked.
            ScreenManagerOverlayVM overlay = new ScreenManagerOverlayVM(GUIStrings.SelectNewValue + ": " + GUIStrings.Units, new UnitsManager(mInfo), MasterTool.IssueUnit, OnIssueUnitsPicked, mInfo);
            overlay.Launch();
        }

        private void OnIssueUnitsPicked(IScreenObject selection)
        {
            if (MasterTool == null)
            {
                Log.Write(Log.Type.ERROR, "Master Tool NULL");
                return;
            }

            // The display object and the unit id are set together, and only for a non-null
            // selection.
            if (selection != null)
            {
                IssueUnits = selection;
                MasterTool.IssueUnit = selection.Id;
            }
            else
            {
                Log.Write("Selection was null");
            }
        }

        private bool ClearIssueUnitsCanExecute()
        {
            // Enabled from the display object, which RefreshDisplay loads from
            // MasterTool.IssueUnit.
            return IssueUnits != null && CanEditInfo;
        }

        private void ClearIssueUnitsExecute()
        {
            if (MasterTool == null)
            {
                Log.Write(Log.Type.ERROR, "Master Tool NULL");
                return;
            }

            // The display object and the id are cleared together, so they stay consistent.
            IssueUnits = null;
            MasterTool.IssueUnit = null;
        }
    }
}
