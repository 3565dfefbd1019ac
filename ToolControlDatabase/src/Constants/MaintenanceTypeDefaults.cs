namespace ToolControlDatabase.Constants
{
    /// <summary>
    /// The ids of the maintenance types every database starts with (TableCreation inserts them
    /// right after the root location, so on the service database identity numbering gives the
    /// same ids).
    /// </summary>
    public enum MaintenanceTypeDefaults
    {
        CalibrationMaintenancePropertyID = 1,
        InspectionMaintenancePropertyID = 2
    }
}
