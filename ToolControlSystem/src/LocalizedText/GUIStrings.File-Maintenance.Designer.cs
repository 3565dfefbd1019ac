namespace ToolControlSystem.LocalizedText {
    public partial class GUIStrings {

        public static string FileExists {
            get {
                return ResourceManager.GetString("FileExists", resourceCulture);
            }
        }
        
        public static string FileInUse {
            get {
                return ResourceManager.GetString("FileInUse", resourceCulture);
            }
        }
        
        public static string FileLoadFail {
            get {
                return ResourceManager.GetString("FileLoadFail", resourceCulture);
            }
        }
        
        public static string FilenameOrLink {
            get {
                return ResourceManager.GetString("FilenameOrLink", resourceCulture);
            }
        }
        
        public static string Files {
            get {
                return ResourceManager.GetString("Files", resourceCulture);
            }
        }
        
        public static string FileSaveError {
            get {
                return ResourceManager.GetString("FileSaveError", resourceCulture);
            }
        }
        
        public static string FileSavePrompt {
            get {
                return ResourceManager.GetString("FileSavePrompt", resourceCulture);
            }
        }
        
        public static string FileServerPath {
            get {
                return ResourceManager.GetString("FileServerPath", resourceCulture);
            }
        }
        
        public static string FileTooLarge {
            get {
                return ResourceManager.GetString("FileTooLarge", resourceCulture);
            }
        }
        
        public static string FileUploadComplete {
            get {
                return ResourceManager.GetString("FileUploadComplete", resourceCulture);
            }
        }
        
        public static string Filter {
            get {
                return ResourceManager.GetString("Filter", resourceCulture);
            }
        }
        
        public static string FilterBy {
            get {
                return ResourceManager.GetString("FilterBy", resourceCulture);
            }
        }
        
        public static string FilterCheckBoxPreamble {
            get {
                return ResourceManager.GetString("FilterCheckBoxPreamble", resourceCulture);
            }
        }
        
        public static string Filtered {
            get {
                return ResourceManager.GetString("Filtered", resourceCulture);
            }
        }
        
        public static string FilteredBy {
            get {
                return ResourceManager.GetString("FilteredBy", resourceCulture);
            }
        }
        
        public static string FilteredViewWarning {
            get {
                return ResourceManager.GetString("FilteredViewWarning", resourceCulture);
            }
        }
        
        public static string Filtering {
            get {
                return ResourceManager.GetString("Filtering", resourceCulture);
            }
        }
        
        public static string FilteringOnlyColumn {
            get {
                return ResourceManager.GetString("FilteringOnlyColumn", resourceCulture);
            }
        }
        
        public static string FilterKeywordExplanation {
            get {
                return ResourceManager.GetString("FilterKeywordExplanation", resourceCulture);
            }
        }
        
        public static string FilterSettingsSelect {
            get {
                return ResourceManager.GetString("FilterSettingsSelect", resourceCulture);
            }
        }
        
        public static string Finished {
            get {
                return ResourceManager.GetString("Finished", resourceCulture);
            }
        }
        
        public static string FinishedWithErrors {
            get {
                return ResourceManager.GetString("FinishedWithErrors", resourceCulture);
            }
        }
        
        public static string FirstName {
            get {
                return ResourceManager.GetString("FirstName", resourceCulture);
            }
        }
        
        public static string FoamChangesDispositionOldToolsPrompt {
            get {
                return ResourceManager.GetString("FoamChangesDispositionOldToolsPrompt", resourceCulture);
            }
        }
        
        public static string FoamFile {
            get {
                return ResourceManager.GetString("FoamFile", resourceCulture);
            }
        }
        
        public static string FoamFileMatchError {
            get {
                return ResourceManager.GetString("FoamFileMatchError", resourceCulture);
            }
        }
        
        public static string ForceHardwareReinitialize {
            get {
                return ResourceManager.GetString("ForceHardwareReinitialize", resourceCulture);
            }
        }
        
        public static string Forensics {
            get {
                return ResourceManager.GetString("Forensics", resourceCulture);
            }
        }
        
        public static string Format {
            get {
                return ResourceManager.GetString("Format", resourceCulture);
            }
        }
        
        public static string Found {
            get {
                return ResourceManager.GetString("Found", resourceCulture);
            }
        }
        
        public static string From {
            get {
                return ResourceManager.GetString("From", resourceCulture);
            }
        }
        
        public static string Full {
            get {
                return ResourceManager.GetString("Full", resourceCulture);
            }
        }
        
        public static string FullCalibrationPrestartWarning {
            get {
                return ResourceManager.GetString("FullCalibrationPrestartWarning", resourceCulture);
            }
        }
        
        public static string FullCurrentQuantity {
            get {
                return ResourceManager.GetString("FullCurrentQuantity", resourceCulture);
            }
        }
        
        public static string FullTrainingRequiredPrompt {
            get {
                return ResourceManager.GetString("FullTrainingRequiredPrompt", resourceCulture);
            }
        }
        
        public static string FxDoorOpenFailedErrorMessage {
            get {
                return ResourceManager.GetString("FxDoorOpenFailedErrorMessage", resourceCulture);
            }
        }
        
        public static string FxDoorPlungerSensor {
            get {
                return ResourceManager.GetString("FxDoorPlungerSensor", resourceCulture);
            }
        }
        
        public static string FxDoorWontCloseDiagnosticsTitle {
            get {
                return ResourceManager.GetString("FxDoorWontCloseDiagnosticsTitle", resourceCulture);
            }
        }
        
        public static string FxFrame {
            get {
                return ResourceManager.GetString("FxFrame", resourceCulture);
            }
        }
        
        public static string FxLatchAddressAssignment {
            get {
                return ResourceManager.GetString("FxLatchAddressAssignment", resourceCulture);
            }
        }
        
        public static string FxLatchAssignment_CloseDoors {
            get {
                return ResourceManager.GetString("FxLatchAssignment_CloseDoors", resourceCulture);
            }
        }
        
        public static string FxLatchAssignment_ConfirmOpenDoors {
            get {
                return ResourceManager.GetString("FxLatchAssignment_ConfirmOpenDoors", resourceCulture);
            }
        }
        
        public static string FxLatchAssignment_DoorCloseTimeout {
            get {
                return ResourceManager.GetString("FxLatchAssignment_DoorCloseTimeout", resourceCulture);
            }
        }
        
        public static string FxLatchAssignment_DoorOpenWarning {
            get {
                return ResourceManager.GetString("FxLatchAssignment_DoorOpenWarning", resourceCulture);
            }
        }
        
        public static string FxLatchAssignmentDoorCloseShortInstructions {
            get {
                return ResourceManager.GetString("FxLatchAssignmentDoorCloseShortInstructions", resourceCulture);
            }
        }
        
        public static string GetDataFromService {
            get {
                return ResourceManager.GetString("GetDataFromService", resourceCulture);
            }
        }
        
        public static string Global {
            get {
                return ResourceManager.GetString("Global", resourceCulture);
            }
        }
        
        public static string GrantingDatabaseUserPrivileges {
            get {
                return ResourceManager.GetString("GrantingDatabaseUserPrivileges", resourceCulture);
            }
        }
        
        public static string Group {
            get {
                return ResourceManager.GetString("Group", resourceCulture);
            }
        }
        
        public static string Grouping {
            get {
                return ResourceManager.GetString("Grouping", resourceCulture);
            }
        }
        
        public static string HardDriveCacheSettings {
            get {
                return ResourceManager.GetString("HardDriveCacheSettings", resourceCulture);
            }
        }
        
        public static string HardDriveCacheWarning {
            get {
                return ResourceManager.GetString("HardDriveCacheWarning", resourceCulture);
            }
        }
        
        public static string HardDriveClean {
            get {
                return ResourceManager.GetString("HardDriveClean", resourceCulture);
            }
        }
        
        public static string HardDriveCleanWarning {
            get {
                return ResourceManager.GetString("HardDriveCleanWarning", resourceCulture);
            }
        }
        
        public static string HardDriveFreeSpace {
            get {
                return ResourceManager.GetString("HardDriveFreeSpace", resourceCulture);
            }
        }
        
        public static string HardwareErrorAtLoginAttempt {
            get {
                return ResourceManager.GetString("HardwareErrorAtLoginAttempt", resourceCulture);
            }
        }
        
        public static string HardwareErrorPreventsAccess {
            get {
                return ResourceManager.GetString("HardwareErrorPreventsAccess", resourceCulture);
            }
        }
        
        public static string HardwareErrorRequiresRestart {
            get {
                return ResourceManager.GetString("HardwareErrorRequiresRestart", resourceCulture);
            }
        }
        
        public static string HardwareInitRequiredForImport {
            get {
                return ResourceManager.GetString("HardwareInitRequiredForImport", resourceCulture);
            }
        }
        
        public static string Header {
            get {
                return ResourceManager.GetString("Header", resourceCulture);
            }
        }
        
        public static string HeaderRowSelect {
            get {
                return ResourceManager.GetString("HeaderRowSelect", resourceCulture);
            }
        }
        
        public static string Help {
            get {
                return ResourceManager.GetString("Help", resourceCulture);
            }
        }
        
        public static string Hide {
            get {
                return ResourceManager.GetString("Hide", resourceCulture);
            }
        }
        
        public static string HideOkItems {
            get {
                return ResourceManager.GetString("HideOkItems", resourceCulture);
            }
        }
        
        public static string Highlight {
            get {
                return ResourceManager.GetString("Highlight", resourceCulture);
            }
        }
        
        public static string History {
            get {
                return ResourceManager.GetString("History", resourceCulture);
            }
        }
        
        public static string HoldDoorClosedReminder {
            get {
                return ResourceManager.GetString("HoldDoorClosedReminder", resourceCulture);
            }
        }
        
        public static string Home {
            get {
                return ResourceManager.GetString("Home", resourceCulture);
            }
        }
        
        public static string HomeLocation {
            get {
                return ResourceManager.GetString("HomeLocation", resourceCulture);
            }
        }
        
        public static string HomeLocationMustBeDevice {
            get {
                return ResourceManager.GetString("HomeLocationMustBeDevice", resourceCulture);
            }
        }
        
        public static string Horizontal {
            get {
                return ResourceManager.GetString("Horizontal", resourceCulture);
            }
        }
        
        public static string HostName {
            get {
                return ResourceManager.GetString("HostName", resourceCulture);
            }
        }
        
        public static string Hours {
            get {
                return ResourceManager.GetString("Hours", resourceCulture);
            }
        }
        
        public static string Http {
            get {
                return ResourceManager.GetString("Http", resourceCulture);
            }
        }
        
        public static string Https {
            get {
                return ResourceManager.GetString("Https", resourceCulture);
            }
        }
        
        public static string HueHistogram {
            get {
                return ResourceManager.GetString("HueHistogram", resourceCulture);
            }
        }
        
        public static string HwInfo {
            get {
                return ResourceManager.GetString("HwInfo", resourceCulture);
            }
        }
        
        public static string IAccept {
            get {
                return ResourceManager.GetString("IAccept", resourceCulture);
            }
        }
        
        public static string IdentificationAbbreviation {
            get {
                return ResourceManager.GetString("IdentificationAbbreviation", resourceCulture);
            }
        }
        
        public static string Ignore {
            get {
                return ResourceManager.GetString("Ignore", resourceCulture);
            }
        }
        
        public static string ImageBrightness {
            get {
                return ResourceManager.GetString("ImageBrightness", resourceCulture);
            }
        }
        
        public static string ImageDiagnosticsLockedInstructions {
            get {
                return ResourceManager.GetString("ImageDiagnosticsLockedInstructions", resourceCulture);
            }
        }
        
        public static string ImageDiagnosticsUnlockedInstructions {
            get {
                return ResourceManager.GetString("ImageDiagnosticsUnlockedInstructions", resourceCulture);
            }
        }
        
        public static string ImageFileFormatErrorMessage {
            get {
                return ResourceManager.GetString("ImageFileFormatErrorMessage", resourceCulture);
            }
        }
        
        public static string ImageNotAssociatedWithEvent {
            get {
                return ResourceManager.GetString("ImageNotAssociatedWithEvent", resourceCulture);
            }
        }
        
        public static string ImageViewRoiSelectPrompt {
            get {
                return ResourceManager.GetString("ImageViewRoiSelectPrompt", resourceCulture);
            }
        }
        
        public static string Import {
            get {
                return ResourceManager.GetString("Import", resourceCulture);
            }
        }
        
        public static string ImportedUnitsWarning {
            get {
                return ResourceManager.GetString("ImportedUnitsWarning", resourceCulture);
            }
        }
        
        public static string ImportFileTooLargeForRemote {
            get {
                return ResourceManager.GetString("ImportFileTooLargeForRemote", resourceCulture);
            }
        }
        
        public static string Importing {
            get {
                return ResourceManager.GetString("Importing", resourceCulture);
            }
        }
        
        public static string ImportLegacyDatabase {
            get {
                return ResourceManager.GetString("ImportLegacyDatabase", resourceCulture);
            }
        }
        
        public static string ImportLicenseFile {
            get {
                return ResourceManager.GetString("ImportLicenseFile", resourceCulture);
            }
        }
        
        public static string ImproperUseWillAffectSystemOperation {
            get {
                return ResourceManager.GetString("ImproperUseWillAffectSystemOperation", resourceCulture);
            }
        }
        
        public static string InactivityTimeoutLabel {
            get {
                return ResourceManager.GetString("InactivityTimeoutLabel", resourceCulture);
            }
        }
        
        public static string Include {
            get {
                return ResourceManager.GetString("Include", resourceCulture);
            }
        }
        
        public static string IncludesDeactivatedToolsAtSubLocation {
            get {
                return ResourceManager.GetString("IncludesDeactivatedToolsAtSubLocation", resourceCulture);
            }
        }
        
        public static string Incomplete {
            get {
                return ResourceManager.GetString("Incomplete", resourceCulture);
            }
        }
        
        public static string IncompleteColumn {
            get {
                return ResourceManager.GetString("IncompleteColumn", resourceCulture);
            }
        }
        
        public static string IncompleteDrawerScan {
            get {
                return ResourceManager.GetString("IncompleteDrawerScan", resourceCulture);
            }
        }
        
        public static string Incorrect {
            get {
                return ResourceManager.GetString("Incorrect", resourceCulture);
            }
        }
        
        public static string Increase {
            get {
                return ResourceManager.GetString("Increase", resourceCulture);
            }
        }
        
        public static string Increasing {
            get {
                return ResourceManager.GetString("Increasing", resourceCulture);
            }
        }
        
        public static string IncrementCurrentQuantity {
            get {
                return ResourceManager.GetString("IncrementCurrentQuantity", resourceCulture);
            }
        }
        
        public static string Info {
            get {
                return ResourceManager.GetString("Info", resourceCulture);
            }
        }
        
        public static string InheritedFromParent {
            get {
                return ResourceManager.GetString("InheritedFromParent", resourceCulture);
            }
        }
        
        public static string InheritOptionsFrom {
            get {
                return ResourceManager.GetString("InheritOptionsFrom", resourceCulture);
            }
        }
        
        public static string Initializing {
            get {
                return ResourceManager.GetString("Initializing", resourceCulture);
            }
        }
        
        public static string InitialMaintenancePeriodExplanation {
            get {
                return ResourceManager.GetString("InitialMaintenancePeriodExplanation", resourceCulture);
            }
        }
        
        public static string InitialMaintenancePeriodTitle {
            get {
                return ResourceManager.GetString("InitialMaintenancePeriodTitle", resourceCulture);
            }
        }
        
        public static string InKitAbbrev {
            get {
                return ResourceManager.GetString("InKitAbbrev", resourceCulture);
            }
        }
        
        public static string Inline {
            get {
                return ResourceManager.GetString("Inline", resourceCulture);
            }
        }
        
        public static string InProcess {
            get {
                return ResourceManager.GetString("InProcess", resourceCulture);
            }
        }
        
        public static string Inspect {
            get {
                return ResourceManager.GetString("Inspect", resourceCulture);
            }
        }
        
        public static string InstallationId {
            get {
                return ResourceManager.GetString("InstallationId", resourceCulture);
            }
        }
        
        public static string InstanceAlreadyRunning {
            get {
                return ResourceManager.GetString("InstanceAlreadyRunning", resourceCulture);
            }
        }
        
        public static string Instances {
            get {
                return ResourceManager.GetString("Instances", resourceCulture);
            }
        }
        
        public static string Instructions {
            get {
                return ResourceManager.GetString("Instructions", resourceCulture);
            }
        }
        
        public static string InsufficientPermissions {
            get {
                return ResourceManager.GetString("InsufficientPermissions", resourceCulture);
            }
        }
        
        public static string InternalNetwork {
            get {
                return ResourceManager.GetString("InternalNetwork", resourceCulture);
            }
        }
        
        public static string Invalid {
            get {
                return ResourceManager.GetString("Invalid", resourceCulture);
            }
        }
        
        public static string InvalidatesAuditConfirmations {
            get {
                return ResourceManager.GetString("InvalidatesAuditConfirmations", resourceCulture);
            }
        }
        
        public static string InvalidParameter {
            get {
                return ResourceManager.GetString("InvalidParameter", resourceCulture);
            }
        }
        
        public static string InvalidReportType {
            get {
                return ResourceManager.GetString("InvalidReportType", resourceCulture);
            }
        }
        
        public static string InvalidScanForWorkLocation {
            get {
                return ResourceManager.GetString("InvalidScanForWorkLocation", resourceCulture);
            }
        }
        
        public static string Inventory {
            get {
                return ResourceManager.GetString("Inventory", resourceCulture);
            }
        }
        
        public static string IsMember {
            get {
                return ResourceManager.GetString("IsMember", resourceCulture);
            }
        }
        
        public static string IsolatedColumn {
            get {
                return ResourceManager.GetString("IsolatedColumn", resourceCulture);
            }
        }
        
        public static string IsolatedDot {
            get {
                return ResourceManager.GetString("IsolatedDot", resourceCulture);
            }
        }
        
        public static string IsolatedRow {
            get {
                return ResourceManager.GetString("IsolatedRow", resourceCulture);
            }
        }
        
        public static string IssueBehavior {
            get {
                return ResourceManager.GetString("IssueBehavior", resourceCulture);
            }
        }
        
        public static string Issued {
            get {
                return ResourceManager.GetString("Issued", resourceCulture);
            }
        }
        
        public static string IssuedAt {
            get {
                return ResourceManager.GetString("IssuedAt", resourceCulture);
            }
        }
        
        public static string IssuedDevices {
            get {
                return ResourceManager.GetString("IssuedDevices", resourceCulture);
            }
        }
        
        public static string IssuedToolLockOut {
            get {
                return ResourceManager.GetString("IssuedToolLockOut", resourceCulture);
            }
        }
        
        public static string IssuedToolLockOutConfiguration {
            get {
                return ResourceManager.GetString("IssuedToolLockOutConfiguration", resourceCulture);
            }
        }
        
        public static string IssuedToolPastDue {
            get {
                return ResourceManager.GetString("IssuedToolPastDue", resourceCulture);
            }
        }
        
        public static string IssuedToolPastDueNote {
            get {
                return ResourceManager.GetString("IssuedToolPastDueNote", resourceCulture);
            }
        }
        
        public static string IssuedTools {
            get {
                return ResourceManager.GetString("IssuedTools", resourceCulture);
            }
        }
        
        public static string IssuedUsers {
            get {
                return ResourceManager.GetString("IssuedUsers", resourceCulture);
            }
        }
        
        public static string IssueResolved {
            get {
                return ResourceManager.GetString("IssueResolved", resourceCulture);
            }
        }
        
        public static string ItemNotFound {
            get {
                return ResourceManager.GetString("ItemNotFound", resourceCulture);
            }
        }
        
        public static string ItemRemovedByUpdate {
            get {
                return ResourceManager.GetString("ItemRemovedByUpdate", resourceCulture);
            }
        }
        
        public static string ItemsBehindClosedDoors {
            get {
                return ResourceManager.GetString("ItemsBehindClosedDoors", resourceCulture);
            }
        }
        
        public static string ItemsToLeave {
            get {
                return ResourceManager.GetString("ItemsToLeave", resourceCulture);
            }
        }
        
        public static string ItemsToTake {
            get {
                return ResourceManager.GetString("ItemsToTake", resourceCulture);
            }
        }
        
        public static string ItemsWithAttachedTags {
            get {
                return ResourceManager.GetString("ItemsWithAttachedTags", resourceCulture);
            }
        }
        
        public static string ItemsWithMissingTags {
            get {
                return ResourceManager.GetString("ItemsWithMissingTags", resourceCulture);
            }
        }
        
        public static string ITMenu {
            get {
                return ResourceManager.GetString("ITMenu", resourceCulture);
            }
        }
        
        public static string JoinRequest {
            get {
                return ResourceManager.GetString("JoinRequest", resourceCulture);
            }
        }
        
        public static string JumpTo {
            get {
                return ResourceManager.GetString("JumpTo", resourceCulture);
            }
        }
        
        public static string JumpToProcessStartScreen {
            get {
                return ResourceManager.GetString("JumpToProcessStartScreen", resourceCulture);
            }
        }
        
        public static string Key {
            get {
                return ResourceManager.GetString("Key", resourceCulture);
            }
        }
        
        public static string Keyboard {
            get {
                return ResourceManager.GetString("Keyboard", resourceCulture);
            }
        }
        
        public static string KeyboardLowerCaseSymbol {
            get {
                return ResourceManager.GetString("KeyboardLowerCaseSymbol", resourceCulture);
            }
        }
        
        public static string KeyboardSymbolsSymbol {
            get {
                return ResourceManager.GetString("KeyboardSymbolsSymbol", resourceCulture);
            }
        }
        
        public static string KeyboardUpperCaseSymbol {
            get {
                return ResourceManager.GetString("KeyboardUpperCaseSymbol", resourceCulture);
            }
        }
        
        public static string KeypadRow1 {
            get {
                return ResourceManager.GetString("KeypadRow1", resourceCulture);
            }
        }
        
        public static string KeypadRow1Alt {
            get {
                return ResourceManager.GetString("KeypadRow1Alt", resourceCulture);
            }
        }
        
        public static string KeypadRow2 {
            get {
                return ResourceManager.GetString("KeypadRow2", resourceCulture);
            }
        }
        
        public static string KeypadRow2Alt {
            get {
                return ResourceManager.GetString("KeypadRow2Alt", resourceCulture);
            }
        }
        
        public static string KeypadRow3 {
            get {
                return ResourceManager.GetString("KeypadRow3", resourceCulture);
            }
        }
        
        public static string KeypadRow3Alt {
            get {
                return ResourceManager.GetString("KeypadRow3Alt", resourceCulture);
            }
        }
        
        public static string KeypadRow4 {
            get {
                return ResourceManager.GetString("KeypadRow4", resourceCulture);
            }
        }
        
        public static string KeypadRow4Alt {
            get {
                return ResourceManager.GetString("KeypadRow4Alt", resourceCulture);
            }
        }
        
        public static string Kit {
            get {
                return ResourceManager.GetString("Kit", resourceCulture);
            }
        }
        
        public static string KitInspectAllLocations {
            get {
                return ResourceManager.GetString("KitInspectAllLocations", resourceCulture);
            }
        }
        
        public static string KitIsEmpty {
            get {
                return ResourceManager.GetString("KitIsEmpty", resourceCulture);
            }
        }
        
        public static string KitLowQuantity {
            get {
                return ResourceManager.GetString("KitLowQuantity", resourceCulture);
            }
        }
        
        public static string KitMustBeSavedFirst {
            get {
                return ResourceManager.GetString("KitMustBeSavedFirst", resourceCulture);
            }
        }
        
        public static string KitNeedsInstance {
            get {
                return ResourceManager.GetString("KitNeedsInstance", resourceCulture);
            }
        }
        
        public static string KitOrphan {
            get {
                return ResourceManager.GetString("KitOrphan", resourceCulture);
            }
        }
        
        public static string Kits {
            get {
                return ResourceManager.GetString("Kits", resourceCulture);
            }
        }
        
        public static string KitTemplateTool {
            get {
                return ResourceManager.GetString("KitTemplateTool", resourceCulture);
            }
        }
        
        public static string KitToolHasPocket {
            get {
                return ResourceManager.GetString("KitToolHasPocket", resourceCulture);
            }
        }
        
        public static string LabelCount {
            get {
                return ResourceManager.GetString("LabelCount", resourceCulture);
            }
        }
        
        public static string LabelPrinterZebra {
            get {
                return ResourceManager.GetString("LabelPrinterZebra", resourceCulture);
            }
        }
        
        public static string Language {
            get {
                return ResourceManager.GetString("Language", resourceCulture);
            }
        }
        
        public static string LanguageSelectPrompt {
            get {
                return ResourceManager.GetString("LanguageSelectPrompt", resourceCulture);
            }
        }
        
        public static string LastName {
            get {
                return ResourceManager.GetString("LastName", resourceCulture);
            }
        }
        
        public static string LastUpdated {
            get {
                return ResourceManager.GetString("LastUpdated", resourceCulture);
            }
        }
        
        public static string Latch {
            get {
                return ResourceManager.GetString("Latch", resourceCulture);
            }
        }
        
        public static string LeaveActive {
            get {
                return ResourceManager.GetString("LeaveActive", resourceCulture);
            }
        }
        
        public static string LeaveEmpty {
            get {
                return ResourceManager.GetString("LeaveEmpty", resourceCulture);
            }
        }
        
        public static string LeaveEmptyCompartment {
            get {
                return ResourceManager.GetString("LeaveEmptyCompartment", resourceCulture);
            }
        }
        
        public static string LeaveUnconfirmedToolsInBag {
            get {
                return ResourceManager.GetString("LeaveUnconfirmedToolsInBag", resourceCulture);
            }
        }
        
        public static string Left {
            get {
                return ResourceManager.GetString("Left", resourceCulture);
            }
        }
        
        public static string LegacyImport_AreYouSure {
            get {
                return ResourceManager.GetString("LegacyImport_AreYouSure", resourceCulture);
            }
        }
        
        public static string LegacyImportCameraCalError {
            get {
                return ResourceManager.GetString("LegacyImportCameraCalError", resourceCulture);
            }
        }
        
        public static string LegacyImportHardwareErrorPrompt {
            get {
                return ResourceManager.GetString("LegacyImportHardwareErrorPrompt", resourceCulture);
            }
        }
        
        public static string LegacyOptions_CombineIdenticalTemplates {
            get {
                return ResourceManager.GetString("LegacyOptions_CombineIdenticalTemplates", resourceCulture);
            }
        }
        
        public static string LegacyOptions_ImportEmployeeImages {
            get {
                return ResourceManager.GetString("LegacyOptions_ImportEmployeeImages", resourceCulture);
            }
        }
        
        public static string LegacyOptions_ImportStatusTypes {
            get {
                return ResourceManager.GetString("LegacyOptions_ImportStatusTypes", resourceCulture);
            }
        }
        
        public static string LegacyOptions_ImportZones {
            get {
                return ResourceManager.GetString("LegacyOptions_ImportZones", resourceCulture);
            }
        }
        
        public static string LegacyOptions_Select {
            get {
                return ResourceManager.GetString("LegacyOptions_Select", resourceCulture);
            }
        }
        
        public static string LegacyOptions_SplitGroupsByProfiles {
            get {
                return ResourceManager.GetString("LegacyOptions_SplitGroupsByProfiles", resourceCulture);
            }
        }
        
        public static string License {
            get {
                return ResourceManager.GetString("License", resourceCulture);
            }
        }
        
        public static string LicenseExpirationWarning {
            get {
                return ResourceManager.GetString("LicenseExpirationWarning", resourceCulture);
            }
        }
        
        public static string LicenseExpired {
            get {
                return ResourceManager.GetString("LicenseExpired", resourceCulture);
            }
        }
        
        public static string Licensing {
            get {
                return ResourceManager.GetString("Licensing", resourceCulture);
            }
        }
        
        public static string LinkUrl {
            get {
                return ResourceManager.GetString("LinkUrl", resourceCulture);
            }
        }
        
        public static string LiveView {
            get {
                return ResourceManager.GetString("LiveView", resourceCulture);
            }
        }
        
        public static string LoadCompartmentInventoryInstructions {
            get {
                return ResourceManager.GetString("LoadCompartmentInventoryInstructions", resourceCulture);
            }
        }
        
        public static string LocalFileServers {
            get {
                return ResourceManager.GetString("LocalFileServers", resourceCulture);
            }
        }
        
        public static string LocalInstallationId {
            get {
                return ResourceManager.GetString("LocalInstallationId", resourceCulture);
            }
        }
        
        public static string LocalSettings {
            get {
                return ResourceManager.GetString("LocalSettings", resourceCulture);
            }
        }
        
        public static string Locating {
            get {
                return ResourceManager.GetString("Locating", resourceCulture);
            }
        }
        
        public static string Location {
            get {
                return ResourceManager.GetString("Location", resourceCulture);
            }
        }
        
        public static string LocationDestination {
            get {
                return ResourceManager.GetString("LocationDestination", resourceCulture);
            }
        }
        
        public static string LocationFavoritesExplanation {
            get {
                return ResourceManager.GetString("LocationFavoritesExplanation", resourceCulture);
            }
        }
        
        public static string LocationFilterExcludesItem {
            get {
                return ResourceManager.GetString("LocationFilterExcludesItem", resourceCulture);
            }
        }
        
        public static string LocationSource {
            get {
                return ResourceManager.GetString("LocationSource", resourceCulture);
            }
        }
        
        public static string LocationTree {
            get {
                return ResourceManager.GetString("LocationTree", resourceCulture);
            }
        }
        
        public static string LocationTypeDoesNotSupportAuditAssignments {
            get {
                return ResourceManager.GetString("LocationTypeDoesNotSupportAuditAssignments", resourceCulture);
            }
        }
        
        public static string Lock {
            get {
                return ResourceManager.GetString("Lock", resourceCulture);
            }
        }
        
        public static string LockBoard {
            get {
                return ResourceManager.GetString("LockBoard", resourceCulture);
            }
        }
        
        public static string LockBoardPi {
            get {
                return ResourceManager.GetString("LockBoardPi", resourceCulture);
            }
        }
        
        public static string Locked {
            get {
                return ResourceManager.GetString("Locked", resourceCulture);
            }
        }
        
        public static string Locking {
            get {
                return ResourceManager.GetString("Locking", resourceCulture);
            }
        }
        
        public static string LockWithKeyPrompt {
            get {
                return ResourceManager.GetString("LockWithKeyPrompt", resourceCulture);
            }
        }
        
        public static string LogFileView {
            get {
                return ResourceManager.GetString("LogFileView", resourceCulture);
            }
        }
        
        public static string Login {
            get {
                return ResourceManager.GetString("Login", resourceCulture);
            }
        }
        
        public static string LoginFailed {
            get {
                return ResourceManager.GetString("LoginFailed", resourceCulture);
            }
        }
        
        public static string LogInNoHardwareAccess {
            get {
                return ResourceManager.GetString("LogInNoHardwareAccess", resourceCulture);
            }
        }
        
        public static string LoginScanAttendantBadge {
            get {
                return ResourceManager.GetString("LoginScanAttendantBadge", resourceCulture);
            }
        }
        
        public static string LoginScanEmployeeBadge {
            get {
                return ResourceManager.GetString("LoginScanEmployeeBadge", resourceCulture);
            }
        }
        
        public static string LogInWithErrorPrompt {
            get {
                return ResourceManager.GetString("LogInWithErrorPrompt", resourceCulture);
            }
        }
        
        public static string Logout {
            get {
                return ResourceManager.GetString("Logout", resourceCulture);
            }
        }
        
        public static string LOGOUT_ALL_CAPS {
            get {
                return ResourceManager.GetString("LOGOUT_ALL_CAPS", resourceCulture);
            }
        }
        
        public static string LogoutAlertWarningHeader {
            get {
                return ResourceManager.GetString("LogoutAlertWarningHeader", resourceCulture);
            }
        }
        
        public static string LogoutClick {
            get {
                return ResourceManager.GetString("LogoutClick", resourceCulture);
            }
        }
        
        public static string LogoutCloseDoor {
            get {
                return ResourceManager.GetString("LogoutCloseDoor", resourceCulture);
            }
        }
        
        public static string LogoutErrorPrompt {
            get {
                return ResourceManager.GetString("LogoutErrorPrompt", resourceCulture);
            }
        }
        
        public static string LogoutForAccess {
            get {
                return ResourceManager.GetString("LogoutForAccess", resourceCulture);
            }
        }
        
        public static string LongTaskProceedConfirmation {
            get {
                return ResourceManager.GetString("LongTaskProceedConfirmation", resourceCulture);
            }
        }
        
        public static string MainMenu {
            get {
                return ResourceManager.GetString("MainMenu", resourceCulture);
            }
        }
        
        public static string MaintenanceCalibration {
            get {
                return ResourceManager.GetString("MaintenanceCalibration", resourceCulture);
            }
        }
        
        public static string MaintenanceCycles {
            get {
                return ResourceManager.GetString("MaintenanceCycles", resourceCulture);
            }
        }
        
        public static string MaintenanceInfo {
            get {
                return ResourceManager.GetString("MaintenanceInfo", resourceCulture);
            }
        }
    }
}
