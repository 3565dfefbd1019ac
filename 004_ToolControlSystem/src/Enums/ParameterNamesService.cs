namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Names of the service parameters; the name is stored as the parameter's key.
    /// </summary>
    public enum ParameterNamesService
    {
        TrackingBagsAutoCreate,
        UDF01NameRename,
        UDF02NameRename,
    }
}
