using System;
using System.Threading.Tasks;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware
{
    /// <summary>
    /// The initializer the HAL mocks hand out: after a short pause it reports success, or
    /// HardwareNotAvailable when told to fail. The result goes first to the mock's own action (so
    /// the mock is set up again) and then to the caller.
    /// </summary>
    public class HardwareInitializerMock : IHardwareInitializer
    {
        public event Action<string> StatusUpdated;

        private readonly bool mWillSucceed;
        private readonly Action<ConditionInfo> mResultAction;

        public HardwareInitializerMock(bool willSucceed, Action<ConditionInfo> resultAction)
        {
            mWillSucceed = willSucceed;
            mResultAction = resultAction;
        }

        public void Start(Action<ConditionInfo> callback)
        {
            Task.Run(() =>
            {
                StatusUpdated?.Invoke(ToolControlSystem.LocalizedText.GUIStrings.Initializing);
                System.Threading.Thread.Sleep(100);
                var result = mWillSucceed
                    ? new ConditionInfo(ConditionCodes.Success, ConditionLocations.Startup)
                    : new ConditionInfo(ConditionCodes.HardwareNotAvailable, ConditionLocations.Startup);
                mResultAction?.Invoke(result);
                callback?.Invoke(result);
            });
        }
    }
}
