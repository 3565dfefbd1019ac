using ToolControlSystem.Wcf;
using ToolControlDevice.Hardware.DrawerState;
using ToolControlDevice.Hardware.Interfaces;

namespace ToolControlDevice.Hardware.Toolbox
{
    public interface IAuditConfirmation
    {
        void OnDrawerStateChanged(DrawerStateChangeData drawerData, WcfAuditType audit);
        void OnConfirmed(ConfirmationData data);
        void VerifyConfirmations(int drawer, DrawerStateMonitor hardwareMonitor);
    }
}
