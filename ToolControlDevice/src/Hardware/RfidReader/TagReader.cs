/*
 * Wraps a ThingMagic Reader reached over the network. Reader settings are read and written through
 * string parameter paths with ParamGet and ParamSet. TryConnect must succeed first, because it
 * creates the underlying Reader. After that, callers apply the region and settings and then call
 * ReadTags for timed, synchronous reads. SetConfiguration writes each setting and reads it back,
 * logging any mismatch rather than failing. Dispose releases the connection, and the object can be
 * discarded after a failed connect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Text;
using Common;
using ThingMagic;
using static ThingMagic.Gen2;
using ToolControlDevice.Hardware.Locker;
using ToolControlDevice.Hardware.RfidReader;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RfidReader
{
    /// <summary>
    /// An encapsulation of our RFID reader.
    /// </summary>
    public class TagReader : ITagReader, IDisposable
    {
        /// <summary>
        /// Null until TryConnect creates it, and null again after Dispose. Most methods check it
        /// and log instead of touching the reader.
        /// </summary>
        private Reader mReader;

        #region ThingMagic parameters

        private const string REGION_ID_PARAM = "/reader/region/id";

        private const string SUPPORTED_REGIONS_PARAM = "/reader/region/supportedRegions";

        private const string READ_POWER_PARAM = "/reader/radio/readPower";

        private const string BLF_PARAM = "/reader/gen2/blf";

        private const string SESSION_PARAM = "/reader/gen2/session";
        private const string TARGET_PARAM = "/reader/gen2/target";

        private const string TAG_ENCODING_PARAM = "/reader/gen2/tagencoding";

        private const string Q_PARAM = "/reader/gen2/q";
        private const string TARI_PARAM = "/reader/gen2/tari";

        private const string CONNECTED_PORTS_PARAM = "/reader/antenna/connectedPortList";

        private const string READ_PLAN_PARAM = "/reader/read/plan";

        private const string MODEL_PARAM = "/reader/version/model";

        private const string SERIAL_NUMBER_PARAM = "/reader/version/serial";

        private const string HARDWARE_VERSION_PARAM = "/reader/version/hardware";

        private const string HOP_TABLE_PARAM = "/reader/region/hopTable";

        private const string SOFTWARE_VERSION_PARAM = "/reader/version/software";


        #endregion

        public TagReader()
        {
        }

        /// <summary>
        /// Destroys and then disposes the reader and clears the field, so a second call does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (mReader != null)
            {
                mReader.Destroy();
                mReader.Dispose();
                mReader = null;
            }
        }
        

        /// <summary>
        /// Holds the config object last passed to SetConfiguration, as requested rather than as
        /// read back. It is the same reference, so later changes to that object show here.
        /// </summary>
        public RfidConfigSettings CurrentSettings { get; private set; }

        public ConditionCodes TryConnect(string ipAddress)
        {
            try
            {
                var readerUriStr = "tmr://" + ipAddress;
                mReader = Reader.Create(readerUriStr);
                mReader.Connect();

                return ConditionCodes.Success;
            }
            catch (Exception)
            {
                return ConditionCodes.HardwareNotAvailable;
            }
        }

        /// <summary>
        /// Return string with reader manufacturer info
        /// </summary>
        /// <returns></returns>
        public string GetReaderInfo()
        {
            // Queries model, serial, versions and hop table in turn. If one query throws, the
            // lines already gathered are kept and an error line is appended, so the result is
            // never empty.
            StringBuilder sbBuilder = new StringBuilder("RFID READER INFO:\n");

            try
            {
                string model = (string)mReader.ParamGet(MODEL_PARAM);
                sbBuilder.AppendLine($"model: {model}");

                string serialNumber = (string)mReader.ParamGet(SERIAL_NUMBER_PARAM);
                sbBuilder.AppendLine($"serialNumber: {serialNumber}");

                string hardwareVersion = (string)mReader.ParamGet(HARDWARE_VERSION_PARAM);
                sbBuilder.AppendLine($"hardwareVersion: {hardwareVersion}");

                string softwareVersion = (string)mReader.ParamGet(SOFTWARE_VERSION_PARAM);
                sbBuilder.AppendLine($"softwareVersion: {softwareVersion}");

                int[] hopTable = (int[])mReader.ParamGet(HOP_TABLE_PARAM);
                // The hop table's integers are joined with commas into a single line.
                sbBuilder.AppendLine($"hopTable: {string.Join(",", hopTable)}");
            }
            catch (Exception ex)
            {
                sbBuilder.AppendLine("ERROR reading information");
                Log.Write(ex);
            }

            return sbBuilder.ToString();
        }

        public void ConfigureRegion()
        {
            // Throws an exception if region is invalid.
            if (mReader == null)
            {
                Log.Write(Log.Type.Error, "No reader to configure");
                return;
            }

            // The region is changed only when the reader reports UNSPEC. Any other region is left
            // as it is.
            var currentRegion = (Reader.Region)mReader.ParamGet(REGION_ID_PARAM);
            Log.Write($"RFID Reader region is set to {currentRegion}");

            // Some device come back as UNSPEC for their region, in which case we should set it explicitly
            if (currentRegion == Reader.Region.UNSPEC)
            {
                var supportedRegions = 
                    (Reader.Region[])mReader.ParamGet(SUPPORTED_REGIONS_PARAM);

                Log.Write($"RFID Reader supported regions = {string.Join(",", supportedRegions)}");

                if (supportedRegions.Length < 1)
                {
                    throw new ToolControlException(new ConditionInfo(
                        ConditionCodes.InvalidConfiguration,
                        ConditionLocations.Startup,
                         $"No supported regions")
                    );
                }

                // The first entry the reader lists is chosen. For example, a list of three regions
                // sets the reader to the first of them.
                var newRegion = supportedRegions[0];
                Log.Write($"Setting reader to region {newRegion}");
                mReader.ParamSet(REGION_ID_PARAM, supportedRegions[0]);
            }
        }


        /// <summary>
        /// Read tags for this long, in millisecons.  1000 msecs = 1 second
        /// 
        /// Defined as a function so we can execute this and read all returned tags in synchronous manner
        /// </summary>
        /// <param name="millisecToRead"></param>
        /// <returns></returns>
        public RfidReadSet ReadTags(int millisecToRead)
        {
            if (mReader == null)
            {
                Log.Write(Log.Type.Error, "No reader");
                return null;
            }

            // Reads the hardware version and discards the result before the timed read.
            var response = mReader.ParamGet(HARDWARE_VERSION_PARAM);
            // Read blocks for the given number of milliseconds and returns all tags seen. Callers
            // must also handle null from the missing-reader case above.
            return new RfidReadSet(mReader.Read(millisecToRead));
        }


        public void SetConfiguration(RfidConfigSettings config)
        {
            if (mReader == null)
            {
                Log.Write(Log.Type.Error, "No reader to configure");
                return;
            }

            Log.Write("Writing: " + config.LogInfo());

            // Read power is written first and then read back. A mismatch is only logged and
            // configuration continues.
            mReader.ParamSet(READ_POWER_PARAM, config.ReadPower);
            int currentReaderPower = (int)mReader.ParamGet(READ_POWER_PARAM);
            if (currentReaderPower != config.ReadPower)
            {
                Log.Write(Log.Type.Error, $"Failed to set readPower to {config.ReadPower}, result was {currentReaderPower}");
            }


            // Target
            int[] antennaTargets;
            switch (config.AntennaTargetSetting)
            {
                // Uses whatever ports the reader reports as connected. If it reports none,
                // SetAntennaeTargets falls back to ports 1 and 2.
                case RfidAntennaTargetSettings.AutoTargetAll:
                    antennaTargets = (int[])mReader.ParamGet(CONNECTED_PORTS_PARAM);
                    break;
                case RfidAntennaTargetSettings.Antenna1:
                    // These port numbers are according to ToolControl sample app and a python script
                    antennaTargets = new[] { 1 };
                    break;
                case RfidAntennaTargetSettings.Antenna2:
                    antennaTargets = new[] { 2 };
                    break;
                default:
                    // Any unhandled enum value throws before anything after read power is written,
                    // leaving the reader partly configured.
                    throw new ArgumentOutOfRangeException(nameof(config));
            }

            SetAntennaeTargets(antennaTargets);

            mReader.ParamSet(BLF_PARAM, config.LinkFrequency);
            var linkFreq = (LinkFrequency)mReader.ParamGet(BLF_PARAM);

            if (linkFreq != config.LinkFrequency)
            {
                Log.Write(Log.Type.Error, $"Failed to set BLF to {config.LinkFrequency}, result was {linkFreq}");
            }

            // Session is written without being read back, unlike the neighbouring settings.
            mReader.ParamSet(SESSION_PARAM, config.Session);
            mReader.ParamSet(TARGET_PARAM, config.Target);
            var readerTarget = (Target)mReader.ParamGet(TARGET_PARAM);
            if (readerTarget != config.Target)
            {
                Log.Write(Log.Type.Error, $"Failed to set Target to {config.Target}, result was {readerTarget}");
            }
            mReader.ParamSet(TAG_ENCODING_PARAM, config.TagEncoding);
            var tagEncoding = (TagEncoding)mReader.ParamGet(TAG_ENCODING_PARAM);
            if (tagEncoding != config.TagEncoding)
            {
                Log.Write(Log.Type.Error, $"Failed to set TagEncoding to {config.TagEncoding}, result was {tagEncoding}");
            }

            // This param expects a class, not a value
            if (config.UseDynamicQ)
            {
                // Dynamic Q is set without a read-back check. Only the static branch verifies the
                // value.
                mReader.ParamSet(Q_PARAM, new DynamicQ());
            }
            else
            {
                mReader.ParamSet(Q_PARAM, new StaticQ(config.StaticQ ));
                var staticQ = (byte)mReader.ParamGet(Q_PARAM);
                if (staticQ != config.StaticQ)
                {
                    Log.Write(Log.Type.Error, $"Failed to set staticQ to {config.StaticQ}, result was {staticQ}");
                }
            }

            mReader.ParamSet(TARI_PARAM, config.Tari);
            var tari = (Tari)mReader.ParamGet(TARI_PARAM);
            if (tari != config.Tari)
            {
                Log.Write(Log.Type.Error, $"Failed to set Tari to {config.Tari}, result was {tari}");
            }
            

            // Recorded even if some read-backs differed, because mismatches are only logged.
            CurrentSettings = config;
            
            return;

        }

        /// <summary>
        /// Builds one GEN2 SimpleReadPlan per antenna, all with the same settings, and installs
        /// them together as a MultiReadPlan. For example, targets {1, 2} produce two single-antenna
        /// plans. This method does not check for a missing reader.
        /// </summary>
        public void SetAntennaeTargets(IEnumerable<int> targets)
        {
            // simple plan is per antennae. 
            List<ReadPlan> plansPerAntennae = new List<ReadPlan>();

            // An empty sequence is replaced by ports 1 and 2, so the read plan always has at least
            // one antenna.
            if (targets.Count() == 0)
            {
                Log.Write("No antenna targets specified.  Assume antenna targets 1,2");
                targets = new[] {1, 2};
            }
            else
            {
                Log.Write("Setting antenna targets to " + string.Join(",", targets));
            }

            foreach (var target in targets)
            {
                plansPerAntennae.Add(new SimpleReadPlan(new List<int>() { target }, TagProtocol.GEN2, null, 100));
            }

            mReader.ParamSet(READ_PLAN_PARAM, new MultiReadPlan(plansPerAntennae));
        }

    }
}
