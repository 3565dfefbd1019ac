namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Comparison of a report filter value.
    /// </summary>
    public enum ReportComparatorOptions
    {
        Equal,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
    }
}
