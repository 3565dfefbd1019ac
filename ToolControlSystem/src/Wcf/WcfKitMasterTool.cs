using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Represents a row in table KITMASTERTOOLS which contains details of a child tool in a kit tool in table MASTERTOOLS.
    /// A record is identified by ParentId, ChildId and LocationGenericsId (or LocationGenericsId being NULL).
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfKitMasterTool: ILoggable
    {
        #region Fields

        private decimal mMinQuantity;
        private decimal? mReloadQuantity;

        #endregion

        #region Private Constructors

        /// <summary>
        /// The parameterless constructor is kept for serialization only.
        /// </summary>
        private WcfKitMasterTool() { }

        #endregion

        #region Public Constructors

        /// <summary>
        /// Values for minQuantity and reloadQuantity are rounded to 2 decimal digits where need be,
        /// in keeping with the decimal format in the database.
        /// </summary>
        public WcfKitMasterTool(int parentId, int childId, int? locationGenericsId, decimal minQuantity = 1, decimal? reloadQuantity = null)
        {
            ParentId = parentId;
            ChildId = childId;
            LocationGenericsId = locationGenericsId;
            MinQuantity = minQuantity;
            ReloadQuantity = reloadQuantity;
        }

        #endregion

        #region Public Properties

        [DataMember]
        public int ParentId { get; set; }
        [DataMember]
        public int ChildId { get; set; }
        [DataMember]
        public int? LocationGenericsId { get; set; }

        [DataMember]
        public decimal MinQuantity
        {
            get
            {
                return mMinQuantity;
            }
            set
            {
                // The comparison is against the unrounded value, so 1.004 after 1.00 still stores
                // 1.00; rounding follows, e.g. 2.345 becomes 2.34 under the default banker's
                // rounding.
                if (mMinQuantity != value)
                {
                    mMinQuantity = Math.Round(value, 2);
                }
            }
        }

        [DataMember]
        public decimal? ReloadQuantity
        {
            get
            {
                return mReloadQuantity;
            }
            set
            {
                if (mReloadQuantity != value)
                {
                    // Null stays null; other values are rounded the same way as MinQuantity.
                    mReloadQuantity = value != null ? Math.Round((decimal)value, 2) : (decimal?)null;
                }
            }
        }

        #endregion

        #region Public Methods

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append($"{nameof(ParentId)} = {ParentId}; ");
            sb.Append($"{nameof(ChildId)} = {ChildId}; ");
            sb.Append($"{nameof(LocationGenericsId)} = {LocationGenericsId}; ");
            sb.Append($"{nameof(MinQuantity)} = {MinQuantity}; ");
            // ReloadQuantity is written only when it has a value, so its absence in the log means
            // null.
            if (ReloadQuantity.HasValue) sb.Append($"{nameof(ReloadQuantity)} = {(decimal)ReloadQuantity}; ");

            return sb.ToString();
        }

        /// <summary>
        /// Creates a new instance of this class with the same data.
        /// </summary>
        public WcfKitMasterTool ShallowCopy()
        {
            // Passing the stored values back through the constructor re-rounds already rounded
            // values and leaves them unchanged.
            return new WcfKitMasterTool(ParentId, ChildId, LocationGenericsId, MinQuantity, ReloadQuantity);
        }

        /// <summary>
        /// Checks to see if the record represented by this instance is unique; that it is not a copy of the record in "other".
        /// </summary>
        public bool IsUnique(WcfKitMasterTool other)
        {
            // Throws NullReferenceException when other is null.
            return IsUnique(other.ParentId, other.ChildId, other.LocationGenericsId);
        }

        /// <summary>
        /// Checks to see if the record represented by this instance is unique; that it is not a copy of another record.
        /// </summary>
        public bool IsUnique(int parentId, int childId, int? locationGenericsId)
        {
            // A null LocationGenericsId is treated as -1, so two null locations count as the same
            // record and null never matches a real id unless that id is -1.
            return ParentId != parentId || ChildId != childId || (LocationGenericsId ?? -1) != (locationGenericsId ?? -1);
        }
    }

    #endregion
}
