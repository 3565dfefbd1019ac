/*
 * Edits the two user-defined tool field titles stored in the service parameters. The
 * RefreshDisplay override copies both titles from server parameters into the backing fields. The
 * property setters mark the editor as changed. GetUpdate packages both titles for saving. The
 * OnSettingsUpdate override passes incoming updates to the base class only when they carry at
 * least one title.
 */
using System;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Parameters
{
    /// <summary>
    /// Editor for the two custom tool field titles.
    /// </summary>
    public class UserDefinedFieldsEditorVM : AbstractServiceParametersEditorVM
    {
        /// <summary>
        /// Backing fields that RefreshDisplay writes directly, bypassing the setters, so a reload
        /// does not set IsChanged.
        /// </summary>
        private string mUserDefinedFieldTitle01;
        private string mUserDefinedFieldTitle02;

        protected override ToolControlSystem.Enums.Permissions CanEditPermission
        {
            get { return ToolControlSystem.Enums.Permissions.GUI_EditDeviceInfo; }
        }

        /// <summary>
        /// The parameterless RefreshDisplay call belongs to the base class; the override below
        /// takes the server parameters.
        /// </summary>
        public UserDefinedFieldsEditorVM(IDisplayManagerInfo info, Func<bool> isChangedCallback) : base(info, isChangedCallback)
        {
            RefreshDisplay();
        }
        protected override void OnSettingsUpdate(WcfServiceParameters update)
        {
            // Updates are applied only when they carry at least one title, so unrelated parameter
            // changes do not discard edits.
            if(update.UserDefinedFieldTitleTool01 != null ||
                update.UserDefinedFieldTitleTool02 != null)
            {
                base.OnSettingsUpdate(update);
            }
        }
        protected override bool DiscardUserEditsOnUpdate
        {
            get { return true; }
        }
        public string UserDefinedFieldTitle01
        {
            get { return mUserDefinedFieldTitle01; }
            // Any assignment, even of an unchanged value, sets IsChanged before the notification
            // is raised.
            set
            {
                mUserDefinedFieldTitle01 = value;
                IsChanged = true;
                OnPropertyChanged("UserDefinedFieldTitle01");
            }
        }
        public string UserDefinedFieldTitle02
        {
            get { return mUserDefinedFieldTitle02; }
            set
            {
                mUserDefinedFieldTitle02 = value;
                IsChanged = true;
                OnPropertyChanged("UserDefinedFieldTitle02");
            }
        }
        /// <summary>
        /// Assigns the fields directly, so this method raises no property-change notification and
        /// leaves IsChanged untouched; a null title from the server is stored as null.
        /// </summary>
        protected override void RefreshDisplay(WcfServiceParameters serviceParams)
        {
            mUserDefinedFieldTitle01 = serviceParams.UserDefinedFieldTitleTool01;
            mUserDefinedFieldTitle02 = serviceParams.UserDefinedFieldTitleTool02;
        }
        protected override WcfServiceParameters GetUpdate()
        {
            // Both titles are always sent together, including nulls.
            return new WcfServiceParameters()
            {
                UserDefinedFieldTitleTool01 = UserDefinedFieldTitle01,
                UserDefinedFieldTitleTool02 = UserDefinedFieldTitle02,
            };
        }

    }
}
