/*
 * Chooses which mass-edit view model runs a hot-link edit request, based on its EditType. The
 * request, the display info and the local device id are passed unchanged to that view model's
 * constructor.
 */
using System;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools
{
    public static class MassToolEditFactory
    {
        /// <summary>
        /// Maps a hot-link edit type to the view model that runs it. JumpLink, TransferCustody and
        /// UpdateToolQuantity are known types that are deliberately not supported by this factory.
        /// </summary>
        public static AbstractMassToolEditVM GetMassToolEditUpdater(HotLinkEditInfo editRequest, IDisplayManagerInfo info, int localDeviceId = -1)
        {
            // Each supported case returns a new instance, so no view model state is shared between
            // requests.
            switch (editRequest.EditType)
            {
                case HotLinkMenuGroupTypes.Scrap:
                    return new MassToolScrapVM(editRequest, info, localDeviceId);
                case HotLinkMenuGroupTypes.ClearStatus:
                    return new MassToolStatusUpdateVM(editRequest, info, localDeviceId);
                case HotLinkMenuGroupTypes.DeliverTo:
                    return new MassToolDeliveryVM(editRequest, info, localDeviceId);
                case HotLinkMenuGroupTypes.CompleteProcess:
                    return new MassCompleteProcessVM(editRequest, info, localDeviceId);
                case HotLinkMenuGroupTypes.TransferHomeLocation:
                    return new MassMoveHomeLocationVM(editRequest, info, localDeviceId);
                case HotLinkMenuGroupTypes.PrintTag:
                    return new MassToolPrintTagsVM(editRequest, info, localDeviceId);
                case HotLinkMenuGroupTypes.JumpLink:
                case HotLinkMenuGroupTypes.TransferCustody:
                case HotLinkMenuGroupTypes.UpdateToolQuantity:
                    // The exception message is the enum name, which lets the caller tell which
                    // edit type was refused.
                    throw new NotSupportedException(editRequest.EditType.ToString());
                default:
                    // Any EditType value not named above throws NotImplementedException instead,
                    // which keeps unhandled values apart from the three unsupported ones.
                    throw new NotImplementedException(editRequest.EditType.ToString());
            }
        }
    }
}
