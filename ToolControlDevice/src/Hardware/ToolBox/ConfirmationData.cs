/*
 * Carries one button press's answer and the drawer it applies to.
 */
namespace ToolControlDevice.Hardware.Toolbox
{
    public class ConfirmationData
    {
        public bool Confirmed { get; set; }
        public int Drawer { get; set; }
    }
}
