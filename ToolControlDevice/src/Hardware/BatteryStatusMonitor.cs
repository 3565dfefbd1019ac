using System;
using System.Threading;
using Common;
using ToolControlDatabase.ChangeLogging;
using ToolControlDevice.Hardware.BatteryStatus;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.StateManagers;
using ToolControlGUI;
using ToolControlGUI.Shared.Devices;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware
{
    /// <summary>
    /// Watches the battery control board's reports for the device. It keeps the latest status,
    /// logs and stores a status that changed in a way worth logging, and tells when the AC power
    /// goes and comes back. On battery power it repeats a reminder (at the intervals of
    /// BatteryConstants) and, once the charge reaches the shutdown level, asks for a low battery
    /// shutdown, or an emergency one at the critical level.
    /// </summary>
    public class BatteryStatusMonitor : IDisposable
    {
        private readonly IMediator mMediator;
        private readonly object mLock = new object();
        private IMainHwInterface mHardwareInterface;
        private Timer mNagTimer;
        private SoundFiles mNagSound;
        private bool mShutdownRequested;

        public BatteryControlStatus Status { get; private set; }

        public BatteryStatusMonitor(IMediator mediator)
        {
            mMediator = mediator;
        }

        /// <summary>
        /// The hardware whose batteries are watched; no shutdown is asked for before it is set.
        /// </summary>
        public void SetHardwareInterface(IMainHwInterface hardwareInterface)
        {
            mHardwareInterface = hardwareInterface;
        }

        public void BatteryStatusUpdated(BatteryControlStatus newStatus)
        {
            BatteryControlStatus previous = Status;
            Status = newStatus;

            if ((previous == null) || newStatus.HasLoggableChange(previous))
            {
                Log.Write(newStatus.LogInfo("status change"));
                new BatteryStatusDeviceUpdater(newStatus, mMediator.EventInfo)
                    .ManageUpdate(new LogInfo(mMediator.DbConnectionString), mMediator.EventManager);
            }

            if ((newStatus.Config == BatteryControlConfig.NoBatteriesOrUPS) || newStatus.AC_Present)
            {
                StopNag();
                if (previous?.AC_Present == false)
                {
                    PlaySound(SoundFiles.ACPowerHasBeenRestored);
                }
                return;
            }

            if (previous?.AC_Present != false)
            {
                PlaySound(SoundFiles.ACPowerHasBeenRemoved);
            }
            CheckChargeOnBattery(newStatus);
        }

        private void CheckChargeOnBattery(BatteryControlStatus status)
        {
            bool critical;
            bool shutdown;
            int nagSeconds;
            SoundFiles nagSound = SoundFiles.ReconnectToExternalPowerSource;
            if (status.HasExternalBatteries)
            {
                int charge = status.ExternalBatteryChargeMax;
                critical = charge <= (int)BatteryConstants.ExternalBatteryLevels.CriticalShutdown;
                shutdown = charge <= (int)BatteryConstants.ExternalBatteryLevels.Shutdown;
                nagSeconds = BatteryConstants.ExternalBatteriesSoundNagDuration(charge);
                if (charge <= (int)BatteryConstants.ExternalBatteryLevels.Warning)
                {
                    nagSound = SoundFiles.BatteryLow;
                }
            }
            else
            {
                int percentage = status.UPS_Battery.UsableChargePercentage;
                critical = percentage <= (int)BatteryConstants.UPSBatteryLevels.CriticalShutdown;
                shutdown = percentage <= (int)BatteryConstants.UPSBatteryLevels.Shutdown;
                nagSeconds = BatteryConstants.UPSOnlySoundNagDuration(percentage);
            }

            if (shutdown && (mHardwareInterface != null))
            {
                StopNag();
                RequestShutdown(critical ? ShutdownTypes.EmergencyBattery : ShutdownTypes.LowBattery);
            }
            else
            {
                StartNag(nagSound, nagSeconds);
            }
        }

        private void RequestShutdown(ShutdownTypes shutdownType)
        {
            lock (mLock)
            {
                if (mShutdownRequested)
                {
                    return;
                }
                mShutdownRequested = true;
            }
            Log.Write(Log.Type.Important, $"Battery charge at the shutdown level: {shutdownType}");
            PlaySound(SoundFiles.BatteryLowSystemShutdown);
            mMediator.EventManager.GetEvent<ShutdownRequestEvent>().Publish(new ShutdownRequestInfo(shutdownType, nameof(BatteryStatusMonitor)));
        }

        private void StartNag(SoundFiles sound, int seconds)
        {
            lock (mLock)
            {
                // A running reminder keeps its interval; only its sound follows the charge.
                mNagSound = sound;
                if (mNagTimer == null)
                {
                    mNagTimer = new Timer(x => PlaySound(mNagSound), null, seconds * 1000, seconds * 1000);
                }
            }
        }

        private void StopNag()
        {
            lock (mLock)
            {
                mNagTimer?.Dispose();
                mNagTimer = null;
            }
        }

        private void PlaySound(SoundFiles sound)
        {
            mMediator.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(sound));
        }

        public void Dispose()
        {
            StopNag();
        }
    }
}
