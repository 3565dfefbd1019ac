using System.ComponentModel;

namespace ToolControlSystem.Enums;

/// <summary>
///     READ ONLY FIELDS
///     Simulated states of a battery control firmware board.
///     Takes the place of its enum in the embedded code for testing firmware
///     This needs to stay consistent with the Instrumentation version of this class
/// </summary>
[TypeConverter(typeof(BatteryStateLocalizedEnumConverter))]
public enum BatteryState
{
    /// <summary>
    ///     0: Connected, we get this when we first start up.
    /// </summary>
    Connected,

    /// <summary>
    ///     1: The control board reports charging.
    /// </summary>
    Charging,

    /// <summary>
    ///     2. The control board reports discharging - we attempt to turn the batteries into the main source of power to the
    ///     Instrument.
    ///     There will always be a timer managed by firmware to return the system to a normal operating state.
    /// </summary>
    Discharging,

    /// <summary>
    ///     3: The control board reports a physical disconnect of the battery.
    /// </summary>
    Disconnected,

    /// <summary>
    ///     4: A user action has been taken such that communication with the instrument is stopped.
    ///     Typically this is loading a new GUI that has not included communication handling to support batteries.
    /// </summary>
    Idle,

    /// <summary>
    ///     5: The battery hardware reports a fault.
    /// </summary>
    PowerFault,

    /// <summary>
    ///     6: The control board reports a fault on the battery's charger circuit.
    /// </summary>
    ChargerFault,

    /// <summary>
    ///     7: The control board reports an error reading the battery.
    /// </summary>
    ErrorReading
}
