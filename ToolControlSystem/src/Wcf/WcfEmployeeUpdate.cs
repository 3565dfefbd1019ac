/*
 * Carries one employee change as a data contract: the employee record, its access settings,
 * location profile relations and group ids, any of which may be left null. LogInfo builds one line
 * of log text from whichever parts are present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfEmployeeUpdate : ILoggable
    {
        [DataMember]
        public WcfEmployee Employee { get; set; }
        [DataMember]
        public WcfEmployeeAccess EmployeeAccess { get; set; }
        [DataMember]
        public List<WcfProfileRelation> LocationProfiles { get; set; }
        [DataMember]
        public List<int> Groups { get; set; }

        /// <summary>
        /// Nested objects add their own log text, while the two lists add only their counts, so
        /// three groups give "Groups count 3; ". When every part is null the result is an empty
        /// string.
        /// </summary>
        public string LogInfo()
        {
            var lStringBuilder = new StringBuilder();

            if (Employee != null)
            {
                lStringBuilder.Append(Employee.LogInfo());
            }
            if (EmployeeAccess != null)
            {
                lStringBuilder.Append(EmployeeAccess.LogInfo());
            }
            if (LocationProfiles != null)
            {
                lStringBuilder.Append($"{nameof(LocationProfiles)} count {LocationProfiles.Count()}; ");
            }
            if (Groups != null)
            {
                lStringBuilder.Append($"{nameof(Groups)} count {Groups.Count()}; ");
            }

            return lStringBuilder.ToString();
        }
    }
}
