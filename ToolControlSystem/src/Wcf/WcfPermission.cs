/*
 * Pairs a Permissions value with an allowed flag, as a data contract passed between service and
 * client.
 */
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Functions a profile is authorized to do
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfPermission
    {
        public WcfPermission(Permissions task, bool allowed)
        {
            this.Task = task;
            this.Allowed = allowed;
        }

        [DataMember] public Permissions Task { get; set; }
        [DataMember] public bool Allowed { get; set; }

        public override string ToString()
        {
            // Output reads like "Task {enum name} True", and the flag has no label before it.
            return $"{nameof(Task)} {this.Task} {this.Allowed}";
        }
    }
}
