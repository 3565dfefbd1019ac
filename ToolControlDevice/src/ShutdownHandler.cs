/*
 * Carries out a requested shutdown in a fixed order. The constructor takes the GUI type, simulator
 * flag and current employee from the mediator. Shutdown decides whether the hardware should pull
 * power and power down, then hands control to the hardware layer, which calls
 * OnHardwareLayerReadyForShutdown back; without a hardware layer that callback is called directly.
 * The callback marks a proper shutdown when the hardware reports success, saves a power event,
 * handles the deactivation and update notices, and shuts the mediator down. It then calls
 * ExecuteShutdownAction, which starts the Windows shutdown, reboot or installer and finally closes
 * the WPF application.
 */
using System;
using System.Data.Common;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows;

using ToolControlDevice.StateManagers;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Devices;
using ToolControlOperations.EventLog.Events.Device;

using ToolControlDatabase;
using ToolControlDatabase.Update;

using ToolControlOperations.FileTransfer;


using Common;

namespace ToolControlDevice
{
    public class ShutdownHandler
    {
        private IMediator mMediator;
        private readonly ShutdownRequestInfo mShutdownInfo;
        private readonly GuiTypes mGuiType;
        private int? mEmployeeId;
        private bool mIsSimulator;

        public ShutdownHandler(IMediator mediator, ShutdownRequestInfo shutdownInfo)
        {
            mMediator = mediator;
            mShutdownInfo = shutdownInfo;

            mGuiType = mMediator.GuiType;
            mIsSimulator = mMediator.HardwareLayer?.IsSimulator ?? false;
            // The id is captured now, while the mediator still has the employee. An id of -1 is
            // stored as null, so the event log records no employee.
            mEmployeeId = mMediator.CurrentEmployee?.Id;
            if (mEmployeeId == -1)
            {
                mEmployeeId = null;
            }
        }

        public void Shutdown()
        {
            Log.Write(mShutdownInfo.LogInfo());

            bool pullPower = false;
            // For example, LowBattery gives pullPower true and powerDown false, while Reboot gives
            // pullPower false and powerDown true.
            if ((mShutdownInfo.ShutdownMode == ShutdownTypes.EmergencyBattery) ||
                (mShutdownInfo.ShutdownMode == ShutdownTypes.LowBattery) ||
                (mShutdownInfo.ShutdownMode == ShutdownTypes.ToolControl))
            {
                pullPower = true;
            }

            // Under a debugger, power is never pulled, whatever the mode.
            if (Debugger.IsAttached && pullPower)
            {
                pullPower = false;
                Log.Write("Would have told hardware to pull power, but bypassing it since debugger is attached");
            }

            bool powerDown = true;
            if ((mShutdownInfo.ShutdownMode == ShutdownTypes.SoftwareUpdate) ||
                (mShutdownInfo.ShutdownMode == ShutdownTypes.LowBattery) ||
                (mShutdownInfo.ShutdownMode == ShutdownTypes.Deactivate))
            {
                powerDown = false;
            }

            if (this.mMediator.HardwareLayer != null)
            {
                // The hardware layer calls the callback when it is ready; the bool it passes
                // decides whether ProperShutdown is written.
                mMediator.HardwareLayer.Shutdown(pullPower, powerDown, this.OnHardwareLayerReadyForShutdown);
            }
            else
            {
                Log.Write("null HardwareLayer, proceeding to shutdown");
                // Passing false here skips the ProperShutdown write.
                OnHardwareLayerReadyForShutdown(false);
            }
        }

        private void OnHardwareLayerReadyForShutdown(bool result)
        {
            Log.Write($"Hardware result: {result}");

            if (result)     // proper shutdown, set the database such that a normal startup can occur
            {
                // A failed write is only logged, so the event and the rest of shutdown still go
                // ahead.
                try
                {
                    using (DbConnection conn = DalFactory.GetDbConnection(mMediator.DbConnectionString))
                    {
                        conn.Open();
                        DeviceParametersDb paramDb = new DeviceParametersDb(conn);
                        paramDb.UpdateSingleParameter(ParameterNamesDevice.ProperShutdown, null, null, null, null, true, false);
                    }
                }
                catch (Exception e)
                {
                    Log.Write(Log.Type.ERROR, "Could not update proper shutdown parameter");
                    Log.Write(e);
                }
            }


            try
            {
                WcfEventLog eventLog;
                // Each mode maps to one event builder. An unknown mode throws, the catch below
                // logs it, and shutdown continues without an event.
                switch (mShutdownInfo.ShutdownMode)
                {
                    case ShutdownTypes.EmergencyBattery:
                        {
                            eventLog = PowerLogBuilder.FailedEmergencyBattery(mMediator.EventInfo, mEmployeeId);
                            break;
                        }
                    case ShutdownTypes.LowBattery:
                        {
                            eventLog = PowerLogBuilder.CompletedLowBattery(mMediator.EventInfo, mEmployeeId);
                            break;
                        }
                    case ShutdownTypes.Revert:
                        {
                            eventLog = PowerLogBuilder.CompletedWindowsSession(mMediator.EventInfo, mEmployeeId);
                            break;
                        }
                    case ShutdownTypes.ToolControl:
                    case ShutdownTypes.SoftwareUpdate:
                    case ShutdownTypes.Reboot:
                    case ShutdownTypes.Unregister:
                    case ShutdownTypes.Deactivate:
                        {
                            eventLog = PowerLogBuilder.Completed(mMediator.EventInfo, mEmployeeId);
                            break;
                        }
                    default:
                        throw new NotImplementedException($"Shutdown type {mShutdownInfo.ShutdownMode} not implemented");
                }
                mMediator.SaveEventLogToDatabase(eventLog);
            }
            catch (Exception e)
            {
                Log.Write(Log.Type.ERROR, "Could not create shutdown event");
                Log.Write(e);
            }

            if (mShutdownInfo.ShutdownMode == ShutdownTypes.Deactivate)
            {
                // Deactivation sets the stored service connection to -1 and shows a notice, then
                // blocks this thread for 3 seconds before continuing.
                Log.Write("Clearing service connection from database due to requested deactivation.");
                using (DbConnection conn = DalFactory.GetDbConnection(mMediator.DbConnectionString))
                {
                    conn.Open();
                    DeviceParametersDb paramDb = new DeviceParametersDb(conn);
                    paramDb.UpdateSingleParameter(ParameterNamesDevice.ServiceConnection, null, null, -1, null, null, false);
                }
                mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM(
                     GUIStrings.SystemDeactivatedWarning + " " + GUIStrings.SystemRestartWarning, mMediator));
                Thread.Sleep(3000);
            }

            if (mShutdownInfo.ShutdownMode == ShutdownTypes.SoftwareUpdate)
            {
                // A software update plays a sound and shows a notice, with the same 3-second wait.
                mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.SoftwareUpdate));

                mMediator.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM(
                    GUIStrings.SoftwareUpdateWarning + " " + GUIStrings.SystemRestartWarning, mMediator));
                
                Thread.Sleep(3000);
            }

            // The mediator is shut down before any Windows action or installer is started.
            mMediator.Shutdown();
            ExecuteShutdownAction();
        }

        private void ExecuteShutdownAction()
        {
            // A debugger always suppresses the Windows action. The simulator suppresses it for
            // every mode except SoftwareUpdate, so a simulator still runs the installer.
            if (Debugger.IsAttached || (mIsSimulator && (mShutdownInfo.ShutdownMode != ShutdownTypes.SoftwareUpdate)))
            {
                Log.Write(Log.Type.INFORMATION, $"Not executing shutdown action for {mShutdownInfo.ShutdownMode} since debugger is attached or simulator is running");
            }
            else
            {
                try
                {
                    switch (mShutdownInfo.ShutdownMode)
                    {
                        case ShutdownTypes.ToolControl:
                        case ShutdownTypes.LowBattery:
                        case ShutdownTypes.EmergencyBattery:
                            // "/s /t 0" powers Windows off at once; "/r /t 0", used below, reboots
                            // at once.
                            Process.Start(@"C:\Windows\system32\shutdown", "/s /t 0");
                            break;
                        case ShutdownTypes.SoftwareUpdate:
                            Log.Write("Updating software to " + mShutdownInfo.SoftwareUpdateVersion);
                            // The business tier uses the business update file type and every other
                            // GUI the device update type. The file name is the requested version.
                            FileTypesLocator softwareUpdateLocator = new FileTypesLocator(new WcfFileTransferRequest
                            {
                                Type = (mGuiType == GuiTypes.BusinessTier)
                                        ? FileTypes.DeviceBusinessSoftwareUpdate
                                        : FileTypes.UpdateDevice,
                                FileName = mShutdownInfo.SoftwareUpdateVersion
                            });

                            // A double quote would end the quoted msiexec path argument early, so
                            // the update is skipped and only logged.
                            if ((softwareUpdateLocator.FullPath ?? string.Empty).IndexOf('"') >= 0)
                            {
                                Log.Write(Log.Type.ERROR, "Software update path contains invalid characters");
                                break;
                            }

                            Process toolControlSoftwareUpdateProcess = new Process();
                            toolControlSoftwareUpdateProcess.StartInfo.FileName = "msiexec";

                            // The business tier and the simulator get a plain install. A real
                            // device adds /passive, which shows progress only with no prompts, and
                            // /forcerestart, which restarts Windows after the install.
                            if ((mGuiType == GuiTypes.BusinessTier) ||
                                mIsSimulator)
                            {
                                toolControlSoftwareUpdateProcess.StartInfo.Arguments =
                                    " /i \"" + softwareUpdateLocator.FullPath + "\"";
                            }
                            else
                            {
                                toolControlSoftwareUpdateProcess.StartInfo.Arguments =
                                    " /i \"" + softwareUpdateLocator.FullPath + "\" /passive /forcerestart";
                            }

                            toolControlSoftwareUpdateProcess.Start();
                            break;
                        case ShutdownTypes.Deactivate:
                            // Deactivate reboots Windows only on a ToolBoard GUI; other GUIs just
                            // close the application.
                            if (mGuiType == GuiTypes.ToolBoard)
                            {
                                Process.Start(@"C:\Windows\system32\shutdown", "/r /t 0");
                            }
                            break;
                        case ShutdownTypes.Reboot:
                            Process.Start(@"C:\Windows\system32\shutdown", "/r /t 0");
                            break;
                        case ShutdownTypes.Unregister:
                            {
                                // Unregister starts nothing; only the application closes.
                                break;
                            }
                        case ShutdownTypes.Revert:
                            if (mGuiType == GuiTypes.ToolBoard)
                            {
                                Process.Start(@"C:\Windows\system32\shutdown", "/r /t 0");
                            }
                            break;
                        default:
                            // This throw is caught below, logged and flushed, and the application
                            // is still closed.
                            throw new NotImplementedException($"Shutdown mode {mShutdownInfo.ShutdownMode} not implemented");
                    }
                }
                catch (Exception e)
                {
                    Log.Write(e);
                    Log.Flush();
                }
            }

            // The close is queued on the WPF dispatcher and is reached on every path through this
            // method, including after a caught failure.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Application.Current.Shutdown();
            }), null);
        }
    }
}
