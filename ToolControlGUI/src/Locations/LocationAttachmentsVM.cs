/*
 * Adapts the shared attachments editor to locations, choosing the edit permission by location
 * type. Construction sets the general location-attachments permission. CreateNew with a type, or
 * SelectedObjectChanged with a tree node, replaces it with the permission that type reports. The
 * overload without a type is blocked, so new attachments always go through the typed path.
 */
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared.FileManagement.Attachments;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations
{
   public class LocationAttachmentsVM : AttachmentsVM, ILocationChildEditor, IObjectEditorSubUI
   {
      /// <inheritdoc/>
      public override Permissions EditPermission { get; protected set; }

      public LocationAttachmentsVM(IDisplayManagerInfo info)
         : base(info, WcfAttachmentInfoTransferRequest.ObjectTypes.Location, Permissions.AdminLocations_Attachments_Edit)
      { }

      public void CreateNew(LocationTypes type, int homeLocationId, bool[] permissions)
      {
         // Set before the base call so the base CreateNew already sees the type-specific
         // permission.
         EditPermission = type.GetCanEditInfoPermission();

         base.CreateNew(homeLocationId, permissions);
      }

      /// <inheritdoc/>
      public override void CreateNew(int locationId, bool[] permissions)
      {
         // Without a location type no edit permission can be derived, so callers must use the
         // typed overload.
         throw new System.NotSupportedException("Location Type is required");
      }

      public void SelectedObjectChanged(LocationTreeDisplay selectedObject)
      {
         // A null selection falls back to the same general permission the constructor passes to
         // the base.
         EditPermission = selectedObject != null 
            ? selectedObject.LocationType.GetCanEditInfoPermission() 
            : Permissions.AdminLocations_Attachments_Edit;
      }
   }
}
