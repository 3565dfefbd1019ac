/*
 * Opens a location-tree picker whose title reads as a favorite selection. It is rooted at the
 * display's current location, and the base class gets a type predicate built on
 * IsValidLocationFavorite. The chosen node goes to the callback.
 */
using System;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Locations.Favorites
{
    public class FavoriteLocationTreePickerOverlayVM : LocationTreePickerOverlayVM
    {
        public FavoriteLocationTreePickerOverlayVM(IDisplayManagerInfo info, Permissions task, Action<LocationTreeDisplay> callback)
            : base(info, task, $"{GUIStrings.Select}: {GUIStrings.Favorite}", info.CurrentLocation.Id, callback, type => type.IsValidLocationFavorite())
        {
        }
    }
}
