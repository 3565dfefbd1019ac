/*
 * Offers a location tree picker for choosing the parent of a tool crib sub-location. The base
 * loads the tree from a database query built from the location id. That query gets !isNewSubLoc as
 * its second argument. Node validity is narrowed to the parent types that ToolCribSub accepts.
 */
using ToolControlDatabase.Update;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Locations
{
   public class ToolCribSubHomeLocationChangePickerOverlayVM : LocationTreePickerOverlayVM
   {
      public ToolCribSubHomeLocationChangePickerOverlayVM(
         IDisplayManagerInfo info,
         Permissions task,
         string userPrompt,
         int? initialSelectedId,
         int locationId,
         bool isNewSubLoc,
         System.Action<LocationTreeDisplay> callback)
         : base(
              info,
              db => db.GetOrgLocationTreeForToolCribSub(locationId, !isNewSubLoc),
              task,
              userPrompt,
              initialSelectedId,
              callback)
      {

      }

      /// <summary>
      /// A node must pass the base checks and also be an allowed parent type for a ToolCribSub.
      /// </summary>
      protected override bool IsNodeValid(LocationTreeNode node)
      {
         return base.IsNodeValid(node)
            && LocationTypes.ToolCribSub.IsParentTypeValid(node.Location.LocationType);
      }
   }
}
