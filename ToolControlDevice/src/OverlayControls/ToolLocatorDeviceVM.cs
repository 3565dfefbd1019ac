/*
 * Ties the tool locator overlay to the physical drawer. On activation it subscribes to drawer open
 * and close changes and to tool-detection processing completion. Depending on whether it is set to
 * cancel on drawer close, a drawer change cancels the overlay and a processing-complete event
 * closes it. OnFinished removes both subscriptions before the base closes the overlay.
 */
using ToolControlDevice.Hardware.DrawerState;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlSystem.Wcf;
using static ToolControlDevice.Hardware.Toolbox.ToolDetectionMonitor;
using System.Collections.Generic;
using ToolControlSystem.Interfaces;
using static ToolControlDevice.Events;

namespace ToolControlDevice.OverlayControls
{
    public class ToolLocatorDeviceVM : ToolLocatorVM
    {
        #region Fields

        private IDrawerStateChangeEventProvider mDrawerChangeProvider;

        private IDeviceInfo mInfo;

        /// <summary>
        /// Chooses which drawer transition cancels: true means closing, false means opening. The
        /// constructor always overwrites this initializer.
        /// </summary>
        private readonly bool mCancelOnDrawerClosed = true;
        #endregion

        #region Constructor

        public ToolLocatorDeviceVM(IDrawerStateChangeEventProvider drawerChangeProvider,
            IEnumerable<WcfRoi> rois,
            int drawerNumber,
            string serialNumber,
            string userMessage,
            IDeviceInfo info,
            bool cancelOnDrawerClosed = true,
            List<IGenericUserFunction> specialFunctions = null,
            System.Action cancelCallback = null)
            : base(info, rois, drawerNumber, serialNumber, userMessage, false, true, specialFunctions: specialFunctions, cancelCallback: cancelCallback)
        {
            mDrawerChangeProvider = drawerChangeProvider;
            mCancelOnDrawerClosed = cancelOnDrawerClosed;
            mInfo = info;
        }

        #endregion

        #region Methods

        public override void Activate()
        {
            base.Activate();
            mDrawerChangeProvider.DrawerStateChangedEvent += OnDrawerStateChangedEvent;
            // When mInfo is null, only the drawer subscription is made.
            mInfo?.EventManager.GetEvent<ToolDetectionDataProcessingCompleteEvent>().Subscribe(OnToolDetectionDataProcessingComplete, true);
        }

        private void OnToolDetectionDataProcessingComplete(ToolBoxDrawerProcessingCompleteEventData data)
        {
            // This closes on processing of the other kind than the configured trigger: pre-close
            // data when cancelOnDrawerClosed is true (a confirm while the drawer is open shows a
            // new locator), and post-close data otherwise.
            if(mCancelOnDrawerClosed != data.IsPostDrawerClose)
            {
                OnFinished();
            }
        }

        private void OnDrawerStateChangedEvent(DrawerStateChangeData drawerStateChangeData)
        {
            //If not cancel when open and drawer opened, or cancel when close and drawer closed
            if (mCancelOnDrawerClosed != drawerStateChangeData.IsOpen)
            {
                // Calls the base cancel directly, skipping any override of CancelCommandExecute.
                base.CancelCommandExecute();
            }
        }

        #endregion

        #region AbstractOverlayVM Overrides

        protected override void OnFinished()
        {
            // Nulling the provider makes repeated calls skip the unsubscriptions. The
            // detection-event unsubscription sits in the same guard, so it also runs only once.
            if (mDrawerChangeProvider != null)
            {
                mDrawerChangeProvider.DrawerStateChangedEvent -= OnDrawerStateChangedEvent;
                mDrawerChangeProvider = null;

                mInfo?.EventManager.GetEvent<ToolDetectionDataProcessingCompleteEvent>().Unsubscribe(OnToolDetectionDataProcessingComplete);
            }

            base.OnFinished();
        }

        #endregion

    }
}
