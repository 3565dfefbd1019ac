/*
 * Lists the supported printers: one label type and two receipt types.
 */
namespace ToolControlGUI.Printer
{
    public enum SupportedPrinterTypes
    {
        Label_Zebra,
        Receipt_Zebra,
        Receipt_Generic
    }
}
