using System.Drawing;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public interface IFinder
    {
        bool IsValid { get; }
        int[] ImageData { get; }
        Size Resolution { get; }
        string LogInfo();
    }
}
