namespace ToolControlGUI.Tools.Importer
{
    /// <summary>
    /// Order here is the order shown in the mapping combo boxes, so inserting a member reorders the
    /// choices.
    /// </summary>
    public enum ToolImportMappableFields
    {
        //order is the order that these show in the combo boxes
        PartNumber,
        CustomerID,
        Tag,
        ParentKey,
        Description,
        Quantity,
        SerialNumber,
        UserDefinedField01,
        UserDefinedField02,
        Location,
        IssueBehavior,
        ParentReference,
        Units,
    }
}
