namespace ToolControlSystem.LocalizedText {
    public partial class GUIStrings {
        
        /// <summary>
        ///   Looks up a localized string similar to valid to.
        /// </summary>
        public static string ValidTo {
            get {
                return ResourceManager.GetString("ValidTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Value cannot be changed after saving.
        /// </summary>
        public static string ValueCannotChangeAfterSave {
            get {
                return ResourceManager.GetString("ValueCannotChangeAfterSave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Must be valid positive number.
        /// </summary>
        public static string ValueMustBePositiveNumber {
            get {
                return ResourceManager.GetString("ValueMustBePositiveNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verification.
        /// </summary>
        public static string Verification {
            get {
                return ResourceManager.GetString("Verification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tool issue verification.
        /// </summary>
        public static string VerificationAtToolIssue {
            get {
                return ResourceManager.GetString("VerificationAtToolIssue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tool return verification.
        /// </summary>
        public static string VerificationAtToolReturn {
            get {
                return ResourceManager.GetString("VerificationAtToolReturn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to verification image.
        /// </summary>
        public static string VerificationImage {
            get {
                return ResourceManager.GetString("VerificationImage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to verification required.
        /// </summary>
        public static string VerificationRequired {
            get {
                return ResourceManager.GetString("VerificationRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verifications.
        /// </summary>
        public static string Verifications {
            get {
                return ResourceManager.GetString("Verifications", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verifications that were previously declined are now being requested. Please review all verifications and accept or decline.
        /// </summary>
        public static string VerificationsPreviouslyDeclinedPrompt {
            get {
                return ResourceManager.GetString("VerificationsPreviouslyDeclinedPrompt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verified.
        /// </summary>
        public static string Verified {
            get {
                return ResourceManager.GetString("Verified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verifying.
        /// </summary>
        public static string Verifying {
            get {
                return ResourceManager.GetString("Verifying", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please check all verifications prior to use.
        /// </summary>
        public static string VerifyPrompt {
            get {
                return ResourceManager.GetString("VerifyPrompt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verify software update.
        /// </summary>
        public static string VerifySoftwareUpdate {
            get {
                return ResourceManager.GetString("VerifySoftwareUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verizon.
        /// </summary>
        public static string Verizon {
            get {
                return ResourceManager.GetString("Verizon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Vertical.
        /// </summary>
        public static string Vertical {
            get {
                return ResourceManager.GetString("Vertical", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to View.
        /// </summary>
        public static string View {
            get {
                return ResourceManager.GetString("View", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Volume.
        /// </summary>
        public static string Volume {
            get {
                return ResourceManager.GetString("Volume", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} seconds remaining, then the drawer will close. You can close it immediately if you like.
        /// </summary>
        public static string WaitFormattedSecondsAndThenCloseDoor {
            get {
                return ResourceManager.GetString("WaitFormattedSecondsAndThenCloseDoor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please wait until this message disappears before opening a drawer. Otherwise, all of your changes may not be saved.
        /// </summary>
        public static string WaitForToolSyncWarningMessage {
            get {
                return ResourceManager.GetString("WaitForToolSyncWarningMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting...
        /// </summary>
        public static string Waiting {
            get {
                return ResourceManager.GetString("Waiting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for system to boot.
        /// </summary>
        public static string WaitingForBoot {
            get {
                return ResourceManager.GetString("WaitingForBoot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for other cameras.
        /// </summary>
        public static string WaitingForOtherCameras {
            get {
                return ResourceManager.GetString("WaitingForOtherCameras", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Warning.
        /// </summary>
        public static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to perform this maintenance operation? This may cause discrepancies and inaccuracies in tool control data. Proceed  with caution.
        /// </summary>
        public static string WarningMaintenanceExplanation {
            get {
                return ResourceManager.GetString("WarningMaintenanceExplanation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to White balance.
        /// </summary>
        public static string WhiteBalance {
            get {
                return ResourceManager.GetString("WhiteBalance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Close the drawer and complete white balance procedure to restart system.
        /// </summary>
        public static string WhiteBalancePrestartWarning {
            get {
                return ResourceManager.GetString("WhiteBalancePrestartWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to White strip.
        /// </summary>
        public static string WhiteStrip {
            get {
                return ResourceManager.GetString("WhiteStrip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove all tools, and place the invisible image on the right portion of the pegboard. If the image was successfully placed, you will see it in the center of the screen. Press Continue to proceed.
        /// </summary>
        public static string WhiteStripAdditionalInstructions__BottomDrawer {
            get {
                return ResourceManager.GetString("WhiteStripAdditionalInstructions__BottomDrawer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ensure that no tools are located within 30mm of the white strip, then press Continue.
        /// </summary>
        public static string WhiteStripAdditionalInstructions__Drawer2 {
            get {
                return ResourceManager.GetString("WhiteStripAdditionalInstructions__Drawer2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to White strip margin.
        /// </summary>
        public static string WhiteStripMargin {
            get {
                return ResourceManager.GetString("WhiteStripMargin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Width.
        /// </summary>
        public static string Width {
            get {
                return ResourceManager.GetString("Width", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Windows Authentication.
        /// </summary>
        public static string WindowsAuthentication {
            get {
                return ResourceManager.GetString("WindowsAuthentication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Windows device manager.
        /// </summary>
        public static string WindowsDeviceManager {
            get {
                return ResourceManager.GetString("WindowsDeviceManager", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Windows event logs.
        /// </summary>
        public static string WindowsEventLogs {
            get {
                return ResourceManager.GetString("WindowsEventLogs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Windows explorer.
        /// </summary>
        public static string WindowsExplorer {
            get {
                return ResourceManager.GetString("WindowsExplorer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wireless info.
        /// </summary>
        public static string WirelessInfo {
            get {
                return ResourceManager.GetString("WirelessInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wireless Network Profiles.
        /// </summary>
        public static string WirelessNetworkProfiles {
            get {
                return ResourceManager.GetString("WirelessNetworkProfiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Work Location.
        /// </summary>
        public static string WorkLocation {
            get {
                return ResourceManager.GetString("WorkLocation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to work location not chosen.
        /// </summary>
        public static string WorkLocationNoneSelected {
            get {
                return ResourceManager.GetString("WorkLocationNoneSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Work Locations.
        /// </summary>
        public static string WorkLocationsStatusTitle {
            get {
                return ResourceManager.GetString("WorkLocationsStatusTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  Work Location Templates.
        /// </summary>
        public static string WorkLocationTemplates {
            get {
                return ResourceManager.GetString("WorkLocationTemplates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Work Order.
        /// </summary>
        public static string WorkOrder {
            get {
                return ResourceManager.GetString("WorkOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Work Order Entry.
        /// </summary>
        public static string WorkOrderEntryEnabled {
            get {
                return ResourceManager.GetString("WorkOrderEntryEnabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wrong.
        /// </summary>
        public static string WrongInfo {
            get {
                return ResourceManager.GetString("WrongInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Yes.
        /// </summary>
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
    }
}
