/*
 * Lists ten tool import fields with explicit values 0 to 9, so each number stays fixed.
 */
namespace ToolControlGUI.Tools {
    public enum ToolImportMappableFields {
        PartNumber = 0,
        CustomerID = 1,
        Tag = 2, 
        Description = 3,
        Quantity = 4,
        SerialNumber = 5,
        UserDefinedField01 = 6,
        UserDefinedField02 = 7,
        HomeLocation = 8,
        IssueBehavior = 9,
    }
}
