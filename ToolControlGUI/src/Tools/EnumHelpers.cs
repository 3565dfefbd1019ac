using System;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Picks members of an enum.
    /// </summary>
    public static class EnumHelpers
    {
        /// <summary>
        /// The members of T, in declaration order, for which the predicate is true; e.g. the
        /// location types that are devices.
        /// </summary>
        public static List<T> ValuesWhereTrue<T>(Func<T, bool> predicate) where T : Enum
        {
            return Enum.GetValues(typeof(T)).Cast<T>().Where(predicate).ToList();
        }
    }
}
