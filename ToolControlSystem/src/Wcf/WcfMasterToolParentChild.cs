/*
 * Links a parent master tool to a child master tool, optionally per location-generics id, with a
 * minimum quantity and an optional reload quantity. Both quantities pass through setters that
 * round to two decimals, including when the constructor or ShallowCopy assigns them. IsUnique
 * treats parent, child and location-generics id as the identity of a link and ignores the
 * quantities.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfMasterToolParentChild : ILoggable
    {
        /// <summary>
        /// Leaves MinQuantity at 0, not the constructor's default of 1.
        /// </summary>
        private WcfMasterToolParentChild()
        { }

        public WcfMasterToolParentChild(int parentId, int childId, int? locationGenericsId, decimal minQuantity = 1, decimal? reloadQuantity = null)
        {
            ParentId = parentId;
            ChildId = childId;
            LocationGenericsId = locationGenericsId;
            MinQuantity = minQuantity;
            ReloadQuantity = reloadQuantity;
        }

        [DataMember]
        public int ParentId { get; set; }

        [DataMember]
        public int ChildId { get; set; }

        [DataMember]
        public int? LocationGenericsId { get; set; }

        private decimal mMinQuantity;
        [DataMember]
        public decimal MinQuantity
        {
            get { return mMinQuantity; }
            set
            {
                if (mMinQuantity != value)
                {
                    // Math.Round on decimal uses banker's rounding by default, so 1.005 becomes
                    // 1.00 and 1.015 becomes 1.02.
                    mMinQuantity = Math.Round(value, 2); 
                }
            }
        }

        private decimal? mReloadQuantity;
        [DataMember]
        public decimal? ReloadQuantity
        {
            get { return mReloadQuantity; }
            set 
            { 
                // A null clears the value; otherwise it is rounded like MinQuantity, e.g. 2.499
                // becomes 2.50.
                if (mReloadQuantity != value)
                {
                    if (value == null)
                    {
                        mReloadQuantity = null;
                    }
                    else
                    {
                        mReloadQuantity = Math.Round(value.Value, 2);
                    }
                }
            }
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(ParentId)} = {ParentId}; ");
            sb.Append($"{nameof(ChildId)} = {ChildId}; ");
            sb.Append($"{nameof(LocationGenericsId)} = {LocationGenericsId}; ");
            sb.Append($"{nameof(MinQuantity)} = {MinQuantity}; ");
            if (ReloadQuantity != null)
            {
                sb.Append($"{nameof(ReloadQuantity)} = {ReloadQuantity.Value}; ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds the copy through the constructor, so the already rounded quantities pass through
        /// the setters unchanged.
        /// </summary>
        public WcfMasterToolParentChild ShallowCopy()
        {
            return new WcfMasterToolParentChild(ParentId, ChildId, LocationGenericsId, MinQuantity, ReloadQuantity);
        }

        public bool IsUnique(WcfMasterToolParentChild other)
        {
            return IsUnique(other.ParentId, other.ChildId, other.LocationGenericsId);
        }

        public bool IsUnique(int parentId, int childId, int? locationGenericsId)
        {
            // Null location-generics ids are mapped to -1 so two nulls match: (1, 2, null) against
            // (1, 2, null) returns false, and against (1, 2, 5) returns true. A stored id of -1 is
            // treated the same as null.
            return !((ParentId == parentId &&
                ChildId == childId &&
                (LocationGenericsId ?? -1) == (locationGenericsId ?? -1)));
        }
    }
}
