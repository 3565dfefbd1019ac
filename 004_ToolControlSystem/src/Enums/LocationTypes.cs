using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Hardware Types    DO NOT USE 0, because it can cause a conflict with a database domain constraint which will result locations not being able to save.
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum LocationTypes
    {
        /// <summary>
        /// Numbering starts at 1 because the summary says 0 breaks a database constraint; an unset
        /// value of 0 is not a valid type.
        /// </summary>
        OrgLocation     = 1,
        WorkLocation    = 2,
        OpticalToolBox  = 3,
        RfidCabinet     = 4,
        ToolCrib        = 5,
        ToolCribSub     = 6,
        ToolKiosk       = 7,
        Portal          = 8,
    }
}
