using System;
using System.Linq;
using System.Windows;
using ToolControlGUI.AdminClient;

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
            Application application = new Application();
            bool configOption = args.Contains("config", StringComparer.OrdinalIgnoreCase);
            string[] service = args.Where(a => !a.Equals("config", StringComparison.OrdinalIgnoreCase)).ToArray();
            AdminServiceConnectionInfo serviceOverride = service.Length >= 2
                ? new AdminServiceConnectionInfo { CommonName = service[0], ComputerName = service[0], Port = int.Parse(service[1]), UseHttps = service.Length > 2 && service[2].Equals("https", StringComparison.OrdinalIgnoreCase) }
                : null;

            Mediator mediator = new Initializer().Initialize(configOption, serviceOverride);
            if (mediator == null)
            {
                return;
            }

            AdminMainControl mainControl = new AdminMainControl(mediator);
            Window window = new Window { Title = "Admin Client", Content = mainControl, WindowState = WindowState.Maximized };
            window.Loaded += (sender, e) => mediator.Initialize();
            window.Closed += (sender, e) => mainControl.Dispose();
            application.Run(window);
        }
    }
}
