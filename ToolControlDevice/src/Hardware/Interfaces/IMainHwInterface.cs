using System;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Toolbox;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Interfaces
{
    public interface IMainHwInterface
    {
        bool SupportsLogin { get; }
        bool SupportsLogout { get; }

        void LogIn(Action<ConditionCodes> resultCallback);
        void LogOut(bool useLowPowerMode, bool wasLoggedInWithErrorState, Action<CommandResults,object /*resultData*/> resultCallback);
        void Initialize(Action<ConditionInfo> resultCallback);
        void Shutdown(bool removePower, Action<CommandResults> callback);
        void SetBatteryEjectMode(bool isEjectMode, Action<ConditionCodes> resultCallback);
        void SecureHardware(Action<ConditionCodes> resultCallback);
        Action TroubleshootingMenuProvider { get; }
        Action SystemChangesMenuProvider { get; }
        bool IsSimulator { get; }
    }
}
