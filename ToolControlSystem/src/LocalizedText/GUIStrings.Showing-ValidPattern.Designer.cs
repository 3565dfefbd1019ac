namespace ToolControlSystem.LocalizedText {
    public partial class GUIStrings {
        
        public static string Showing {
            get {
                return ResourceManager.GetString("Showing", resourceCulture);
            }
        }

        public static string SignaturePad {
            get {
                return ResourceManager.GetString("SignaturePad", resourceCulture);
            }
        }

        public static string SimpleMode {
            get {
                return ResourceManager.GetString("SimpleMode", resourceCulture);
            }
        }

        public static string SimulatingInitialization {
            get {
                return ResourceManager.GetString("SimulatingInitialization", resourceCulture);
            }
        }

        public static string SingleDrawer {
            get {
                return ResourceManager.GetString("SingleDrawer", resourceCulture);
            }
        }

        public static string SingleDrawerCalibrationPrestartWarning {
            get {
                return ResourceManager.GetString("SingleDrawerCalibrationPrestartWarning", resourceCulture);
            }
        }

        public static string SingleItem {
            get {
                return ResourceManager.GetString("SingleItem", resourceCulture);
            }
        }

        public static string Slot {
            get {
                return ResourceManager.GetString("Slot", resourceCulture);
            }
        }

        public static string SMTP {
            get {
                return ResourceManager.GetString("SMTP", resourceCulture);
            }
        }

        public static string SmtpFromAddress {
            get {
                return ResourceManager.GetString("SmtpFromAddress", resourceCulture);
            }
        }

        public static string SmtpFromName {
            get {
                return ResourceManager.GetString("SmtpFromName", resourceCulture);
            }
        }

        public static string SmtpHost {
            get {
                return ResourceManager.GetString("SmtpHost", resourceCulture);
            }
        }

        public static string SmtpPort {
            get {
                return ResourceManager.GetString("SmtpPort", resourceCulture);
            }
        }

        public static string SmtpUseSSL {
            get {
                return ResourceManager.GetString("SmtpUseSSL", resourceCulture);
            }
        }

        public static string SoftwareNotCompatibleWithSystem {
            get {
                return ResourceManager.GetString("SoftwareNotCompatibleWithSystem", resourceCulture);
            }
        }

        public static string SoftwareUpdate {
            get {
                return ResourceManager.GetString("SoftwareUpdate", resourceCulture);
            }
        }

        public static string SoftwareUpdatePending {
            get {
                return ResourceManager.GetString("SoftwareUpdatePending", resourceCulture);
            }
        }

        public static string SoftwareUpdateWarning {
            get {
                return ResourceManager.GetString("SoftwareUpdateWarning", resourceCulture);
            }
        }

        public static string SoftwareVersion {
            get {
                return ResourceManager.GetString("SoftwareVersion", resourceCulture);
            }
        }

        public static string Sound {
            get {
                return ResourceManager.GetString("Sound", resourceCulture);
            }
        }

        public static string Source {
            get {
                return ResourceManager.GetString("Source", resourceCulture);
            }
        }

        public static string SpecialItemsHeader {
            get {
                return ResourceManager.GetString("SpecialItemsHeader", resourceCulture);
            }
        }

        public static string Spreadsheet {
            get {
                return ResourceManager.GetString("Spreadsheet", resourceCulture);
            }
        }

        public static string Sprint {
            get {
                return ResourceManager.GetString("Sprint", resourceCulture);
            }
        }

        public static string SqlServerAdminCredentialsPrompt {
            get {
                return ResourceManager.GetString("SqlServerAdminCredentialsPrompt", resourceCulture);
            }
        }

        public static string SqlServerLogin {
            get {
                return ResourceManager.GetString("SqlServerLogin", resourceCulture);
            }
        }

        public static string StandardMaintenancePeriodExplanation {
            get {
                return ResourceManager.GetString("StandardMaintenancePeriodExplanation", resourceCulture);
            }
        }

        public static string StandardMaintenancePeriodTitle {
            get {
                return ResourceManager.GetString("StandardMaintenancePeriodTitle", resourceCulture);
            }
        }

        public static string Start {
            get {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }

        public static string StartingService {
            get {
                return ResourceManager.GetString("StartingService", resourceCulture);
            }
        }

        public static string Status {
            get {
                return ResourceManager.GetString("Status", resourceCulture);
            }
        }

        public static string StatusChangeHyperlink {
            get {
                return ResourceManager.GetString("StatusChangeHyperlink", resourceCulture);
            }
        }

        public static string StatusClearedByIssueCancel {
            get {
                return ResourceManager.GetString("StatusClearedByIssueCancel", resourceCulture);
            }
        }

        public static string StatusesAdded {
            get {
                return ResourceManager.GetString("StatusesAdded", resourceCulture);
            }
        }

        public static string StatusesCleared {
            get {
                return ResourceManager.GetString("StatusesCleared", resourceCulture);
            }
        }

        public static string StatusesNotChanged {
            get {
                return ResourceManager.GetString("StatusesNotChanged", resourceCulture);
            }
        }

        public static string StatusTypeBackgroundColorError {
            get {
                return ResourceManager.GetString("StatusTypeBackgroundColorError", resourceCulture);
            }
        }

        public static string StatusTypeProtected_ManagedOutOfBoxError {
            get {
                return ResourceManager.GetString("StatusTypeProtected_ManagedOutOfBoxError", resourceCulture);
            }
        }

        public static string StatusTypes {
            get {
                return ResourceManager.GetString("StatusTypes", resourceCulture);
            }
        }

        public static string StatusTypeSaveChangesPrompt {
            get {
                return ResourceManager.GetString("StatusTypeSaveChangesPrompt", resourceCulture);
            }
        }

        public static string StoppingService {
            get {
                return ResourceManager.GetString("StoppingService", resourceCulture);
            }
        }

        public static string StreamingPort {
            get {
                return ResourceManager.GetString("StreamingPort", resourceCulture);
            }
        }

        public static string StuckLatchDoorHoldThenReleasePrompt {
            get {
                return ResourceManager.GetString("StuckLatchDoorHoldThenReleasePrompt", resourceCulture);
            }
        }

        public static string StuckLatchReleaseDoorPrompt {
            get {
                return ResourceManager.GetString("StuckLatchReleaseDoorPrompt", resourceCulture);
            }
        }

        public static string SubLocations {
            get {
                return ResourceManager.GetString("SubLocations", resourceCulture);
            }
        }

        public static string SubLocationsAssigned {
            get {
                return ResourceManager.GetString("SubLocationsAssigned", resourceCulture);
            }
        }

        public static string SubLocationsAvailable {
            get {
                return ResourceManager.GetString("SubLocationsAvailable", resourceCulture);
            }
        }

        public static string SubscriptionDeleted {
            get {
                return ResourceManager.GetString("SubscriptionDeleted", resourceCulture);
            }
        }

        public static string SubscriptionDeleteError {
            get {
                return ResourceManager.GetString("SubscriptionDeleteError", resourceCulture);
            }
        }

        public static string Subscriptions {
            get {
                return ResourceManager.GetString("Subscriptions", resourceCulture);
            }
        }

        public static string Success {
            get {
                return ResourceManager.GetString("Success", resourceCulture);
            }
        }

        public static string Summary {
            get {
                return ResourceManager.GetString("Summary", resourceCulture);
            }
        }

        public static string SuppressWhenManagedOut {
            get {
                return ResourceManager.GetString("SuppressWhenManagedOut", resourceCulture);
            }
        }

        public static string SuppressWorkLocationsPrompt {
            get {
                return ResourceManager.GetString("SuppressWorkLocationsPrompt", resourceCulture);
            }
        }

        public static string SyncDeviceTimeToService {
            get {
                return ResourceManager.GetString("SyncDeviceTimeToService", resourceCulture);
            }
        }

        public static string Synchronization {
            get {
                return ResourceManager.GetString("Synchronization", resourceCulture);
            }
        }

        public static string SystemChanges {
            get {
                return ResourceManager.GetString("SystemChanges", resourceCulture);
            }
        }

        public static string SystemConfiguration {
            get {
                return ResourceManager.GetString("SystemConfiguration", resourceCulture);
            }
        }

        public static string SystemDeactivatedWarning {
            get {
                return ResourceManager.GetString("SystemDeactivatedWarning", resourceCulture);
            }
        }

        public static string SystemProperties {
            get {
                return ResourceManager.GetString("SystemProperties", resourceCulture);
            }
        }

        public static string SystemRestartWarning {
            get {
                return ResourceManager.GetString("SystemRestartWarning", resourceCulture);
            }
        }

        public static string SystemShutdownWarning {
            get {
                return ResourceManager.GetString("SystemShutdownWarning", resourceCulture);
            }
        }

        public static string SystemStatus {
            get {
                return ResourceManager.GetString("SystemStatus", resourceCulture);
            }
        }

        public static string SystemUpdateAreYouSure {
            get {
                return ResourceManager.GetString("SystemUpdateAreYouSure", resourceCulture);
            }
        }

        public static string Tag {
            get {
                return ResourceManager.GetString("Tag", resourceCulture);
            }
        }

        public static string TagCount {
            get {
                return ResourceManager.GetString("TagCount", resourceCulture);
            }
        }

        public static string TaggedDurableQuantityOfOneWarning {
            get {
                return ResourceManager.GetString("TaggedDurableQuantityOfOneWarning", resourceCulture);
            }
        }

        public static string TagNotScanned {
            get {
                return ResourceManager.GetString("TagNotScanned", resourceCulture);
            }
        }

        public static string TagScanner {
            get {
                return ResourceManager.GetString("TagScanner", resourceCulture);
            }
        }

        public static string TagScanning {
            get {
                return ResourceManager.GetString("TagScanning", resourceCulture);
            }
        }

        public static string TagScanPrompt {
            get {
                return ResourceManager.GetString("TagScanPrompt", resourceCulture);
            }
        }

        public static string TagTooLong {
            get {
                return ResourceManager.GetString("TagTooLong", resourceCulture);
            }
        }

        public static string TapToConfirmTool {
            get {
                return ResourceManager.GetString("TapToConfirmTool", resourceCulture);
            }
        }

        public static string TargetIntensity {
            get {
                return ResourceManager.GetString("TargetIntensity", resourceCulture);
            }
        }

        public static string TargetIntensityDetailedExplanation {
            get {
                return ResourceManager.GetString("TargetIntensityDetailedExplanation", resourceCulture);
            }
        }

        public static string TaskManager {
            get {
                return ResourceManager.GetString("TaskManager", resourceCulture);
            }
        }

        public static string Tcp {
            get {
                return ResourceManager.GetString("Tcp", resourceCulture);
            }
        }

        public static string TechnicalSupportWebsiteOpen {
            get {
                return ResourceManager.GetString("TechnicalSupportWebsiteOpen", resourceCulture);
            }
        }

        public static string Temperature {
            get {
                return ResourceManager.GetString("Temperature", resourceCulture);
            }
        }

        public static string Template {
            get {
                return ResourceManager.GetString("Template", resourceCulture);
            }
        }

        public static string Test {
            get {
                return ResourceManager.GetString("Test", resourceCulture);
            }
        }

        public static string TestAssumesDoorIsOpen {
            get {
                return ResourceManager.GetString("TestAssumesDoorIsOpen", resourceCulture);
            }
        }

        public static string TestEmailRequested {
            get {
                return ResourceManager.GetString("TestEmailRequested", resourceCulture);
            }
        }

        public static string TextAlerts {
            get {
                return ResourceManager.GetString("TextAlerts", resourceCulture);
            }
        }

        public static string TextAllStatuses {
            get {
                return ResourceManager.GetString("TextAllStatuses", resourceCulture);
            }
        }

        public static string TextEvents {
            get {
                return ResourceManager.GetString("TextEvents", resourceCulture);
            }
        }

        public static string TextMsg {
            get {
                return ResourceManager.GetString("TextMsg", resourceCulture);
            }
        }

        public static string Time {
            get {
                return ResourceManager.GetString("Time", resourceCulture);
            }
        }

        public static string TimeMismatch {
            get {
                return ResourceManager.GetString("TimeMismatch", resourceCulture);
            }
        }

        public static string TimeOK {
            get {
                return ResourceManager.GetString("TimeOK", resourceCulture);
            }
        }

        public static string Timeout {
            get {
                return ResourceManager.GetString("Timeout", resourceCulture);
            }
        }

        public static string TimeServer {
            get {
                return ResourceManager.GetString("TimeServer", resourceCulture);
            }
        }

        public static string TimeSync {
            get {
                return ResourceManager.GetString("TimeSync", resourceCulture);
            }
        }

        public static string TimeSyncButton {
            get {
                return ResourceManager.GetString("TimeSyncButton", resourceCulture);
            }
        }

        public static string TimeSyncConfigured {
            get {
                return ResourceManager.GetString("TimeSyncConfigured", resourceCulture);
            }
        }

        public static string TimeSyncNotConfigured {
            get {
                return ResourceManager.GetString("TimeSyncNotConfigured", resourceCulture);
            }
        }

        public static string TimeSyncNote {
            get {
                return ResourceManager.GetString("TimeSyncNote", resourceCulture);
            }
        }

        public static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }

        public static string TMobile {
            get {
                return ResourceManager.GetString("TMobile", resourceCulture);
            }
        }

        public static string To {
            get {
                return ResourceManager.GetString("To", resourceCulture);
            }
        }

        public static string Tolerance {
            get {
                return ResourceManager.GetString("Tolerance", resourceCulture);
            }
        }

        public static string ToleranceDefault {
            get {
                return ResourceManager.GetString("ToleranceDefault", resourceCulture);
            }
        }

        public static string Tool {
            get {
                return ResourceManager.GetString("Tool", resourceCulture);
            }
        }

        public static string ToolAlreadyInKit {
            get {
                return ResourceManager.GetString("ToolAlreadyInKit", resourceCulture);
            }
        }

        public static string ToolAssignedToPocket {
            get {
                return ResourceManager.GetString("ToolAssignedToPocket", resourceCulture);
            }
        }

        public static string ToolBagsWaiting {
            get {
                return ResourceManager.GetString("ToolBagsWaiting", resourceCulture);
            }
        }

        public static string ToolboxCalibration {
            get {
                return ResourceManager.GetString("ToolboxCalibration", resourceCulture);
            }
        }

        public static string ToolControlSystemNotification {
            get {
                return ResourceManager.GetString("ToolControlSystemNotification", resourceCulture);
            }
        }

        public static string ToolCrib {
            get {
                return ResourceManager.GetString("ToolCrib", resourceCulture);
            }
        }

        public static string ToolCribInstancesMaximum {
            get {
                return ResourceManager.GetString("ToolCribInstancesMaximum", resourceCulture);
            }
        }

        public static string ToolCribNoAttendantRequiredSession {
            get {
                return ResourceManager.GetString("ToolCribNoAttendantRequiredSession", resourceCulture);
            }
        }

        public static string ToolCribSeat {
            get {
                return ResourceManager.GetString("ToolCribSeat", resourceCulture);
            }
        }

        public static string ToolCribSessionTimeoutSeconds {
            get {
                return ResourceManager.GetString("ToolCribSessionTimeoutSeconds", resourceCulture);
            }
        }

        public static string ToolCustodyTransferToEmployeeMustHaveDeviceAccessForAll {
            get {
                return ResourceManager.GetString("ToolCustodyTransferToEmployeeMustHaveDeviceAccessForAll", resourceCulture);
            }
        }

        public static string ToolDeliveryEmployeeSelection {
            get {
                return ResourceManager.GetString("ToolDeliveryEmployeeSelection", resourceCulture);
            }
        }

        public static string ToolDisplayFormatting {
            get {
                return ResourceManager.GetString("ToolDisplayFormatting", resourceCulture);
            }
        }

        public static string ToolDisplayFormattingDetailsExplanation {
            get {
                return ResourceManager.GetString("ToolDisplayFormattingDetailsExplanation", resourceCulture);
            }
        }

        public static string ToolDisplayFormattingEditorNote {
            get {
                return ResourceManager.GetString("ToolDisplayFormattingEditorNote", resourceCulture);
            }
        }

        public static string ToolDisplayFormattingPrimaryExplanation {
            get {
                return ResourceManager.GetString("ToolDisplayFormattingPrimaryExplanation", resourceCulture);
            }
        }

        public static string ToolDropOffStatusSelectPrompt {
            get {
                return ResourceManager.GetString("ToolDropOffStatusSelectPrompt", resourceCulture);
            }
        }

        public static string ToolID {
            get {
                return ResourceManager.GetString("ToolID", resourceCulture);
            }
        }

        public static string ToolInProcess {
            get {
                return ResourceManager.GetString("ToolInProcess", resourceCulture);
            }
        }

        public static string ToolInstances {
            get {
                return ResourceManager.GetString("ToolInstances", resourceCulture);
            }
        }

        public static string ToolInventoryDescription {
            get {
                return ResourceManager.GetString("ToolInventoryDescription", resourceCulture);
            }
        }

        public static string ToolIssue {
            get {
                return ResourceManager.GetString("ToolIssue", resourceCulture);
            }
        }

        public static string ToolIssueHyperlink {
            get {
                return ResourceManager.GetString("ToolIssueHyperlink", resourceCulture);
            }
        }

        public static string ToolIssueMode {
            get {
                return ResourceManager.GetString("ToolIssueMode", resourceCulture);
            }
        }

        public static string ToolMaintenance {
            get {
                return ResourceManager.GetString("ToolMaintenance", resourceCulture);
            }
        }

        public static string ToolMaintenanceChanges {
            get {
                return ResourceManager.GetString("ToolMaintenanceChanges", resourceCulture);
            }
        }

        public static string ToolMaintenanceDescription {
            get {
                return ResourceManager.GetString("ToolMaintenanceDescription", resourceCulture);
            }
        }

        public static string ToolMustBeIssuedBeforeMovingToAnotherDevice {
            get {
                return ResourceManager.GetString("ToolMustBeIssuedBeforeMovingToAnotherDevice", resourceCulture);
            }
        }

        public static string ToolQuantityMonitorReorderReportDesc {
            get {
                return ResourceManager.GetString("ToolQuantityMonitorReorderReportDesc", resourceCulture);
            }
        }

        public static string ToolQuantityMonitorRestockReportDesc {
            get {
                return ResourceManager.GetString("ToolQuantityMonitorRestockReportDesc", resourceCulture);
            }
        }

        public static string ToolQuantityUpdate {
            get {
                return ResourceManager.GetString("ToolQuantityUpdate", resourceCulture);
            }
        }

        public static string ToolReceive {
            get {
                return ResourceManager.GetString("ToolReceive", resourceCulture);
            }
        }

        public static string ToolReplacement {
            get {
                return ResourceManager.GetString("ToolReplacement", resourceCulture);
            }
        }

        public static string ToolReturn {
            get {
                return ResourceManager.GetString("ToolReturn", resourceCulture);
            }
        }

        public static string ToolReturnDoorConfiguration {
            get {
                return ResourceManager.GetString("ToolReturnDoorConfiguration", resourceCulture);
            }
        }

        public static string ToolReturnMode {
            get {
                return ResourceManager.GetString("ToolReturnMode", resourceCulture);
            }
        }

        public static string Tools {
            get {
                return ResourceManager.GetString("Tools", resourceCulture);
            }
        }

        public static string ToolsAreMissingSetStatus {
            get {
                return ResourceManager.GetString("ToolsAreMissingSetStatus", resourceCulture);
            }
        }

        public static string ToolsConsumablesToIssue {
            get {
                return ResourceManager.GetString("ToolsConsumablesToIssue", resourceCulture);
            }
        }

        public static string ToolsInProcessReportDescription {
            get {
                return ResourceManager.GetString("ToolsInProcessReportDescription", resourceCulture);
            }
        }

        public static string ToolsInThisKit {
            get {
                return ResourceManager.GetString("ToolsInThisKit", resourceCulture);
            }
        }

        public static string ToolsIssued {
            get {
                return ResourceManager.GetString("ToolsIssued", resourceCulture);
            }
        }

        public static string ToolsIssuedDescription {
            get {
                return ResourceManager.GetString("ToolsIssuedDescription", resourceCulture);
            }
        }

        public static string ToolsIssuedPreviously {
            get {
                return ResourceManager.GetString("ToolsIssuedPreviously", resourceCulture);
            }
        }

        public static string ToolsIssuedToOtherEmployees {
            get {
                return ResourceManager.GetString("ToolsIssuedToOtherEmployees", resourceCulture);
            }
        }

        public static string ToolsIssuedWithAlerts {
            get {
                return ResourceManager.GetString("ToolsIssuedWithAlerts", resourceCulture);
            }
        }

        public static string ToolsManaged {
            get {
                return ResourceManager.GetString("ToolsManaged", resourceCulture);
            }
        }

        public static string ToolsMustBelongToDeviceToEditMessage {
            get {
                return ResourceManager.GetString("ToolsMustBelongToDeviceToEditMessage", resourceCulture);
            }
        }

        public static string ToolsReturning {
            get {
                return ResourceManager.GetString("ToolsReturning", resourceCulture);
            }
        }

        public static string ToolStates {
            get {
                return ResourceManager.GetString("ToolStates", resourceCulture);
            }
        }

        public static string ToolStatusChanges {
            get {
                return ResourceManager.GetString("ToolStatusChanges", resourceCulture);
            }
        }

        public static string ToolStatusDescription {
            get {
                return ResourceManager.GetString("ToolStatusDescription", resourceCulture);
            }
        }

        public static string ToolsToDeliver {
            get {
                return ResourceManager.GetString("ToolsToDeliver", resourceCulture);
            }
        }

        public static string ToolsToIssue {
            get {
                return ResourceManager.GetString("ToolsToIssue", resourceCulture);
            }
        }

        public static string ToolsToReceive {
            get {
                return ResourceManager.GetString("ToolsToReceive", resourceCulture);
            }
        }

        public static string ToolSummary {
            get {
                return ResourceManager.GetString("ToolSummary", resourceCulture);
            }
        }

        public static string ToolSummaryAllEmployeesHyperlink {
            get {
                return ResourceManager.GetString("ToolSummaryAllEmployeesHyperlink", resourceCulture);
            }
        }

        public static string ToolSummaryAllToolsHyperlink {
            get {
                return ResourceManager.GetString("ToolSummaryAllToolsHyperlink", resourceCulture);
            }
        }

        public static string ToolSummaryConditionsAndChangesHyperlink {
            get {
                return ResourceManager.GetString("ToolSummaryConditionsAndChangesHyperlink", resourceCulture);
            }
        }

        public static string ToolSummaryEmployeeHyperlink {
            get {
                return ResourceManager.GetString("ToolSummaryEmployeeHyperlink", resourceCulture);
            }
        }

        public static string ToolSummaryNoIssues {
            get {
                return ResourceManager.GetString("ToolSummaryNoIssues", resourceCulture);
            }
        }

        public static string ToolsUpdatingAfterTraining {
            get {
                return ResourceManager.GetString("ToolsUpdatingAfterTraining", resourceCulture);
            }
        }

        public static string ToolUsageDescription {
            get {
                return ResourceManager.GetString("ToolUsageDescription", resourceCulture);
            }
        }

        public static string TopDevicesIssuedTools {
            get {
                return ResourceManager.GetString("TopDevicesIssuedTools", resourceCulture);
            }
        }

        public static string TopEmployeesIssuedTools {
            get {
                return ResourceManager.GetString("TopEmployeesIssuedTools", resourceCulture);
            }
        }

        public static string TopWorkLocationsIssuedTools {
            get {
                return ResourceManager.GetString("TopWorkLocationsIssuedTools", resourceCulture);
            }
        }

        public static string Total {
            get {
                return ResourceManager.GetString("Total", resourceCulture);
            }
        }

        public static string TouchScreenCalibrate {
            get {
                return ResourceManager.GetString("TouchScreenCalibrate", resourceCulture);
            }
        }

        public static string TrackingBag {
            get {
                return ResourceManager.GetString("TrackingBag", resourceCulture);
            }
        }

        public static string TrackingBags {
            get {
                return ResourceManager.GetString("TrackingBags", resourceCulture);
            }
        }

        public static string TrackingBagsExplained {
            get {
                return ResourceManager.GetString("TrackingBagsExplained", resourceCulture);
            }
        }

        public static string Training {
            get {
                return ResourceManager.GetString("Training", resourceCulture);
            }
        }

        public static string TrainingImageConfirmPrompt {
            get {
                return ResourceManager.GetString("TrainingImageConfirmPrompt", resourceCulture);
            }
        }

        public static string TrainingRequired {
            get {
                return ResourceManager.GetString("TrainingRequired", resourceCulture);
            }
        }

        public static string TrainingToolsReplaceWarning {
            get {
                return ResourceManager.GetString("TrainingToolsReplaceWarning", resourceCulture);
            }
        }

        public static string Transfer {
            get {
                return ResourceManager.GetString("Transfer", resourceCulture);
            }
        }

        public static string Troubleshoot {
            get {
                return ResourceManager.GetString("Troubleshoot", resourceCulture);
            }
        }

        public static string Troubleshooting {
            get {
                return ResourceManager.GetString("Troubleshooting", resourceCulture);
            }
        }

        public static string True {
            get {
                return ResourceManager.GetString("True", resourceCulture);
            }
        }

        public static string UnableToDeleteEmptyDirs {
            get {
                return ResourceManager.GetString("UnableToDeleteEmptyDirs", resourceCulture);
            }
        }

        public static string Unconfigured {
            get {
                return ResourceManager.GetString("Unconfigured", resourceCulture);
            }
        }

        public static string Unconfirmed {
            get {
                return ResourceManager.GetString("Unconfirmed", resourceCulture);
            }
        }

        public static string UnconfirmedToolInfo {
            get {
                return ResourceManager.GetString("UnconfirmedToolInfo", resourceCulture);
            }
        }

        public static string UnconfirmedToolsAreInBag {
            get {
                return ResourceManager.GetString("UnconfirmedToolsAreInBag", resourceCulture);
            }
        }

        public static string Undefined {
            get {
                return ResourceManager.GetString("Undefined", resourceCulture);
            }
        }

        public static string UnhandledErrorCrashMessage {
            get {
                return ResourceManager.GetString("UnhandledErrorCrashMessage", resourceCulture);
            }
        }

        public static string Units {
            get {
                return ResourceManager.GetString("Units", resourceCulture);
            }
        }

        public static string UnknownError {
            get {
                return ResourceManager.GetString("UnknownError", resourceCulture);
            }
        }

        public static string Unlicensed {
            get {
                return ResourceManager.GetString("Unlicensed", resourceCulture);
            }
        }

        public static string Unlock {
            get {
                return ResourceManager.GetString("Unlock", resourceCulture);
            }
        }

        public static string Unlocked {
            get {
                return ResourceManager.GetString("Unlocked", resourceCulture);
            }
        }

        public static string UnlockedIndicator {
            get {
                return ResourceManager.GetString("UnlockedIndicator", resourceCulture);
            }
        }

        public static string UnlockedUnexpectedly {
            get {
                return ResourceManager.GetString("UnlockedUnexpectedly", resourceCulture);
            }
        }

        public static string Unlocking {
            get {
                return ResourceManager.GetString("Unlocking", resourceCulture);
            }
        }

        public static string Unprotected {
            get {
                return ResourceManager.GetString("Unprotected", resourceCulture);
            }
        }

        public static string UnsavedChangesDialog {
            get {
                return ResourceManager.GetString("UnsavedChangesDialog", resourceCulture);
            }
        }

        public static string UnsavedChangesDiscardOption {
            get {
                return ResourceManager.GetString("UnsavedChangesDiscardOption", resourceCulture);
            }
        }

        public static string UnsavedChangesFailedWarning {
            get {
                return ResourceManager.GetString("UnsavedChangesFailedWarning", resourceCulture);
            }
        }

        public static string UnsavedChangesReturnOption {
            get {
                return ResourceManager.GetString("UnsavedChangesReturnOption", resourceCulture);
            }
        }

        public static string UnsavedChangesWarning {
            get {
                return ResourceManager.GetString("UnsavedChangesWarning", resourceCulture);
            }
        }

        public static string UnscannedButPresentItems {
            get {
                return ResourceManager.GetString("UnscannedButPresentItems", resourceCulture);
            }
        }

        public static string UnscannedItemsFromOpenedDoors {
            get {
                return ResourceManager.GetString("UnscannedItemsFromOpenedDoors", resourceCulture);
            }
        }

        public static string UntrainedDrawer {
            get {
                return ResourceManager.GetString("UntrainedDrawer", resourceCulture);
            }
        }

        public static string Update {
            get {
                return ResourceManager.GetString("Update", resourceCulture);
            }
        }

        public static string UpdateSystemSoftware {
            get {
                return ResourceManager.GetString("UpdateSystemSoftware", resourceCulture);
            }
        }

        public static string UpdateVersion {
            get {
                return ResourceManager.GetString("UpdateVersion", resourceCulture);
            }
        }

        public static string UpdateWhileEditing {
            get {
                return ResourceManager.GetString("UpdateWhileEditing", resourceCulture);
            }
        }

        public static string UpdateWhileEditingLoseChanges {
            get {
                return ResourceManager.GetString("UpdateWhileEditingLoseChanges", resourceCulture);
            }
        }

        public static string UpdateWhileEditingNo {
            get {
                return ResourceManager.GetString("UpdateWhileEditingNo", resourceCulture);
            }
        }

        public static string UpdateWhileEditingYes {
            get {
                return ResourceManager.GetString("UpdateWhileEditingYes", resourceCulture);
            }
        }

        public static string UploadedBy {
            get {
                return ResourceManager.GetString("UploadedBy", resourceCulture);
            }
        }

        public static string UpOneLevel {
            get {
                return ResourceManager.GetString("UpOneLevel", resourceCulture);
            }
        }

        public static string UpsideDownCalStripWarning {
            get {
                return ResourceManager.GetString("UpsideDownCalStripWarning", resourceCulture);
            }
        }

        public static string UserDefinedFieldDeleteWarning1 {
            get {
                return ResourceManager.GetString("UserDefinedFieldDeleteWarning1", resourceCulture);
            }
        }

        public static string UserDefinedFieldDeleteWarning2 {
            get {
                return ResourceManager.GetString("UserDefinedFieldDeleteWarning2", resourceCulture);
            }
        }

        public static string UserDefinedFieldNote {
            get {
                return ResourceManager.GetString("UserDefinedFieldNote", resourceCulture);
            }
        }

        public static string UserDefinedFields {
            get {
                return ResourceManager.GetString("UserDefinedFields", resourceCulture);
            }
        }

        public static string UserDefinedFieldTool01 {
            get {
                return ResourceManager.GetString("UserDefinedFieldTool01", resourceCulture);
            }
        }

        public static string UserDefinedFieldTool02 {
            get {
                return ResourceManager.GetString("UserDefinedFieldTool02", resourceCulture);
            }
        }

        public static string UserName {
            get {
                return ResourceManager.GetString("UserName", resourceCulture);
            }
        }

        public static string UserPrompt {
            get {
                return ResourceManager.GetString("UserPrompt", resourceCulture);
            }
        }

        public static string UserSelected {
            get {
                return ResourceManager.GetString("UserSelected", resourceCulture);
            }
        }

        public static string UsersWithToolsIssued {
            get {
                return ResourceManager.GetString("UsersWithToolsIssued", resourceCulture);
            }
        }

        public static string UserText {
            get {
                return ResourceManager.GetString("UserText", resourceCulture);
            }
        }

        public static string UseServiceAsTimeServer {
            get {
                return ResourceManager.GetString("UseServiceAsTimeServer", resourceCulture);
            }
        }

        public static string Valid {
            get {
                return ResourceManager.GetString("Valid", resourceCulture);
            }
        }

        public static string Validating {
            get {
                return ResourceManager.GetString("Validating", resourceCulture);
            }
        }

        public static string ValidFrom {
            get {
                return ResourceManager.GetString("ValidFrom", resourceCulture);
            }
        }

        public static string ValidPattern {
            get {
                return ResourceManager.GetString("ValidPattern", resourceCulture);
            }
        }
    }
}
