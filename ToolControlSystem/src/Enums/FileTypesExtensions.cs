namespace ToolControlSystem.Enums
{
    public static class FileTypesExtensions
    {
        /// <summary>
        /// The per-drawer files an optical toolbox keeps on the service and gets back when it is
        /// joined again: the trained drawer image and the foam layout, as loaded and as aligned.
        /// </summary>
        public static bool IsBackedUpFromOpticalToolbox(this FileTypes type)
        {
            switch (type)
            {
                case FileTypes.TrainedDrawerImage:
                case FileTypes.FoamFileNew:
                case FileTypes.FoamFileAligned:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The software update packages, one per kind of program.
        /// </summary>
        public static bool IsValidSoftwareUpdateType(this FileTypes type)
        {
            switch (type)
            {
                case FileTypes.UpdateAdminClient:
                case FileTypes.UpdateAdminClientLocalUser:
                case FileTypes.UpdateDevice:
                case FileTypes.UpdateToolCrib:
                case FileTypes.UpdateKiosk:
                case FileTypes.UpdatePortal:
                    return true;
                default:
                    return false;
            }
        }
    }
}
