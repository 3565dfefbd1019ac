/*
 * Brings the RFID reader online at startup and reports the result through the callback given to
 * Start. Start runs on the calling thread: it retries the connection with a blocking sleep between
 * attempts. On success it logs the reader's identity, sets the region and a fixed radio
 * configuration, hands the reader to the locker HAL and reports Success. A timeout or a
 * configuration exception is reported as a failure ConditionInfo instead. StatusUpdated carries
 * progress text along the way.
 */
using System;
using System.Threading;
using Common;
using ThingMagic;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.Locker;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RfidReader
{
    /// <summary>
    /// Initializer for RFID reader.
    /// </summary>
    public class Initializer : IHardwareInitializer
    {
        public event Action<string> StatusUpdated;

        private Action<ConditionInfo> mCallback;

        /// <summary>
        /// Read from application settings on every access, so each connection attempt uses the
        /// current value.
        /// </summary>
        private static string TAG_READER_IP_ADDRESS => Properties.Settings.Default.TagReaderIpAddress;

        private ITagReader mReader;
        private ILockerHAL mLockerHAL;

        public Initializer(ILockerHAL hal)
        {
            mLockerHAL = hal;
        }


        public void Start(Action<ConditionInfo> callback)
        {
            // Stored before connecting because the connect and configure steps report their
            // outcome through this field.
            mCallback = callback;

            TryConnectTagReader();
        }

        private void TryConnectTagReader()
        {
            StatusUpdated?.Invoke(
                $"{ToolControlSystem.LocalizedText.GUIStrings.Initializing}: {ToolControlSystem.LocalizedText.GUIStrings.RfidReader}");

            // With these values at most eight attempts are made: timeTriedSoFar goes 0, 10, … 70,
            // the eighth failure raises it to 80 and the loop ends. A final 10 second sleep still
            // happens first, so a timeout takes roughly 80 seconds.
            const int maxTimeToTryInSec = 80;
            const int retryDelayInSec = 10;  // Don't try too often or it will block the socket
            int timeTriedSoFar = 0;
            bool success = false;
            while(!success && timeTriedSoFar < maxTimeToTryInSec)
            { 
                // Each attempt uses a fresh TagReader. A failed one is disposed so that a partly
                // created connection is released before the next try.
                TagReader reader = new TagReader();

                var status = reader.TryConnect(TAG_READER_IP_ADDRESS);

                if (status == ConditionCodes.Success)
                {
                    success = true;
                    mReader = reader;
                }
                else
                {
                    reader.Dispose();
                    Thread.Sleep(retryDelayInSec * 1000);
                    timeTriedSoFar += retryDelayInSec;
                }
            }

            if (!success)
            {
                // Post error
                StatusUpdated?.Invoke(
                    $"{ToolControlSystem.LocalizedText.GUIStrings.Timeout}: {ToolControlSystem.LocalizedText.GUIStrings.RfidReader}");
                // On this path configuration is skipped, so the locker HAL never receives a
                // reader.
                mCallback?.Invoke(new ConditionInfo(ConditionCodes.HardwareNotAvailable, ConditionLocations.RfidReader));
            }
            else
            {
                Log.Write(mReader.GetReaderInfo());
                ConfigureTagReader();
            }
        }

        private void ConfigureTagReader()
        {
            try
            {
                StatusUpdated?.Invoke($"{ToolControlSystem.LocalizedText.GUIStrings.Initializing}: {ToolControlSystem.LocalizedText.GUIStrings.RfidReader} {ToolControlSystem.LocalizedText.GUIStrings.Settings}");

                mReader.ConfigureRegion();

                var config = new RfidConfigSettings()
                {
                   Session = Gen2.Session.S1,
                   Tari = Gen2.Tari.TARI_25US,
                   LinkFrequency = Gen2.LinkFrequency.LINK250KHZ,
                   UseDynamicQ = true,
                   StaticQ = 7,
                   TagEncoding = Gen2.TagEncoding.M4,
                   Target = Gen2.Target.A,
                   ReadPower = 3000,
                   AntennaTargetSetting = RfidAntennaTargetSettings.AutoTargetAll,
                   DefaultScanTimeMsecs = 8000
                };

                mReader.SetConfiguration(config);
                // Reached only if the region and settings were applied without throwing. An
                // exception from ConfigureRegion or SetConfiguration goes to the catch and becomes
                // InvalidConfiguration, leaving the HAL without a reader.
                mLockerHAL.TagReaderInterface = mReader; // Hand off to the locker driver

                mCallback?.Invoke(new ConditionInfo(ConditionCodes.Success, ConditionLocations.Startup));
            }
            catch(Exception ex)
            {
                Log.Write(ex);
                mCallback?.Invoke(new ConditionInfo(ConditionCodes.InvalidConfiguration, ConditionLocations.Startup));
            }
        }

    }
}
