using System;
using System.Text;
using System.Windows.Input;
using Microsoft.Practices.Composite.Events;

namespace ToolControlGUI.HardwareInterfaces
{
    /// <summary>
    /// Takes the scans of readers that type what they read as keystrokes ended by Enter, and
    /// publishes each as a UserScanReceivedEvent. Keys typed more than MAX_KEY_GAP_MS apart start
    /// over, so what a person types is not taken for a scan. Made on the UI thread, whose input it
    /// watches.
    /// </summary>
    public class KeyboardListener : IDisposable
    {
        private const int MAX_KEY_GAP_MS = 100;

        private readonly IEventAggregator mEventManager;
        private readonly InputManager mInputManager;
        private readonly StringBuilder mBuffer = new StringBuilder();
        private DateTime mLastKeyUtc;

        public KeyboardListener(IEventAggregator eventManager)
        {
            mEventManager = eventManager;
            mInputManager = InputManager.Current;
            mInputManager.PreProcessInput += OnPreProcessInput;
        }

        private void OnPreProcessInput(object sender, PreProcessInputEventArgs e)
        {
            DateTime now = DateTime.UtcNow;
            if (e.StagingItem.Input is TextCompositionEventArgs text && text.RoutedEvent == TextCompositionManager.TextInputEvent)
            {
                if ((now - mLastKeyUtc).TotalMilliseconds > MAX_KEY_GAP_MS)
                {
                    mBuffer.Clear();
                }
                mBuffer.Append(text.Text.TrimEnd('\r', '\n'));
                mLastKeyUtc = now;
            }
            else if (e.StagingItem.Input is KeyEventArgs key && key.RoutedEvent == Keyboard.KeyDownEvent && key.Key == Key.Enter)
            {
                if (mBuffer.Length > 1 && (now - mLastKeyUtc).TotalMilliseconds <= MAX_KEY_GAP_MS)
                {
                    mEventManager.GetEvent<UserScanReceivedEvent>().Publish(new UserScanData(mBuffer.ToString(), UserScanSources.Keyboard));
                }
                mBuffer.Clear();
            }
        }

        public void Dispose()
        {
            mInputManager.PreProcessInput -= OnPreProcessInput;
        }
    }
}
