/*
 * Pairs a service-layer pocket signature record with its parsed form and a pallet flag; the
 * constructor parses the record's JSON once and attaches a detection cache for the record's pocket
 * ID.
 */
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class PocketSignatureFull
    {
        public WcfPocketSignature DataSignature { get; }
        public PocketSignature Signature { get; }
        public bool IsPallet { get; }

        public PocketSignatureFull(WcfPocketSignature dbPocketSignature, bool isPallet)
        {
            DataSignature = dbPocketSignature;
            Signature = SignatureSerializer.DeserializeFromString(DataSignature.Signature, dbPocketSignature.PocketID);
            IsPallet = isPallet;
        }
    }
}
