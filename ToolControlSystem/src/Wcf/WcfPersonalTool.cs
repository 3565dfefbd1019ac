/*
 * Represents a tool owned by a person as a data contract that raises change notifications for its
 * text fields. Its statuses travel as a 64-bit flag word. An array view is decoded from that word
 * on demand, and the two are kept in step whichever side is assigned. LogInfo writes the ids, the
 * text fields and any set statuses.
 */
using System;
using Common;
using System.Collections;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfPersonalTool : NotifyPropertyChangedBase, ILoggable
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public int OwnerId { get; set; }
        private string mPartNumber;
        [DataMember]
        public string PartNumber
        {
            get { return mPartNumber; }
            set
            {
                // Strings compare by content, so assigning equal text raises no notification.
                if (mPartNumber != value)
                {
                    mPartNumber = value;
                    OnPropertyChanged("PartNumber");
                }
            }
        }
        private string mDescription;
        [DataMember]
        public string Description
        {
            get { return mDescription; }
            set
            {
                if (mDescription != value)
                {
                    mDescription = value;
                    OnPropertyChanged("Description");
                }
            }
        }
        private string mNotes;
        [DataMember]
        public string Notes
        {
            get { return mNotes; }
            set
            {
                if (mNotes != value)
                {
                    mNotes = value;
                    OnPropertyChanged("Notes");
                }
            }
        }
        /// <summary>
        /// Bit n set means status n is present. A new value clears the cached array so that the
        /// next Statuses read rebuilds it.
        /// </summary>
        private ulong mStatusFlags;
        [DataMember]
        public ulong StatusFlags
        {
            get { return mStatusFlags; }
            set
            {
                if (mStatusFlags != value)
                {
                    mStatusFlags = value;
                    mStatuses = null;
                }
            }
        }
        ToolStatuses[] mStatuses;
        [ExcludeFromMatchTest]
        [ExcludeFromUpdateTest]
        public ToolStatuses[] Statuses
        {
            get
            {
                if (mStatuses == null)
                {
                    // On a little-endian machine, BitArray index n is bit n. Flags 5 (binary 101)
                    // give statuses 0 and 2, and flags 0 give an empty array.
                    mStatuses = new BitArray(BitConverter
                    .GetBytes(StatusFlags))
                    .Cast<bool>()
                    .Select((isSet, idx) => new { isSet, idx })
                    .Where(pair => pair.isSet)
                    .Select(pair => (ToolStatuses)pair.idx)
                    .ToArray();
                }
                return mStatuses;
            }
            set
            {
                // The given array becomes the cache, with its order and any repeats. The flags are
                // written directly, so the cache is not cleared.
                mStatuses = value;
                if (value == null)
                {
                    // The cache is also null here, so the next read returns an empty array.
                    mStatusFlags = 0;
                }
                else
                {
                    // Each status adds 2 to its power, so statuses 0 and 3 give 1 + 8 = 9. A
                    // repeated status adds twice: two of status 1 give 4, which reads back as
                    // status 2.
                    ulong tempSum = 0;
                    value
                        .Select(ts => (ulong)Math.Pow(2, (int)ts))
                        .ToList()
                        .ForEach(v => tempSum += v);
                    mStatusFlags = tempSum;
                }
            }
        }
        [DataMember]
        [ExcludeFromMatchTest]
        [ExcludeFromUpdateTest]
        public string OwnerDisplayName { get; set; }
        public string LogInfo()
        {
            var lStringBuilder = new StringBuilder();

            lStringBuilder.Append($"{nameof(Id)} = {Id};");
            lStringBuilder.Append($"{nameof(OwnerId)} = {OwnerId};");
            if (OwnerDisplayName != null)
            {
                lStringBuilder.Append($"{nameof(OwnerDisplayName)} = {OwnerDisplayName};");
            }
            lStringBuilder.Append($"{nameof(PartNumber)} = {PartNumber};");
            lStringBuilder.Append($"{nameof(Description)} = {Description};");
            lStringBuilder.Append($"{nameof(Notes)} = {Notes};");
            // Statuses rebuilds a null cache from the flags, so Length needs no null check. With
            // no flags set, this section is left out.
            if (Statuses.Length > 0)
            {
                lStringBuilder.Append($"{nameof(Statuses)}: ({StatusFlags}) {string.Join(", ", Statuses)}");
            }

            return lStringBuilder.ToString();
        }
    }
}
