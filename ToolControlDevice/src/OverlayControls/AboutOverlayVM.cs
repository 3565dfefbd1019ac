using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.OverlayControls
{
    /// <summary>
    /// The main menu's about box: the device's serial number, software version and the time, as
    /// the diagnostics screens stamp them. It shows itself when created.
    /// </summary>
    public class AboutOverlayVM : MessageOverlayVM
    {
        public AboutOverlayVM(IDeviceInfo info) : base(GUIStrings.About + "\n" + info.IdAndTimeStamp(), info)
        {
            Launch();
        }
    }
}
