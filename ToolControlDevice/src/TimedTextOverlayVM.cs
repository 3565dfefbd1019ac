using System;
using ToolControlGUI.Shared;

namespace ToolControlDevice
{
    /// <summary>
    /// A short notice under a title that closes itself after the given time (whole seconds, at
    /// least one); the device publishes it straight through OverlayRequestEvent. The optional
    /// callback runs when it closes.
    /// </summary>
    public class TimedTextOverlayVM : AbstractOverlayVM
    {
        public TimedTextOverlayVM(string title, string text, int displayMilliseconds, Action callback = null)
            : base(null, Math.Max(1, (displayMilliseconds + 999) / 1000), finishType => callback?.Invoke())
        {
            this.Title = title;
            this.Text = text;
        }

        public string Title { get; }

        public string Text { get; }
    }
}
