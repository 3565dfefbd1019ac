/*
 * Builds an error overlay from a validation exception, a tool control exception, a condition, or
 * explicit title and tech text. The convenience constructors chain through the private one, which
 * uses the localized default title unless one is given and takes the tech info from
 * condition.DevInfo(), and that constructor feeds the full one. The overlay shows system info,
 * tech info and a list of error items, builds QR text from them, and invokes the callback after it
 * finishes. A flag swaps the cancel button for the advance button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

using ToolControlSystem;
using ToolControlSystem.Enums;

using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Shared
{
    public class ErrorMessageOverlayVM : AbstractStandardDeviceOverlayVM
    {
        private readonly Action mCallback;
        private readonly bool mUseAdvanceInsteadOfCancelIcon;

        public string SystemInfo { get; }
        public string TechInfo { get; }
        public List<ErrorItem> ErrorCollection { get; }

        /// <summary>
        /// Only this form fills ErrorCollection, with one ErrorItem per validation error; the other
        /// forms pass null.
        /// </summary>
        public ErrorMessageOverlayVM(ToolControlValidationException validationException, IDisplayManagerInfo info, Action callback = null, string titleOverride = null)
            : this(
            validationException.Condition,
            info,
            callback,
            validationException.ValidationErrors.Select(ve => new ErrorItem(ve)).ToList(),
            titleOverride)
        {
        }

        public ErrorMessageOverlayVM(ToolControlException toolControlException, IDisplayManagerInfo info, Action callback = null, string titleOverride = null)
            : this(
            toolControlException.Condition,
            info,
            callback,
            null,
            titleOverride)
        {
        }

        public ErrorMessageOverlayVM(ConditionInfo condition, IDisplayManagerInfo info, Action callback = null, string titleOverride = null)
            : this(
            condition,
            info,
            callback,
            null,
            titleOverride)
        {
        }

        private ErrorMessageOverlayVM(ConditionInfo condition, IDisplayManagerInfo info, Action callback, List<ErrorItem> errorDetailsList, string titleOverride = null)
            : this(
            titleOverride ?? LocalizedText.GUIStrings.Error,
            info,
            callback,
            condition.DevInfo(),
            errorDetailsList)
        {
        }

        public ErrorMessageOverlayVM(string title, IDisplayManagerInfo info, Action callback, string techInfo, List<ErrorItem> errorDetailsList, bool useAdvanceInsteadOfCancelIcon = false)
            : base(title, info, supportsQr: true)
        {
            mCallback = callback;
            this.SystemInfo = info.IdAndTimeStamp();
            this.TechInfo = techInfo;
            // A null list becomes empty, so GetQrString and bindings can enumerate without null
            // checks.
            this.ErrorCollection = errorDetailsList ?? new List<ErrorItem>();
            mUseAdvanceInsteadOfCancelIcon = useAdvanceInsteadOfCancelIcon;
        }

        /// <summary>
        /// The result is the tech info followed by one "code: text" line per error. No separator
        /// follows the tech info, so the first code is appended directly to it.
        /// </summary>
        protected override string GetQrString()
        {
            StringBuilder sb = new StringBuilder(this.TechInfo);
            foreach (ErrorItem ei in this.ErrorCollection)
            {
                sb.Append(ei.ErrorCode);
                sb.Append(": ");
                sb.AppendLine(ei.UserText);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Advance closes through the finish path rather than through cancel.
        /// </summary>
        protected override void AdvanceCommandExecute() => base.FinishCommandExecute();
        protected override bool AdvanceCommandCanExecute() => mUseAdvanceInsteadOfCancelIcon;
        /// <summary>
        /// With the flag set, only advance is available; without it, advance is disabled and cancel
        /// follows the base rule.
        /// </summary>
        protected override bool CancelCommandCanExecute() => !mUseAdvanceInsteadOfCancelIcon && base.CancelCommandCanExecute();

        protected override void OnFinished()
        {
            // The base finish runs before the callback, so the overlay is already finished when
            // the callback sees control.
            base.OnFinished();
            mCallback?.Invoke();
        }

        public class ErrorItem
        {
            public string UserText { get; }
            public string ErrorCode { get; }
            public ErrorItem(ValidationError ve)
            {
                // Converts the field and error type to text with their type converters, puts the
                // violation value in parentheses and adds any not-unique info. Non-empty details
                // go on a new line indented by three spaces.
                this.UserText = $"{TypeDescriptor.GetConverter(typeof(FieldTypes)).ConvertToString(ve.Field)} ({ve.ViolationValue}){ve.GetNotUniqueInfoString()}: {TypeDescriptor.GetConverter(typeof(ValidationErrorTypes)).ConvertToString(ve.Type)}{(String.IsNullOrEmpty(ve.Details) ? String.Empty : "\n\x20\x20\x20" + ve.Details)}";
                // The numeric field, numeric type and item id are combined with the enum names.
                // For example, field value 3, type value 7 and item 12 give "<Error> 3/7/12:
                // <field name>/<type name>".
                this.ErrorCode = $"{LocalizedText.GUIStrings.Error} {(Int32)ve.Field}/{(Int32)ve.Type}/{ve.ItemId}: {ve.Field}/{ve.Type}";
            }
        }
    }
}
