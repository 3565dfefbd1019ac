using System;
using System.Linq;
using System.Windows;
using ToolControlGUI.Shared;

namespace ToolControlDevice
{
    /// <summary>
    /// The device program's start: ToolControlDevice.exe [toolcrib].
    /// "toolcrib" starts a device without stored parameters as a tool crib.
    /// </summary>
    public static class App
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application application = new Application();
            bool isToolCrib = args.Contains("toolcrib", StringComparer.OrdinalIgnoreCase);

            Mediator mediator = new Initializer().Initialize(isToolCrib, false);

            Window window = new Window
            {
                Title = "Tool Control",
                DataContext = mediator,
                Content = new OverlayManagerView { Overlay = mediator.Overlay },
                WindowState = WindowState.Maximized
            };
            window.Loaded += (sender, e) => mediator.Initialize();
            window.Closed += (sender, e) => mediator.Dispose();
            application.Run(window);
        }
    }
}
