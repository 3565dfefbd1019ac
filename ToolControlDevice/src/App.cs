using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlGUI;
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
            // The views of the view models: ToolControlGUI's templates, then the device's own.
            foreach (string dictionary in new[] { "ToolControlGUI;component/src/WpfResources/ViewTemplates.xaml", "ToolControlDevice;component/src/WpfResources/DeviceViewTemplates.xaml" })
            {
                application.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/" + dictionary) });
            }
            bool isToolCrib = args.Contains("toolcrib", StringComparer.OrdinalIgnoreCase);

            Mediator mediator = new Initializer().Initialize(isToolCrib, false);

            Window window = new Window
            {
                Title = "Tool Control",
                DataContext = mediator,
                Content = MainView(mediator),
                WindowState = WindowState.Maximized
            };

            // A reinitialize request (a new serial number, a joined service, a restored database)
            // builds the Mediator again on the same mutex and shows its overlays instead.
            void OnWindowReinitializeRequest(ReinitCustomInfo info)
            {
                Mutex mutex = mediator.Mutex;
                mediator.Dispose();
                mediator = new Initializer().Initialize(isToolCrib, true, mutex);
                window.DataContext = mediator;
                window.Content = MainView(mediator);
                Start();
            }

            void Start()
            {
                mediator.EventManager.GetEvent<WindowReinitializeRequestEvent>().Subscribe(OnWindowReinitializeRequest, ThreadOption.UIThread, true);
                mediator.Initialize();
            }

            window.Loaded += (sender, e) => Start();
            window.Closed += (sender, e) => mediator.Dispose();
            application.Run(window);
        }

        /// <summary>
        /// The Mediator's main view: the screen of its state manager (HardwareLayer, shown through
        /// its DataTemplate once Initialize made it), the overlays on top.
        /// </summary>
        private static Grid MainView(Mediator mediator)
        {
            ContentControl screen = new ContentControl();
            screen.SetBinding(ContentControl.ContentProperty, nameof(Mediator.HardwareLayer));
            Grid content = new Grid();
            content.Children.Add(screen);
            content.Children.Add(new OverlayManagerView { Overlay = mediator.Overlay });
            return content;
        }
    }
}
