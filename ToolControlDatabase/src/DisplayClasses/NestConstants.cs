namespace ToolControlDatabase.DisplayClasses
{
    /// <summary>
    /// Values shared by the nested (location tree) profile pickers.
    /// </summary>
    public enum NestConstants
    {
        /// <summary>
        /// The id of the "(Clear)" choice of a profile picker: no profile assigned at the node,
        /// as EmployeeLocationProfilesDb also writes it (-1).
        /// </summary>
        ClearProfileId = -1
    }
}
