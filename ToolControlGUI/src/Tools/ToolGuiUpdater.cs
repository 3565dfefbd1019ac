using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase.UpdateManagers;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    //	I prefer that all the updaters that call ExecuteUpdater() only pass Wcf Classes to it, not the Invokeable 
    //	ToolUpdater class, like ToolChangeUpdater is a class for only Wcf data. However There are no Wcf co-classes to 
    //	ToolUpdater which would set or alter the properties of the ToolUpdater. A temporary fix is to have a class 
    //	ToolGuiUpdater which 'wraps' ToolUpdater and corrects the event firing in everything instead of just in the one place
    //	that will work. Later, we can make a WcfToolUpdate and this class can go away. And unit tests will have to take care too.
    public class ToolGuiUpdater : AbstractGuiUpdater
    {
        /// <summary>
        /// Kept only to pass on to the ToolUpdater each time GetUpdater is called.
        /// </summary>
        private IUserDefinedFieldCacheProvider mUdfCache;

        public WcfToolUpdate Update { get; private set; }

        //	ToolControlReferenceVersionDbConnectionString[AndOtherForms] only exist for Access Databases, so they are always local
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ToolCenterLookup
                                                                         | ConditionLocations.TsdPhysicalAdd
                                                                         | ConditionLocations.TsdEdit;
        public ToolGuiUpdater(WcfToolUpdate update, IUserDefinedFieldCacheProvider udfCache)
        {
            mUdfCache = udfCache;
            Update = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            // A new update manager is made on every call and none is kept.
            return new ToolUpdater(Update, mUdfCache, false, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            FireEvents(eventAggregator, Update);
        }

        /// <summary>
        /// Static, so other code can send the same events for a WcfToolUpdate without running an
        /// update.
        /// </summary>
        public static void FireEvents(IEventAggregator eventAggregator, WcfToolUpdate update)
        {
            if (update.KitTools != null)
            {
                //	Any kit change means the current tool changes, fire the kit and the current tools before the other updates
                var toolIds = update.KitTools.Select(kt => kt.ChildId.Value).ToList();
                toolIds.Add(update.ToolID);
                eventAggregator.GetEvent<ToolUpdateEvent>().Publish(toolIds);
            }
            else
                eventAggregator.GetEvent<ToolUpdateEvent>().Publish(new List<int> { update.ToolID });

            if (update.Tool != null)
                eventAggregator.GetEvent<MasterToolUpdateEvent>().Publish(new List<int> { update.Tool.MasterToolID });

            if (update.ToolMaintenances != null)
                eventAggregator.GetEvent<ToolMaintenanceUpdateEvent>().Publish(update.ToolID);
        }

        protected override void InternalUpdateToService(IDisplayManagerInfo info)
        {
            //	Should never be called as the service can not update local databases (Vendor Look Up and TCM Dbs)
            throw new NotSupportedException();
        }
    }
}
