/*
 * Links a profile id to a target id, with value equality so that relations can be matched or kept
 * in hash-based collections.
 */
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Contains information about profile.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfProfileRelation : ILoggable, IEquatable<WcfProfileRelation>
    {
        [DataMember]
        public int ProfileID { get; set; }
        [DataMember]
        public int TargetID { get; set; }

        /// <summary>
        /// Equal only when both ids match; a null argument throws because other is dereferenced.
        /// </summary>
        public bool Equals(WcfProfileRelation other)
        {
            return this.ProfileID == other.ProfileID && this.TargetID == other.TargetID;
        }

        /// <summary>
        /// https://stackoverflow.com/questions/263400/what-is-the-best-algorithm-for-an-overridden-system-object-gethashcode/263416#263416
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                const int p = 16777619;
                // Mixes each id in turn by multiplying and then XORing; unchecked lets the int
                // overflow wrap, and since order matters, swapped ids usually hash differently.
                int hash = -2128831035;

                hash = (hash * p) ^ this.ProfileID;
                hash = (hash * p) ^ this.TargetID;

                return hash;
            }
        }

        public string LogInfo()
        {
            return $"{ nameof(WcfProfileRelation)}: {ProfileID}, {TargetID}; ";
        }
    }
}
