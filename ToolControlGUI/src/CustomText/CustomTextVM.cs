/*
 * View model for one custom text that is either a single string or a set of nine language strings.
 * The constructor copies a WcfCustomText into bindable properties. EditCommand opens a
 * CustomTextOverlayVM over this same instance. GetResult builds a new WcfCustomText from the
 * current state, choosing the single-string or per-language form according to Localized. Every
 * property setter raises PropertyChanged so that bound controls refresh.
 */
using Common;
using System.Windows.Controls;
using ToolControlGUI.Shared;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.CustomText
{
    public class CustomTextVM : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Kept so that EditCommandExecute can pass it to the overlay it creates.
        /// </summary>
        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// Copied into every result of GetResult, so an edited text keeps the Id of the text it was
        /// loaded from.
        /// </summary>
        private readonly int mId;

        /// <summary>
        /// MaximumLength and AllowNewLines are only stored and exposed here; nothing in this class
        /// applies them to the text.
        /// </summary>
        public CustomTextVM(WcfCustomText customText, string fieldTitle, IDisplayManagerInfo info, bool isNew = false, int maximumLength = 255, bool allowNewLines = false)
        {
            AllowNewLines = allowNewLines;
            this.mInfo = info;
            this.FieldName = fieldTitle;
            IsNew = isNew;
            // The backing fields are set directly so that the Localized setter's copy into the
            // language fields does not run while loading. The language values are taken from the
            // source unchanged.
            mLocalized = customText.Localized;
            mDisplayName = customText.ToString();
            mId = customText.Id;
            DE = customText.de;
            EN = customText.en;
            ES = customText.es;
            FR = customText.fr;
            IT = customText.it;
            JA = customText.ja;
            KO = customText.ko;
            PT = customText.pt;
            ZH = customText.zh;
            EditCommand = new AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.CustomField_Edit, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x =>
                {
                    EditCommandExecute();
                }
            };
            IsNew = isNew;
            this.MaximumLength = maximumLength;
        }

        public string FieldName { get; }
        public int MaximumLength { get; }
        /// <summary>
        /// Whether the text may hold line breaks.
        /// </summary>
        public bool AllowNewLines { get; }

        private bool mIsNew;
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool IsNew
        {
            get
            {
                return this.mIsNew;
            }
            set
            {
                if (this.mIsNew != value)
                {
                    this.mIsNew = value;
                    this.OnPropertyChanged(nameof(IsNew));
                }
            }
        }

        private bool mLocalized;
        /// <summary>
        /// Turning this on fills all nine languages with the current DisplayName and overwrites any
        /// earlier translations. Turning it off leaves them as they were, and GetResult then
        /// ignores them. Setting the same value again does nothing.
        /// </summary>
        public bool Localized
        {
            get
            {
                return this.mLocalized;
            }
            set
            {
                if (this.mLocalized != value)
                {
                    this.mLocalized = value;
                    if (value)
                    {
                        DE = DisplayName;
                        EN = DisplayName;
                        ES = DisplayName;
                        FR = DisplayName;
                        IT = DisplayName;
                        JA = DisplayName;
                        KO = DisplayName;
                        PT = DisplayName;
                        ZH = DisplayName;
                    }
                    this.OnPropertyChanged(nameof(Localized));
                }
            }
        }

        private string mDisplayName;
        /// <summary>
        /// Unlike IsNew and Localized, this setter raises PropertyChanged even when the value is
        /// unchanged.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return mDisplayName;
            }
            set
            {
                mDisplayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        private string mEN;
        public string EN
        {
            get
            {
                return mEN;
            }
            set
            {
                mEN = value;
                OnPropertyChanged(nameof(EN));
            }
        }
        private string mFR;
        public string FR
        {
            get
            {
                return mFR;
            }
            set
            {
                mFR = value;
                OnPropertyChanged(nameof(FR));
            }
        }

        private string mDE;
        public string DE
        {
            get
            {
                return mDE;
            }
            set
            {
                mDE = value;
                OnPropertyChanged(nameof(DE));
            }
        }

        private string mIT;
        public string IT
        {
            get
            {
                return mIT;
            }
            set
            {
                mIT = value;
                OnPropertyChanged(nameof(IT));
            }
        }

        private string mPT;
        public string PT
        {
            get
            {
                return mPT;
            }
            set
            {
                mPT = value;
                OnPropertyChanged(nameof(PT));
            }
        }
        private string mES;
        public string ES
        {
            get
            {
                return mES;
            }
            set
            {
                mES = value;
                OnPropertyChanged(nameof(ES));
            }
        }

        private string mJA;
        public string JA
        {
            get
            {
                return mJA;
            }
            set
            {
                mJA = value;
                OnPropertyChanged(nameof(JA));
            }
        }

        private string mKO;
        public string KO
        {
            get
            {
                return mKO;
            }
            set
            {
                mKO = value;
                OnPropertyChanged(nameof(KO));
            }
        }

        private string mZH;
        public string ZH
        {
            get
            {
                return mZH;
            }
            set
            {
                mZH = value;
                OnPropertyChanged(nameof(ZH));
            }
        }

        /// <summary>
        /// Returns a new object on every call. Example: with Localized false and DisplayName
        /// "Drill", the result carries only mId and "Drill" through the two-argument constructor,
        /// whatever the language fields hold. With Localized true, DisplayName is dropped and the
        /// nine language properties are copied, with Localized set.
        /// </summary>
        public WcfCustomText GetResult()
        {
            if (!Localized)
            {
                return new WcfCustomText(mId, DisplayName);
            }
            else
            {
                return new WcfCustomText()
                {
                    Id = mId,
                    Localized = true,
                    de = DE,
                    en = EN,
                    es = ES,
                    fr = FR,
                    it = IT,
                    ja = JA,
                    ko = KO,
                    pt = PT,
                    zh = ZH
                };
            }
        }

        public System.Windows.Input.ICommand EditCommand { get; }

        /// <summary>
        /// The overlay receives this instance, not a copy, so edits bound through it land directly
        /// in these properties.
        /// </summary>
        private void EditCommandExecute()
        {
            var overlay = new CustomTextOverlayVM(mInfo, this);
            overlay.Launch();
        }
    }
}
