/*
 * Starts the admin client. GetServiceFromArguments can name the service on the command line.
 * Initialize sets the working directory, configures file locations, starts the log, reads
 * preferences and sets the UI culture. It then picks a service, acquires a per-service named mutex
 * and builds the Mediator. When no service is chosen, it requests shutdown and returns null.
 */
using Common;
using System;
using System.Linq;
using System.Threading;
using ToolControlGUI;
using ToolControlGUI.AdminClient;
using ToolControlOperations.FileTransfer;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace AdminClient
{
    public class Initializer
    {
        /// <summary>
        /// The service the command line names (AdminClient.exe [config] [computer port [https]]),
        /// which bypasses the service selector; null when it names none.
        /// </summary>
        public static AdminServiceConnectionInfo GetServiceFromArguments(string[] args)
        {
            // The word config is removed wherever it appears, in any case. For example, config
            // srv01 8443 HTTPS leaves srv01 8443 HTTPS, which gives port 8443 with HTTPS. The
            // arguments srv01 abc give null, because the port does not parse.
            string[] service = args.Where(a => !a.Equals("config", StringComparison.OrdinalIgnoreCase)).ToArray();
            return service.Length >= 2 && int.TryParse(service[1], out int port)
                ? new AdminServiceConnectionInfo { CommonName = service[0], ComputerName = service[0], Port = port, UseHttps = service.Length > 2 && service[2].Equals("https", StringComparison.OrdinalIgnoreCase) }
                : null;
        }

        public Mediator Initialize(bool configOption, AdminServiceConnectionInfo serviceSelectorOverride)
        {
            //This needs to be set before the Database connection string gets resolved (before we read the preferences file)
            System.IO.Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // Any file-location setup failure is held until the log is initialised, and only then
            // rethrown.
            Exception initEx = null;
            try
            {
                FileTypesLocator.ConfigForAdminClient("test", 1);
            }
            catch (Exception ex)
            {
                initEx = ex;
            }
            LogExtensions.InitializeLog(new FileTypesLocator(FileTypes.Log, false).Directory);
            if (initEx != null)
            {
                throw initEx;
            }
            if (FileTypesLocator.ProgramDataFolderOverride != null)
            {
                Log.Write("Program data folder override is " + FileTypesLocator.ProgramDataFolderOverride);
            }
            else
            {
                Log.Write("Using standard program data folder path");
            }

            AdminPreferences preferences = ReadPreferencesFromFile();
            Log.Write(preferences.LogInfo());
            ThreadHelper.SetGuiCulture(preferences.Language, false);

            // A service from the arguments bypasses both the stored service options and the
            // selector.
            AdminServiceConnectionInfo selectedService = serviceSelectorOverride ?? SelectServiceConnection(preferences, configOption);
            if (selectedService == null)
            {
                Log.Write("No selected service, shutting down");
                ThreadHelper.ShutdownApplication(false);
                return null;
            }
            else
            {
                if (serviceSelectorOverride != null)
                {
                    Log.Write("Using service (defined by arguments) " + serviceSelectorOverride.LogInfo());
                }
                else
                {
                    Log.Write("Using service " + selectedService.LogInfo());
                }
            }

            // A failed mutex does not stop startup. The Mediator receives null and handles it
            // later.
            Mutex mutex = AcquireMutex(selectedService.ComputerName, selectedService.Port);
            if (mutex == null)
            {
                Log.Write("Failed to acquire mutex. We will react to this when the window has loaded");
            }

            return new Mediator(selectedService, preferences, mutex);
        }

        /// <summary>
        /// An unreadable or missing preferences file is logged and replaced by default preferences.
        /// </summary>
        internal AdminPreferences ReadPreferencesFromFile()
        {
            try
            {
                return AdminPreferencesFileHelper.GetFromFile();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new AdminPreferences();
            }
        }

        /// <summary>
        /// The selector appears when it is forced or when there is not exactly one stored option.
        /// Otherwise the single option is used directly. Cancelling returns null.
        /// </summary>
        private AdminServiceConnectionInfo SelectServiceConnection(AdminPreferences preferences, bool forceSelectScreen)
        {
            AdminServiceConnectionInfo connectionToUse;
            if (forceSelectScreen || preferences.ServiceOptions.Count != 1)
            {
                Log.Write(string.Format("Displaying service selector screen.  Options count {0}, force select {1}", preferences.ServiceOptions.Count, forceSelectScreen));

                ServiceSelectorVM selector = new ServiceSelectorVM(preferences.ServiceOptions);
                bool? windowResult = ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                {
                    ServiceSelectorWindow window = new ServiceSelectorWindow();
                    window.DataContext = selector;
                    // A null dialog result counts as cancelled.
                    return window.ShowDialog() ?? false;
                });

                connectionToUse = windowResult == true ? selector.SelectedOption : null;
                // Edits made in the selector are saved even when the dialog was cancelled. A
                // failed save is only logged.
                if (selector.IsChanged)
                {
                    Log.Write("Saving service selector changes");
                    preferences.ServiceOptions = selector.ServiceOptions.ToList();
                    try
                    {
                        AdminPreferencesFileHelper.SaveToFile(preferences);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }
                }
            }
            else
            {
                Log.Write("Bypassing service selector screen");
                connectionToUse = preferences.ServiceOptions.First();
            }

            return connectionToUse;
        }

        /// <summary>
        /// Returns the mutex only when this call created it, so a second client for the same
        /// service in the same Windows session gets null. The returned object keeps the named mutex
        /// alive. Any exception while creating it also returns null.
        /// </summary>
        private Mutex AcquireMutex(string serviceName, int servicePort)
        {
            //Slashes not allowed in mutex names
            string mutexName = string.Format("AdminClient{0}{1}", serviceName, servicePort).Replace(@"\", "_");
            try
            {
                Log.Write("Acquiring mutex");
                Mutex mutex = new Mutex(false, @"Local\" + mutexName, out bool wasNewlyCreatedOrReset);
                return wasNewlyCreatedOrReset ? mutex : null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }
    }
}
