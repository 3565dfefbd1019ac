/*
 * Dialog view model for naming a user-defined field and, when the field is new, picking its data
 * type. Finishing copies the chosen values into the edited item and validates it against the
 * database and the sibling fields. Only then does it run the base finish and hand the item to the
 * callback; cancelling hands the callback null instead.
 */
using Common;
using System.ComponentModel;
using System.Collections.Generic;
using System;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlDatabase.Validators;
using ToolControlGUI.CustomText;
using ToolControlGUI.Shared;

namespace ToolControlGUI.UserDefinedFields
{
    public class UdfNameEditorVM : AbstractStandardDeviceOverlayVM
    {
        /// <summary>
        /// Edited in place: the callback receives this same object, so the changes appear in the
        /// caller's list.
        /// </summary>
        private UserDefinedFieldEditDisplay mUdfToEdit;
        private readonly Action<UserDefinedFieldEditDisplay> mCallback;
        /// <summary>
        /// Passed to the validator alongside the edited item.
        /// </summary>
        private readonly List<WcfUserDefinedField> mExistingItems;

        private ToolControlGUI.CustomText.CustomTextVM mNameText;
        private UserDefinedFieldDataTypes mSelectedDataType = UserDefinedFieldDataTypes.Text;


        /// <summary>
        /// The title shows "New" for an unsaved field and the current name otherwise, followed by
        /// the target object name in parentheses.
        /// </summary>
        public UdfNameEditorVM(IDisplayManagerInfo info, UserDefinedFieldEditDisplay udfToEdit, string targetObjectName, Action<UserDefinedFieldEditDisplay> callback, List<WcfUserDefinedField> existingItems) : base(GUIStrings.Editing + ": " + GUIStrings.UserDefinedFields
            + "\n" + (udfToEdit.IsNew ? GUIStrings.New : udfToEdit.Name) + " (" + targetObjectName + ")", info, HelpMenuKey.Undefined, false, 0, false)
        {
            IsNew = udfToEdit.IsNew;
            NameText = new CustomTextVM(udfToEdit.Item.NameText, GUIStrings.Name, info, false, 50);
            mExistingItems = existingItems;
            mUdfToEdit = udfToEdit;
            mCallback = callback;
        }

        protected override void OnFinished()
        {
            base.OnFinished();
        }

        public bool IsNew { get; }

        public UserDefinedFieldDataTypes SelectedDataType
        {
            get => mSelectedDataType;
            set
            {
                mSelectedDataType = value;
                OnPropertyChanged(nameof(SelectedDataType));
            }
        }


        public CustomTextVM NameText
        {
            get => mNameText;
            private set
            {
                mNameText = value;
                OnPropertyChanged(nameof(NameText));
            }
        }

        #region Finish Command Handlers
        protected override bool FinishCommandCanExecute()
        {
            return !string.IsNullOrWhiteSpace(NameText.DisplayName);
        }

        protected override void FinishCommandExecute()
        {
            // The data type is applied only to new fields; an existing field keeps its stored type
            // and its display text.
            if (IsNew)
            {
                mUdfToEdit.Item.DataType = SelectedDataType;
                // Display text is produced with the current UI culture, the same way the table
                // editor builds it when it loads existing fields.
                mUdfToEdit.DataType = TypeDescriptor.GetConverter(typeof(UserDefinedFieldDataTypes)).ConvertToString(null, System.Globalization.CultureInfo.CurrentUICulture, mSelectedDataType);
            }

            // Written into the item before validation because the validator inspects the item
            // itself.
            mUdfToEdit.Item.NameText = mNameText.GetResult();

            List<ValidationError> validationErrors;
            using (DbConnection conn = ToolControlDatabase.DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                validationErrors = WcfUserDefinedFieldValidator.Validate(mUdfToEdit.Item, conn, true, mExistingItems);
            }

            // Throwing here skips both the base finish step and the callback.
            if (validationErrors.Count > 0)
                throw new ToolControlValidationException(ConditionLocations.DataValidationWindow, validationErrors);

            base.FinishCommandExecute();
            mCallback?.Invoke(mUdfToEdit);
        }
        #endregion

        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            // Null tells the callback that nothing changed; the table editor returns early on it.
            mCallback?.Invoke(null);
        }
    }
}
