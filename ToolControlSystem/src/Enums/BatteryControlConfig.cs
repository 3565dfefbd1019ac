namespace ToolControlSystem.Enums;

/// <summary>
///     This needs to stay consistent with the Instrumentations version of this class and kept to values
///     that map directly to Database Records
///     READ ONLY FIELDS
/// </summary>
public enum BatteryControlConfig
{ 
    /// <summary>
    ///     0:	No Batteries or UPS
    /// </summary>
    NoBatteriesOrUPS,

    /// <summary>
    ///     1:	UPS Only
    /// </summary>
    UPS_Only,

    /// <summary>
    ///     2:	External Batteries Only
    /// </summary>
    ExternalBatteriesOnly,

    /// <summary>
    ///     3:	External Batteries With UPS
    /// </summary>
    ExternalBatteriesAndUPS
}
