namespace ToolControlSystem.Enums
{
    public static class StatusTypeSupportedDevicesExtensions
    {
        /// <summary>
        /// Only at a tool crib is a returned kit checked by the attendant, who is asked whether it
        /// was inspected.
        /// </summary>
        public static bool SupportsKitInspection(this StatusTypeSupportedDevices toolType)
        {
            return toolType == StatusTypeSupportedDevices.ToolCribTool;
        }
    }
}
