using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// How a tool is handed out; values are set by hand because stored data relies on them.
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum IssueBehavior
    {
        //caution, 3 is legacy value for returnable consumable so strange behaviors might arise but this preempts it.
        Durable = 0,
        Kit = 1,
        Consumable = 2,
        ReturnableConsumable = 3,
        Device = 4,
    }
}
