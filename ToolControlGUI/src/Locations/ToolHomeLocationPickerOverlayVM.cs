/*
 * Offers a location tree picker for a tool's home location. The tree starts at the given base
 * location or at the event log's root location id. Access needs the combined home-location search
 * permission flags, and only types that report IsValidToolHome can be selected.
 */
using ToolControlDatabase.Update;
using ToolControlOperations.EventLog;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Locations
{
   public class ToolHomeLocationPickerOverlayVM : LocationTreePickerOverlayVM
   {
      public ToolHomeLocationPickerOverlayVM(
         IDisplayManagerInfo info,
         int? initialSelectedId,
         System.Action<LocationTreeDisplay> callback,
         int? baseLocationId = null)
         : base(
              info,
              db => db.GetLocationTreeDisplay(baseLocationId ?? EventLog.ROOT_LOCATION_ID, false),
              Permissions.AdminLocations_HomeLocations_Search | Permissions.AdminData_HomeLocations_Search,
              GUIStrings.SelectHomeLocation,
              initialSelectedId,
              callback)
      {

      }

      protected override bool IsNodeValid(LocationTreeNode node)
      {
         return base.IsNodeValid(node)
            && node.Location.LocationType.IsValidToolHome();
      }
   }
}
