using System;
using System.Data.Common;
using System.Windows;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDatabase;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.DoorStatus;
using ToolControlGUI;
using ToolControlDevice.OverlayControls;

namespace ToolControlDevice.Hardware.Locker.UserControls
{
    /// <summary>
    /// Interaction logic for LockerHalSimulatorWindow.xaml
    /// </summary>
    public partial class LockerHalSimulatorWindow : Window
    {
        private HALSimulatorLockerVM mSimulatorVM;
        private IDeviceInfo mInfo;

        public LockerHalSimulatorWindow(LockerHALMock lockerHal, IDeviceInfo info)
        {
            mSimulatorVM = new HALSimulatorLockerVM(lockerHal, info);
            mInfo = info;
            this.DataContext = mSimulatorVM;
            // The DataContext is set before InitializeComponent so bindings resolve against the
            // simulator view model at once.
            InitializeComponent();

            // The subscription keeps a strong reference, so Dispose must unsubscribe it.
            mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Subscribe(OnWindowReinitializeRequested, ThreadOption.UIThread, true);

            // The window sits at the right edge at full working-area height; Width comes from the
            // XAML.
            this.Left = SystemParameters.PrimaryScreenWidth - this.Width;
            this.Top = 0;

            this.Height = SystemParameters.MaximizedPrimaryScreenHeight;

        }

        private void OnWindowReinitializeRequested(object obj)
        {
            // This window cannot be restored because it was not sent in from the main GUI database settings.
            // So, at least close it completely to avoid any memory leaks and then return to the main screen.
            Dispose();
            Close();
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Unsubscribe(OnWindowReinitializeRequested);

            mSimulatorVM.Dispose();
            mSimulatorVM = null;
        }
    }
}
