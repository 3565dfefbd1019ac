/*
 * Edits the signature constants of the selected item as an object editor sub-view. Selecting an
 * item records its ID and asks a Throttler with a 1000 interval to reload. The reload streams
 * master tool data through DbSyncer and hands its serialized constants to the base LoadSignatures.
 * Edits from the view and override toggles set IsChanged, which raises Changed through
 * ThreadHelper's background task helper. While IsChanged is set, becoming selected again does not
 * reload over the edits. GetUpdate serializes the current constants for saving only when the
 * override is active.
 */
using System;
using System.Data.Common;
using System.Windows.Input;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.ServiceInterface;
using Microsoft.Practices.Composite.Events;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.Pockets
{
    public class PocketSignatureConstantsVM: AbstractPocketSignatureConstantsVM, IObjectEditorSubUI
    {
        public event Action Changed;
        public event Action ConflictingUpdate;
        
        private readonly IDisplayManagerInfo mInfo;
        
        
        public PocketSignatureConstantsVM(IDisplayManagerInfo info)
        {
            mInfo = info;

            ImportCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.PocketSignatureConstants_ImportCommnd)
            {
                CanExecuteDelegate = x => ImportCommandCanExecute(),
                ExecuteDelegate = x =>
                {
                    ImportCommandExecute();
                },
            };
            // Starts hidden, since -1 fails the non-negative check in RefreshShow.
            RefreshShow(-1);
        }
        
        private bool mShow;
        public bool Show
        {
            get => mShow;
            set
            {
                mShow = value;
                OnPropertyChanged(nameof(Show));
            }
        }

        private void RefreshShow(int selectedId)
        {
            // Hidden when there is no service interface or no selection. CreateNew sets the ID to
            // -1, so a new item never shows this panel.
            Show = mInfo.ServiceInterface != null && selectedId >= 0;
        }
        
        private bool mIsSelected;
        public bool IsSelected
        {
            get => mIsSelected;
            set
            {
                if (value != mIsSelected)
                {
                    mIsSelected = value;
                    // Becoming selected reloads only when there are no unsaved edits, so switching
                    // back to this view does not discard typed values.
                    if (mIsSelected && !mIsChanged)
                    {
                        RefreshRequest();
                    }
                }
            }
        }

        private bool mIsChanged;
        public bool IsChanged
        {
            get => mIsChanged;
            set
            {
                if (value != mIsChanged)
                {
                    mIsChanged = value;
                    if (mIsChanged)
                    {
                        // Only the change from false to true raises Changed, so a run of
                        // keystrokes raises it once, until a reload clears the flag.
                        ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.PocketEditor_SetIsChanged, mInfo, () =>
                        {
                            Changed?.Invoke();
                        });
                    }
                }
            }
        }

        public Throttler RefreshThrottler { get; private set; }
        
        private void RefreshRequest()
        {
            // The backing field is cleared directly so that no Changed event fires, because the
            // reload replaces the shown values anyway.
            mIsChanged = false;
            // The throttler is created on the first request and reused for every later one.
            if (RefreshThrottler == null)
            {
                RefreshThrottler = new Throttler(() =>
                {
                    RefreshShow(mSelectedItemId);
                    // The action reads mSelectedItemId when it runs, not when it was requested, so
                    // a delayed run loads whichever ID was selected last.
                    if (!(mIsSelected && Show))
                    {
                        return;
                    }
                    
                    ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.PocketSignatureConstants_ReadPocketData, mInfo, () =>
                    {
                        var data = new DbSyncer(mInfo).StreamMasterToolData(mSelectedItemId);
                        // When no data is found, null is passed, which clears the override flag
                        // and shows the default constants.
                        LoadSignatures(data?.SignatureConstants);
                    });
                }, 1000);
                OnPropertyChanged(nameof(RefreshThrottler));
            }
            RefreshThrottler.RequestAction();
        }

        protected override void IsOverrideSetter_AdditionalAction()
        {
            IsChanged = true;
            base.IsOverrideSetter_AdditionalAction();
        }
        
        private int mSelectedItemId;
        public void ChangeSelection(int id, bool[] permissions)
        {
            mSelectedItemId = id;
            RefreshRequest();
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            mSelectedItemId = -1;
            RefreshRequest();
        }
        public string GetUpdate()
        {
            // Null means no override is set, which differs from a serialized set of defaults.
            if (!IsOverrideActive)
            {
                return null;
            }

            var update = new PocketSignatureConstants()
            {
                Absent = mSignatureMatchConstants_Absent,
                Present = mSignatureMatchConstants_Present
            };
                
            return SignatureConstantsSerializer.SerializeToString(update);
        }

        public void Dispose()
        {
            // do nothing
        }

        public ICommand ImportCommand { get; }
        
        private bool ImportCommandCanExecute()
        {
            return true;
        }

        private void ImportCommandExecute()
        {
            // The importer opens its file dialog from its constructor, so creating it is the whole
            // action.
            var importer = new PocketSignatureConstantsImporter(mInfo);
        }

        public override void KeyPressedInConstant(Key pressedKey)
        {
            // Any key counts as an edit, including keys that change nothing, such as Tab.
            IsChanged = true;
        }

        public override void ConstantLostFocus()
        {
            IsChanged = true;
        }
    }
}
