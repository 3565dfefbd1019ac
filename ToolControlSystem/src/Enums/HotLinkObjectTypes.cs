namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Kinds of entity a hot link acts on; numbered by position, so keep the order.
    /// </summary>
    public enum HotLinkObjectTypes
    {
        Tool,                   // A tool instance that is assigned a Devices / Employees / Locations as its home / holding location
        Group,                  // A group entity that is assigned as a Tool Instance's destination
        Employee,               // An employee entity that is assigned as a Tool Instance's destination
        Location,               // A Location entity that hosts Tool Instances
        PersonalTool,           // A personal tool entity that is issued to an employee
        ToolMaintenance,        // Entity that tracks scrapped tool replacements
        EmployeeSignature,      // Employee entry that collects transaction signatures
        MasterTool,             // A tool that has an Instance for tracking.
        SessionFile,            // The recording of a device session
        DeviceTransaction,      // A master tool's transaction at a device, as listed in the History grid
    }
}
