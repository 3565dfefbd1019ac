/*
 * Mutable holder for the Gen2 radio settings that TagReader.SetConfiguration writes to the reader.
 * LogInfo renders them as one line for the log.
 */
using System.Text;
using ThingMagic;
using static ThingMagic.Gen2;

namespace ToolControlDevice.Hardware.RfidReader
{
    /// <summary>
    /// A structure for holding settings.  These control the reader beahvior & configuration.
    /// </summary>
    public class RfidConfigSettings
    {
        public Session Session;
        public Tari Tari;
        public LinkFrequency LinkFrequency;
        public bool UseDynamicQ;
        /// <summary>
        /// Used only when UseDynamicQ is false. Otherwise SetConfiguration ignores it.
        /// </summary>
        public byte StaticQ;
        public TagEncoding TagEncoding;
        public Target Target;
        public int ReadPower;
        public RfidAntennaTargetSettings AntennaTargetSetting;
        public int DefaultScanTimeMsecs;

        /// <summary>
        /// Builds "Name = value; " pairs in a fixed order. For example, Session S1 comes out as
        /// "Session = S1; ".
        /// </summary>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Session)} = {Session}; ");
            sb.Append($"{nameof(Tari)} = {Tari}; ");
            sb.Append($"{nameof(LinkFrequency)} = {LinkFrequency}; ");
            // Only the Q setting that is in effect is logged: with UseDynamicQ false and StaticQ 7
            // this adds "StaticQ = 7; " and omits UseDynamicQ.
            if (UseDynamicQ)
            {
                sb.Append($"{nameof(UseDynamicQ)} = {UseDynamicQ}; ");
            }
            else
            {
                sb.Append($"{nameof(StaticQ)} = {StaticQ}; ");
            }
            sb.Append($"{nameof(TagEncoding)} = {TagEncoding}; ");
            sb.Append($"{nameof(Target)} = {Target}; ");
            sb.Append($"{nameof(ReadPower)} = {ReadPower}; ");
            sb.Append($"{nameof(AntennaTargetSetting)} = {AntennaTargetSetting}; ");
            sb.Append($"{nameof(DefaultScanTimeMsecs)} = {DefaultScanTimeMsecs}; ");

            return sb.ToString();
        }

    }
}
