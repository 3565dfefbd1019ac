/*
 * Editor view model for a verification's details: it holds the verification being edited and a
 * CustomTextVM for its text, tracks whether either has been modified, and offers commands to
 * change or clear the image. CreateNew and ChangeSelection replace the verification, then reset
 * the image, pending file paths, text editor and edit permission through
 * SetupPropertiesForNewSelection. Each time the verification or text view model is replaced, the
 * old property-change handler is removed and a new one attached that raises Changed once, on the
 * first edit after the replacement. GetUpdate copies the edited text into the verification before
 * returning it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.CustomText;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.Verifications
{
    public class VerificationInfoEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable
    {
        private readonly IDisplayManagerInfo mInfo;

        /// <summary>
        /// Shared by both change handlers: set on the first change and reset whenever Verification
        /// or UserText is assigned, so Changed fires at most once between resets.
        /// </summary>
        private bool mIsChanged;

        private WcfVerification mVerification;
        public WcfVerification Verification
        {
            get { return mVerification; }
            private set
            {
                // Detaching the old handler keeps a replaced verification from still raising
                // Changed for this editor.
                if (mVerification != null)
                {
                    RemovePropertyChangeHandler(mVerification);
                }

                mVerification = value;
                // A newly assigned verification starts as unmodified.
                mIsChanged = false;

                if (mVerification != null)
                {
                    AddPropertyChangeHandler(mVerification, () =>
                    {
                        if (!mIsChanged)
                        {
                            mIsChanged = true;
                            Changed?.Invoke();
                        }
                    });
                }

                OnPropertyChanged(nameof (Verification));
            }
        }

        /// <summary>
        /// Set only when a picked image file loads as a valid image; cleared by Clear Photo and on
        /// each new selection.
        /// </summary>
        public string NewImageFilePath { get; set; }
        public string NewSoundFilePath { get; set; }

        private bool mIsNew;
        public bool IsNew
        {
            get { return mIsNew; }
            set
            {
                if (mIsNew != value)
                {
                    mIsNew = value;
                    OnPropertyChanged(nameof(IsNew));
                }
            }
        }

        private CustomTextVM mUserText;

        public CustomTextVM UserText
        {
            get { return mUserText; }
            private set
            {
                if (mUserText != null)
                {
                    RemovePropertyChangeHandler(mUserText);
                }

                mUserText = value;
                // Assigning a new text view model also resets the shared flag, so it counts as a
                // fresh start even if the verification was edited before.
                mIsChanged = false;

                if (mUserText != null)
                {
                    AddPropertyChangeHandler(mUserText, () =>
                    {
                        if (!mIsChanged)
                        {
                            mIsChanged = true;
                            Changed?.Invoke();
                        }
                    });
                }

                OnPropertyChanged(nameof(UserText));
            }
        }

        public ICommand ChangePhotoCommand { get; }
        public ICommand ClearPhotoCommand { get; }
        public ICommand PlaySoundCommand { get; }
        public ICommand ChangeSoundCommand { get; }
        public ICommand ClearSoundCommand { get; }

        private ImageSource mVerificationImageSource = null;
        public ImageSource VerificationImageSource
        {
            get { return mVerificationImageSource; }
            set
            {
                mVerificationImageSource = value;

                OnPropertyChanged(nameof(VerificationImageSource));
            }
        }

        private bool mCanEditInfo;
        public bool CanEditInfo
        {
            get { return mCanEditInfo; }
            set
            {
                if (mCanEditInfo != value)
                {
                    mCanEditInfo = value;

                    OnPropertyChanged(nameof(CanEditInfo));
                }
            }
        }

        public VerificationInfoEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;

            // Both photo commands' CanExecute checks require CanEditInfo, so without the
            // edit/delete permission the image can be neither changed nor cleared.
            ChangePhotoCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.VerificationInfoEditorVM_ChangePhotoCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ChangePhotoCanExecute(),
                ExecuteDelegate = x => ChangePhotoExecute()
            };

            ClearPhotoCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.VerificationInfoEditorVM_ClearPhotoCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = x => ClearPhotoCanExecute(),
                ExecuteDelegate = x => ClearPhotoExecute()
            };
        }

        public void Dispose()
        {
            // Assigning null through the setters removes the property-change handlers from the
            // current verification and text view model.
            Verification = null;
            UserText = null;
        }

        public WcfVerification GetUpdate()
        {
            if (Verification != null && UserText != null)
            {
                // The text is written back at update time, not on each edit; if either value is
                // null the verification is returned as it stands, or null.
                Verification.CustomText = UserText.GetResult();
            }

            return Verification;
        }

        public event Action Changed;
        public event Action ConflictingUpdate;

        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            // Id -1 and a WcfCustomText of -1 with empty text mark an unsaved verification;
            // VerificationGuiUpdater treats Id -1 as add mode.
            Verification = new WcfVerification
            {
                Id = -1,
                CustomText = new WcfCustomText(-1, string.Empty)
            };

            SetupPropertiesForNewSelection(permissions);

            IsNew = true;
        }

        public void ChangeSelection(int id, bool[] permissions)
        {
            IsNew = false;

            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();

                Verification = new WcfVerificationGetter(dbConnection).GetByPrimaryKey(id);
            }

            SetupPropertiesForNewSelection(permissions);
        }

        private void SetupPropertiesForNewSelection(bool[] permissions)
        {
            AssignPermissionsToProperties(permissions);
            // The preview is cleared rather than loaded; it is only set again when a photo is
            // picked or cleared.
            VerificationImageSource = null;

            NewImageFilePath = null;
            NewSoundFilePath = null;

            // With no verification or no CustomText there is no text editor, so GetUpdate then
            // leaves the text untouched.
            if (Verification?.CustomText != null)
            {
                UserText = new CustomTextVM(Verification.CustomText, GUIStrings.Name, mInfo, false, 255);
            }
            else
            {
                UserText = null;
            }
        }
        private void AssignPermissionsToProperties (bool[] permissions)
        {
            // A null array denies editing. The array is indexed by the Permissions enum, so it
            // must be long enough to include MasterToolsEditDelete or an IndexOutOfRangeException
            // follows.
            CanEditInfo = permissions != null && permissions[(int)Permissions.MasterToolsEditDelete];
        }

        private bool ChangePhotoCanExecute()
        {
            return mVerification != null && CanEditInfo;
        }

        private bool ClearPhotoCanExecute()
        {
            // Clearing is offered only while ImageUpdated is set, and only to a user who may edit.
            return mVerification?.ImageUpdated != null && CanEditInfo;
        }

        /// <summary>
        /// OnNewPhotoSelected is the picker's callback and also handles a null path.
        /// </summary>
        private void ChangePhotoExecute()
        {
            // Present file selection overlay.
            new FilePickerOverlayVM(GUIStrings.SelectNewValue + ": " + GUIStrings.VerificationImage,
                                            FilePickerTypes.Image,
                                            true,
                                            OnNewPhotoSelected,
                                            mInfo).Launch();
        }

        private void OnNewPhotoSelected(string path)
        {
            if (path != null)
            {
                Log.Write("User selected path " + path);

                // Loading from the chosen path both builds the preview and reports whether the
                // file is a readable image.
                var getter = new VerificationImageGetter(Verification, mInfo.StreamInterface, path);

                var newImageSource = getter.ImageSource;

                // On an invalid file the verification, pending path and preview stay as they were;
                // only an error overlay is launched.
                if (getter.InvalidImageFile)
                {
                    new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.FileFormatError, ConditionLocations.VerificationInfoEditorVM_ChangePhotoCommand, GUIStrings.ImageFileFormatErrorMessage), mInfo).Launch();
                }
                else
                {
                    // The UTC time is truncated to whole seconds, e.g. 10:15:42.873 becomes
                    // 10:15:42.
                    Verification.ImageUpdated = DateTimeTrimmer.TrimToSeconds(DateTime.UtcNow);
                    NewImageFilePath = path;
                    VerificationImageSource = newImageSource;
                }
            }
            else
            {
                Log.Write("Null path");
            }
        }

        private void ClearPhotoExecute()
        {
            // Clearing the timestamp and pending path before calling the getter rebuilds the
            // preview from the verification's current state rather than from the picked file.
            Verification.ImageUpdated = null;
            NewImageFilePath = null;
            VerificationImageSource = new VerificationImageGetter(Verification, mInfo.StreamInterface).ImageSource;
        }
    }
}
