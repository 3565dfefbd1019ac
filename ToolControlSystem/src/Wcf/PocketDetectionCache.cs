/*
 * Holds a tolerance and part number for one pocket, keyed by a pocket ID that is fixed at
 * construction.
 */
namespace ToolControlSystem.Wcf
{
    public class PocketDetectionCache
    {
        public const int TOLERANCE_IGNORE_SENTINEL = -99;

        public int PocketID { get; }
        public int Tolerance { get; set; }
        public string PartNumber { get; set; }

        public PocketDetectionCache(int pocketId)
        {
            PocketID = pocketId;
        }
    }
}
