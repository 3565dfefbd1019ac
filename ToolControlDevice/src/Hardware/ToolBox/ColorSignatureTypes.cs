namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// The four colour sets stored for a region, in the order of RegionSignature.StoredSignatures;
    /// a legacy colour row names its set by this number in its Type column.
    /// </summary>
    public enum ColorSignatureTypes
    {
        CommandPrimary_Default = 0,
        CommandAlternate_1 = 1,
        CommandAlternate_2 = 2,
        CommandAlternate_3 = 3
    }
}
