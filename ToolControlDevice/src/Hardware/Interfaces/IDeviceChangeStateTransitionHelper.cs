using ToolControlDevice.Hardware.Toolbox;

namespace ToolControlDevice.Hardware.Interfaces
{
    public interface IDeviceChangeStateTransitionHelper
    {
        void ChangeState(IToolboxHAL hal);
        void Retry();
        void Cancel(bool continueWithError); // this parameter is only true when we are in the state so important that, if we didn't make the change, we should still go forward with it afterall
    }
}
