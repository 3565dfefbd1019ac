/*
 * Registers predicate filters under a FilterKeys value and removes them by that key.
 */
using System;

namespace ToolControlGUI.Tools.Filters
{
    public interface IFilterManager
    {
        void AddFilter(FilterKeys key, Func<object, bool> filter);
        void RemoveFilter(FilterKeys key);
    }
}
