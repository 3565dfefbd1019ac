/*
 * Kinds of front end the application can run as; IDisplayManagerInfo.GuiType reports the current
 * one.
 */
namespace ToolControlGUI
{
    public enum GuiTypes
    {
        AdminClient,
        Device,
        ToolCrib,
        ToolKiosk,
        Portal,
        Tablet,
        CorrectionStation,
        BusinessTier,
        EmployeeUi,
        PC,
        Dispenser,
        ToolBoard,
        PowerTool
    }
}
