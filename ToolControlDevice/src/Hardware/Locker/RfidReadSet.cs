using System.Collections.Generic;
using System.Linq;
using System.Text;
using ThingMagic;

namespace ToolControlDevice.Hardware.Locker
{
    /// <summary>
    /// One tag seen by the reader.
    /// </summary>
    public class RfidTagReadInfo
    {
        public string EpcTag { get; }

        public RfidTagReadInfo(string epcTag)
        {
            EpcTag = epcTag;
        }
    }

    /// <summary>
    /// The tags one scan of the locker's reader saw, a tag once for each time it was read.
    /// </summary>
    public class RfidReadSet
    {
        public List<RfidTagReadInfo> ReadTagInfoList { get; }

        public RfidReadSet(IEnumerable<TagReadData> tagsRead) : this(tagsRead.Select(t => t.EpcString))
        {
        }

        public RfidReadSet(IEnumerable<string> tags)
        {
            ReadTagInfoList = tags.Select(t => new RfidTagReadInfo(t)).ToList();
        }

        /// <summary>
        /// Each tag once, with the number of times it was read.
        /// </summary>
        public string LogInfoCombineTags()
        {
            var sb = new StringBuilder($"RFID tags read: {ReadTagInfoList.Count}");
            foreach (var tag in ReadTagInfoList.GroupBy(t => t.EpcTag).OrderBy(g => g.Key))
            {
                sb.AppendLine().Append($"{tag.Key} x{tag.Count()}");
            }
            return sb.ToString();
        }
    }
}
