namespace ToolControlSystem.LocalizedEnums {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized enum display names, etc.
    ///   Keys are "EnumTypeName_MemberName", as read by Common.ResourceEnumConverter.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class EnumStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal EnumStrings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ToolControlSystem.LocalizedEnums.EnumStrings", typeof(EnumStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AuthenticationMode_CurrentWindowsUser {
            get {
                return ResourceManager.GetString("AuthenticationMode_CurrentWindowsUser", resourceCulture);
            }
        }
        
        public static string FieldTypes_CustomerId {
            get {
                return ResourceManager.GetString("FieldTypes_CustomerId", resourceCulture);
            }
        }
        
        public static string FieldTypes_Description {
            get {
                return ResourceManager.GetString("FieldTypes_Description", resourceCulture);
            }
        }
        
        public static string FieldTypes_HomeLocation {
            get {
                return ResourceManager.GetString("FieldTypes_HomeLocation", resourceCulture);
            }
        }
        
        public static string FieldTypes_IssueBehavior {
            get {
                return ResourceManager.GetString("FieldTypes_IssueBehavior", resourceCulture);
            }
        }
        
        public static string FieldTypes_PartNumber {
            get {
                return ResourceManager.GetString("FieldTypes_PartNumber", resourceCulture);
            }
        }
        
        public static string FieldTypes_Quantity {
            get {
                return ResourceManager.GetString("FieldTypes_Quantity", resourceCulture);
            }
        }
        
        public static string FieldTypes_SerialNumber {
            get {
                return ResourceManager.GetString("FieldTypes_SerialNumber", resourceCulture);
            }
        }
        
        public static string FieldTypes_Tag {
            get {
                return ResourceManager.GetString("FieldTypes_Tag", resourceCulture);
            }
        }
        
        public static string HotLinkTargetTypes_DashboardTab {
            get {
                return ResourceManager.GetString("HotLinkTargetTypes_DashboardTab", resourceCulture);
            }
        }
        
        public static string HotLinkTargetTypes_EmployeesTab {
            get {
                return ResourceManager.GetString("HotLinkTargetTypes_EmployeesTab", resourceCulture);
            }
        }
        
        public static string HotLinkTargetTypes_GroupsTab {
            get {
                return ResourceManager.GetString("HotLinkTargetTypes_GroupsTab", resourceCulture);
            }
        }
        
        public static string HotLinkTargetTypes_LocationsTab {
            get {
                return ResourceManager.GetString("HotLinkTargetTypes_LocationsTab", resourceCulture);
            }
        }
        
        public static string HotLinkTargetTypes_ToolsTab {
            get {
                return ResourceManager.GetString("HotLinkTargetTypes_ToolsTab", resourceCulture);
            }
        }
        
        public static string IssueBehavior_Consumable {
            get {
                return ResourceManager.GetString("IssueBehavior_Consumable", resourceCulture);
            }
        }
        
        public static string IssueBehavior_Durable {
            get {
                return ResourceManager.GetString("IssueBehavior_Durable", resourceCulture);
            }
        }
        
        public static string IssueBehavior_Kit {
            get {
                return ResourceManager.GetString("IssueBehavior_Kit", resourceCulture);
            }
        }
        
        public static string IssueBehavior_ReturnableConsumable {
            get {
                return ResourceManager.GetString("IssueBehavior_ReturnableConsumable", resourceCulture);
            }
        }
        
        public static string LogActions_ConfirmToolInfoDeclined {
            get {
                return ResourceManager.GetString("LogActions_ConfirmToolInfoDeclined", resourceCulture);
            }
        }
        
        public static string LogActions_OtherUserToolReturnDeclined {
            get {
                return ResourceManager.GetString("LogActions_OtherUserToolReturnDeclined", resourceCulture);
            }
        }
        
        public static string LogActions_RfidAntennaTest {
            get {
                return ResourceManager.GetString("LogActions_RfidAntennaTest", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_Drawer {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_Drawer", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_MasterTolerance {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_MasterTolerance", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_PersonalToolsID {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_PersonalToolsID", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolHomeLocationID {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolHomeLocationID", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolID {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolID", resourceCulture);
            }
        }
        
        public static string ReportHeadersEnum_ToolStatusId {
            get {
                return ResourceManager.GetString("ReportHeadersEnum_ToolStatusId", resourceCulture);
            }
        }
        
        public static string ScheduledReportDateTypes_DayOfMonth {
            get {
                return ResourceManager.GetString("ScheduledReportDateTypes_DayOfMonth", resourceCulture);
            }
        }
        
        public static string ScheduledReportDateTypes_LastDayOfMonth {
            get {
                return ResourceManager.GetString("ScheduledReportDateTypes_LastDayOfMonth", resourceCulture);
            }
        }
        
        public static string SoundFiles_AttendantAccessGranted {
            get {
                return ResourceManager.GetString("SoundFiles_AttendantAccessGranted", resourceCulture);
            }
        }
        
        public static string SoundFiles_ScanSecondBadge {
            get {
                return ResourceManager.GetString("SoundFiles_ScanSecondBadge", resourceCulture);
            }
        }
        
        public static string SoundFiles_SessionSummary {
            get {
                return ResourceManager.GetString("SoundFiles_SessionSummary", resourceCulture);
            }
        }
        
        public static string ToolStatuses_NeedsConfirm {
            get {
                return ResourceManager.GetString("ToolStatuses_NeedsConfirm", resourceCulture);
            }
        }
        
        public static string ToolStatuses_NeedsVerification {
            get {
                return ResourceManager.GetString("ToolStatuses_NeedsVerification", resourceCulture);
            }
        }
        
        public static string ToolStatuses_NotReturned {
            get {
                return ResourceManager.GetString("ToolStatuses_NotReturned", resourceCulture);
            }
        }
        
        public static string ValidationErrorTypes_FieldCannotBeBlank {
            get {
                return ResourceManager.GetString("ValidationErrorTypes_FieldCannotBeBlank", resourceCulture);
            }
        }
        
        public static string ValidationErrorTypes_NotUnique {
            get {
                return ResourceManager.GetString("ValidationErrorTypes_NotUnique", resourceCulture);
            }
        }
    }
}
