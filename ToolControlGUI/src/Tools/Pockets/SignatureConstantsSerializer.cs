/*
 * Converts pocket signature constants to and from compact JSON with Newtonsoft.Json, using the
 * short property names set in the JsonProperty attributes. A blank string deserializes to null so
 * that callers can fall back to defaults. Properties missing from the JSON keep the initializer
 * values declared here.
 */
using Newtonsoft.Json;

namespace ToolControlGUI.Tools.Pockets;

public static class SignatureConstantsSerializer
{
    public static PocketSignatureConstants DeserializeFromString(string serialized)
    {
        if (string.IsNullOrWhiteSpace(serialized))
        {
            return null;
        }

        return JsonConvert.DeserializeObject<PocketSignatureConstants>(serialized);
    }

    public static string SerializeToString(PocketSignatureConstants constants)
    {
        // Formatting.None keeps the stored string on one line. A null argument serializes to the
        // text null, which is not blank, so that text is returned.
        var serialized = JsonConvert.SerializeObject(constants, Formatting.None);
        if (string.IsNullOrWhiteSpace(serialized))
        {
            return null;
        }

        return serialized;
    }
}

[System.Serializable]
public class PocketSignatureConstants
{
    /// <summary>
    /// Changing these JSON keys stops strings that were already saved from reading back into these
    /// properties.
    /// </summary>
    [JsonProperty("A")] public SignatureConstants Absent { get; set; }
    
    [JsonProperty("P")] public SignatureConstants Present { get; set; }

    [JsonProperty("BH")] public int BackingHueMax { get; set; } = 30;

    [JsonProperty("BD")] public int BackingHueDefault { get; set; } = 20;

    [JsonProperty("BL")] public int BackingHueMin { get; set; } = 12;
    
    

    public static PocketSignatureConstants Default() => new ()
    {
        Absent = new SignatureConstants(),
        Present = new SignatureConstants()
    };
}

[System.Serializable]
public class SignatureConstants
{
    [JsonProperty("H")] public double HueZeroPoint { get; set; } = 17.88854381999832;

    [JsonProperty("S")] public double SaturationZeroPoint { get; set; } = 8.94427190999916;

    [JsonProperty("I")] public double IntensityZeroPoint { get; set; } = 71.55417527999327;

    [JsonProperty("B")] public double BackingZeroPoint { get; set; } = 0;

    [JsonProperty("BP")] public double BackingPenaltyZeroPoint { get; set; } = 8.94427190999916;

    [JsonProperty("AN")] public bool AbsoluteNormalization { get; set; } = false;
}
