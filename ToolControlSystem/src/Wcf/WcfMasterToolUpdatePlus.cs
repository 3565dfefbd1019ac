using System.Text;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Augmentation of WcfMasterToolUpdate that I use internally. This gets serialized and pushed to the client.
    /// </summary>
    public class WcfMasterToolUpdatePlus: WcfMasterToolUpdate
    {
        public WcfMasterToolUpdatePlus(WcfMasterTool masterTool): base(masterTool) { }

        public WcfKitMasterTool[] KitParents { get; set; }

        public override string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(base.LogInfo());
            // A null KitParents is left out of the log entirely; an empty array still writes the
            // "KitParents: " label.
            if (KitParents != null)
            {
                sb.Append("KitParents: ");
                foreach (WcfKitMasterTool kmt in KitParents)
                {
                    sb.Append(kmt.LogInfo());
                }
            }

            return sb.ToString();
        }
    }
}
