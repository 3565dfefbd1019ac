using ToolControlSystem.Wcf;

namespace ToolControlDevice.ToolCrib
{
    public interface IToolCribScreenManager
    {
        string Instructions { get; }
        bool AreThereUnsavedChanges();
        bool IsSelected { get; set; }
    }
}
