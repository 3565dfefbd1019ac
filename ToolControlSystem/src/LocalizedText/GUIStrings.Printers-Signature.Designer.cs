namespace ToolControlSystem.LocalizedText {
    public partial class GUIStrings {
        
        public static string Printers {
            get {
                return ResourceManager.GetString("Printers", resourceCulture);
            }
        }
        
        public static string PrintMultipleIdenticalLabels {
            get {
                return ResourceManager.GetString("PrintMultipleIdenticalLabels", resourceCulture);
            }
        }
        
        public static string PrintReceipt {
            get {
                return ResourceManager.GetString("PrintReceipt", resourceCulture);
            }
        }
        
        public static string PrintTag {
            get {
                return ResourceManager.GetString("PrintTag", resourceCulture);
            }
        }
        
        public static string PrintTags {
            get {
                return ResourceManager.GetString("PrintTags", resourceCulture);
            }
        }
        
        public static string PrintTestReceipt {
            get {
                return ResourceManager.GetString("PrintTestReceipt", resourceCulture);
            }
        }
        
        public static string Process {
            get {
                return ResourceManager.GetString("Process", resourceCulture);
            }
        }
        
        public static string Profile {
            get {
                return ResourceManager.GetString("Profile", resourceCulture);
            }
        }
        
        public static string ProfileAssigned {
            get {
                return ResourceManager.GetString("ProfileAssigned", resourceCulture);
            }
        }
        
        public static string ProfileCanGrant {
            get {
                return ResourceManager.GetString("ProfileCanGrant", resourceCulture);
            }
        }
        
        public static string ProfileGranting {
            get {
                return ResourceManager.GetString("ProfileGranting", resourceCulture);
            }
        }
        
        public static string ProfileGrantingEditor {
            get {
                return ResourceManager.GetString("ProfileGrantingEditor", resourceCulture);
            }
        }
        
        public static string ProfileGrantingReminder {
            get {
                return ResourceManager.GetString("ProfileGrantingReminder", resourceCulture);
            }
        }
        
        public static string ProfilePermissions {
            get {
                return ResourceManager.GetString("ProfilePermissions", resourceCulture);
            }
        }
        
        public static string ProfilePermissionsEditor {
            get {
                return ResourceManager.GetString("ProfilePermissionsEditor", resourceCulture);
            }
        }
        
        public static string Profiles {
            get {
                return ResourceManager.GetString("Profiles", resourceCulture);
            }
        }
        
        public static string ProfilesInherited {
            get {
                return ResourceManager.GetString("ProfilesInherited", resourceCulture);
            }
        }
        
        public static string ProfileThis {
            get {
                return ResourceManager.GetString("ProfileThis", resourceCulture);
            }
        }
        
        public static string Programming {
            get {
                return ResourceManager.GetString("Programming", resourceCulture);
            }
        }
        
        public static string ProgramValidated {
            get {
                return ResourceManager.GetString("ProgramValidated", resourceCulture);
            }
        }
        
        public static string Protected {
            get {
                return ResourceManager.GetString("Protected", resourceCulture);
            }
        }
        
        public static string ProtectedStatusType {
            get {
                return ResourceManager.GetString("ProtectedStatusType", resourceCulture);
            }
        }
        
        public static string ProvideValidLoginCredentialsToChangePrompt {
            get {
                return ResourceManager.GetString("ProvideValidLoginCredentialsToChangePrompt", resourceCulture);
            }
        }
        
        public static string QrScreenInstructions {
            get {
                return ResourceManager.GetString("QrScreenInstructions", resourceCulture);
            }
        }
        
        public static string Quantity {
            get {
                return ResourceManager.GetString("Quantity", resourceCulture);
            }
        }
        
        public static string QuantityAbbrv {
            get {
                return ResourceManager.GetString("QuantityAbbrv", resourceCulture);
            }
        }
        
        public static string QuantityAvailable {
            get {
                return ResourceManager.GetString("QuantityAvailable", resourceCulture);
            }
        }
        
        public static string QuantityMonitoring {
            get {
                return ResourceManager.GetString("QuantityMonitoring", resourceCulture);
            }
        }
        
        public static string QuantityToAdd {
            get {
                return ResourceManager.GetString("QuantityToAdd", resourceCulture);
            }
        }
        
        public static string QueueOverflow {
            get {
                return ResourceManager.GetString("QueueOverflow", resourceCulture);
            }
        }
        
        public static string Reactivate {
            get {
                return ResourceManager.GetString("Reactivate", resourceCulture);
            }
        }
        
        public static string ReactivateDeviceMessage {
            get {
                return ResourceManager.GetString("ReactivateDeviceMessage", resourceCulture);
            }
        }
        
        public static string ReadError {
            get {
                return ResourceManager.GetString("ReadError", resourceCulture);
            }
        }
        
        public static string ReadOnly {
            get {
                return ResourceManager.GetString("ReadOnly", resourceCulture);
            }
        }
        
        public static string ReceiptGenericHeader {
            get {
                return ResourceManager.GetString("ReceiptGenericHeader", resourceCulture);
            }
        }
        
        public static string ReceiptPrinter {
            get {
                return ResourceManager.GetString("ReceiptPrinter", resourceCulture);
            }
        }
        
        public static string ReceiptPrinterZebra {
            get {
                return ResourceManager.GetString("ReceiptPrinterZebra", resourceCulture);
            }
        }
        
        public static string Received {
            get {
                return ResourceManager.GetString("Received", resourceCulture);
            }
        }
        
        public static string ReceiveTools {
            get {
                return ResourceManager.GetString("ReceiveTools", resourceCulture);
            }
        }
        
        public static string RecentEvents {
            get {
                return ResourceManager.GetString("RecentEvents", resourceCulture);
            }
        }
        
        public static string Recipient {
            get {
                return ResourceManager.GetString("Recipient", resourceCulture);
            }
        }
        
        public static string RecordChildEvents {
            get {
                return ResourceManager.GetString("RecordChildEvents", resourceCulture);
            }
        }
        
        public static string RecoveryMode {
            get {
                return ResourceManager.GetString("RecoveryMode", resourceCulture);
            }
        }
        
        public static string ReEnterNewPassword {
            get {
                return ResourceManager.GetString("ReEnterNewPassword", resourceCulture);
            }
        }
        
        public static string Refresh {
            get {
                return ResourceManager.GetString("Refresh", resourceCulture);
            }
        }
        
        public static string Refreshing {
            get {
                return ResourceManager.GetString("Refreshing", resourceCulture);
            }
        }
        
        public static string ReleaseDoorReminder {
            get {
                return ResourceManager.GetString("ReleaseDoorReminder", resourceCulture);
            }
        }
        
        public static string Releasing {
            get {
                return ResourceManager.GetString("Releasing", resourceCulture);
            }
        }
        
        public static string ReloadBags {
            get {
                return ResourceManager.GetString("ReloadBags", resourceCulture);
            }
        }
        
        public static string ReloadBagsInBagDrawer {
            get {
                return ResourceManager.GetString("ReloadBagsInBagDrawer", resourceCulture);
            }
        }
        
        public static string ReloadQuantity {
            get {
                return ResourceManager.GetString("ReloadQuantity", resourceCulture);
            }
        }
        
        public static string RemoveAssignedInventory {
            get {
                return ResourceManager.GetString("RemoveAssignedInventory", resourceCulture);
            }
        }
        
        public static string RemoveCameraRgbGainProtectedPrompt {
            get {
                return ResourceManager.GetString("RemoveCameraRgbGainProtectedPrompt", resourceCulture);
            }
        }
        
        public static string RemoveInaccessableItemsFromPickupList {
            get {
                return ResourceManager.GetString("RemoveInaccessableItemsFromPickupList", resourceCulture);
            }
        }
        
        public static string RemoveItemsAndCloseDoor {
            get {
                return ResourceManager.GetString("RemoveItemsAndCloseDoor", resourceCulture);
            }
        }
        
        public static string RemovePalletsTrainingPrompt {
            get {
                return ResourceManager.GetString("RemovePalletsTrainingPrompt", resourceCulture);
            }
        }
        
        public static string RemoveTool {
            get {
                return ResourceManager.GetString("RemoveTool", resourceCulture);
            }
        }
        
        public static string RemoveToolFromKit {
            get {
                return ResourceManager.GetString("RemoveToolFromKit", resourceCulture);
            }
        }
        
        public static string RemoveToolToReassignPrompt {
            get {
                return ResourceManager.GetString("RemoveToolToReassignPrompt", resourceCulture);
            }
        }
        
        public static string Replace {
            get {
                return ResourceManager.GetString("Replace", resourceCulture);
            }
        }
        
        public static string ReplaceChildrenOnImport {
            get {
                return ResourceManager.GetString("ReplaceChildrenOnImport", resourceCulture);
            }
        }
        
        public static string ReplaceEmptyPalletsTrainingPrompt {
            get {
                return ResourceManager.GetString("ReplaceEmptyPalletsTrainingPrompt", resourceCulture);
            }
        }
        
        public static string Report {
            get {
                return ResourceManager.GetString("Report", resourceCulture);
            }
        }
        
        public static string ReportAsMissing {
            get {
                return ResourceManager.GetString("ReportAsMissing", resourceCulture);
            }
        }
        
        public static string ReportConfiguration {
            get {
                return ResourceManager.GetString("ReportConfiguration", resourceCulture);
            }
        }
        
        public static string ReportConnectionError {
            get {
                return ResourceManager.GetString("ReportConnectionError", resourceCulture);
            }
        }
        
        public static string ReportCustomLoadFailed {
            get {
                return ResourceManager.GetString("ReportCustomLoadFailed", resourceCulture);
            }
        }
        
        public static string ReportError {
            get {
                return ResourceManager.GetString("ReportError", resourceCulture);
            }
        }
        
        public static string ReportGroupingTotal {
            get {
                return ResourceManager.GetString("ReportGroupingTotal", resourceCulture);
            }
        }
        
        public static string ReportHadNoData {
            get {
                return ResourceManager.GetString("ReportHadNoData", resourceCulture);
            }
        }
        
        public static string ReportNoHeadersError {
            get {
                return ResourceManager.GetString("ReportNoHeadersError", resourceCulture);
            }
        }
        
        public static string ReportPleaseWait {
            get {
                return ResourceManager.GetString("ReportPleaseWait", resourceCulture);
            }
        }
        
        public static string ReportPleaseWaitDescription {
            get {
                return ResourceManager.GetString("ReportPleaseWaitDescription", resourceCulture);
            }
        }
        
        public static string Reports {
            get {
                return ResourceManager.GetString("Reports", resourceCulture);
            }
        }
        
        public static string ReportSaveNew {
            get {
                return ResourceManager.GetString("ReportSaveNew", resourceCulture);
            }
        }
        
        public static string ReportsBetweenDates {
            get {
                return ResourceManager.GetString("ReportsBetweenDates", resourceCulture);
            }
        }
        
        public static string ReportsDateTimeToolTip {
            get {
                return ResourceManager.GetString("ReportsDateTimeToolTip", resourceCulture);
            }
        }
        
        public static string ReportShareAreYouSure {
            get {
                return ResourceManager.GetString("ReportShareAreYouSure", resourceCulture);
            }
        }
        
        public static string ReportsInTheLast {
            get {
                return ResourceManager.GetString("ReportsInTheLast", resourceCulture);
            }
        }
        
        public static string ReportsInTheNext {
            get {
                return ResourceManager.GetString("ReportsInTheNext", resourceCulture);
            }
        }
        
        public static string ReportsNoHeaders {
            get {
                return ResourceManager.GetString("ReportsNoHeaders", resourceCulture);
            }
        }
        
        public static string ReportsOwnerNameNotUnique {
            get {
                return ResourceManager.GetString("ReportsOwnerNameNotUnique", resourceCulture);
            }
        }
        
        public static string ReportsSharedNameNotUnique {
            get {
                return ResourceManager.GetString("ReportsSharedNameNotUnique", resourceCulture);
            }
        }
        
        public static string ReportUnattachedTags {
            get {
                return ResourceManager.GetString("ReportUnattachedTags", resourceCulture);
            }
        }
        
        public static string ReportUpdateOrMakeNew {
            get {
                return ResourceManager.GetString("ReportUpdateOrMakeNew", resourceCulture);
            }
        }
        
        public static string Requested {
            get {
                return ResourceManager.GetString("Requested", resourceCulture);
            }
        }
        
        public static string Requesting {
            get {
                return ResourceManager.GetString("Requesting", resourceCulture);
            }
        }
        
        public static string Required {
            get {
                return ResourceManager.GetString("Required", resourceCulture);
            }
        }
        
        public static string RequireEmployeeSignature {
            get {
                return ResourceManager.GetString("RequireEmployeeSignature", resourceCulture);
            }
        }
        
        public static string RequireKitLocationInspection {
            get {
                return ResourceManager.GetString("RequireKitLocationInspection", resourceCulture);
            }
        }
        
        public static string ResettingDevice {
            get {
                return ResourceManager.GetString("ResettingDevice", resourceCulture);
            }
        }
        
        public static string ResponsibleEmployee {
            get {
                return ResourceManager.GetString("ResponsibleEmployee", resourceCulture);
            }
        }
        
        public static string Restart {
            get {
                return ResourceManager.GetString("Restart", resourceCulture);
            }
        }
        
        public static string RestartIfCancelled {
            get {
                return ResourceManager.GetString("RestartIfCancelled", resourceCulture);
            }
        }
        
        public static string RestartRequiredAutoResume {
            get {
                return ResourceManager.GetString("RestartRequiredAutoResume", resourceCulture);
            }
        }
        
        public static string Restore {
            get {
                return ResourceManager.GetString("Restore", resourceCulture);
            }
        }
        
        public static string RestoreDefault {
            get {
                return ResourceManager.GetString("RestoreDefault", resourceCulture);
            }
        }
        
        public static string RestoreFromServiceBackup {
            get {
                return ResourceManager.GetString("RestoreFromServiceBackup", resourceCulture);
            }
        }
        
        public static string RestorePreviousIssuedData {
            get {
                return ResourceManager.GetString("RestorePreviousIssuedData", resourceCulture);
            }
        }
        
        public static string RetrainDrawer {
            get {
                return ResourceManager.GetString("RetrainDrawer", resourceCulture);
            }
        }
        
        public static string Retry {
            get {
                return ResourceManager.GetString("Retry", resourceCulture);
            }
        }
        
        public static string ReturnClearPrompt {
            get {
                return ResourceManager.GetString("ReturnClearPrompt", resourceCulture);
            }
        }
        
        public static string ReturnConfirmedTools {
            get {
                return ResourceManager.GetString("ReturnConfirmedTools", resourceCulture);
            }
        }
        
        public static string Returned {
            get {
                return ResourceManager.GetString("Returned", resourceCulture);
            }
        }
        
        public static string ReturnedToolWasNotConfirmed {
            get {
                return ResourceManager.GetString("ReturnedToolWasNotConfirmed", resourceCulture);
            }
        }
        
        public static string ReturnedUnverifiedTools {
            get {
                return ResourceManager.GetString("ReturnedUnverifiedTools", resourceCulture);
            }
        }
        
        public static string ReturnToCompartmentSoundFormat {
            get {
                return ResourceManager.GetString("ReturnToCompartmentSoundFormat", resourceCulture);
            }
        }
        
        public static string ReturnToolsToCrib {
            get {
                return ResourceManager.GetString("ReturnToolsToCrib", resourceCulture);
            }
        }
        
        public static string Reverting {
            get {
                return ResourceManager.GetString("Reverting", resourceCulture);
            }
        }
        
        public static string RFIDCabinet {
            get {
                return ResourceManager.GetString("RFIDCabinet", resourceCulture);
            }
        }
        
        public static string RfidReader {
            get {
                return ResourceManager.GetString("RfidReader", resourceCulture);
            }
        }
        
        public static string RfidReaderRecoveryMessage {
            get {
                return ResourceManager.GetString("RfidReaderRecoveryMessage", resourceCulture);
            }
        }
        
        public static string Right {
            get {
                return ResourceManager.GetString("Right", resourceCulture);
            }
        }
        
        public static string ROIs {
            get {
                return ResourceManager.GetString("ROIs", resourceCulture);
            }
        }
        
        public static string RoiScalingDiagnosticsButton {
            get {
                return ResourceManager.GetString("RoiScalingDiagnosticsButton", resourceCulture);
            }
        }
        
        public static string Row {
            get {
                return ResourceManager.GetString("Row", resourceCulture);
            }
        }
        
        public static string RunReport {
            get {
                return ResourceManager.GetString("RunReport", resourceCulture);
            }
        }
        
        public static string RunTime {
            get {
                return ResourceManager.GetString("RunTime", resourceCulture);
            }
        }
        
        public static string SaturationBrightnessHistogram {
            get {
                return ResourceManager.GetString("SaturationBrightnessHistogram", resourceCulture);
            }
        }
        
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        public static string SaveBlankDatabaseScript {
            get {
                return ResourceManager.GetString("SaveBlankDatabaseScript", resourceCulture);
            }
        }
        
        public static string SaveChangesFirst {
            get {
                return ResourceManager.GetString("SaveChangesFirst", resourceCulture);
            }
        }
        
        public static string SavedFileLocationOpen {
            get {
                return ResourceManager.GetString("SavedFileLocationOpen", resourceCulture);
            }
        }
        
        public static string SavedValue {
            get {
                return ResourceManager.GetString("SavedValue", resourceCulture);
            }
        }
        
        public static string SavePrompt {
            get {
                return ResourceManager.GetString("SavePrompt", resourceCulture);
            }
        }
        
        public static string ScanBadge {
            get {
                return ResourceManager.GetString("ScanBadge", resourceCulture);
            }
        }
        
        public static string ScanBadgeAtComputer {
            get {
                return ResourceManager.GetString("ScanBadgeAtComputer", resourceCulture);
            }
        }
        
        public static string ScanBadgeForAccess {
            get {
                return ResourceManager.GetString("ScanBadgeForAccess", resourceCulture);
            }
        }
        
        public static string ScanBadgeToCheck {
            get {
                return ResourceManager.GetString("ScanBadgeToCheck", resourceCulture);
            }
        }
        
        public static string ScanBadgeToCompleteProcess {
            get {
                return ResourceManager.GetString("ScanBadgeToCompleteProcess", resourceCulture);
            }
        }
        
        public static string ScanNewBadge {
            get {
                return ResourceManager.GetString("ScanNewBadge", resourceCulture);
            }
        }
        
        public static string Scanning {
            get {
                return ResourceManager.GetString("Scanning", resourceCulture);
            }
        }
        
        public static string ScanReceiptBarcodePrompt {
            get {
                return ResourceManager.GetString("ScanReceiptBarcodePrompt", resourceCulture);
            }
        }
        
        public static string ScanTag {
            get {
                return ResourceManager.GetString("ScanTag", resourceCulture);
            }
        }
        
        public static string ScanTempBadge {
            get {
                return ResourceManager.GetString("ScanTempBadge", resourceCulture);
            }
        }
        
        public static string ScanTime {
            get {
                return ResourceManager.GetString("ScanTime", resourceCulture);
            }
        }
        
        public static string ScanWorkOrder {
            get {
                return ResourceManager.GetString("ScanWorkOrder", resourceCulture);
            }
        }
        
        public static string ScheduledReportError {
            get {
                return ResourceManager.GetString("ScheduledReportError", resourceCulture);
            }
        }
        
        public static string ScheduledReports {
            get {
                return ResourceManager.GetString("ScheduledReports", resourceCulture);
            }
        }
        
        public static string ScheduledReportSuccessfully {
            get {
                return ResourceManager.GetString("ScheduledReportSuccessfully", resourceCulture);
            }
        }
        
        public static string ScheduleReport {
            get {
                return ResourceManager.GetString("ScheduleReport", resourceCulture);
            }
        }
        
        public static string ScrapPreviousTools {
            get {
                return ResourceManager.GetString("ScrapPreviousTools", resourceCulture);
            }
        }
        
        public static string ScrapQuantity {
            get {
                return ResourceManager.GetString("ScrapQuantity", resourceCulture);
            }
        }
        
        public static string SearchEndOfList {
            get {
                return ResourceManager.GetString("SearchEndOfList", resourceCulture);
            }
        }
        
        public static string SearchNoMatch {
            get {
                return ResourceManager.GetString("SearchNoMatch", resourceCulture);
            }
        }
        
        public static string SecondaryAuditor {
            get {
                return ResourceManager.GetString("SecondaryAuditor", resourceCulture);
            }
        }
        
        public static string SecureToolInCompartment {
            get {
                return ResourceManager.GetString("SecureToolInCompartment", resourceCulture);
            }
        }
        
        public static string SecureToolInDropChute {
            get {
                return ResourceManager.GetString("SecureToolInDropChute", resourceCulture);
            }
        }
        
        public static string SecureToolToDeliver {
            get {
                return ResourceManager.GetString("SecureToolToDeliver", resourceCulture);
            }
        }
        
        public static string SecurityImage {
            get {
                return ResourceManager.GetString("SecurityImage", resourceCulture);
            }
        }
        
        public static string Select {
            get {
                return ResourceManager.GetString("Select", resourceCulture);
            }
        }
        
        public static string SelectAll {
            get {
                return ResourceManager.GetString("SelectAll", resourceCulture);
            }
        }
        
        public static string SelectAlternate {
            get {
                return ResourceManager.GetString("SelectAlternate", resourceCulture);
            }
        }
        
        public static string SelectCompartmentInventoryPrompt {
            get {
                return ResourceManager.GetString("SelectCompartmentInventoryPrompt", resourceCulture);
            }
        }
        
        public static string SelectCorrectToolInformation {
            get {
                return ResourceManager.GetString("SelectCorrectToolInformation", resourceCulture);
            }
        }
        
        public static string SelectCurrentLocation {
            get {
                return ResourceManager.GetString("SelectCurrentLocation", resourceCulture);
            }
        }
        
        public static string SelectDataType {
            get {
                return ResourceManager.GetString("SelectDataType", resourceCulture);
            }
        }
        
        public static string SelectDeliveryRecipient {
            get {
                return ResourceManager.GetString("SelectDeliveryRecipient", resourceCulture);
            }
        }
        
        public static string SelectDrawerTrainingOptions {
            get {
                return ResourceManager.GetString("SelectDrawerTrainingOptions", resourceCulture);
            }
        }
        
        public static string SelectedCompartmentContainsInProcessTool {
            get {
                return ResourceManager.GetString("SelectedCompartmentContainsInProcessTool", resourceCulture);
            }
        }
        
        public static string SelectedItems {
            get {
                return ResourceManager.GetString("SelectedItems", resourceCulture);
            }
        }
        
        public static string SelectEmployeeForToolDelivery {
            get {
                return ResourceManager.GetString("SelectEmployeeForToolDelivery", resourceCulture);
            }
        }
        
        public static string SelectEmployeeForToolDropOff {
            get {
                return ResourceManager.GetString("SelectEmployeeForToolDropOff", resourceCulture);
            }
        }
        
        public static string SelectHomeLocation {
            get {
                return ResourceManager.GetString("SelectHomeLocation", resourceCulture);
            }
        }
        
        public static string SelectInaccessableItems {
            get {
                return ResourceManager.GetString("SelectInaccessableItems", resourceCulture);
            }
        }
        
        public static string SelectItemsForPickup {
            get {
                return ResourceManager.GetString("SelectItemsForPickup", resourceCulture);
            }
        }
        
        public static string SelectItemsThatWillNotBePickedUp {
            get {
                return ResourceManager.GetString("SelectItemsThatWillNotBePickedUp", resourceCulture);
            }
        }
        
        public static string SelectItemsWithoutTags {
            get {
                return ResourceManager.GetString("SelectItemsWithoutTags", resourceCulture);
            }
        }
        
        public static string SelectLicenseFile {
            get {
                return ResourceManager.GetString("SelectLicenseFile", resourceCulture);
            }
        }
        
        public static string SelectMissingItems {
            get {
                return ResourceManager.GetString("SelectMissingItems", resourceCulture);
            }
        }
        
        public static string SelectNewBagTag {
            get {
                return ResourceManager.GetString("SelectNewBagTag", resourceCulture);
            }
        }
        
        public static string SelectNewValue {
            get {
                return ResourceManager.GetString("SelectNewValue", resourceCulture);
            }
        }
        
        public static string SelectOptionPrompt {
            get {
                return ResourceManager.GetString("SelectOptionPrompt", resourceCulture);
            }
        }
        
        public static string SelectPersonalToolsToDelete {
            get {
                return ResourceManager.GetString("SelectPersonalToolsToDelete", resourceCulture);
            }
        }
        
        public static string SelectRowComponents {
            get {
                return ResourceManager.GetString("SelectRowComponents", resourceCulture);
            }
        }
        
        public static string SelectRowHeight {
            get {
                return ResourceManager.GetString("SelectRowHeight", resourceCulture);
            }
        }
        
        public static string SelectSecondaryWorkLocation {
            get {
                return ResourceManager.GetString("SelectSecondaryWorkLocation", resourceCulture);
            }
        }
        
        public static string SelectServiceConnection {
            get {
                return ResourceManager.GetString("SelectServiceConnection", resourceCulture);
            }
        }
        
        public static string SelectSoftwareUpdateFile {
            get {
                return ResourceManager.GetString("SelectSoftwareUpdateFile", resourceCulture);
            }
        }
        
        public static string SelectStatus {
            get {
                return ResourceManager.GetString("SelectStatus", resourceCulture);
            }
        }
        
        public static string SelectStatusToApplyToMissingTools {
            get {
                return ResourceManager.GetString("SelectStatusToApplyToMissingTools", resourceCulture);
            }
        }
        
        public static string SelectToolCourier {
            get {
                return ResourceManager.GetString("SelectToolCourier", resourceCulture);
            }
        }
        
        public static string SelectToolDeliveryLocation {
            get {
                return ResourceManager.GetString("SelectToolDeliveryLocation", resourceCulture);
            }
        }
        
        public static string SelectToolForDisplayedPocket {
            get {
                return ResourceManager.GetString("SelectToolForDisplayedPocket", resourceCulture);
            }
        }
        
        public static string SelectToolsToReceive {
            get {
                return ResourceManager.GetString("SelectToolsToReceive", resourceCulture);
            }
        }
        
        public static string SelectTransferCustodyFromEmployee {
            get {
                return ResourceManager.GetString("SelectTransferCustodyFromEmployee", resourceCulture);
            }
        }
        
        public static string SelectWorkFlow {
            get {
                return ResourceManager.GetString("SelectWorkFlow", resourceCulture);
            }
        }
        
        public static string SelectWorkLocation {
            get {
                return ResourceManager.GetString("SelectWorkLocation", resourceCulture);
            }
        }
        
        public static string SendTestEmail {
            get {
                return ResourceManager.GetString("SendTestEmail", resourceCulture);
            }
        }
        
        public static string SensitivityDecrease {
            get {
                return ResourceManager.GetString("SensitivityDecrease", resourceCulture);
            }
        }
        
        public static string SensitivityIncrease {
            get {
                return ResourceManager.GetString("SensitivityIncrease", resourceCulture);
            }
        }
        
        public static string SerialNumber {
            get {
                return ResourceManager.GetString("SerialNumber", resourceCulture);
            }
        }
        
        public static string SerialNumberAbbreviation {
            get {
                return ResourceManager.GetString("SerialNumberAbbreviation", resourceCulture);
            }
        }
        
        public static string SerialNumberDeviceTypeMismatch {
            get {
                return ResourceManager.GetString("SerialNumberDeviceTypeMismatch", resourceCulture);
            }
        }
        
        public static string SerialNumberEnter {
            get {
                return ResourceManager.GetString("SerialNumberEnter", resourceCulture);
            }
        }
        
        public static string Service {
            get {
                return ResourceManager.GetString("Service", resourceCulture);
            }
        }
        
        public static string ServiceComputer {
            get {
                return ResourceManager.GetString("ServiceComputer", resourceCulture);
            }
        }
        
        public static string ServiceConfiguration {
            get {
                return ResourceManager.GetString("ServiceConfiguration", resourceCulture);
            }
        }
        
        public static string ServiceConnection {
            get {
                return ResourceManager.GetString("ServiceConnection", resourceCulture);
            }
        }
        
        public static string ServiceConnectionError {
            get {
                return ResourceManager.GetString("ServiceConnectionError", resourceCulture);
            }
        }
        
        public static string ServiceConnectionRequired {
            get {
                return ResourceManager.GetString("ServiceConnectionRequired", resourceCulture);
            }
        }
        
        public static string ServiceJoinAccepted {
            get {
                return ResourceManager.GetString("ServiceJoinAccepted", resourceCulture);
            }
        }
        
        public static string ServiceJoinBackupAvailablePrompt {
            get {
                return ResourceManager.GetString("ServiceJoinBackupAvailablePrompt", resourceCulture);
            }
        }
        
        public static string ServiceJoinBackupLeaveActivePrompt {
            get {
                return ResourceManager.GetString("ServiceJoinBackupLeaveActivePrompt", resourceCulture);
            }
        }
        
        public static string ServiceJoinBackupScrapPrompt {
            get {
                return ResourceManager.GetString("ServiceJoinBackupScrapPrompt", resourceCulture);
            }
        }
        
        public static string ServiceJoinNoInfoMessage {
            get {
                return ResourceManager.GetString("ServiceJoinNoInfoMessage", resourceCulture);
            }
        }
        
        public static string ServiceJoinOverwriteBackupPrompt {
            get {
                return ResourceManager.GetString("ServiceJoinOverwriteBackupPrompt", resourceCulture);
            }
        }
        
        public static string ServiceJoinResumeAfterRestartPrompt {
            get {
                return ResourceManager.GetString("ServiceJoinResumeAfterRestartPrompt", resourceCulture);
            }
        }
        
        public static string ServiceLogs {
            get {
                return ResourceManager.GetString("ServiceLogs", resourceCulture);
            }
        }
        
        public static string ServiceModel {
            get {
                return ResourceManager.GetString("ServiceModel", resourceCulture);
            }
        }
        
        public static string ServiceName {
            get {
                return ResourceManager.GetString("ServiceName", resourceCulture);
            }
        }
        
        public static string ServicePortEnter {
            get {
                return ResourceManager.GetString("ServicePortEnter", resourceCulture);
            }
        }
        
        public static string ServiceRunning {
            get {
                return ResourceManager.GetString("ServiceRunning", resourceCulture);
            }
        }
        
        public static string ServiceUpdateFailed {
            get {
                return ResourceManager.GetString("ServiceUpdateFailed", resourceCulture);
            }
        }
        
        public static string ServiceUrl {
            get {
                return ResourceManager.GetString("ServiceUrl", resourceCulture);
            }
        }
        
        public static string ServiceURLEnter {
            get {
                return ResourceManager.GetString("ServiceURLEnter", resourceCulture);
            }
        }
        
        public static string SessionCompleteHyperlink {
            get {
                return ResourceManager.GetString("SessionCompleteHyperlink", resourceCulture);
            }
        }
        
        public static string SessionNotCompleteForEvent {
            get {
                return ResourceManager.GetString("SessionNotCompleteForEvent", resourceCulture);
            }
        }
        
        public static string Set {
            get {
                return ResourceManager.GetString("Set", resourceCulture);
            }
        }
        
        public static string SetColumnWidth {
            get {
                return ResourceManager.GetString("SetColumnWidth", resourceCulture);
            }
        }
        
        public static string SetStatusForUnconfirmedTool {
            get {
                return ResourceManager.GetString("SetStatusForUnconfirmedTool", resourceCulture);
            }
        }
        
        public static string SetStatusOnKitMismatch {
            get {
                return ResourceManager.GetString("SetStatusOnKitMismatch", resourceCulture);
            }
        }
        
        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        public static string Setup {
            get {
                return ResourceManager.GetString("Setup", resourceCulture);
            }
        }
        
        public static string SetValueToolTip {
            get {
                return ResourceManager.GetString("SetValueToolTip", resourceCulture);
            }
        }
        
        public static string SharePending {
            get {
                return ResourceManager.GetString("SharePending", resourceCulture);
            }
        }
        
        public static string ShareReport {
            get {
                return ResourceManager.GetString("ShareReport", resourceCulture);
            }
        }
        
        public static string Shifts {
            get {
                return ResourceManager.GetString("Shifts", resourceCulture);
            }
        }
        
        public static string Show {
            get {
                return ResourceManager.GetString("Show", resourceCulture);
            }
        }
        
        public static string ShowInFolder {
            get {
                return ResourceManager.GetString("ShowInFolder", resourceCulture);
            }
        }
        
        public static string Shutdown {
            get {
                return ResourceManager.GetString("Shutdown", resourceCulture);
            }
        }
        
        public static string ShutterWidth {
            get {
                return ResourceManager.GetString("ShutterWidth", resourceCulture);
            }
        }
        
        public static string ShutterWidthDetailedExplanation {
            get {
                return ResourceManager.GetString("ShutterWidthDetailedExplanation", resourceCulture);
            }
        }
        
        public static string Signature {
            get {
                return ResourceManager.GetString("Signature", resourceCulture);
            }
        }
    }
}
