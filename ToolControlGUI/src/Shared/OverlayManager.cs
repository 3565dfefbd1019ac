using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;

using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// The overlay stack of one program window. Every OverlayRequestEvent (what Launch publishes)
    /// puts its overlay on top and activates it; an overlay that finishes is taken off again.
    /// OverlayManagerView shows the stack, the last overlay on top. The stack changes on the UI
    /// thread only; its questions (IsChanged, ...) may be asked from any thread.
    /// </summary>
    public class OverlayManager : IDisposable
    {
        private readonly IEventAggregator mEventManager;

        public OverlayManager(IEventAggregator eventManager, GuiTypes guiType)
        {
            mEventManager = eventManager;
            this.GuiType = guiType;
            mEventManager.GetEvent<OverlayRequestEvent>().Subscribe(this.OnOverlayRequest, ThreadOption.UIThread, true);
        }

        public GuiTypes GuiType { get; }

        /// <summary>
        /// The overlays showing, the bottom one first.
        /// </summary>
        public ObservableCollection<AbstractOverlayVM> Overlays { get; } = new ObservableCollection<AbstractOverlayVM>();

        /// <summary>
        /// True when any overlay showing holds unsaved edits.
        /// </summary>
        public bool IsChanged => this.GetChangedOverlays().Count > 0;

        /// <summary>
        /// The overlays showing that hold unsaved edits, the top one first.
        /// </summary>
        public List<AbstractOverlayVM> GetChangedOverlays()
        {
            lock (this.Overlays)
            {
                return this.Overlays.Reverse().Where(o => o.IsChanged).ToList();
            }
        }

        /// <summary>
        /// Whether an overlay other than the ignored one is showing.
        /// </summary>
        public bool IsOverlayShowing(AbstractOverlayVM ignoredOverlay = null)
        {
            lock (this.Overlays)
            {
                return this.Overlays.Any(o => o != ignoredOverlay);
            }
        }

        /// <summary>
        /// Closes every overlay showing, the top one first, as the given finish type (e.g. Logout).
        /// </summary>
        public void ClearAllOverlays(OverlayFinishTypes finishType)
        {
            List<AbstractOverlayVM> overlays;
            lock (this.Overlays)
            {
                overlays = this.Overlays.Reverse().ToList();
            }
            overlays.ForEach(o => o.HardCancel(finishType));
        }

        public void Dispose()
        {
            mEventManager.GetEvent<OverlayRequestEvent>().Unsubscribe(this.OnOverlayRequest);
        }

        private void OnOverlayRequest(AbstractOverlayVM overlay)
        {
            lock (this.Overlays)
            {
                if (overlay == null || this.Overlays.Contains(overlay))
                {
                    return;
                }
                overlay.Finished += this.OnOverlayFinished;
                // One that finished before it could be shown (e.g. cancelled at once) is not shown.
                if (overlay.IsFinished)
                {
                    overlay.Finished -= this.OnOverlayFinished;
                    return;
                }
                this.Overlays.Add(overlay);
            }
            overlay.Activate();
        }

        private void OnOverlayFinished(AbstractOverlayVM overlay)
        {
            overlay.Finished -= this.OnOverlayFinished;
            ThreadHelper.LaunchOnUIThreadWithExceptionLoggingAsync(() =>
            {
                lock (this.Overlays)
                {
                    this.Overlays.Remove(overlay);
                }
            });
        }
    }
}
