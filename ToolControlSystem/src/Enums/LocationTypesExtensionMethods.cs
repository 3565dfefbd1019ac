namespace ToolControlSystem.Enums
{
    /// <summary>
    /// What each kind of location is: organisational locations hold employees, groups and the
    /// other locations; devices and tool crib sub-locations hold tools; work locations are where
    /// issued tools are used.
    /// </summary>
    public static class LocationTypesExtensionMethods
    {
        public static bool IsDevice(this LocationTypes locationType)
        {
            switch (locationType)
            {
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolKiosk:
                case LocationTypes.Portal:
                case LocationTypes.Device:
                case LocationTypes.UE20:
                case LocationTypes.ToolTower:
                case LocationTypes.WorkCell:
                case LocationTypes.LaserTool:
                case LocationTypes.TrackedTool:
                case LocationTypes.WarehouseService:
                case LocationTypes.ArchiveService:
                case LocationTypes.RoboticCell:
                case LocationTypes.OemService:
                case LocationTypes.ProductionToolService:
                case LocationTypes.ToolCheckController:
                case LocationTypes.DeliveryLocker:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Where tools can be kept: the devices that store tools and the tool crib sub-locations. A
        /// portal only reads tools passing through it.
        /// </summary>
        public static bool IsValidToolHome(this LocationTypes locationType)
        {
            switch (locationType)
            {
                case LocationTypes.OpticalToolBox:
                case LocationTypes.RfidCabinet:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                case LocationTypes.ToolKiosk:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Employees and groups are homed at organisational locations.
        /// </summary>
        public static bool IsValidGeneralHomeLocation(this LocationTypes locationType)
        {
            return locationType == LocationTypes.OrgLocation;
        }

        /// <summary>
        /// Work locations and the devices other than the tool crib can have no child locations.
        /// </summary>
        public static bool IsLeafOnly(this LocationTypes locationType)
        {
            switch (locationType)
            {
                case LocationTypes.OrgLocation:
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Where a location may stand in the tree: a tool crib sub-location under its tool crib or
        /// another sub-location, every other location under an organisational location.
        /// </summary>
        public static bool IsParentTypeValid(this LocationTypes childType, LocationTypes parentType)
        {
            if (childType == LocationTypes.ToolCribSub)
            {
                return parentType == LocationTypes.ToolCrib || parentType == LocationTypes.ToolCribSub;
            }
            return parentType == LocationTypes.OrgLocation;
        }

        public static bool HasDrawers(this LocationTypes locationType)
        {
            return locationType == LocationTypes.OpticalToolBox;
        }

        /// <summary>
        /// Favorites are work locations kept for a location's branch; a work location has none of
        /// its own.
        /// </summary>
        public static bool SupportsFavorites(this LocationTypes locationType)
        {
            return locationType != LocationTypes.WorkLocation;
        }

        public static bool IsValidLocationFavorite(this LocationTypes locationType)
        {
            return locationType == LocationTypes.WorkLocation;
        }

        /// <summary>
        /// A tool crib keeps its tools in sub-locations, whose names the bespoke report shows.
        /// </summary>
        public static bool IncludeToolStorageLocationNameInBespokeReport(this LocationTypes locationType)
        {
            return locationType == LocationTypes.ToolCrib || locationType == LocationTypes.ToolCribSub;
        }

        /// <summary>
        /// The status type device flag of the device itself, or of the tools in it; None for a
        /// location that is no device.
        /// </summary>
        public static StatusTypeSupportedDevices GetStatusTypeSupportedDevices(this LocationTypes locationType, bool forDevice)
        {
            switch (locationType)
            {
                case LocationTypes.OpticalToolBox:
                    return forDevice ? StatusTypeSupportedDevices.Toolbox : StatusTypeSupportedDevices.ToolboxTool;
                case LocationTypes.RfidCabinet:
                    return forDevice ? StatusTypeSupportedDevices.RfidLocker : StatusTypeSupportedDevices.RfidLockerTool;
                case LocationTypes.ToolCrib:
                case LocationTypes.ToolCribSub:
                    return forDevice ? StatusTypeSupportedDevices.ToolCrib : StatusTypeSupportedDevices.ToolCribTool;
                case LocationTypes.ToolKiosk:
                    return forDevice ? StatusTypeSupportedDevices.DropOffBox : StatusTypeSupportedDevices.DropOffBoxTool;
                case LocationTypes.Portal:
                    return forDevice ? StatusTypeSupportedDevices.Portal : StatusTypeSupportedDevices.PortalTool;
                default:
                    return StatusTypeSupportedDevices.None;
            }
        }

        /// <summary>
        /// The permission needed to edit a location's information: devices need the device-info
        /// permission, other locations the location permission.
        /// </summary>
        public static Permissions GetCanEditInfoPermission(this LocationTypes locationType)
        {
            return locationType.IsDevice() ? Permissions.GUI_EditDeviceInfo : Permissions.EditLocation;
        }
    }
}
