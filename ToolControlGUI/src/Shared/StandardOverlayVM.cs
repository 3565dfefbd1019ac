/*
 * Hosts an IStandardOverlayContent inside a standard overlay and lets the content decide whether
 * finish and cancel are available and whether they go ahead. Finish or cancel reaches the base
 * only when the content's request returns true. The constructor subscribes to UpdateInfoRequested
 * so the content can refresh TestInfo with a new id and timestamp. On finish the overlay
 * unsubscribes, disposes the content, runs the base finish and then calls the callback.
 */
using System;

using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    public class StandardOverlayVM : AbstractStandardDeviceOverlayVM, IStandardOverlay<IStandardOverlayContent>
    {
        private readonly Action<object> mCallback;

        public StandardOverlayVM(
            IDisplayManagerInfo info,
            string userInstructions,
            IStandardOverlayContent contentVM,
            bool displaySystemInfo = false,
            HelpMenuKey helpMenuKey = HelpMenuKey.Undefined,
            bool supportsQr = false,
            int inactivityTimeoutSecs = 0,
            bool isHorizontallyMaximized=false,
            Action<object> callback = null)
            : base(userInstructions, info, helpMenuKey, supportsQr, inactivityTimeoutSecs)
        {
            this.ContentVM = contentVM;
            mCallback = callback;
            this.DisplayTestInfo = displaySystemInfo;
            this.TestInfo = info.IdAndTimeStamp();
            // contentVM is dereferenced here, so it must not be null. This subscription is removed
            // again in OnFinished.
            this.ContentVM.UpdateInfoRequested += OnContentVmRequestedUpdateInfo;
            this.IsHorizontallyMaximized = isHorizontallyMaximized;
        }

        private void OnContentVmRequestedUpdateInfo() => this.TestInfo = this.Info.IdAndTimeStamp();

        public IStandardOverlayContent ContentVM { get; }

        public bool IsHorizontallyMaximized { get; }

        protected override bool FinishCommandCanExecute() => this.ContentVM.CanFinish;

        protected override void FinishCommandExecute()
        {
            // A false result keeps the overlay open, so the content can veto closing.
            if (this.ContentVM.FinishRequest())
            {
                base.FinishCommandExecute();
            }
        }

        protected override bool CancelCommandCanExecute() => this.ContentVM.CanCancel;

        protected override void CancelCommandExecute()
        {
            if (this.ContentVM.CancelRequest())
            {
                base.CancelCommandExecute();
            }
        }

        protected override void OnFinished()
        {
            // Unsubscribing before disposal stops the disposed content from reaching this object
            // through the event.
            this.ContentVM.UpdateInfoRequested -= OnContentVmRequestedUpdateInfo;
            this.ContentVM.Dispose();
            base.OnFinished();
            // The callback always receives null, so it only signals that the overlay has closed.
            mCallback?.Invoke(null);
        }

        public bool DisplayTestInfo { get; }

        public string TestInfo { get; private set; }
    }
}
