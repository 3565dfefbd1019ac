/*
 * View model for a language-choice overlay that lists every value of the Languages enum and
 * applies a new choice to the GUI culture as soon as it is set. Each set raises change
 * notifications for both the selection and the prompt.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.SetupWizard
{
    public class LanguageSelectVM : AbstractOverlayVM
    {
        public string UserPrompt => GUIStrings.LanguageSelectPrompt;

        /// <summary>
        /// Assigns the field directly rather than through the setter, so the initial selection
        /// changes no culture and raises no notifications.
        /// </summary>
        public LanguageSelectVM( Languages initialSelection )
        {
            mSelectedLanguage = initialSelection;
            AvailableLanguages = Enum.GetValues(typeof(Languages)).Cast<Languages>();
        }

        public Languages SelectedLanguage
        {
            get
            {
                return mSelectedLanguage;
            }
            set
            {
                // The culture switch runs only for a different value and is marshalled to the
                // application's UI dispatcher with Invoke, so the caller waits until it is done.
                if ( mSelectedLanguage != value )
                {
                    mSelectedLanguage = value;

                    // When the language is selected, put it into effect in the GUI immediately.
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        CultureManager.SetGuiCulture(this.mSelectedLanguage);
                    }));
                }

                // Both notifications are raised even when the value did not change; UserPrompt is
                // included so bindings read the prompt text again after the culture switch.
                this.OnPropertyChanged(nameof(SelectedLanguage));
                this.OnPropertyChanged(nameof(UserPrompt));
            }
        }
        private Languages mSelectedLanguage;

        public IEnumerable<Languages> AvailableLanguages { get; }
    }
}
