using System;
using System.Windows.Input;

using Common;
using Common.Timers;

using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Base of every overlay: a view model that opens itself. Launch hands it to the OverlayManager
    /// of its IDisplayManagerInfo (through OverlayRequestEvent), which shows it on top of the others
    /// and calls Activate; OnFinished takes it off again and runs the finish callback once. The view
    /// is found through the DataTemplate for the overlay's type.
    /// </summary>
    public abstract class AbstractOverlayVM : NotifyPropertyChangedBase
    {
        private readonly object mFinishLock = new object();
        private readonly int mInactivityTimeoutSecs;
        private Action<OverlayFinishTypes> mOnFinishedCallback;
        private OneShotTimer mInactivityTimer;
        private bool mFinished;

        /// <summary>
        /// For overlays that are published through OverlayRequestEvent by their creator and need no
        /// display manager of their own.
        /// </summary>
        protected AbstractOverlayVM()
        {
            this.ResetInactivityTimerCommand = new SimpleCommand { ExecuteDelegate = x => this.ResetInactivityTimer() };
        }

        /// <summary>
        /// An inactivity timeout of 0 never times out; otherwise the overlay calls
        /// OnInactivityTimerExpired after that many seconds without ResetInactivityTimerCommand.
        /// </summary>
        protected AbstractOverlayVM(IDisplayManagerInfo info, int inactivityTimeoutSecs = 0, Action<OverlayFinishTypes> onFinishedCallback = null)
            : this()
        {
            this.Info = info;
            mInactivityTimeoutSecs = inactivityTimeoutSecs;
            mOnFinishedCallback = onFinishedCallback;
        }

        protected AbstractOverlayVM(IDisplayManagerInfo info, Action<OverlayFinishTypes> onFinishedCallback)
            : this(info, 0, onFinishedCallback)
        {
        }

        /// <summary>
        /// The overlays that take this form offer no help entry (they pass HelpMenuKey.Undefined);
        /// help is offered by AbstractStandardDeviceOverlayVM.
        /// </summary>
        protected AbstractOverlayVM(IDisplayManagerInfo info, HelpMenuKey helpMenuKey)
            : this(info)
        {
        }

        protected IDisplayManagerInfo Info { get; }

        /// <summary>
        /// How the overlay ended; handed to the finish callback. Accepted unless set otherwise.
        /// </summary>
        protected OverlayFinishTypes FinishType { get; set; } = OverlayFinishTypes.Accepted;

        /// <summary>
        /// Views call this on any touch or key press inside the overlay.
        /// </summary>
        public ICommand ResetInactivityTimerCommand { get; }

        /// <summary>
        /// Whether the overlay holds edits that leaving it would lose.
        /// </summary>
        public virtual bool IsChanged { get; set; }

        /// <summary>
        /// Whether SaveChanges and ClearChanges can settle the overlay's edits for the user when a
        /// hot link leaves it.
        /// </summary>
        public virtual bool SupportsSaveClearChanges => false;

        /// <summary>
        /// Returns false when the edits could not be saved.
        /// </summary>
        public virtual bool SaveChanges() => false;

        public virtual void ClearChanges()
        {
        }

        /// <summary>
        /// When true, clicks outside the overlay reach the screen below it.
        /// </summary>
        public virtual bool AllowClickThrough { get; }

        /// <summary>
        /// Space the overlay manager leaves around the overlay.
        /// </summary>
        public virtual int Padding { get; }

        public bool IsFinished
        {
            get { lock (mFinishLock) { return mFinished; } }
        }

        /// <summary>
        /// Raised once, when the overlay finishes, for the overlay manager that shows it.
        /// </summary>
        internal event Action<AbstractOverlayVM> Finished;

        /// <summary>
        /// Shows the overlay on top of the others on the display manager's overlay manager.
        /// </summary>
        public virtual void Launch()
        {
            this.Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(this);
        }

        /// <summary>
        /// Called by the overlay manager once, on the UI thread, when the overlay is shown.
        /// </summary>
        public virtual void Activate()
        {
            if (mInactivityTimeoutSecs > 0)
            {
                lock (mFinishLock)
                {
                    if (!mFinished && mInactivityTimer == null)
                    {
                        mInactivityTimer = new OneShotTimer(this.OnInactivityTimer, mInactivityTimeoutSecs * 1000);
                        mInactivityTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Closes the overlay from outside, as the given finish type, whatever it shows.
        /// </summary>
        public void HardCancel(OverlayFinishTypes finishType = OverlayFinishTypes.ForceCancel)
        {
            Log.Write($"{this.GetType().Name} {finishType}");
            this.FinishType = finishType;
            this.OnFinished();
        }

        /// <summary>
        /// Takes the overlay off its manager and runs the finish callback. Only the first call does
        /// anything, so a timeout and a click arriving together close it once.
        /// </summary>
        protected virtual void OnFinished()
        {
            Action<OverlayFinishTypes> callback;
            lock (mFinishLock)
            {
                if (mFinished)
                {
                    return;
                }
                mFinished = true;
                mInactivityTimer?.Dispose();
                mInactivityTimer = null;
                callback = mOnFinishedCallback;
                mOnFinishedCallback = null;
            }
            this.Finished?.Invoke(this);
            this.OnFinishedCallbackInvoke(callback);
        }

        /// <summary>
        /// Runs the callback given to the constructor; overlays with a callback of another form
        /// run theirs instead.
        /// </summary>
        protected virtual void OnFinishedCallbackInvoke(Action<OverlayFinishTypes> onFinishedCallback)
        {
            onFinishedCallback?.Invoke(this.FinishType);
        }

        /// <summary>
        /// The overlay closes as timed out unless a subclass answers otherwise.
        /// </summary>
        protected virtual void OnInactivityTimerExpired()
        {
            Log.Write($"Inactivity timeout {this.GetType().Name}");
            this.FinishType = OverlayFinishTypes.InactivityTimeOut;
            this.OnFinished();
        }

        private void ResetInactivityTimer()
        {
            lock (mFinishLock)
            {
                mInactivityTimer?.Start();
            }
        }

        private void OnInactivityTimer()
        {
            if (!this.IsFinished)
            {
                this.OnInactivityTimerExpired();
            }
        }
    }
}
