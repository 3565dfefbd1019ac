using System.Linq;
using System.Text;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.DisplayClasses
{
    /// <summary>
    /// Data struct containing details about a tool within a reader's read range
    /// </summary>
    public class ToolTagStateData
    {
        /// <summary> ID of tool </summary>
        public int ID;
        /// <summary> PartNumber of tool </summary>
        public string PartNumber;
        /// <summary> Description of tool </summary>
        public string Description;
        /// <summary> RFID tag of tool </summary>
        public string Tag;
        /// <summary> Is the tool issued </summary>
        public bool Issued;

        /// <summary>
        /// Generate a string for logging details about the ToolTagStateData object
        /// </summary>
        /// <returns></returns>
        public string LogInfo()
        {
            // This produces "ID: 5; PartNumber: ...; Description: ...; Tag: ...; Issued: False; "
            // with a trailing "; ". A null field shows as empty.
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(ID)}: {ID}; ");
            sb.Append($"PartNumber: {PartNumber}; ");
            sb.Append($"Description: {Description}; ");
            sb.Append($"Tag: {Tag}; ");
            sb.Append($"{nameof(Issued)}: {Issued}; ");
            return sb.ToString();
        }
    }
}
