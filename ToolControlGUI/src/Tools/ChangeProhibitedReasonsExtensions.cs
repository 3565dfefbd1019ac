/*
 * Turns each reason an item could not be changed into the localized text shown in the mass edit
 * prompt, next to the number of items that share that reason.
 */
using System;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools
{
    public static class ChangeProhibitedReasonsExtensions
    {
        /// <summary>
        /// Each of the thirteen enum values has its own case. AlreadyDeactivated is shown as no
        /// change, and CantDeactivateDevice is shown with the plain device label.
        /// </summary>
        public static string ToReasonString(this AbstractMassToolEditVM.ChangeProhibitedReasons reason)
        {
            switch (reason)
            {
                case AbstractMassToolEditVM.ChangeProhibitedReasons.AlreadyDeactivated: return GUIStrings.NoChange;
                case AbstractMassToolEditVM.ChangeProhibitedReasons.CantDeactivateDevice: return GUIStrings.Device;
                case AbstractMassToolEditVM.ChangeProhibitedReasons.CantDeactivateToolInPocket: return GUIStrings.ToolAssignedToPocket;
                case AbstractMassToolEditVM.ChangeProhibitedReasons.ItemNotFound: return GUIStrings.ItemNotFound;
                case AbstractMassToolEditVM.ChangeProhibitedReasons.ToolMustBelongToDevice: return GUIStrings.ToolsMustBelongToDeviceToEditMessage;
                case AbstractMassToolEditVM.ChangeProhibitedReasons.CantDeliverNonIssuedTool: return GUIStrings.CantDeliverNonIssuedTool;
                case AbstractMassToolEditVM.ChangeProhibitedReasons.CantMoveHomeLocationForKitTool: return GUIStrings.CantMoveHomeLocationForKitTool;
                case AbstractMassToolEditVM.ChangeProhibitedReasons.ToolMustBeIssuedBeforeMovingToAnotherDevice: return GUIStrings.ToolMustBeIssuedBeforeMovingToAnotherDevice;
                case AbstractMassToolEditVM.ChangeProhibitedReasons.CantMoveHomeLocationForDevice: return GUIStrings.CantMoveHomeLocationForDevice;
                case AbstractMassToolEditVM.ChangeProhibitedReasons.CantMoveHomeLocationToolInPocket: return GUIStrings.CantMoveHomeLocationToolInPocket;
                case AbstractMassToolEditVM.ChangeProhibitedReasons.CantCompleteToolNotInProcess: return GUIStrings.CantCompleteToolNotInProcess;
                case AbstractMassToolEditVM.ChangeProhibitedReasons.NoTagFound: return GUIStrings.NoTagFound;
                case AbstractMassToolEditVM.ChangeProhibitedReasons.TagTooLong: return GUIStrings.TagTooLong;
                // A reason added to the enum without a case here throws while the prompt is being
                // built.
                default: throw new NotImplementedException();
            }
        }
    }
}
