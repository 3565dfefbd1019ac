/*
 * Toggleable filter options that register a predicate with an IFilterManager under a fixed key, or
 * remove it from the manager. Each candidate has two commands. Modify flips IsActive and then adds
 * or removes FilterDelegate to match the new state. Clear only turns an active filter off.
 * Subclasses supply the key, caption, colour, image resource key and predicate. The alerts filter
 * keeps only ToolDisplay items whose status is alerted.
 */
using System.Windows.Input;
using System.Windows.Media;
using Common;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.Filters
{
    /// <summary>
    /// This is a "business" in that it defines and executes actions that changes the state of the object, but its execution logic is abstract wrt to which property is filtered.
    /// </summary>
    public abstract class AbstractFilterCandidate : NotifyPropertyChangedBase
    {
        #region Members and Getters (And Setters)
        protected bool mIsActive;
        protected readonly FilterKeys mKey;
        /// <summary>
        /// The predicate handed to the manager while the filter is active; subclasses decide which
        /// items pass.
        /// </summary>
        protected abstract bool FilterDelegate(object item);

        #region From Constructor
        public string Caption { get; }
        private ImageSource mDisplayImage;
        private string mImagePath;
        #endregion

        protected IFilterManager mBoss;

        #endregion

        #region From Constructor

        public bool IsActive
        {
            get { return mIsActive; }
            set
            {
                // Listeners are notified only on a real change, so setting the same value twice
                // raises no event.
                if (mIsActive != value)
                {
                    mIsActive = value;
                    OnPropertyChanged(nameof(IsActive));
                }
            }
        }

        public ICommand ModifyCommand { get; }

        public ICommand ClearCommand { get; }

        public ImageSource DisplayImage
        {
            get
            {
                // The image is looked up once, on first access, with mImagePath as the application
                // resource key, and then cached; WPF's FindResource throws if the key is missing.
                if (mDisplayImage == null)
                {
                    mDisplayImage = (ImageSource)System.Windows.Application.Current.FindResource(mImagePath);
                }
                return mDisplayImage;
            }
        }

        public Brush BackgroundColor { get; }
        #endregion

        protected AbstractFilterCandidate(IFilterManager boss, IDisplayManagerInfo info, FilterKeys key, string caption, Brush color, string imagePath, bool activate = false)
        {
            mImagePath = imagePath;
            BackgroundColor = color;
            Caption = caption;
            mKey = key;
            mBoss = boss;

            ModifyCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.FilterModifyCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => ModifyCommandExecute()
            };

            ClearCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.FilterClearCommand, HandlerType.DisplayOverlay_Background)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => ClearCommandExecute()
            };

            // mIsActive starts false, so this single toggle leaves the candidate active with its
            // predicate already registered.
            if (activate)
                ModifyCommandExecute();
        }

        protected virtual void ModifyCommandExecute()
        {
            // The flag is flipped first and the manager call is chosen from the new value, which
            // keeps IsActive and the manager's filter set in step.
            IsActive = !mIsActive;

            if (IsActive)
                mBoss.AddFilter(mKey, FilterDelegate);
            else
                mBoss.RemoveFilter(mKey);
        }

        protected virtual void ClearCommandExecute()
        {
            // Clearing an inactive filter does nothing, so RemoveFilter is only called for a key
            // that this candidate registered.
            if (IsActive)
            {
                IsActive = false;
                mBoss.RemoveFilter(mKey);
            }
        }
    }

    public class ToolDisplayAlertsFilter : AbstractFilterCandidate
    {
        public ToolDisplayAlertsFilter(IFilterManager boss, IDisplayManagerInfo info, bool activated)
            : base(boss, info, FilterKeys.Alert, GUIStrings.Alerts, Brushes.White, "Alert_Image", activated)
        {
        }

        protected override bool FilterDelegate(object item)
        {
            // Null or non-ToolDisplay items give a null result, which the comparison with true
            // turns into false.
            return (item as ToolControlDatabase.DisplayClasses.ToolDisplay)?.IsStatusAlerted == true;
        }
    }
}
