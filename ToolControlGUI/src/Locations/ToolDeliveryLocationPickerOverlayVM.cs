/*
 * Offers a tool kiosk location tree for picking a delivery destination. Access is gated by the
 * kiosk delivery permission. Only ToolCribSub nodes that also pass the base checks can be
 * selected.
 */
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Locations
{
   public class ToolDeliveryLocationPickerOverlayVM : LocationTreePickerOverlayVM
   {
      public ToolDeliveryLocationPickerOverlayVM(
         IDisplayManagerInfo info,
         string userPrompt,
         int? initialSelectedId,
         System.Action<LocationTreeDisplay> callback)
         : base(
              info,
              db => db.GetOrgLocationTreeForToolKiosk(),
              Permissions.KioskDeliveryDestination_Access,
              userPrompt,
              initialSelectedId,
              callback)
      { }

      /// <summary>
      /// The type is compared exactly, so any other location type fails here even if the base
      /// accepts it.
      /// </summary>
      protected override bool IsNodeValid(LocationTreeNode node)
      {
         return base.IsNodeValid(node)
            && node.Location.LocationType == LocationTypes.ToolCribSub;
      }
   }
}
