/*
 * Collects a name from the user accepting the licence and, on finish, writes a JSON record to a
 * caller-supplied path holding that name, the current UTC time and the user's domain name. The
 * finish command is enabled only once the name passes a minimum length check, and cancel hands
 * control back through a caller-supplied callback. EulaDocument is the record that gets
 * serialized.
 */
using ToolControlSystem;
using ToolControlSystem.Enums;
using Newtonsoft.Json;
using System;
using System.IO;

namespace ToolControlGUI.Shared
{
    public class EulaDialogOverlayVM : AbstractStandardDeviceOverlayVM
    {
        /// <summary>
        /// Target file for the acceptance record; when it is null or empty, finishing writes
        /// nothing and the base finish step is not run either.
        /// </summary>
        private readonly string mPath;
        /// <summary>
        /// Invoked on cancel without a null check, so a caller must supply it.
        /// </summary>
        private readonly Action mCancelCallback;
        private string mNameText;

        public EulaDialogOverlayVM(IDisplayManagerInfo info, string path, Action cancelCallback) : base(string.Empty, info, HelpMenuKey.HelpMenu)
        {
            mPath = path;
            mCancelCallback = cancelCallback;

            YesText = ToolControlSystem.LocalizedText.GUIStrings.IAccept;
            NoText = ToolControlSystem.LocalizedText.GUIStrings.Cancel;

            NameTextFocused = true;
        }

        public string EulaText { get; private set; }
        public string YesText { get; }
        public string NoText { get; }

        public string NameText
        {
            set
            {
                if (mNameText != value)
                {
                    mNameText = value;
                    OnPropertyChanged(nameof(NameText));
                }
            }
            get
            {
                return mNameText;
            }
        }
        public bool NameTextFocused { get; }

        protected override bool FinishCommandCanExecute()
        {
            // Requires at least two characters and not all whitespace; "A" and "  " fail, while "
            // A" passes because its length of two includes the space.
            return !string.IsNullOrWhiteSpace(NameText) && NameText.Length >= 2;
        }

        protected override void FinishCommandExecute()
        {
            if (!string.IsNullOrEmpty(mPath))
            {
                ExceptionHelper.ExceptionDisplayHandlerMessageBox(ConditionLocations.EulaDialogOverlayVM_AcceptButton, () =>
                {
                    var domainName = "";
                    // If reading the domain name throws, the localized error text is stored in its
                    // place so the record is still written.
                    try { domainName = System.Environment.UserDomainName; } catch { domainName = ToolControlSystem.LocalizedText.GUIStrings.Error; }
                    var doc = new EulaDocument(NameText, System.DateTime.UtcNow, domainName);
                    // Overwrites any existing file; the base finish step runs only after the write
                    // returns, so an exception from the write skips it.
                    File.WriteAllText(mPath, JsonConvert.SerializeObject(doc));
                    base.FinishCommandExecute();
                });
            }
        }

        protected override void CancelCommandExecute() => mCancelCallback.Invoke();
    }

    /// <summary>
    /// Json.NET writes the three public getters as the record's fields; the private setters keep
    /// the values fixed after construction.
    /// </summary>
    public class EulaDocument
    {
        public EulaDocument(string acceptorName, DateTime acceptanceDate, string domainName)
        {
            AcceptorName = acceptorName;
            AcceptanceDate = acceptanceDate;
            DomainName = domainName;
        }

        public string AcceptorName { get; private set; }
        public DateTime AcceptanceDate { get; private set; }
        public string DomainName { get; private set; }
    }
}
