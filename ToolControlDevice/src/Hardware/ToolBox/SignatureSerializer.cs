/*
 * Converts pocket signatures to and from compact JSON with Json.NET.
 */
using Newtonsoft.Json;
using ToolControlSystem.Wcf;


namespace ToolControlDevice.Hardware.Toolbox
{
    public static class SignatureSerializer
    {
        public static PocketSignature DeserializeFromString(string serialized, int pocketId)
        {
            PocketSignature signature = JsonConvert.DeserializeObject<PocketSignature>(serialized);
            // The cache is left out of the JSON, so each deserialized signature gets a fresh cache
            // for the given pocket ID.
            signature.Cache = new PocketDetectionCache(pocketId);

            return signature;
        }

        public static string SerializeToString(PocketSignature signature)
        {
            return JsonConvert.SerializeObject(signature, Formatting.None);
        }
    }
}
