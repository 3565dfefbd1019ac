#pragma warning disable 1591

namespace ToolControlSystem.LocalizedText {
    
    
    public partial class GUIStrings {
        
        public static string MaintenanceInspection {
            get {
                return ResourceManager.GetString("MaintenanceInspection", resourceCulture);
            }
        }
        
        public static string MaintenanceIssues {
            get {
                return ResourceManager.GetString("MaintenanceIssues", resourceCulture);
            }
        }
        
        public static string MaintenanceLastDate {
            get {
                return ResourceManager.GetString("MaintenanceLastDate", resourceCulture);
            }
        }
        
        public static string MaintenanceType {
            get {
                return ResourceManager.GetString("MaintenanceType", resourceCulture);
            }
        }
        
        public static string MaintenanceTypes {
            get {
                return ResourceManager.GetString("MaintenanceTypes", resourceCulture);
            }
        }
        
        public static string MaintenanceUpdate {
            get {
                return ResourceManager.GetString("MaintenanceUpdate", resourceCulture);
            }
        }
        
        public static string MaintenanceUses {
            get {
                return ResourceManager.GetString("MaintenanceUses", resourceCulture);
            }
        }
        
        public static string MaintenanceWarningMustBeLessThanStandardPeriod {
            get {
                return ResourceManager.GetString("MaintenanceWarningMustBeLessThanStandardPeriod", resourceCulture);
            }
        }
        
        public static string MakeSureCorrectDoorSelected {
            get {
                return ResourceManager.GetString("MakeSureCorrectDoorSelected", resourceCulture);
            }
        }
        
        public static string MakeSureDoorIsOpen {
            get {
                return ResourceManager.GetString("MakeSureDoorIsOpen", resourceCulture);
            }
        }
        
        public static string ManagedToolsOut {
            get {
                return ResourceManager.GetString("ManagedToolsOut", resourceCulture);
            }
        }
        
        public static string ManagedToolsOutHeader {
            get {
                return ResourceManager.GetString("ManagedToolsOutHeader", resourceCulture);
            }
        }
        
        public static string ManuallyConfirmTheItemTags {
            get {
                return ResourceManager.GetString("ManuallyConfirmTheItemTags", resourceCulture);
            }
        }
        
        public static string ManualRecoveryRequired {
            get {
                return ResourceManager.GetString("ManualRecoveryRequired", resourceCulture);
            }
        }
        
        public static string ManufacturingDate {
            get {
                return ResourceManager.GetString("ManufacturingDate", resourceCulture);
            }
        }
        
        public static string MassMoveHomeError {
            get {
                return ResourceManager.GetString("MassMoveHomeError", resourceCulture);
            }
        }
        
        public static string MassToolHomeLocationWarning {
            get {
                return ResourceManager.GetString("MassToolHomeLocationWarning", resourceCulture);
            }
        }
        
        public static string MasterAlreadyExistsInTemplate {
            get {
                return ResourceManager.GetString("MasterAlreadyExistsInTemplate", resourceCulture);
            }
        }
        
        public static string MasterMaintenance {
            get {
                return ResourceManager.GetString("MasterMaintenance", resourceCulture);
            }
        }
        
        public static string MasterTemplate {
            get {
                return ResourceManager.GetString("MasterTemplate", resourceCulture);
            }
        }
        
        public static string MasterTool {
            get {
                return ResourceManager.GetString("MasterTool", resourceCulture);
            }
        }
        
        public static string MasterToolImage {
            get {
                return ResourceManager.GetString("MasterToolImage", resourceCulture);
            }
        }
        
        public static string MasterToolKitTemplates {
            get {
                return ResourceManager.GetString("MasterToolKitTemplates", resourceCulture);
            }
        }
        
        public static string MasterToolsAssigned {
            get {
                return ResourceManager.GetString("MasterToolsAssigned", resourceCulture);
            }
        }
        
        public static string Max {
            get {
                return ResourceManager.GetString("Max", resourceCulture);
            }
        }
        
        public static string Maximum {
            get {
                return ResourceManager.GetString("Maximum", resourceCulture);
            }
        }
        
        public static string MaxLights {
            get {
                return ResourceManager.GetString("MaxLights", resourceCulture);
            }
        }
        
        public static string MemberOfKit {
            get {
                return ResourceManager.GetString("MemberOfKit", resourceCulture);
            }
        }
        
        public static string MemberOfKits {
            get {
                return ResourceManager.GetString("MemberOfKits", resourceCulture);
            }
        }
        
        public static string Members {
            get {
                return ResourceManager.GetString("Members", resourceCulture);
            }
        }
        
        public static string Memberships {
            get {
                return ResourceManager.GetString("Memberships", resourceCulture);
            }
        }
        
        public static string MeShort {
            get {
                return ResourceManager.GetString("MeShort", resourceCulture);
            }
        }
        
        public static string Min {
            get {
                return ResourceManager.GetString("Min", resourceCulture);
            }
        }
        
        public static string MInitial {
            get {
                return ResourceManager.GetString("MInitial", resourceCulture);
            }
        }
        
        public static string MinQuantity {
            get {
                return ResourceManager.GetString("MinQuantity", resourceCulture);
            }
        }
        
        public static string Minutes {
            get {
                return ResourceManager.GetString("Minutes", resourceCulture);
            }
        }
        
        public static string MissingDeviceSerialNumberStartupPrompt {
            get {
                return ResourceManager.GetString("MissingDeviceSerialNumberStartupPrompt", resourceCulture);
            }
        }
        
        public static string MissingItems {
            get {
                return ResourceManager.GetString("MissingItems", resourceCulture);
            }
        }
        
        public static string MissingTagsWarning {
            get {
                return ResourceManager.GetString("MissingTagsWarning", resourceCulture);
            }
        }
        
        public static string MissingTemplateTool {
            get {
                return ResourceManager.GetString("MissingTemplateTool", resourceCulture);
            }
        }
        
        public static string Model_01 {
            get {
                return ResourceManager.GetString("Model_01", resourceCulture);
            }
        }
        
        public static string Model_02 {
            get {
                return ResourceManager.GetString("Model_02", resourceCulture);
            }
        }
        
        public static string Model_05 {
            get {
                return ResourceManager.GetString("Model_05", resourceCulture);
            }
        }
        
        public static string Model_06 {
            get {
                return ResourceManager.GetString("Model_06", resourceCulture);
            }
        }
        
        public static string Model_11 {
            get {
                return ResourceManager.GetString("Model_11", resourceCulture);
            }
        }
        
        public static string Model_12 {
            get {
                return ResourceManager.GetString("Model_12", resourceCulture);
            }
        }
        
        public static string Model_21 {
            get {
                return ResourceManager.GetString("Model_21", resourceCulture);
            }
        }
        
        public static string Model_22 {
            get {
                return ResourceManager.GetString("Model_22", resourceCulture);
            }
        }
        
        public static string Model_31 {
            get {
                return ResourceManager.GetString("Model_31", resourceCulture);
            }
        }
        
        public static string Model_32 {
            get {
                return ResourceManager.GetString("Model_32", resourceCulture);
            }
        }
        
        public static string Model_41 {
            get {
                return ResourceManager.GetString("Model_41", resourceCulture);
            }
        }
        
        public static string Model_42 {
            get {
                return ResourceManager.GetString("Model_42", resourceCulture);
            }
        }
        
        public static string Model_43 {
            get {
                return ResourceManager.GetString("Model_43", resourceCulture);
            }
        }
        
        public static string Model_44 {
            get {
                return ResourceManager.GetString("Model_44", resourceCulture);
            }
        }
        
        public static string Model_51 {
            get {
                return ResourceManager.GetString("Model_51", resourceCulture);
            }
        }
        
        public static string Model_52 {
            get {
                return ResourceManager.GetString("Model_52", resourceCulture);
            }
        }
        
        public static string Model_61 {
            get {
                return ResourceManager.GetString("Model_61", resourceCulture);
            }
        }
        
        public static string Model_62 {
            get {
                return ResourceManager.GetString("Model_62", resourceCulture);
            }
        }
        
        public static string Model_63 {
            get {
                return ResourceManager.GetString("Model_63", resourceCulture);
            }
        }
        
        public static string Model_64 {
            get {
                return ResourceManager.GetString("Model_64", resourceCulture);
            }
        }
        
        public static string Model_71 {
            get {
                return ResourceManager.GetString("Model_71", resourceCulture);
            }
        }
        
        public static string Model_72 {
            get {
                return ResourceManager.GetString("Model_72", resourceCulture);
            }
        }
        
        public static string Model_81 {
            get {
                return ResourceManager.GetString("Model_81", resourceCulture);
            }
        }
        
        public static string Model_82 {
            get {
                return ResourceManager.GetString("Model_82", resourceCulture);
            }
        }
        
        public static string Model_83 {
            get {
                return ResourceManager.GetString("Model_83", resourceCulture);
            }
        }
        
        public static string Model_84 {
            get {
                return ResourceManager.GetString("Model_84", resourceCulture);
            }
        }
        
        public static string Model_A8 {
            get {
                return ResourceManager.GetString("Model_A8", resourceCulture);
            }
        }
        
        public static string MoveDown {
            get {
                return ResourceManager.GetString("MoveDown", resourceCulture);
            }
        }
        
        public static string MoveToolsToDevice {
            get {
                return ResourceManager.GetString("MoveToolsToDevice", resourceCulture);
            }
        }
        
        public static string MoveUp {
            get {
                return ResourceManager.GetString("MoveUp", resourceCulture);
            }
        }
        
        public static string MultiLanguageEnable {
            get {
                return ResourceManager.GetString("MultiLanguageEnable", resourceCulture);
            }
        }
        
        public static string MultipleEmployees {
            get {
                return ResourceManager.GetString("MultipleEmployees", resourceCulture);
            }
        }
        
        public static string MustBeEmpty {
            get {
                return ResourceManager.GetString("MustBeEmpty", resourceCulture);
            }
        }
        
        public static string MustHaveEmployeeWithEditProfilesPermission {
            get {
                return ResourceManager.GetString("MustHaveEmployeeWithEditProfilesPermission", resourceCulture);
            }
        }
        
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        public static string NegativeError {
            get {
                return ResourceManager.GetString("NegativeError", resourceCulture);
            }
        }
        
        public static string Network_Sharing {
            get {
                return ResourceManager.GetString("Network_Sharing", resourceCulture);
            }
        }
        
        public static string NetworkInfo {
            get {
                return ResourceManager.GetString("NetworkInfo", resourceCulture);
            }
        }
        
        public static string NetworkSetup {
            get {
                return ResourceManager.GetString("NetworkSetup", resourceCulture);
            }
        }
        
        public static string New {
            get {
                return ResourceManager.GetString("New", resourceCulture);
            }
        }
        
        public static string NewCameraHardwareDetected {
            get {
                return ResourceManager.GetString("NewCameraHardwareDetected", resourceCulture);
            }
        }
        
        public static string NewItemTypeSelectPrompt {
            get {
                return ResourceManager.GetString("NewItemTypeSelectPrompt", resourceCulture);
            }
        }
        
        public static string NewPassword {
            get {
                return ResourceManager.GetString("NewPassword", resourceCulture);
            }
        }
        
        public static string NewQuantity {
            get {
                return ResourceManager.GetString("NewQuantity", resourceCulture);
            }
        }
        
        public static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }
        
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        public static string NoAvailableItemsToFilter {
            get {
                return ResourceManager.GetString("NoAvailableItemsToFilter", resourceCulture);
            }
        }
        
        public static string NoChange {
            get {
                return ResourceManager.GetString("NoChange", resourceCulture);
            }
        }
        
        public static string NoInputDetected {
            get {
                return ResourceManager.GetString("NoInputDetected", resourceCulture);
            }
        }
        
        public static string NoLocationSpecified {
            get {
                return ResourceManager.GetString("NoLocationSpecified", resourceCulture);
            }
        }
        
        public static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }
        
        public static string NoneAvailable {
            get {
                return ResourceManager.GetString("NoneAvailable", resourceCulture);
            }
        }
        
        public static string NonNumberedItemHeader {
            get {
                return ResourceManager.GetString("NonNumberedItemHeader", resourceCulture);
            }
        }
        
        public static string NoOptions {
            get {
                return ResourceManager.GetString("NoOptions", resourceCulture);
            }
        }
        
        public static string Normal {
            get {
                return ResourceManager.GetString("Normal", resourceCulture);
            }
        }
        
        public static string NormallyDisabled {
            get {
                return ResourceManager.GetString("NormallyDisabled", resourceCulture);
            }
        }
        
        public static string NoSubLocations {
            get {
                return ResourceManager.GetString("NoSubLocations", resourceCulture);
            }
        }
        
        public static string NoTag {
            get {
                return ResourceManager.GetString("NoTag", resourceCulture);
            }
        }
        
        public static string NoTagFound {
            get {
                return ResourceManager.GetString("NoTagFound", resourceCulture);
            }
        }
        
        public static string NotAvailable {
            get {
                return ResourceManager.GetString("NotAvailable", resourceCulture);
            }
        }
        
        public static string NotConnected {
            get {
                return ResourceManager.GetString("NotConnected", resourceCulture);
            }
        }
        
        public static string NotDefined {
            get {
                return ResourceManager.GetString("NotDefined", resourceCulture);
            }
        }
        
        public static string Notes {
            get {
                return ResourceManager.GetString("Notes", resourceCulture);
            }
        }
        
        public static string NotFound {
            get {
                return ResourceManager.GetString("NotFound", resourceCulture);
            }
        }
        
        public static string NotificationAddedSuccessfully {
            get {
                return ResourceManager.GetString("NotificationAddedSuccessfully", resourceCulture);
            }
        }
        
        public static string NotificationError {
            get {
                return ResourceManager.GetString("NotificationError", resourceCulture);
            }
        }
        
        public static string Notifications {
            get {
                return ResourceManager.GetString("Notifications", resourceCulture);
            }
        }
        
        public static string NotInTemplate {
            get {
                return ResourceManager.GetString("NotInTemplate", resourceCulture);
            }
        }
        
        public static string NoToolsAvaliableForDelivery {
            get {
                return ResourceManager.GetString("NoToolsAvaliableForDelivery", resourceCulture);
            }
        }
        
        public static string NoToolViewPermissions {
            get {
                return ResourceManager.GetString("NoToolViewPermissions", resourceCulture);
            }
        }
        
        public static string NotRecommended {
            get {
                return ResourceManager.GetString("NotRecommended", resourceCulture);
            }
        }
        
        public static string NotReturning {
            get {
                return ResourceManager.GetString("NotReturning", resourceCulture);
            }
        }
        
        public static string NotSupported {
            get {
                return ResourceManager.GetString("NotSupported", resourceCulture);
            }
        }
        
        public static string NotSystemUser {
            get {
                return ResourceManager.GetString("NotSystemUser", resourceCulture);
            }
        }
        
        public static string NotUnique {
            get {
                return ResourceManager.GetString("NotUnique", resourceCulture);
            }
        }
        
        public static string NoValidPattern {
            get {
                return ResourceManager.GetString("NoValidPattern", resourceCulture);
            }
        }
        
        public static string NoWorkLocations {
            get {
                return ResourceManager.GetString("NoWorkLocations", resourceCulture);
            }
        }
        
        public static string NumberedLatchItem {
            get {
                return ResourceManager.GetString("NumberedLatchItem", resourceCulture);
            }
        }
        
        public static string NumberOfDevicesWithAlerts {
            get {
                return ResourceManager.GetString("NumberOfDevicesWithAlerts", resourceCulture);
            }
        }
        
        public static string NumberOfDevicesWithIssuedTools {
            get {
                return ResourceManager.GetString("NumberOfDevicesWithIssuedTools", resourceCulture);
            }
        }
        
        public static string NumberOfTools_Header {
            get {
                return ResourceManager.GetString("NumberOfTools_Header", resourceCulture);
            }
        }
        
        public static string NumberOfWorkLocationsWithAlerts {
            get {
                return ResourceManager.GetString("NumberOfWorkLocationsWithAlerts", resourceCulture);
            }
        }
        
        public static string NumberOfWorkLocationsWithIssuedTools {
            get {
                return ResourceManager.GetString("NumberOfWorkLocationsWithIssuedTools", resourceCulture);
            }
        }
        
        public static string ObtainBagOrTagFromDrawer {
            get {
                return ResourceManager.GetString("ObtainBagOrTagFromDrawer", resourceCulture);
            }
        }
        
        public static string Off {
            get {
                return ResourceManager.GetString("Off", resourceCulture);
            }
        }
        
        public static string Offline {
            get {
                return ResourceManager.GetString("Offline", resourceCulture);
            }
        }
        
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        public static string On {
            get {
                return ResourceManager.GetString("On", resourceCulture);
            }
        }
        
        public static string Online {
            get {
                return ResourceManager.GetString("Online", resourceCulture);
            }
        }
        
        public static string OnlyProceedWithTechSupport {
            get {
                return ResourceManager.GetString("OnlyProceedWithTechSupport", resourceCulture);
            }
        }
        
        public static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }
        
        public static string OpenAndCloseTargetDrawerPrompt {
            get {
                return ResourceManager.GetString("OpenAndCloseTargetDrawerPrompt", resourceCulture);
            }
        }
        
        public static string OpenDoorOrSelectOption {
            get {
                return ResourceManager.GetString("OpenDoorOrSelectOption", resourceCulture);
            }
        }
        
        public static string OpenDoorToCompleteLogin {
            get {
                return ResourceManager.GetString("OpenDoorToCompleteLogin", resourceCulture);
            }
        }
        
        public static string OpenDrawerPullWarning {
            get {
                return ResourceManager.GetString("OpenDrawerPullWarning", resourceCulture);
            }
        }
        
        public static string OpenError {
            get {
                return ResourceManager.GetString("OpenError", resourceCulture);
            }
        }
        
        public static string OpenImageDiagnosticsPaintMode {
            get {
                return ResourceManager.GetString("OpenImageDiagnosticsPaintMode", resourceCulture);
            }
        }
        
        public static string Opening {
            get {
                return ResourceManager.GetString("Opening", resourceCulture);
            }
        }
        
        public static string OpenTargetDrawerPrompt {
            get {
                return ResourceManager.GetString("OpenTargetDrawerPrompt", resourceCulture);
            }
        }
        
        public static string OperationMustBeCompletedLocally {
            get {
                return ResourceManager.GetString("OperationMustBeCompletedLocally", resourceCulture);
            }
        }
        
        public static string OpticalToolbox {
            get {
                return ResourceManager.GetString("OpticalToolbox", resourceCulture);
            }
        }
        
        public static string Options {
            get {
                return ResourceManager.GetString("Options", resourceCulture);
            }
        }
        
        public static string Originator {
            get {
                return ResourceManager.GetString("Originator", resourceCulture);
            }
        }
        
        public static string OsVersion {
            get {
                return ResourceManager.GetString("OsVersion", resourceCulture);
            }
        }
        
        public static string OtherChanges {
            get {
                return ResourceManager.GetString("OtherChanges", resourceCulture);
            }
        }
        
        public static string OtherUsers {
            get {
                return ResourceManager.GetString("OtherUsers", resourceCulture);
            }
        }
        
        public static string OutOfMemory {
            get {
                return ResourceManager.GetString("OutOfMemory", resourceCulture);
            }
        }
        
        public static string OutOfRange {
            get {
                return ResourceManager.GetString("OutOfRange", resourceCulture);
            }
        }
        
        public static string Overdue {
            get {
                return ResourceManager.GetString("Overdue", resourceCulture);
            }
        }
        
        public static string OverriddenByConfigFile {
            get {
                return ResourceManager.GetString("OverriddenByConfigFile", resourceCulture);
            }
        }
        
        public static string OverrideConfirmPrompt {
            get {
                return ResourceManager.GetString("OverrideConfirmPrompt", resourceCulture);
            }
        }
        
        public static string Owner {
            get {
                return ResourceManager.GetString("Owner", resourceCulture);
            }
        }
        
        public static string PalletChildrenTrainingIncludePrompt {
            get {
                return ResourceManager.GetString("PalletChildrenTrainingIncludePrompt", resourceCulture);
            }
        }
        
        public static string Pallets {
            get {
                return ResourceManager.GetString("Pallets", resourceCulture);
            }
        }
        
        public static string Parameters {
            get {
                return ResourceManager.GetString("Parameters", resourceCulture);
            }
        }
        
        public static string Parent {
            get {
                return ResourceManager.GetString("Parent", resourceCulture);
            }
        }
        
        public static string ParentLocation {
            get {
                return ResourceManager.GetString("ParentLocation", resourceCulture);
            }
        }
        
        public static string PartNumber {
            get {
                return ResourceManager.GetString("PartNumber", resourceCulture);
            }
        }
        
        public static string PartNumberAbbreviation {
            get {
                return ResourceManager.GetString("PartNumberAbbreviation", resourceCulture);
            }
        }
        
        public static string PartNumbers {
            get {
                return ResourceManager.GetString("PartNumbers", resourceCulture);
            }
        }
        
        public static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }
        
        public static string PasswordBlank {
            get {
                return ResourceManager.GetString("PasswordBlank", resourceCulture);
            }
        }
        
        public static string PasswordCantMatchOld {
            get {
                return ResourceManager.GetString("PasswordCantMatchOld", resourceCulture);
            }
        }
        
        public static string PasswordChangeRequired {
            get {
                return ResourceManager.GetString("PasswordChangeRequired", resourceCulture);
            }
        }
        
        public static string PasswordChangeRequiredToContinuePrompt {
            get {
                return ResourceManager.GetString("PasswordChangeRequiredToContinuePrompt", resourceCulture);
            }
        }
        
        public static string PasswordEnter {
            get {
                return ResourceManager.GetString("PasswordEnter", resourceCulture);
            }
        }
        
        public static string PasswordsDoNotMatch {
            get {
                return ResourceManager.GetString("PasswordsDoNotMatch", resourceCulture);
            }
        }
        
        public static string PasswordTooShort {
            get {
                return ResourceManager.GetString("PasswordTooShort", resourceCulture);
            }
        }
        
        public static string Paste {
            get {
                return ResourceManager.GetString("Paste", resourceCulture);
            }
        }
        
        public static string PatentStatement {
            get {
                return ResourceManager.GetString("PatentStatement", resourceCulture);
            }
        }
        
        public static string PathTooLong {
            get {
                return ResourceManager.GetString("PathTooLong", resourceCulture);
            }
        }
        
        public static string Pause {
            get {
                return ResourceManager.GetString("Pause", resourceCulture);
            }
        }
        
        public static string PcInfo {
            get {
                return ResourceManager.GetString("PcInfo", resourceCulture);
            }
        }
        
        public static string Pending {
            get {
                return ResourceManager.GetString("Pending", resourceCulture);
            }
        }
        
        public static string PermissionError {
            get {
                return ResourceManager.GetString("PermissionError", resourceCulture);
            }
        }
        
        public static string Personal {
            get {
                return ResourceManager.GetString("Personal", resourceCulture);
            }
        }
        
        public static string PersonalTool {
            get {
                return ResourceManager.GetString("PersonalTool", resourceCulture);
            }
        }
        
        public static string PersonalToolCantDeleteInProcess {
            get {
                return ResourceManager.GetString("PersonalToolCantDeleteInProcess", resourceCulture);
            }
        }
        
        public static string PersonalTools {
            get {
                return ResourceManager.GetString("PersonalTools", resourceCulture);
            }
        }
        
        public static string Photo {
            get {
                return ResourceManager.GetString("Photo", resourceCulture);
            }
        }
        
        public static string PickingUpBags {
            get {
                return ResourceManager.GetString("PickingUpBags", resourceCulture);
            }
        }
        
        public static string Pickup {
            get {
                return ResourceManager.GetString("Pickup", resourceCulture);
            }
        }
        
        public static string PickUpLabel {
            get {
                return ResourceManager.GetString("PickUpLabel", resourceCulture);
            }
        }
        
        public static string PickUpTools {
            get {
                return ResourceManager.GetString("PickUpTools", resourceCulture);
            }
        }
        
        public static string PingReplyFrom {
            get {
                return ResourceManager.GetString("PingReplyFrom", resourceCulture);
            }
        }
        
        public static string PleaseEnterName {
            get {
                return ResourceManager.GetString("PleaseEnterName", resourceCulture);
            }
        }
        
        public static string PleaseInspectKit {
            get {
                return ResourceManager.GetString("PleaseInspectKit", resourceCulture);
            }
        }
        
        public static string PleaseWait {
            get {
                return ResourceManager.GetString("PleaseWait", resourceCulture);
            }
        }
        
        public static string PocketInfo {
            get {
                return ResourceManager.GetString("PocketInfo", resourceCulture);
            }
        }
        
        public static string Pockets {
            get {
                return ResourceManager.GetString("Pockets", resourceCulture);
            }
        }
        
        public static string PollingHardware {
            get {
                return ResourceManager.GetString("PollingHardware", resourceCulture);
            }
        }
        
        public static string Port {
            get {
                return ResourceManager.GetString("Port", resourceCulture);
            }
        }
        
        public static string Portal_LCD_Busy_Line2 {
            get {
                return ResourceManager.GetString("Portal_LCD_Busy_Line2", resourceCulture);
            }
        }
        
        public static string Portal_LCD_Busy_Line3 {
            get {
                return ResourceManager.GetString("Portal_LCD_Busy_Line3", resourceCulture);
            }
        }
        
        public static string Portal_LCD_Busy_Line4 {
            get {
                return ResourceManager.GetString("Portal_LCD_Busy_Line4", resourceCulture);
            }
        }
        
        public static string Portal_LCD_Error_Line2 {
            get {
                return ResourceManager.GetString("Portal_LCD_Error_Line2", resourceCulture);
            }
        }
        
        public static string Portal_LCD_Error_Line3 {
            get {
                return ResourceManager.GetString("Portal_LCD_Error_Line3", resourceCulture);
            }
        }
        
        public static string Portal_LCD_Error_Line4 {
            get {
                return ResourceManager.GetString("Portal_LCD_Error_Line4", resourceCulture);
            }
        }
        
        public static string Portal_LCD_Idle_Line2 {
            get {
                return ResourceManager.GetString("Portal_LCD_Idle_Line2", resourceCulture);
            }
        }
        
        public static string Portal_LCD_Idle_Line3 {
            get {
                return ResourceManager.GetString("Portal_LCD_Idle_Line3", resourceCulture);
            }
        }
        
        public static string Portal_LCD_Idle_Line4 {
            get {
                return ResourceManager.GetString("Portal_LCD_Idle_Line4", resourceCulture);
            }
        }
        
        public static string Portal_LCD_OpenPrompt_Line2 {
            get {
                return ResourceManager.GetString("Portal_LCD_OpenPrompt_Line2", resourceCulture);
            }
        }
        
        public static string Portal_LCD_OpenPrompt_Line3 {
            get {
                return ResourceManager.GetString("Portal_LCD_OpenPrompt_Line3", resourceCulture);
            }
        }
        
        public static string Portal_LCD_OpenPrompt_Line4 {
            get {
                return ResourceManager.GetString("Portal_LCD_OpenPrompt_Line4", resourceCulture);
            }
        }
        
        public static string PortalExitPrompt {
            get {
                return ResourceManager.GetString("PortalExitPrompt", resourceCulture);
            }
        }
        
        public static string PortalIssueActionButtonText {
            get {
                return ResourceManager.GetString("PortalIssueActionButtonText", resourceCulture);
            }
        }
        
        public static string PortalNewTagsDuringCheckOutWarning {
            get {
                return ResourceManager.GetString("PortalNewTagsDuringCheckOutWarning", resourceCulture);
            }
        }
        
        public static string PortalPostToolScanPrompt {
            get {
                return ResourceManager.GetString("PortalPostToolScanPrompt", resourceCulture);
            }
        }
        
        public static string PortalReturnActionButtonText {
            get {
                return ResourceManager.GetString("PortalReturnActionButtonText", resourceCulture);
            }
        }
        
        public static string PortalSessionEmptySectionLabel {
            get {
                return ResourceManager.GetString("PortalSessionEmptySectionLabel", resourceCulture);
            }
        }
        
        public static string PortalSessionIssueSectionLabel {
            get {
                return ResourceManager.GetString("PortalSessionIssueSectionLabel", resourceCulture);
            }
        }
        
        public static string PortalSessionReturningSectionLabel {
            get {
                return ResourceManager.GetString("PortalSessionReturningSectionLabel", resourceCulture);
            }
        }
        
        public static string PortalSessionTimeoutSeconds {
            get {
                return ResourceManager.GetString("PortalSessionTimeoutSeconds", resourceCulture);
            }
        }
        
        public static string PositionStrip {
            get {
                return ResourceManager.GetString("PositionStrip", resourceCulture);
            }
        }
        
        public static string PossibleIncorrectDrawer {
            get {
                return ResourceManager.GetString("PossibleIncorrectDrawer", resourceCulture);
            }
        }
        
        public static string PostImportTagPrintMessage {
            get {
                return ResourceManager.GetString("PostImportTagPrintMessage", resourceCulture);
            }
        }
        
        public static string PowerCycleRequiredForChanges {
            get {
                return ResourceManager.GetString("PowerCycleRequiredForChanges", resourceCulture);
            }
        }
        
        public static string PowerInterface {
            get {
                return ResourceManager.GetString("PowerInterface", resourceCulture);
            }
        }
        
        public static string PowerStripRelay {
            get {
                return ResourceManager.GetString("PowerStripRelay", resourceCulture);
            }
        }
        
        public static string Preparing {
            get {
                return ResourceManager.GetString("Preparing", resourceCulture);
            }
        }
        
        public static string Present {
            get {
                return ResourceManager.GetString("Present", resourceCulture);
            }
        }
        
        public static string PresentTrainingPrompt1 {
            get {
                return ResourceManager.GetString("PresentTrainingPrompt1", resourceCulture);
            }
        }
        
        public static string PresentTrainingPrompt2 {
            get {
                return ResourceManager.GetString("PresentTrainingPrompt2", resourceCulture);
            }
        }
        
        public static string PreservePreviousTools {
            get {
                return ResourceManager.GetString("PreservePreviousTools", resourceCulture);
            }
        }
        
        public static string PressButtonToEnableEdits {
            get {
                return ResourceManager.GetString("PressButtonToEnableEdits", resourceCulture);
            }
        }
        
        public static string PressCancelToExit {
            get {
                return ResourceManager.GetString("PressCancelToExit", resourceCulture);
            }
        }
        
        public static string PressCloseToExit {
            get {
                return ResourceManager.GetString("PressCloseToExit", resourceCulture);
            }
        }
        
        public static string PressOkToStart {
            get {
                return ResourceManager.GetString("PressOkToStart", resourceCulture);
            }
        }
        
        public static string PressOkWhenReadyOrWaitForTimeout {
            get {
                return ResourceManager.GetString("PressOkWhenReadyOrWaitForTimeout", resourceCulture);
            }
        }
        
        public static string PressToRestartAuditConfirmations {
            get {
                return ResourceManager.GetString("PressToRestartAuditConfirmations", resourceCulture);
            }
        }
        
        public static string PressToStartSetup {
            get {
                return ResourceManager.GetString("PressToStartSetup", resourceCulture);
            }
        }
        
        public static string PreventSetWhenPresent {
            get {
                return ResourceManager.GetString("PreventSetWhenPresent", resourceCulture);
            }
        }
        
        public static string Previous {
            get {
                return ResourceManager.GetString("Previous", resourceCulture);
            }
        }
        
        public static string PreviousFoamFileDoesNotMatchDatabase {
            get {
                return ResourceManager.GetString("PreviousFoamFileDoesNotMatchDatabase", resourceCulture);
            }
        }
        
        public static string PreviousFoamFileMissing {
            get {
                return ResourceManager.GetString("PreviousFoamFileMissing", resourceCulture);
            }
        }
        
        public static string PreviousQuantity {
            get {
                return ResourceManager.GetString("PreviousQuantity", resourceCulture);
            }
        }
        
        public static string Primary {
            get {
                return ResourceManager.GetString("Primary", resourceCulture);
            }
        }
        
        public static string PrimaryAuditor {
            get {
                return ResourceManager.GetString("PrimaryAuditor", resourceCulture);
            }
        }
        
        public static string Print {
            get {
                return ResourceManager.GetString("Print", resourceCulture);
            }
        }
        
        public static string PrintDuplicateToolTagPrompt {
            get {
                return ResourceManager.GetString("PrintDuplicateToolTagPrompt", resourceCulture);
            }
        }
        
        public static string PrintEachLabelOnce {
            get {
                return ResourceManager.GetString("PrintEachLabelOnce", resourceCulture);
            }
        }
    }
}
