/*
 * Overlay view model that lets the user set the system wave-out volume with a slider. The
 * constructor reads the current volume through winmm. It keeps one 16-bit channel as both the
 * initial level and the slider level, then publishes itself as an overlay request. Each slider
 * change is written straight back to the device for both channels. Cancel logs whether the level
 * moved from its initial value and then finishes.
 */
using System;
using System.Runtime.InteropServices;
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
#pragma warning disable 1591
namespace ToolControlDevice.OverlayControls
{
    public class VolumeAdjustVM : AbstractStandardDeviceOverlayVM
    {
        private double mInitialVolumeLevel;
        private double mVolumeSliderLevel;
        public System.Windows.Input.ICommand PlaySoundCommand { get; private set; }
        /// <summary>
        /// This range matches the 16-bit per-channel volume that waveOutGetVolume and
        /// waveOutSetVolume use.
        /// </summary>
        public double MaxVolumeLevel { get { return 65535; } }
        public double MinVolumeLevel { get { return 0; } }

        public VolumeAdjustVM(IDisplayManagerInfo info) : base(GUIStrings.Volume, info, HelpMenuKey.Undefined, false)
        {
            PlaySoundCommand = new SimpleCommand { CanExecuteDelegate = x => true, ExecuteDelegate = x => PlaySoundCommandExecute() };

            uint currentVolume;

            var errCode = waveOutGetVolume(IntPtr.Zero, out currentVolume);
            if (errCode != 0)
            {
                Log.Write(Log.Type.Error, String.Format("waveOutGetVolume returned {0}", errCode));
                currentVolume = 0;
            }

            // The low word of the returned value holds the left channel, so 0x4000C000 gives
            // 49152.
            mInitialVolumeLevel = currentVolume & 0xffff;

            mVolumeSliderLevel = mInitialVolumeLevel;

            Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(this);
        }

        [DllImport("winmm.dll", EntryPoint = "waveOutGetVolume")]
        public static extern int waveOutGetVolume(IntPtr hwo, out uint dwVolume);

        [DllImport("winmm.dll", EntryPoint = "waveOutSetVolume")]
        public static extern int waveOutSetVolume(IntPtr hwo, uint dwVolume);

        public double VolumeSliderLevel
        {
            get { return mVolumeSliderLevel; }
            set
            {
                mVolumeSliderLevel = value;
                OnPropertyChanged("VolumeSliderLevel");
                // The cast truncates fractional slider positions, so 32767.8 becomes 32767.
                AdjustVolume((uint)value);
            }
        }
        private void AdjustVolume(uint newVolume)
        {
            // The 16-bit level is copied into both words so left and right match, so 0x1234
            // becomes 0x12341234. Bits above the low word are masked off below and shifted out
            // above.
            uint volumeAllChannels = newVolume & 0x0000ffff | (newVolume << 16);

            var errCode = waveOutSetVolume(IntPtr.Zero, volumeAllChannels);
            if (errCode != 0)
            {
                Log.Write(Log.Type.Error, String.Format("waveOutSetVolume returned {0}", errCode));
                // Besides logging, the failure is shown to the user as a message overlay.
                Info.EventManager.GetEvent<OverlayRequestEvent>().Publish(new MessageOverlayVM(String.Format("*Failed to set volume error code {0}", errCode), null));
            }
        }
        private void PlaySoundCommandExecute()
        {
            Log.Write("User input");
            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, null, SoundInfo.PlayOptions.Once));
        }

        protected override void CancelCommandExecute()
        {
            Log.Write("User input");
            if (mVolumeSliderLevel != mInitialVolumeLevel)
            {
                Log.Write(String.Format("User changed volume from {0} to {1}", mInitialVolumeLevel, mVolumeSliderLevel));
            }
            OnFinished();
        }
    }
}
#pragma warning restore 1591
