/*
 * Overlay view model that runs a hardware initializer and shows its progress. The constructor
 * subscribes to status updates, Activate starts the initializer, and each status string becomes
 * CurrentStatus for binding. When the result arrives, it shows the condition and details,
 * unsubscribes, finishes the overlay and only then hands the result to the caller's callback.
 */
using System;
using ToolControlGUI.Shared;
using ToolControlSystem;

namespace ToolControlDevice.OverlayControls
{
    using Hardware.Interfaces;

    public class HardwareInitializerOverlayVM : AbstractOverlayVM
    {
        public string MainTitle { get; }
        public string CurrentStatus
        {
            get
            {
                return mCurrentStatus;
            }
            set
            {
                mCurrentStatus = value;
                OnPropertyChanged("CurrentStatus");
            }
        }
        private string mCurrentStatus = string.Empty;

        Hardware.Interfaces.IHardwareInitializer mInitializer;

        Action<ConditionInfo> mCallback;

        public HardwareInitializerOverlayVM(IHardwareInitializer hwInitializer, 
                                     Action<ConditionInfo> callback,
                                     string title)
            : base()
        {
            MainTitle = title;
            mCallback = callback;
            mInitializer = hwInitializer;
            mInitializer.StatusUpdated += OnStatusUpdated;
        }

        public override void Activate()
        {
            mInitializer.Start(OnInitializerResult);
        }

        private void OnStatusUpdated(string status)
        {
            CurrentStatus = status;
        }

        /// <summary>
        /// Unsubscribing here keeps later status strings from replacing the final result text. The
        /// callback is optional and runs after OnFinished.
        /// </summary>
        private void OnInitializerResult(ConditionInfo result)
        {
            CurrentStatus = string.Format("{0}\n{1}", result.Condition, result.Details);

            if (mInitializer != null)
            {
                mInitializer.StatusUpdated -= OnStatusUpdated;
            }

            OnFinished();
            mCallback?.Invoke(result);
        }

        protected override void OnFinished()
        {
            base.OnFinished();
        }
    }
}
