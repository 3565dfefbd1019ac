/*
 * Builds a view model for a standalone message overlay. It passes fixed defaults to the base
 * overlay: an undefined help key and false. It also wraps a plain callback into the base's finish
 * callback, ignoring how the overlay finished. Static helpers create and launch an overlay, and
 * one blocks the caller until that callback fires.
 */
using System.Threading;

using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Message Overlay View Model, used for stand alone messages
    /// </summary>
    public class MessageOverlayVM : AbstractStandardDeviceOverlayVM
    {
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="messageText"></param>
        /// <param name="info"></param>
        /// <param name="callback"></param>
        /// <param name="displayTimeoutSecs"></param>
        /// <param name="speakMessage"></param>
        /// <param name="iconType">The icon shown beside the text; none when null.</param>
        public MessageOverlayVM(
            string messageText
          , IDisplayManagerInfo info
          , System.Action callback = null
          , int displayTimeoutSecs = 0
          , bool speakMessage = false
          , IconType? iconType = null)
            : base(
                  messageText
                , info
                , HelpMenuKey.Undefined
                , false
                , displayTimeoutSecs
                , speakMessage
                , new System.Action<OverlayFinishTypes>(x =>
                {
                    // The finish type is discarded, and a null callback is simply skipped.
                    callback?.Invoke();
                }))
        {
            this.Icon = iconType;
        }

        public IconType? Icon { get; }

        /// <summary>
        /// The finish command is enabled unconditionally.
        /// </summary>
        protected override bool FinishCommandCanExecute()
        {
            return true;
        }

        private static MessageOverlayVM LaunchInOverlay(
            IDisplayManagerInfo info
          , string messageText
          , System.Action callback)
        {
            var vm = new MessageOverlayVM(messageText, info, callback);
            vm.Launch();
            return vm;
        }

        public static void LaunchInOvelayAndWait(
            IDisplayManagerInfo info
          , string messageText)
        {
            // The event starts unsignaled, so the wait below blocks until the finish callback sets
            // it.
            using (AutoResetEvent resetEvent = new AutoResetEvent(false))
            {
                LaunchInOverlay(info, messageText, new System.Action(() =>
                {
                    resetEvent.Set();
                }));
                // Waits with no timeout; the event is disposed only after this returns.
                resetEvent.WaitOne();
            }
        }
    }
}
