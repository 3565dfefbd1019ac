/*
 * TypeDescriptor hands out LocalizedEnumConverter for this enum. Members carry no explicit values,
 * so each value is its position: Empty is 0, Tools is 16 and Compartment is 29. The trailing
 * comments give a second name beside most members; those names have no effect on the values.
 */
using System;
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum EventLogDataTypes
    {
        /// <summary>
        /// As 0, Empty is also what an unassigned or default EventLogDataTypes holds.
        /// </summary>
        Empty,
        MasterTools_Certifications, //MasterTools_Certs,
        Groups,                     // GroupCAL,
        LocalFileServers,           //LocalFileServerCAL,
        Locations,                  //Locations,
        LocationTemplates,          //LocationTemplates,
        MaintenanceTypes,           //MaintenanceType,
        MasterTools,                //MasterTools,
        Notifications,              //NotificationsDetail,
        Profiles,                   //Profile,
        Reports,                    //ReportsDetail,
        ScheduledReports,           //ScheduledReportCAL,
        Shifts,                     //Shifts,
        StatusTypes,                //StatusType,
        LocationGenerics,           // LocationGeneric,
        Certifications,             //Certification,
        Tools,                      //Tools,
        Units,                      //Units,
        Verifications,              //Verifications,
        Employees,                  //EmployeesDetail,
        /// <summary>
        /// The Obsolete attribute only makes the compiler warn where IssuedTools is used. The
        /// member keeps its value of 20, and keeping it holds every later member in place; removing
        /// it would shift Pockets from 21 to 20 and each member after it down by one.
        /// </summary>
        [Obsolete("Obsoleted in version 9.2.0.0")]
        IssuedTools,                //ToolsJournalDetail,
        Pockets,                    //Pocket
        AuditType,                  //AuditType
        TrackingBag,                //TrackingBag
        PersonalTool,               //PersonalTool
        Customizations,             //Customization
        UserScanSources,            //UserCardRebind
        ImageTriggerEvent,          //TriggerEventImage
        UserDefinedFieldTarget,     //UserDefinedFieldTarget
        Compartment,                //Compartment
    }
}
