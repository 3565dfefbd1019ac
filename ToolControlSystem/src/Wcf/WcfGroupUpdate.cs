using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Has no DataContract attribute, so its DataMember attributes do not take effect on their own.
    /// Every part is optional; LogInfo skips those left null.
    /// </summary>
    public class WcfGroupUpdate: ILoggable
    {
        /// <summary>
        /// The Group being updated
        /// </summary>
        [DataMember]
        public WcfGroup Group { get; set; } = null;

        /// <summary>
        /// A list of EmployeeIds to add to the Group
        /// </summary>
        [DataMember]
        public List<int> Employees { get; set; } = null;
        /// <summary>
        /// A list of locationRecommendationProfiles to add to the Group
        /// </summary>
        [DataMember]
        public List<WcfProfileRelation> LocationProfiles { get; set; } = null;

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            if (Group != null)
            {
                sb.Append(Group.LogInfo());
            }
            if (Employees != null)
            {
                sb.Append($"{nameof(Employees)} count {Employees.Count()}; ");
            }
            if (LocationProfiles != null)
            {
                sb.Append($"{nameof(LocationProfiles)} count {LocationProfiles.Count()}; ");
            }
            return sb.ToString();
        }
    }
}
