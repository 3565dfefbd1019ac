using Newtonsoft.Json;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// This structure is mostly to record potentially inconsistent information
    /// which will be passed back in a user driven scenario.
    /// </summary>
    [System.Serializable]
    public class NeedsConfirmData
    {
        /// <summary>
        /// Short JSON keys keep the serialized string compact; renaming them breaks reading strings
        /// stored earlier.
        /// </summary>
        [JsonProperty("SU")]
        public int SetForUserEmployeeId { get; set; }
        [JsonProperty("IU")]
        public int IssuedToEmployeeId { get; set; }
    }


    public static class NeedsConfirmDataSerializer
    {
        public static string SerializeToString(NeedsConfirmData data)
        {
            return JsonConvert.SerializeObject(data, Formatting.None);
        }

        /// <summary>
        /// A string of "null" returns null; malformed JSON throws JsonReaderException.
        /// </summary>
        public static NeedsConfirmData DeserializeFromString(string serialized)
        {
            NeedsConfirmData needsConfirmData = JsonConvert.DeserializeObject<NeedsConfirmData>(serialized);
            return needsConfirmData;
        }
    }
}
