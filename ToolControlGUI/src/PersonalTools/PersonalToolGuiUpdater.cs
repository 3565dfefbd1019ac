using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.PersonalTools
{
    /// <summary>
    /// Saves or deletes personal tools through the service. The service's answer replaces Update,
    /// so a new tool carries the id the service gave it.
    /// </summary>
    public class PersonalToolGuiUpdater : AbstractGuiUpdater
    {
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.PERSONAL_TOOL;

        public List<WcfPersonalTool> Update { get; private set; }
        public bool IsDeleting { get; }

        public PersonalToolGuiUpdater(List<WcfPersonalTool> update, bool isDeleting)
        {
            Update = update;
            IsDeleting = isDeleting;
        }

        /// <summary>
        /// The local database takes one personal tool per update.
        /// </summary>
        protected override IDbUpdateManager GetUpdater()
        {
            return new PersonalToolUpdater(Update.Single(), IsDeleting);
        }

        /// <summary>
        /// No screen listens for personal tool changes; the editor hands the saved tool to its
        /// caller instead.
        /// </summary>
        protected override void FireEvents(IEventAggregator eventAggregator)
        {
        }

        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            Update = info.ServiceInterface.PersonalToolUpdate(Update, IsDeleting);
        }
    }
}
