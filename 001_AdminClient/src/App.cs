using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.LocalizedText;

namespace AdminClient
{
    /// <summary>
    /// The admin client's start: AdminClient.exe [config] [computer port [https]].
    /// "config" forces the service selector; a computer name and port pick the service directly.
    /// </summary>
    public static class App
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // The service selector may be shown and closed before the main window opens.
            Application application = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            // The views of the view models.
            application.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/ToolControlGUI;component/src/WpfResources/ViewTemplates.xaml") });
            bool configOption = args.Contains("config", StringComparer.OrdinalIgnoreCase);

            Mediator mediator = new Initializer().Initialize(configOption, Initializer.GetServiceFromArguments(args));
            if (mediator == null)
            {
                return;
            }

            AdminMainControl mainControl = null;
            Window window = new Window { Title = GUIStrings.Service + ": " + mediator.SelectedServiceConnectionInfo.CommonName, WindowState = WindowState.Maximized };

            // The main screen for the mediator, its overlays on top.
            void Start()
            {
                mainControl = new AdminMainControl(mediator);
                Grid content = new Grid();
                content.Children.Add(mainControl);
                content.Children.Add(new OverlayManagerView { Overlay = mediator.Overlay });
                window.DataContext = mediator;
                window.Content = content;
                mediator.EventManager.GetEvent<WindowReinitializeRequestEvent>().Subscribe(OnWindowReinitializeRequest, ThreadOption.UIThread, true);
                mediator.Initialize();
            }

            // Choosing another service builds the mediator again from the service selector.
            void OnWindowReinitializeRequest(ReinitCustomInfo info)
            {
                mainControl.Dispose();
                mediator.Dispose();
                mediator = new Initializer().Initialize(true, null);
                if (mediator != null)
                {
                    window.Title = GUIStrings.Service + ": " + mediator.SelectedServiceConnectionInfo.CommonName;
                    Start();
                }
            }

            window.Loaded += (sender, e) => Start();
            // Unsaved changes on the current screen keep the window open.
            window.Closing += (sender, e) =>
            {
                e.Cancel = mediator != null && mainControl.HasUnsavedChanges();
                if (e.Cancel)
                {
                    new MessageOverlayVM(GUIStrings.UnsavedChangesWarning, mediator).Launch();
                }
            };
            window.Closed += (sender, e) =>
            {
                mainControl.Dispose();
                mediator?.Dispose();
            };
            application.ShutdownMode = ShutdownMode.OnMainWindowClose;
            application.Run(window);
        }
    }
}
