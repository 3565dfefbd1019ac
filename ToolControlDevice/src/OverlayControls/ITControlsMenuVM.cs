/*
 * Builds the IT tools menu and publishes it as an overlay request as soon as it is constructed.
 * Each entry pairs a label with the permission levels allowed to use it and an action. The action
 * starts a Windows tool, an external configuration program, a log viewer or the network setup
 * submenu. Process starts go through LaunchProcess, which logs the launch, reports failures as
 * message overlays and returns null instead of throwing. ViewLogFile and LaunchConfig add a file
 * picker and a wait-for-exit step on top of it.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlOperations.FileTransfer;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.OverlayControls
{
    public class ITControlsMenuVM : AbstractMenuVM
    {
        /// <summary>
        /// Permission levels are OR-ed into one flag set per entry, and each entry gets its own
        /// offset from ConditionLocations.Menu.
        /// </summary>
        public ITControlsMenuVM(IDeviceInfo info) :
            base(info, GUIStrings.ITMenu)
        {
            mMenuOptionsCollection.Add(new MainMenuItem(GUIStrings.WindowsExplorer, Permissions.MaintenanceSupervisorLevel | Permissions.SystemSetupLevel | Permissions.ServicePersonnelLevel | Permissions.DiagnosticLevel,
                                                        () => LaunchProcess(new ProcessStartInfo("explorer.exe")),
                                                        ConditionLocations.Menu + 485));
            mMenuOptionsCollection.Add(new MainMenuItem(GUIStrings.TaskManager, Permissions.MaintenanceSupervisorLevel | Permissions.SystemSetupLevel | Permissions.ServicePersonnelLevel | Permissions.DiagnosticLevel,
                                                        () => LaunchProcess(new ProcessStartInfo("taskmgr.exe")),
                                                        ConditionLocations.Menu + 486));
            mMenuOptionsCollection.Add(new MainMenuItem(GUIStrings.NetworkSetup, Permissions.MaintenanceSupervisorLevel | Permissions.SystemSetupLevel | Permissions.ServicePersonnelLevel | Permissions.DiagnosticLevel, 
                                                        () => new NetworkSetupMenuVM(info, null),
                                                        ConditionLocations.Menu + 332));
            // Date & Time leaves out DiagnosticLevel, unlike the Windows tool entries above it.
            mMenuOptionsCollection.Add(new MainMenuItem("*Date & Time", Permissions.MaintenanceSupervisorLevel | Permissions.SystemSetupLevel | Permissions.ServicePersonnelLevel, 
                                                        () => LaunchProcess(new ProcessStartInfo("timedate.cpl")),
                                                        ConditionLocations.Menu + 487));
            mMenuOptionsCollection.Add(new MainMenuItem("*System Properties", Permissions.MaintenanceSupervisorLevel | Permissions.SystemSetupLevel | Permissions.ServicePersonnelLevel | Permissions.DiagnosticLevel,
                                                        () => LaunchProcess(new ProcessStartInfo("sysdm.cpl")),
                                                        ConditionLocations.Menu + 488));
            // Log viewing is limited to the system setup and service personnel levels.
            mMenuOptionsCollection.Add(new MainMenuItem("*View Log File", Permissions.SystemSetupLevel | Permissions.ServicePersonnelLevel,
                                                        () => ViewLogFile(),
                                                        ConditionLocations.Menu + 489));
            mMenuOptionsCollection.Add(new MainMenuItem("*Card Reader Config", Permissions.MaintenanceSupervisorLevel | Permissions.SystemSetupLevel | Permissions.ServicePersonnelLevel | Permissions.DiagnosticLevel,
                                                        () => LaunchCardReaderConfig(),
                                                        ConditionLocations.Menu + 490));
            // Touch screen calibration is the only entry here that includes OperatorLevel.
            mMenuOptionsCollection.Add(new MainMenuItem("*Touch Screen Cal", Permissions.OperatorLevel | Permissions.SystemSetupLevel | Permissions.ServicePersonnelLevel,
                                                        () => LaunchTouchScreenCalibration(),
                                                        ConditionLocations.Menu + 491));
            // Publishing from the constructor means that creating this view model is enough to
            // show the menu. All entries are added before this point, so the published menu
            // already holds them.
            Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(this);
        }

        /// <summary>
        /// Starts the process with exit events disabled and returns it to the caller. On failure it
        /// returns null rather than throwing, and the catch blocks decide what is logged and shown.
        /// </summary>
        private Process LaunchProcess(ProcessStartInfo startInfo)
        {
            try
            {
                Common.Log.Write("Launching process " + startInfo.FileName + ": " + startInfo.Arguments);
                Process process = new Process();
                process.EnableRaisingEvents = false;
                process.StartInfo = startInfo;
                process.Start();
                return process;
            }
            catch (Win32Exception e)
            {
                if (e.HResult == -2147467259)
                {
                    Common.Log.Write(e.Message);
                    Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM("*File not found error", Info)); 
                }
            }
            catch (Exception e)
            {
                Common.Log.Write(string.Format("Failed to launch process {0}: {1}", startInfo.FileName, e));
                Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM("*Failed to launch process", Info));
            }

            return null;
        }

        /// <summary>
        /// Starts a configuration program and blocks the calling thread until it exits, then tells
        /// the user that a power cycle is needed. A null from LaunchProcess means the failure was
        /// already reported, so nothing more is shown. This catch covers errors from waiting on or
        /// closing the process.
        /// </summary>
        private void LaunchConfig(ProcessStartInfo startInfo)
        {
            try
            {
                Process process = LaunchProcess(startInfo);
                if (null != process)
                {
                    process.WaitForExit();
                    process.Close();
                    Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM("*Changes will be implemented after the next power cycle", Info));
                }
            }
            catch (Exception e)
            {
                Common.Log.Write(string.Format("Failed to launch process {0}: {1}", startInfo.FileName, e));
                Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM("*Failed to launch process", Info));
            }
        }

        /// <summary>
        /// Shows a file picker preset to the current log's name and folder, or to the configured
        /// log directory when there is no current log. It then opens the chosen file maximised in
        /// Notepad.
        /// </summary>
        private void ViewLogFile()
        {
            try
            {
                Common.Log.Write("User input");
                FileInfo currLog = Common.Log.GetCurrentLog();
                OpenFileDialog openFileDlg = new OpenFileDialog();
                openFileDlg.FileName = currLog == null ? "" : currLog.Name;
                openFileDlg.DefaultExt = ".log";
                openFileDlg.Filter = "Log files (.log)|*.log";
                openFileDlg.InitialDirectory = currLog == null ? new FileTypesLocator(FileTypes.Log, false).Directory : currLog.DirectoryName;
                openFileDlg.Multiselect = false;
                openFileDlg.RestoreDirectory = true;

                // ShowDialog returns a nullable bool, so comparing to true treats both false and
                // null as a cancel.
                if (openFileDlg.ShowDialog() == true)
                {
                    Common.Log.Write("User selected log file " + openFileDlg.FileName);
                    LaunchProcess(new ProcessStartInfo() { FileName = "notepad.exe", 
                                                           Arguments = openFileDlg.FileName, 
                                                           WindowStyle = ProcessWindowStyle.Maximized });
                }
                else
                {
                    Common.Log.Write("User canceled log file selection");
                }
            }
            catch (Exception e)
            {
                // Errors from the log lookup or the dialog land here, because launch errors are
                // already handled inside LaunchProcess.
                Common.Log.Write(e);
                Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM("*Failed to launch process", Info));
            }
        }

        private void LaunchCardReaderConfig()
        {
            // The working directory is set to the program's own folder, so relative paths it uses
            // resolve against its install location.
            string exePath = System.IO.Path.Combine(GetProgFilesX86FolderPath(), @"RF IDeas\pcProx5\pcProxConfig.exe");
            LaunchProcess(new ProcessStartInfo(exePath) { WorkingDirectory = System.IO.Path.GetDirectoryName(exePath)});
        }

        private void LaunchTouchScreenCalibration()
        {
            string exePath = System.IO.Path.Combine(GetProgFilesX86FolderPath(), @"eGalaxTouch\xAuto4PtsCal.exe");
            LaunchProcess(new ProcessStartInfo(exePath) { WorkingDirectory = System.IO.Path.GetDirectoryName(exePath), WindowStyle = ProcessWindowStyle.Maximized, CreateNoWindow = false });
        }

        /// <summary>
        /// A 64-bit process must ask for ProgramFilesX86 to reach the 32-bit program folder. In a
        /// 32-bit process, ProgramFiles already maps to that folder on 64-bit Windows.
        /// </summary>
        private string GetProgFilesX86FolderPath()
        {
            return Environment.Is64BitProcess ? 
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) : 
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        }
    }
}
