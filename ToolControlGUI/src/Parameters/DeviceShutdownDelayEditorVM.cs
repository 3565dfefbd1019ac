/*
 * Edits how many seconds the device waits before a battery-control shutdown, loading
 * DeviceBatteryControlShutdownDelaySeconds from the service parameters and sending it back as the
 * only value in its update.
 */
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Parameters
{
    public class DeviceShutdownDelayEditorVM : AbstractServiceParametersEditorVM
    {
        private int mShutdownDelay;
        protected override ToolControlSystem.Enums.Permissions CanEditPermission
        {
            get { return ToolControlSystem.Enums.Permissions.GUI_EditDeviceInfo; }
        }

        protected override bool DiscardUserEditsOnUpdate
        {
            get { return false; }
        }

        public DeviceShutdownDelayEditorVM(IDisplayManagerInfo info, System.Func<bool> isChangedCallback) : base(info, isChangedCallback)
        {
            RefreshDisplay();
        }

        public int ShutdownDelay
        {
            get { return mShutdownDelay; }
            set
            {
                // Every assignment marks the editor changed, even with an unchanged value.
                mShutdownDelay = value; IsChanged = true; OnPropertyChanged("ShutdownDelay");
            }
        }
        
        protected override void RefreshDisplay(WcfServiceParameters serviceParams)
        {
            // When the service sends no value, the validator's default is shown, so saving without
            // editing sends that default as an explicit value.
            mShutdownDelay = serviceParams.DeviceBatteryControlShutdownDelaySeconds ?? 
                ToolControlDatabase.Validators.WcfServiceParametersValidator.DEFAULT_BATTERY_CONTROL_SHUTDOWN_DELAY_SECONDS;
        }
        protected override WcfServiceParameters GetUpdate()
        {
            return new WcfServiceParameters()
            {
                DeviceBatteryControlShutdownDelaySeconds = ShutdownDelay
            };
        }
    }
}
