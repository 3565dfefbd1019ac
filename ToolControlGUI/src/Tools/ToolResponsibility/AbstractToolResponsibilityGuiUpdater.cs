/*
 * Base class for GUI updaters that carry a tool responsibility update to the database layer. It
 * holds the update, the device location id and the user-defined field cache. When the shared base
 * asks for a database update manager, it builds a releaser or a requester from those three values.
 * Subclasses decide whether the work runs in this process or through the service.
 */
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using System;
using ToolControlDatabase.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ToolResponsibility
{
    public abstract class AbstractToolResponsibilityGuiUpdater : Shared.AbstractGuiUpdater
    {
        #region Fields
        protected WcfToolResponsibilityUpdate mUpdate;
        protected Int32 mDeviceLocationId;
        protected IUserDefinedFieldCacheProvider mUdfCache;
        #endregion

        #region Constructors
        protected AbstractToolResponsibilityGuiUpdater(WcfToolResponsibilityUpdate update, Int32 deviceLocationId, IUserDefinedFieldCacheProvider udfCache)
        {
            mUpdate = update;
            mDeviceLocationId = deviceLocationId;
            mUdfCache = udfCache;
        }
        #endregion

        #region Methods
        protected override IDbUpdateManager GetUpdater()
        {
            // Both managers get the same update, location id and cache, and only the update's
            // IsReleasing flag chooses between them.
            if (mUpdate.IsReleasing)
                return new ToolResponsibilityReleaser(mUpdate, mDeviceLocationId, mUdfCache);
            else
                return new ToolResponsibilityRequester(mUpdate, mDeviceLocationId, mUdfCache);
        }
        #endregion
    }
}
