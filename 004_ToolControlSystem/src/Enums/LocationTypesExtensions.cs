namespace ToolControlSystem.Enums
{
    public static class LocationTypesExtensions
    {
        /// <summary>
        /// Where a location may stand in the tree: organisational locations and devices under an
        /// organisational location, work locations under either kind of location or work location,
        /// and tool crib sub-locations under their tool crib or another sub-location.
        /// </summary>
        public static bool IsParentTypeValid(this LocationTypes childType, LocationTypes parentType)
        {
            switch (childType)
            {
                case LocationTypes.WorkLocation:
                    return parentType == LocationTypes.OrgLocation || parentType == LocationTypes.WorkLocation;
                case LocationTypes.ToolCribSub:
                    return parentType == LocationTypes.ToolCrib || parentType == LocationTypes.ToolCribSub;
                default:
                    return parentType == LocationTypes.OrgLocation;
            }
        }

        /// <summary>
        /// The permission needed to edit a location's information: devices need the device-info
        /// permission, other locations the location permission.
        /// </summary>
        public static Permissions GetCanEditInfoPermission(this LocationTypes locationType)
        {
            switch (locationType)
            {
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolKiosk:
                case LocationTypes.Portal:
                    return Permissions.GUI_EditDeviceInfo;
                default:
                    return Permissions.EditLocation;
            }
        }
    }
}
