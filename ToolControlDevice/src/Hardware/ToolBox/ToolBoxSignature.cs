/*
 * Defines the JSON shape of a trained pocket signature: a pocket holds one entry per camera
 * region, each region holds a list of colour signatures, and each of those holds colour data.
 * Single-letter JSON names keep the stored text short, and the detection cache stays out of the
 * JSON. In the stored list, one entry is the absent signature and the rest are present ones.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox
{
    [Serializable]
    public class PocketSignature
    {
        [JsonProperty("R")]
        public List<RegionSignature> Regions { get; set; }

        [JsonIgnore]
        public PocketDetectionCache Cache { get; set; }

        public int GetNumStoredPresentSignatures()
        {
            // Counts from the first region only, so Regions needs at least one entry; with two
            // stored signatures this returns 1.
            return Regions[0].StoredPresentSignatureCount();
        }

        public string LogInfo()
        {
            StringBuilder log = new StringBuilder();
            foreach (var region in Regions)
                log.AppendLine(region.LogInfo());

            return log.ToString();
        }

        public bool CameraIdsMatch(PocketSignature other)
        {
            // Null, empty or differently sized region lists never match. Otherwise the check goes
            // by position, so regions [3, 7] against [7, 3] return false.
            if (Regions == null || other.Regions == null || Regions.Count == 0 || Regions.Count != other.Regions.Count)
                return false;

            for (int i = 0; i < Regions.Count; i++)
            {
                if (Regions[i].CameraRegionID != other.Regions[i].CameraRegionID)
                    return false;
            }

            return true;
        }
    }

    [Serializable]
    public class RegionSignature
    {
        [JsonProperty("I")]
        public int CameraRegionID { get; set; }

        [JsonProperty("CN")]
        public int CameraNumber { get; set; }

        [JsonProperty("N")]
        public int NumPixels { get; set; }

        [JsonProperty("S")]
        public List<ColorSignature> StoredSignatures { get; set; }

        public int StoredPresentSignatureCount()
        {
            // All entries but one count as present: three stored signatures give 2, and an empty
            // list gives -1.
            return StoredSignatures.Count - 1;
        }

        public string LogInfo()
        {
            StringBuilder log = new StringBuilder();
            log.Append($"{nameof(CameraRegionID)}: {CameraRegionID}; ");
            log.Append($"{nameof(CameraNumber)}: {CameraNumber}; ");
            log.Append($"{nameof(NumPixels)}: {NumPixels}; ");
            log.AppendLine();
            foreach (var signature in StoredSignatures)
                log.AppendLine(signature.LogInfo());

            return log.ToString();
        }
    }

    [Serializable]
    public class ColorSignature
    {
        [JsonProperty("C")]
        public List<ColorData> Colors { get; set; }

        public string LogInfo()
        {
            StringBuilder log = new StringBuilder();
            foreach(var color in Colors)
                log.Append(color.LogInfo());

            return log.ToString();
        }
    }
}
