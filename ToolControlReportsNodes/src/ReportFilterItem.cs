/*
 * Holds one selectable filter value: a numeric Id and the text shown for it, both serialized as
 * data contract members. The setters assign only when the value differs and raise no change
 * notification. ToString returns DisplayName, which is the text the list filter in
 * ReportListFilter matches typed text against.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace ToolControlReports.Nodes
{
    [DataContract]
    public class ReportFilterItem
    {
        #region Instance Variables

        private string mDisplayName;
        private int mId;
        #endregion

        #region Constructors

        public ReportFilterItem(int id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
        }

        /// <summary>
        /// Parameterless form lets serializers and object initializers build an item and fill Id
        /// and DisplayName afterwards.
        /// </summary>
        public ReportFilterItem()
        {
        }

        #endregion

        #region Properties

        [DataMember]
        public string DisplayName
        {
            get => mDisplayName;
            set
            {
                if (value != mDisplayName)
                {
                    mDisplayName = value;
                }
            }
        }

        [DataMember]
        public int Id
        {
            get => mId;
            set
            {
                if (value != mId)
                {
                    mId = value;
                }
            }
        }
        #endregion

        #region Commands
        #endregion

        #region Events
        #endregion

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
