namespace ToolControlSystem.Enums
{
    public static class ConditionViewTypesExtensions
    {
        /// <summary>
        /// Text that sorts conditions the way their values do: the value with leading zeros, e.g.
        /// IndicatorIssued gives "00004".
        /// </summary>
        public static string SortCode(this ConditionViewTypes condition)
        {
            return ((int)condition).ToString("D5");
        }
    }
}
