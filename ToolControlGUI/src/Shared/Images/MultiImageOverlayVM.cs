using System.Collections.Generic;

namespace ToolControlGUI.Shared.Images
{
    /// <summary>
    /// Overlay that shows several image overlays side by side (MultiImageView) under one set of
    /// instructions and buttons.
    /// </summary>
    public abstract class MultiImageOverlayVM : AbstractStandardDeviceOverlayVM
    {
        protected readonly IDisplayManagerInfo mInfo;

        protected MultiImageOverlayVM(List<AbstractImageOverlayVM> attachments, IDisplayManagerInfo info, string userInstructions = "")
            : base(userInstructions, info)
        {
            mInfo = info;
            this.BindableAttachments = attachments;
        }

        public List<AbstractImageOverlayVM> BindableAttachments { get; }
    }
}
