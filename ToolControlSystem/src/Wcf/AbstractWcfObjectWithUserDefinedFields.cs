using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Common;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    public abstract class AbstractWcfObjectWithUserDefinedFields : NotifyPropertyChangedBase, ILoggable
    {
        /// <summary>
        /// For use in all derived LogInfo() methods to add derived class's properties
        /// </summary>
        protected abstract void AddLogInfo(StringBuilder info);

        /// <summary>
        /// Collection of user-defined-fields in the same order as the User Defined Definitions for this object's type. When adding a new object, in most cases this will be null.
        /// </summary>
        [ExcludeFromUpdateTest]
        [DataMember]
        public object[] UserDefinedFields { get; set; }

        /// <summary>
        /// Throws when UserDefinedFields is null, unlike LogInfo, which checks for null first.
        /// </summary>
        [ExcludeFromUpdateTest]
        public List<object> UserDefinedFieldsForDisplay
            => UserDefinedFields.Select(udf => (udf as DateTime?)?.ToShortDateString() ?? udf).ToList();

        /// <summary>
        /// Derived classes add their own properties first, then the user-defined fields are
        /// appended when present.
        /// </summary>
        public string LogInfo()
        {
            var info = new StringBuilder();
            AddLogInfo(info);
            if (UserDefinedFields != null)
            {
                info.Append("UserDefinedFields = " + string.Join("; ", UserDefinedFields) + "; ");
            }

            return info.ToString();
        }
    }
}
