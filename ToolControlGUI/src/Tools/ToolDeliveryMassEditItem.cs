/*
 * Carries one deliverable target for the mass delivery: either an issued tool with its tool
 * record, or a personal tool, together with the home location and the integer passed to the base
 * as the update value.
 */
using ToolControlSystem.Wcf;
using Newtonsoft.Json;

namespace ToolControlGUI.Tools
{
    public class ToolDeliveryMassEditItem : AbstractMassToolEditVM.MassEditItem<int>
    {
        public WcfIssuedTool IssuedTool { get; }
        public WcfTool Tool { get; }
        public WcfPersonalTool PersonalTool { get; }

        public ToolDeliveryMassEditItem(int homeLocationId, int update, WcfIssuedTool issuedTool, WcfTool tool) : base(homeLocationId, update)
        {
            IssuedTool = issuedTool;
            Tool = tool;
        }

        /// <summary>
        /// Tool and IssuedTool stay null here, so SendUpdate counts this item only in the
        /// personal-tool list.
        /// </summary>
        public ToolDeliveryMassEditItem(int homeLocationId, int update, WcfPersonalTool personalTool) : base(homeLocationId, update)
        {
            PersonalTool = personalTool;
        }
    }
}
