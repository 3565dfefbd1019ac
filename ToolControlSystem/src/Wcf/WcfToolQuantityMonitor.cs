/*
 * Holds the stock limits for one master tool at one location: minimum, maximum, reorder point and
 * reorder quantity, each nullable, plus view-only text for display. A monitor counts as deleted
 * when all four limits are null. Delete therefore clears them and sets IsChanged, with no separate
 * deleted field, and IsDeleted reads the same state back. LogInfo writes the two keys and only the
 * limits that are set.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    public class WcfToolQuantityMonitor: ILoggable
    {
        [ExcludeFromUpdateTest, DataMember]
        public int LocationID { get; set; }
        [ExcludeFromUpdateTest, DataMember]
        public int MasterToolID { get; set; }

        [DataMember, IsDbNullable]
        public decimal? Minimum { get; set; }
        [DataMember, IsDbNullable]
        public decimal? Maximum { get; set; }
        [DataMember, IsDbNullable]
        public decimal? ReorderPoint { get; set; }
        [DataMember, IsDbNullable]
        public decimal? ReorderQuantity { get; set; }

        /// <summary>
        /// The view-only text fields carry no DataMember, but the class has no DataContract
        /// attribute, so they are serialized with the rest.
        /// </summary>
        [ExcludeFromUpdateTest]
        public string LocationPath { get; set; } // view only - ignored on insert/update
        [ExcludeFromUpdateTest]
        public string PartNumber { get; set; } // view only - ignored on insert/update
        [ExcludeFromUpdateTest]
        public string Description { get; set; } // view only - ignored on insert/update
        [ExcludeFromUpdateTest]
        public string Units { get; set; } // view only - ignored on insert/update

        /// <summary>
        /// Set to true by Delete; nothing in this class sets it back to false.
        /// </summary>
        [ExcludeFromUpdateTest]
        public bool IsChanged { get; set; }

        public void Delete()
        {
            Minimum = null;
            Maximum = null;
            ReorderPoint = null;
            ReorderQuantity = null;
            IsChanged = true;
        }

        /// <summary>
        /// Also true for a monitor that was never given any limit, not only after Delete. Setting
        /// any one limit again makes it false.
        /// </summary>
        [ExcludeFromUpdateTest]
        public bool IsDeleted => !Minimum.HasValue && !Maximum.HasValue && !ReorderPoint.HasValue && !ReorderQuantity.HasValue;

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append($"{nameof(LocationID)} = {LocationID}; ");
            sb.Append($"{nameof(MasterToolID)} = {MasterToolID}; ");

            // Null limits are left out, so a deleted monitor with LocationID 5 and MasterToolID 9
            // logs only "LocationID = 5; MasterToolID = 9; ".
            if (Minimum.HasValue)
                sb.Append($"{nameof(Minimum)} = {Minimum.Value}; ");
            if (Maximum.HasValue)
                sb.Append($"{nameof(Maximum)} = {Maximum.Value}; ");
            if (ReorderPoint.HasValue)
                sb.Append($"{nameof(ReorderPoint)} = {ReorderPoint.Value}; ");
            if (ReorderQuantity.HasValue)
                sb.Append($"{nameof(ReorderQuantity)} = {ReorderQuantity.Value}; ");

            return sb.ToString();
        }
    }
}
