/*
 * Holds a chart bar's value and its length as a fraction of the chart's largest value, and passes
 * the item and its hot-link targets to the base.
 */
using System.Collections.Generic;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlDatabase.DisplayClasses
{
    public class BarChartEntry : HotLinkListProviderBase
    {
        public BarChartEntry(int itemId, string itemName, int itemHomeLocId, int value, int maxValue, HotLinkTargetTypes type) :
            this(itemId, itemName, itemHomeLocId, value, maxValue, new List<HotLinkTargetTypes> { type })
        {
        }

        public BarChartEntry(int itemId, string itemName, int itemHomeLocId, int value, int maxValue, List<HotLinkTargetTypes> types) :
            base(types, itemId, itemName, itemHomeLocId)
        {
            Value = value;
            if (maxValue != 0)
            {
                // Casting both sides avoids integer division: value 3 with maxValue 12 gives 0.25,
                // not 0. The result is not clamped, so a value above maxValue gives more than 1.
                Percentage = (double)value / (double)maxValue;
            }
            else
            {
                // A zero maximum would divide by zero, so the bar gets zero length instead.
                Percentage = 0;
            }
        }

        public int Value { get; }
        public double Percentage { get; }
    }
}
