using System;
using System.Runtime.Serialization;
using System.Text;
using Common;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// One row of the Groups table: a named group of employees kept at a home location. The name
    /// and home location raise PropertyChanged, so an editor sees them change.
    /// </summary>
    [Serializable, DataContract]
    public class WcfGroup : NotifyPropertyChangedBase, ILoggable, IActiveScreenObject, IScreenObject, I_IdObject
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public bool Deactivated { get; set; }

        private string mName;
        [DataMember]
        public string Name
        {
            get { return mName; }
            set
            {
                if (mName != value)
                {
                    mName = value;
                    OnPropertyChanged(nameof(Name));
                    OnPropertyChanged(nameof(DisplayName));
                }
            }
        }

        private int mHomeLocationId;
        [DataMember]
        [IsDbForeignKey]
        public int HomeLocationId
        {
            get { return mHomeLocationId; }
            set
            {
                if (mHomeLocationId != value)
                {
                    mHomeLocationId = value;
                    OnPropertyChanged(nameof(HomeLocationId));
                }
            }
        }

        public string DisplayName => Name;

        /// <summary>
        /// Returns a log string that provides the value for each property in the object.
        /// </summary>
        /// <returns>The log info.</returns>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("{0} = {1}; ", nameof(Id), Id));
            sb.Append(string.Format("{0} = {1}; ", nameof(Deactivated), Deactivated));
            sb.Append("Name = " + Name + "; ");
            sb.Append(string.Format("{0} = {1}; ", nameof(HomeLocationId), HomeLocationId));
            return sb.ToString();
        }
    }
}
