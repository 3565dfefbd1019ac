/*
 * Side window for driving a mocked toolbox HAL. It wraps the mock in a HALSimulatorVM used as the
 * DataContext and docks itself to the right edge of the screen at full height. It closes itself
 * when a window-reinitialize event arrives. Dragging one tool detection entry onto another swaps
 * their reported color tag strings. Dispose unsubscribes and releases the view model, leaving
 * mSimulatorVM null.
 */
using Microsoft.Practices.Composite.Presentation.Events;
using System;
using System.Windows;
using System.Windows.Controls;
using ToolControlDevice.Hardware.ToolBox;
using ToolControlGUI;
using ToolControlGUI.Shared;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    /// <summary>
    /// Interaction logic for ToolboxHalSimulatorWindow.xaml
    /// </summary>
    public partial class ToolboxHalSimulatorWindow : Window
    {
        private HALSimulatorVM mSimulatorVM;
        IDeviceInfo mInfo;

        public ToolboxHalSimulatorWindow(ToolboxHALMock toolboxHal, IDeviceInfo info)
        {
            // The DataContext is set before InitializeComponent, so it is already in place when
            // the XAML bindings are created.
            mSimulatorVM = new HALSimulatorVM(toolboxHal, info);
            mInfo = info;
            DataContext = mSimulatorVM;

            InitializeComponent();

            // The handler runs on the UI thread, and the event keeps a strong reference to it, so
            // Dispose must unsubscribe for the window to be released.
            mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Subscribe(new Action<object>(OnWindowReinitializeRequested), ThreadOption.UIThread, true);

            // Start off nice and wide
            Left = SystemParameters.PrimaryScreenWidth - Width;
            // Setting Left to the screen width minus Width puts the window's right edge at the
            // right edge of the primary screen.
            Top = 0d;
            Height = SystemParameters.MaximizedPrimaryScreenHeight;
        }

        void OnWindowReinitializeRequested(object obj)
        {
            // Dispose runs before Close, so the subscription is removed and the view model is
            // released before the window goes away.
            Dispose();
            Close();
        }

        public void Dispose()
        {
            // A new delegate works for unsubscribing because delegates compare equal when they
            // have the same target and method.
            mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Unsubscribe(new Action<object>(OnWindowReinitializeRequested));
            mSimulatorVM.Dispose();
            mSimulatorVM = null;
        }

        public void InjectToolDetectMonitor(ToolDetectionMonitor monitor)
        {
            // Must be called before Dispose, which sets mSimulatorVM to null.
            mSimulatorVM.DetectionMonitor = monitor;
        }

        private void Border_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // A drag starts only while the left button is held during a mouse move.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                Border theBorder = sender as Border;
                if (theBorder != null)
                {
                    var dataContext = theBorder.DataContext as ToolDetectDataDisplay;
                    // DoDragDrop blocks until the drop ends, so it is deferred until after this
                    // mouse handler returns.
                    Application.Current.Dispatcher.BeginInvoke(new Action(
                            () => { DragDrop.DoDragDrop(theBorder, dataContext, DragDropEffects.Copy); }));
                }
            }
        }

        private void Border_Drop(object sender, DragEventArgs e)
        {
            Border theTarget = sender as Border;
            if (theTarget != null)
            {
                // Only drops that carry a ToolDetectDataDisplay are acted on; anything else is
                // ignored.
                var theSource = e.Data.GetData(typeof(ToolDetectDataDisplay)) as ToolDetectDataDisplay;
                if (theSource != null)
                {
                    var theTargetDataContext = theTarget.DataContext as ToolDetectDataDisplay;
                    if (theTargetDataContext != null)
                    {
                        // Dropping an entry onto itself swaps the value with itself and leaves it
                        // unchanged.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Swap both pocket signature entries
                            var temp = theSource.ReportedColorTagString;
                            theSource.ReportedColorTagString = theTargetDataContext.ReportedColorTagString;
                            theTargetDataContext.ReportedColorTagString = temp;
                        }));
                    }
                }
            }
        }
    }
}
