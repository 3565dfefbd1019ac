/*
 * Holds the data built from camera tool-detection payloads: per-region signatures with their
 * colour entries, and the per-drawer summary that merges signatures and tag regions from all
 * cameras. ColorData serializes with Newtonsoft.Json as one array named "V" rather than four named
 * fields.
 */
#region Using directives

using System.Collections.Generic;
using Newtonsoft.Json;

#endregion

namespace ToolControlDevice.Hardware.CameraBoard {
    public class SignatureData {
        #region Fields

        public bool Partial;
        public int CameraRegionID;
        public List<ColorData> Colors;

        #endregion

        #region Constructor

        /// <summary>
        /// The argument only sets initial capacity; the list starts empty.
        /// </summary>
        public SignatureData(int maxColors) {
            Colors = new List<ColorData>(maxColors);
        }

        #endregion
    }

    public class ColorData {
        #region Fields

        [JsonIgnore]
        public int Hue;

        [JsonIgnore]
        public int Saturation;

        [JsonIgnore]
        public int Intensity;

        [JsonIgnore]
        public int Percent;

        /// <summary>
        /// Order is percent, hue, saturation, intensity, which differs from the constructor's
        /// order.
        /// </summary>
        [JsonProperty("V")]
        public int[] Values {
            // A new array is built on every read, so editing the returned array leaves the fields
            // unchanged.
            get => new[] { Percent, Hue, Saturation, Intensity };
            // The setter needs at least four elements; fewer throw, extra ones are ignored.
            set {
                Percent = value[0];
                Hue = value[1];
                Saturation = value[2];
                Intensity = value[3];
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="ColorData" /> class.
        /// </summary>
        /// <param name="hue">The hue.</param>
        /// <param name="saturation">The saturation.</param>
        /// <param name="intensity">The intensity.</param>
        /// <param name="percent">The percent.</param>
        public ColorData(byte hue, byte saturation, byte intensity, byte percent) {
            Hue = hue;
            Saturation = saturation;
            Intensity = intensity;
            Percent = percent;
        }

        #endregion

        public string LogInfo() {
            // Fixed-width columns keep log lines aligned, e.g. percent 5 prints as two spaces then
            // 5.
            return $"{Percent,3} {Hue,2} {Saturation,2} {Intensity,2}; ";
        }
    }

    public class ToolDetectionSummaryData {
        #region Fields

        /// <summary>
        /// Set only in the constructor, so a summary stays tied to one drawer.
        /// </summary>
        public int Drawer { get; }

        public List<SignatureData> Signatures;

        public List<TagRegionData> TagData;

        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="ToolDetectionSummaryData" /> class.
        /// </summary>
        public ToolDetectionSummaryData(int drawer) {
            Drawer = drawer;
            // Capacity only; the list grows past it if more signatures arrive.
            Signatures = new List<SignatureData>(512);
            TagData = new List<TagRegionData>();
        }

        #endregion
    }
}
