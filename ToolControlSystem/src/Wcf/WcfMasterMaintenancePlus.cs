using System.Text;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Augmentation of WcfMasterMaintenance that I use internally. This gets serialized and pushed to the client.
    /// </summary>
    public class WcfMasterMaintenancePlus: WcfMasterMaintenance
    {
        #region Public Properties

        public bool HasMaintenances { get; set; }

        #endregion

        public override string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            // Base fields come first, then HasMaintenances, matching the "name = value; " format
            // of the base log text.
            sb.Append(base.LogInfo());
            sb.Append($"{nameof(HasMaintenances)} = {HasMaintenances}; ");

            return sb.ToString();
        }
    }
}
