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

            // The main screen for the mediator under a bar with the logged-in employee's card,
            // logout and the current location's change; its overlays on top.
            void Start()
            {
                mainControl = new AdminMainControl(mediator);
                StackPanel bar = new StackPanel { Orientation = Orientation.Horizontal };
                bar.Children.Add(new ContentControl { Content = mediator.CurrentEmployeeIdCardVM });
                bar.Children.Add(new Button { Content = GUIStrings.Logout, Command = mediator.LogoutCommand });
                TextBlock location = new TextBlock();
                location.SetBinding(TextBlock.TextProperty, "CurrentLocation.DisplayName");
                bar.Children.Add(location);
                bar.Children.Add(new Button { Content = GUIStrings.ChangeCurrentLocation, Command = mediator.UpdateCurrentLocationCommand });
                DockPanel.SetDock(bar, Dock.Top);
                DockPanel main = new DockPanel();
                main.Children.Add(bar);
                main.Children.Add(mainControl);
                Grid content = new Grid();
                content.Children.Add(main);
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
