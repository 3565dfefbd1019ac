/*
 * Bundles a master tool and its related records into one data contract for an update. Those
 * records are maintenances, certification ids, kit template entries, quantity monitors, extra tool
 * data and user-defined field indices. An instance is built either from an id alone or from a
 * master tool, and Id then resolves from whichever was supplied. LogInfo joins the id with the log
 * text of every non-null part.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfMasterToolUpdate
    {
        /// <summary>
        /// Holds the id given to the id constructor or the Id setter; Id falls back to it only
        /// behind the master tool.
        /// </summary>
        private int? mId;

        /// <summary>
        /// Private, so code outside the class must supply either an id or a master tool.
        /// </summary>
        private WcfMasterToolUpdate() { }

        public WcfMasterToolUpdate(int id)
        {
            mId = id;
        }

        /// <summary>
        /// No id is stored here; Id reads it from the master tool. The indices default to null,
        /// which leaves them out of LogInfo.
        /// </summary>
        public WcfMasterToolUpdate(WcfMasterTool masterTool, int[] userDefinedFieldIndeces = null)
        {
            MasterTool = masterTool;
            UserDefinedFieldIndeces = userDefinedFieldIndeces;
        }

        [DataMember]
        public int Id
        {
            // The order is the master tool's Id, then mId, then -1. With no master tool and mId 42
            // this returns 42, and with neither it returns -1. While the master tool supplies an
            // id, setting Id changes mId but not what is read back.
            get { return MasterTool?.Id ?? mId ?? -1; }
            set { mId = value; }
        }
        [DataMember]
        public WcfMasterTool MasterTool { get; set; }
        [DataMember]
        public WcfMasterMaintenance[] MasterMaintenances { get; set; }
        [DataMember]
        public int[] Certifications { get; set; }
        [DataMember]
        public WcfMasterToolParentChild[] KitTemplate { get; set; }
        [DataMember]
        public WcfToolQuantityMonitor[] ToolQuantityMonitors { get; set; }
        [DataMember]
        public WcfMasterToolData MasterToolData { get; set; }

        [DataMember]
        public int[] UserDefinedFieldIndeces { get; set; }

        /// <summary>
        /// Id is written first, so the text is never empty. Each array section ends with "; ", and
        /// an empty array still writes its label.
        /// </summary>
        public virtual string LogInfo()
        {
            var lStringBuilder = new StringBuilder();

            lStringBuilder.Append($"{nameof(Id)}: {Id}; ");
            if (MasterTool != null)
            {
                lStringBuilder.Append($"{MasterTool.LogInfo()}");
            }
            if (MasterMaintenances != null)
            {
                lStringBuilder.Append("MasterMaintenances: ");
                foreach (var lMasterMaintenance in MasterMaintenances)
                {
                    lStringBuilder.Append($"{lMasterMaintenance.LogInfo()}");
                }
                lStringBuilder.Append("; ");
            }
            if (Certifications != null)
            {
                lStringBuilder.Append("Certifications: " + string.Join(",", Certifications) + "; ");
                foreach (var lCertification in Certifications)
                {
                    lStringBuilder.Append($"Certification ID = {lCertification}");
                }
                lStringBuilder.Append("; ");
            }
            if (KitTemplate != null)
            {
                lStringBuilder.Append("KitTemplate: ");
                foreach (var lKitTemplate in KitTemplate)
                {
                    lStringBuilder.Append($"{lKitTemplate.LogInfo()}");
                }
                lStringBuilder.Append("; ");
            }
            if (ToolQuantityMonitors != null)
            {
                lStringBuilder.Append("ToolQuantityMonitors: ");
                foreach (var lToolQuantityMonitor in ToolQuantityMonitors)
                {
                    lStringBuilder.Append($"{lToolQuantityMonitor.LogInfo()}");
                }
                lStringBuilder.Append("; ");
            }
            if (UserDefinedFieldIndeces != null)
            {
                lStringBuilder.Append("UserDefinedFieldIndeces: " + string.Join(",", UserDefinedFieldIndeces) + "; ");
            }
            if (MasterToolData != null)
            {
                lStringBuilder.Append("MasterToolData: " + MasterToolData.LogInfo() + "; ");
            }

            return lStringBuilder.ToString();
        }
    }
}
