/*
 * Exposes the language that a device's main control displays text in.
 */
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{

    public interface IDeviceMainControl
    {
        Languages DisplayLanguage { get; }
    }
}
