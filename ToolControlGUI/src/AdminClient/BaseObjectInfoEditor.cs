/*
 * Edits the name text of an admin object and sets whether that text may be edited, based on a
 * permission array. Each text that is loaded replaces the previous one and resets the changed
 * state. A handler then raises Changed on the first edit only. The edited result is read back
 * through GetCustomTextUpdate.
 */
using Common;
using System;
using ToolControlGUI.CustomText;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.AdminClient
{
    public class BaseObjectInfoEditor : NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable
    {
        public BaseObjectInfoEditor(IDisplayManagerInfo info, Permissions editPermission)
        {
            mEditPermission = editPermission;
            mInfo = info;
        }

        public void Dispose()
        {
            // Setting UserText to null also detaches the change handler from the old text model.
            UserText = null;
        }

        public event Action Changed;
        public event Action ConflictingUpdate;

        public bool CanEditInfo
        {
            get => mCanEditInfo;
            set
            {
                if (mCanEditInfo != value)
                {
                    mCanEditInfo = value;
                    OnPropertyChanged();
                }
            }
        }

        public WcfCustomText GetCustomTextUpdate()
        {
            // Returns null when no text is loaded.
            return UserText?.GetResult();
        }

        public void ItemUpdated(WcfCustomText text)
        {
            if (text != null)
            {
                UserText = new CustomTextVM(text, GUIStrings.Name, mInfo);
            }
            else
            {
                UserText = null;
            }
        }

        public CustomTextVM UserText
        {
            get => mUserText;
            private set
            {
                if(mUserText != null)
                {
                    RemovePropertyChangeHandler(mUserText);
                }

                mUserText = value;
                // The flag is reset for every text assigned, so Changed fires at most once per
                // loaded text, on its first edit.
                mIsChanged = false;

                if (mUserText != null)
                {
                    AddPropertyChangeHandler(mUserText,
                        () =>
                        {
                            if(!mIsChanged)
                            {
                                mIsChanged = true;
                                Changed?.Invoke();
                            }
                        });
                }
                OnPropertyChanged();
            }
        }

        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            // A new item starts with an empty single-line name, and is always
            // editable.
            UserText = new CustomTextVM(new WcfCustomText(""), GUIStrings.Name, mInfo, allowNewLines: false);
            CanEditInfo = true;
        }

        public void ChangeSelection(int id, bool[] permissions)
        {
            // Null permissions allow editing; otherwise the flag at the index of the edit
            // permission decides.
            if(permissions == null)
            {
                CanEditInfo = true;
            }
            else
            {
                CanEditInfo = permissions[(int) mEditPermission];
            }
        }

        private readonly IDisplayManagerInfo mInfo;
        private bool mIsChanged;
        private readonly Permissions mEditPermission;

        private bool mCanEditInfo;
        private CustomTextVM mUserText;
    }
}
